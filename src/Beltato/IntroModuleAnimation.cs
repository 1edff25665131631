/*
 * Plays a staged intro for a card panel. The background fades from black, the child quads of each
 * parent group appear one by one while jittering, the groups scale, four outline segments draw
 * around the card while it grows from half size and fades in, and finally the card's own equity
 * securities pop back in. Animate chains these stages through nested callbacks and timers, and
 * Stop cancels every tween and timer. InitializeAnimationData fills per-child lists on each
 * EquityParent, which the shake reads by child index. Stop assumes Animate has already run,
 * because the tween services it cancels are created there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CalraRia;
using Albeza;
using Albeza.TweenService;
using TMPro;
using UnityEngine.UI;
using Beltato.Optimization.Render;

namespace Beltato
{
  // Animation for the intro of the module panel
  public class IntroModuleAnimation : MonoBehaviour
  {
    /// <summary>
    /// The four sides start with zero length and only their thickness set. They are later grown in
    /// the order right, bottom, left, top, while the parent scales from 0.5 to 1 during the zoom
    /// out.
    /// </summary>
    [Header("Outlines")]
    [SerializeField]
    private Transform _outlinesParent;
    [SerializeField]
    private Transform _outlineRight;
    [SerializeField]
    private Transform _outlineBottom;
    [SerializeField]
    private Transform _outlineLeft;
    [SerializeField]
    private Transform _outlineTop;

    /// <summary>
    /// Its material color is tweened from black to _colorBackground during initialization, then
    /// faded to transparent in the second half of the zoom out.
    /// </summary>
    [Header("Background")]
    [SerializeField]
    private Renderer _background;
    /// <summary>
    /// Opaque target color for the background. Both tweens that write the material color read it.
    /// </summary>
    private Color _colorBackground = new Color(20f / 255f, 22f / 255f, 26f / 255f, 1f);

    /// <summary>
    /// Each parent's children are the animated quads. Each EquityParent also carries the per-child
    /// start positions, shake timings and the finalScale used by the zoom out.
    /// </summary>
    [Header("Group Parents")]
    [SerializeField]
    private List<EquityParent> _listParents = new List<EquityParent>();
    /// <summary>
    /// Radius factor for the shake targets. It starts at 0.1 and is raised toward 1.0 by the shake
    /// tween, so later shake segments wander further.
    /// </summary>
    private float _shakeMovementPercentage = 0.1f;

    /// <summary>
    /// Each timer node is cancelled before it is reassigned, so a repeated start replaces the
    /// pending action instead of adding a second one.
    /// </summary>
    private TimerNode _animateOutlinesTimerNode;
    private TimerNode _showTutorialStockTimerNode;
    private TimerNode _hideTutorialStockTimerNode;
    private TimerNode _hideTutorialStock2TimerNode;
    private TimerNode _deactivateTimerNode;
    private TimerNode _zoomTimerNode;

    private Card _mainCard;

    /// <summary>
    /// Full card size, captured before the card is shrunk to zero. It is the target of the zoom and
    /// the length of the outline segments.
    /// </summary>
    private Vector2 _cardSize;

    /// <summary>
    /// One tween service per animation, because several of these run at the same time and each must
    /// be cancellable on its own.
    /// </summary>
    private ITweenService _activateEquitiesAnimationTweenService;
    private ITweenService _shakeEquitiesAnimationTweenService;
    private ITweenService _zoomOutAnimationTweenService;
    private ITweenService _changeColorTweenService;
    private ITweenService _changeScaleTweenService;
    private ITweenService _outlineBottomTweenService;
    private ITweenService _outlineLeftTweenService;
    private ITweenService _outlineRightTweenService;
    private ITweenService _outlineTopTweenService;
    private ITweenService _deactivateTweenService;

    /// <summary>
    /// Equity securities of the card hidden for the intro and restored by ReactivateEquities. It is
    /// cleared and refilled on each run.
    /// </summary>
    private List<Equity> _listDeactivatedEquities = new List<Equity>();

    /// <summary>
    /// Thickness of the outline segments, used as their cross-axis scale and as the inset from the
    /// card edge.
    /// </summary>
    private float _outlineLenght = 0.028875f;

    /// <summary>
    /// Fresh tween services are created on every call. Stage order is: 0.75 s background fade, then
    /// shake plus 6 s activation, then a 2 s wait, then the zoom out (5 s plus 1.5 s), then the
    /// equity pop-in (1.2 s plus 0.8 s), and only then p_callbackFinish.
    /// </summary>
    public void Animate(Card p_card, Action p_callbackFinish)
    {
      _activateEquitiesAnimationTweenService =
          RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _shakeEquitiesAnimationTweenService =
          RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _zoomOutAnimationTweenService =
          RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _changeColorTweenService =
          RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _changeScaleTweenService =
          RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _outlineBottomTweenService =
          RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _outlineLeftTweenService =
          RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _outlineRightTweenService =
          RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _outlineTopTweenService =
          RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _deactivateTweenService =
          RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

      // Activates the panel so its children render; the end of the zoom out deactivates it again.
      gameObject.SetActive(true);


      // The delegates are declared from outermost to innermost, so they run in the reverse of
      // their nesting order.
      Action __callbackFinishInitialize = delegate
      {
        Action __deactivateEquitiesAndRealStartAnimation = delegate
        {
          Action __callbackFinishActivateEquitiesAnimation = delegate
          {
            Action __callbackFinishZoomOutAnimation = delegate { ReactivateEquities(p_callbackFinish); };

            StartZoomOutAnimation(__callbackFinishZoomOutAnimation);
          };


          // A 2 s pause after the last quad appears before the zoom out starts.
          _zoomTimerNode?.Cancel();
          _zoomTimerNode = Timer.WaitSeconds(2.0f, __callbackFinishActivateEquitiesAnimation);
        };

        // Shaking starts together with activation, so each quad already moves when it appears. The
        // 11.5 s shake ends just as the 3.5 s scale tween of the zoom finishes (6 + 2 + 3.5).
        StartShakingEquitiesAnimation();
        StartActivateEquitiesAnimation(__deactivateEquitiesAndRealStartAnimation);
      };

      InitializeAnimationData(p_card, __callbackFinishInitialize);
    }

    /// <summary>
    /// Everything is cancelled in place, so the card, background and hidden equities stay in
    /// whatever state they had reached. Both hints are hidden without a transition.
    /// </summary>
    public void Stop()
    {
      _activateEquitiesAnimationTweenService.CancelTween();
      _shakeEquitiesAnimationTweenService.CancelTween();
      _zoomOutAnimationTweenService.CancelTween();
      _changeColorTweenService.CancelTween();
      _changeScaleTweenService.CancelTween();
      _outlineBottomTweenService.CancelTween();
      _outlineLeftTweenService.CancelTween();
      _outlineRightTweenService.CancelTween();
      _outlineTopTweenService.CancelTween();
      _deactivateTweenService.CancelTween();

      _animateOutlinesTimerNode?.Cancel();
      _hideTutorialStockTimerNode?.Cancel();
      _zoomTimerNode?.Cancel();
      _showTutorialStockTimerNode?.Cancel();
      _hideTutorialStock2TimerNode?.Cancel();
      _deactivateTimerNode?.Cancel();

      HintManager.instance.HideTargetHint("TUTORIAL_STOCK_ANIMATION", HintManager.HintTransitionType.NONE);
      HintManager.instance.HideTargetHint("TUTORIAL_STOCK_ANIMATION_2", HintManager.HintTransitionType.NONE);
    }

    /// <summary>
    /// Shuffles and records the quads, shrinks and hides the card, places the outlines at the card
    /// corners and hides the card's equities. It then runs the background fade, whose end calls
    /// p_callbackFinish.
    /// </summary>
    private void InitializeAnimationData(Card p_card, Action p_callbackFinish)
    {
      transform.position = new Vector3(0.0f, 0.0f, -0.1f);

      // Randomize order equities in partent with exception of parent 0 because it has more elements
      for (int i = 1; i < _listParents.Count; ++i)
      {
        if (i != 0)
        {
          for (int childIndex = 0; childIndex < _listParents[i].transform.childCount; ++childIndex)
          {
            GameObject __child = _listParents[i].transform.GetChild(childIndex).gameObject;

            // Put on the order
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
              __child.transform.SetAsLastSibling();
            }
            else
            {
              __child.transform.SetAsFirstSibling();
            }
          }
        }
      }

      // Positions are recorded after the shuffle because every later lookup goes by current child
      // index.
      for (int i = 0; i < _listParents.Count; ++i)
      {
        _listParents[i].listQuadsStartLocalPosition = new List<Vector3>();
        _listParents[i].listShakeDurationByQuad.Clear();

        for (int j = 0; j < _listParents[i].transform.childCount; ++j)
        {
          GameObject __equity = _listParents[i].transform.GetChild(j).gameObject;
          IntroModuleAnimationEquity __animationEquity = __equity.GetComponent<IntroModuleAnimationEquity>();

          // Hidden here so the activation tween can reveal them in child order.
          __animationEquity.gameObject.SetActive(false);

          // Populate all data
          __animationEquity.Initialize();
          _listParents[i].listQuadsStartLocalPosition.Add(__animationEquity.transform.localPosition);
          // Each quad gets its own shake segment length between 0.35 and 0.75 s.
          _listParents[i].listShakeDurationByQuad.Add(UnityEngine.Random.Range(0.35f, 0.75f));
        }
      }

      _mainCard = p_card;
      _mainCard.SetAlpha(0.0f);
      // The size must be read before SetCardSize(Vector2.zero) below, otherwise the zoom target
      // would be zero.
      _cardSize = _mainCard.GetCardSize();

      // The x and y components of the two background getters are taken as the min and max of each
      // axis.
      Vector2
          __cardMin = new Vector2(_mainCard.GetBackgroundMinXAndMaxX().x, _mainCard.GetBackgroundMinYAndMaxY().x);
      Vector2
          __cardMax = new Vector2(_mainCard.GetBackgroundMinXAndMaxX().y, _mainCard.GetBackgroundMinYAndMaxY().y);

      // Initialize outlines
      _outlineRight.localScale = new Vector3(_outlineLenght, 0.0f, 0.0f);
      // Each segment starts at the corner where the previous one ends: right at top-right, bottom
      // at bottom-right, left at bottom-left, top at top-left. The vertical sides are inset by
      // half their thickness.
      _outlineRight.localPosition = new Vector3(__cardMax.x - _outlineLenght / 2.0f, __cardMax.y, 0.0f);
      _outlineBottom.localScale = new Vector3(0.0f, _outlineLenght, 0.0f);
      _outlineBottom.localPosition = new Vector3(__cardMax.x, __cardMin.y, 0.0f);
      _outlineLeft.localScale = new Vector3(_outlineLenght, 0.0f, 0.0f);
      _outlineLeft.localPosition = new Vector3(__cardMin.x + _outlineLenght / 2.0f, __cardMin.y, 0.0f);
      _outlineTop.localScale = new Vector3(0.0f, _outlineLenght, 0.0f);
      _outlineTop.localPosition = new Vector3(__cardMin.x, __cardMax.y, 0.0f);
      // Half scale matches the card's starting size in the zoom out, where the card begins at
      // _cardSize / 2.
      _outlinesParent.localScale = new Vector3(0.5f, 0.5f, 0.0f);
      _outlinesParent.position = new Vector3(0.0f, 0.0f, -1.0f);

      _mainCard.SetCardSize(Vector2.zero);

      // Only EQUITY securities that are active right now are hidden and recorded. Ones that were
      // already inactive stay hidden afterwards.
      List<Security> __listEquities = _mainCard.GetBusinessObjectListByType<Security>(
          BusinessObject.BusinessObjectType.SECURITY);
      _listDeactivatedEquities.Clear();
      for (int i = 0; i < __listEquities.Count; ++i)
      {
        if (__listEquities[i].GetSecurityType() == Security.SecurityType.EQUITY
            && __listEquities[i].gameObject.activeSelf)
        {
          __listEquities[i].gameObject.SetActive(false);

          // This list is cleared before this loop, so each equity is recorded once per run.
          _listDeactivatedEquities.Add((Equity)__listEquities[i]);
        }
      }

      // Blends from black to _colorBackground while keeping alpha at 1. For example, at p_value
      // 0.5 the red channel is 10/255.
      _changeColorTweenService.StartNewTween(0f, 1f, 0.75f, EaseType.LINEAR,
          delegate (float p_value)
          {
            Color __newColor = Color.black - (Color.black - _colorBackground) * p_value;

            _background.material.color = __newColor;
          },
          delegate
          {
            if (p_callbackFinish != null)
            {
              p_callbackFinish();
            }
          });
    }

    /// <summary>
    /// The tween value runs from 1 to the total quad count over 6 s with QUAD_IN. Its floor is the
    /// number of quads that should be visible, so reveals start slowly and speed up.
    /// </summary>
    private void StartActivateEquitiesAnimation(Action p_callbackFinish)
    {
      // These counters are captured by the step delegate and persist across steps for this run.
      int __equitiesTotalCount = 0;
      int __equitiesActiveCount = 0;
      int __currentParentIndex = 0;
      int __currentParentActiveEquities = 0;

      for (int i = 0; i < _listParents.Count; ++i)
      {
        __equitiesTotalCount += _listParents[i].transform.childCount;
      }

      _showTutorialStockTimerNode?.Cancel();
      // The first hint appears 2 s into the activation, centered horizontally at 30% of screen
      // height.
      _showTutorialStockTimerNode = Timer.WaitSeconds(2.0f, delegate
      {
        HintOptions __hintOptions = new HintOptions(HintManager.PivotType.CENTER,
            HintManager.ColorType.TRANSPARENT_BLACK, HintManager.TextAlignmentType.TOP, true);

        __hintOptions.SetAnimationTextTime(3.0f);

        HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_STOCK_ANIMATION", false,
            880.0f, new Vector2(CameraManager.instance.screenWidth * 0.5f,
                CameraManager.instance.screenHeight * 0.3f), __hintOptions);
      });

      _activateEquitiesAnimationTweenService.StartNewTween(1.0f, __equitiesTotalCount, 6f, EaseType.QUAD_IN,
          delegate (float p_value)
          {
            // Shows how many quads are due on this step. For example, with value 3.7 and 2 already
            // active, one more quad is shown.
            int newActiveQuads = Mathf.FloorToInt(p_value) - __equitiesActiveCount;

            for (int i = 0; i < newActiveQuads; ++i)
            {
              if (__currentParentActiveEquities < _listParents[__currentParentIndex].transform.childCount)
              {
                _listParents[__currentParentIndex].transform.GetChild(__currentParentActiveEquities)
                    .gameObject.SetActive(true);

                __equitiesActiveCount++;
                __currentParentActiveEquities++;
              }
              else
              {
                // When a parent is exhausted, the next parent's first child is shown in the same
                // iteration, so no reveal is lost when crossing between groups.
                __currentParentIndex++;
                __currentParentActiveEquities = 0;

                if (__currentParentIndex >= _listParents.Count)
                {
                  break;
                }
                else
                {
                  _listParents[__currentParentIndex].transform.GetChild(__currentParentActiveEquities)
                      .gameObject.SetActive(true);

                  __equitiesActiveCount++;
                  __currentParentActiveEquities++;
                }
              }
            }
          },
          delegate
          {
            // The hint hides 1.5 s later, but p_callbackFinish runs immediately and starts the 2 s
            // wait.
            _hideTutorialStockTimerNode?.Cancel();
            _hideTutorialStockTimerNode = Timer.WaitSeconds(1.5f, delegate
            {
              HintManager.instance.HideTargetHint("TUTORIAL_STOCK_ANIMATION",
                  HintManager.HintTransitionType.NONE);
            });
          
            if (p_callbackFinish != null)
            {
              p_callbackFinish();
            }
          });
    }

    /// <summary>
    /// Each quad moves linearly from where it is toward a random target near its recorded start
    /// position. When elapsed time reaches that quad's next recalculation time, a new segment
    /// begins from its current position. Targets are always drawn around the recorded start, so
    /// drift stays bounded.
    /// </summary>
    private void StartShakingEquitiesAnimation()
    {
      // Initialize all equities parent
      float __duration = 11.5f;

      List<List<Vector3>> __listParentQuadsStartPositions = new List<List<Vector3>>();
      List<List<Vector3>> __listParentQuadsFinalPositions = new List<List<Vector3>>();

      // Restarts a quad's segment from its current position, so motion is continuous when a new
      // target is picked.
      Action<int, int> __calculateEquityStartAndFinalPosition = delegate (int p_parent, int p_child)
      {
        GameObject __equity = _listParents[p_parent].transform.GetChild(p_child).gameObject;

        __listParentQuadsStartPositions[p_parent][p_child] =
            __equity.transform.localPosition;
        __listParentQuadsFinalPositions[p_parent][p_child] =
            GetRandomShakeLocalPositionForSimpleEquity(_listParents[p_parent].listQuadsStartLocalPosition[p_child],
                __equity);
      };

      for (int i = 0; i < _listParents.Count; ++i)
      {
        List<Vector3> __listStartPositions = new List<Vector3>();
        List<Vector3> __listFinalPositions = new List<Vector3>();
        // Timing lists are rebuilt each run. The first recalculation of each quad happens after
        // one of its segment lengths.
        _listParents[i].listNextShakeRecalculateTime.Clear();
        _listParents[i].listLastShakeRecalculateTime.Clear();

        for (int j = 0; j < _listParents[i].transform.childCount; ++j)
        {
          // These lists are cleared at the start of each run and read by child index only.
          _listParents[i].listNextShakeRecalculateTime.Add(_listParents[i].listShakeDurationByQuad[j]);
          _listParents[i].listLastShakeRecalculateTime.Add(0.0f);

          GameObject __equity = _listParents[i].transform.GetChild(j).gameObject;
          __listStartPositions.Add(__equity.transform.localPosition);
          __listFinalPositions.Add(GetRandomShakeLocalPositionForSimpleEquity(
              _listParents[i].listQuadsStartLocalPosition[j], __equity));
        }

        __listParentQuadsStartPositions.Add(__listStartPositions);
        __listParentQuadsFinalPositions.Add(__listFinalPositions);
      }

      _shakeEquitiesAnimationTweenService.StartNewTween(0.0f, 1.0f, __duration, EaseType.LINEAR,
          delegate (float p_value)
          {
            for (int i = 0; i < _listParents.Count; ++i)
            {
              for (int j = 0; j < _listParents[i].transform.childCount; ++j)
              {
                // Elapsed seconds are p_value times 11.5 because the tween is linear from 0 to 1.
                if (p_value * __duration >= _listParents[i].listNextShakeRecalculateTime[j])
                {
                  _listParents[i].listLastShakeRecalculateTime[j] = _listParents[i].listNextShakeRecalculateTime[j];
                  _listParents[i].listNextShakeRecalculateTime[j] += _listParents[i].listShakeDurationByQuad[j];

                  __calculateEquityStartAndFinalPosition.Invoke(i, j);
                }

                GameObject __equity = _listParents[i].transform.GetChild(j).gameObject;
                Vector3 startPosition = __listParentQuadsStartPositions[i][j];
                // Holds the offset from start to target, not an absolute position.
                Vector3 finalPosition = __listParentQuadsFinalPositions[i][j] - startPosition;
                // Fraction of the current segment. For example, last 1.0, next 1.5 and elapsed 1.2
                // give 0.4.
                float valuePercentage =
                    (__duration * p_value - _listParents[i].listLastShakeRecalculateTime[j]) /
                    (_listParents[i].listNextShakeRecalculateTime[j] -
                     _listParents[i].listLastShakeRecalculateTime[j]);

                __equity.transform.localPosition =
                    startPosition + finalPosition * valuePercentage;
              }
            }
            
            // The radius factor rises from 0.1 to 1.0 with QUAD_IN. It only affects targets chosen
            // at later recalculations.
            _shakeMovementPercentage = EaseFunctionMaths.GetTransaction(0.1f, 1.0f, p_value, EaseType.QUAD_IN);
          });
    }

    private void StopShakingEquitiesAnimation()
    {
      _shakeEquitiesAnimationTweenService.CancelTween();
    }

    /// <summary>
    /// Picks a point in a square of half-width localScale.x / 4 times the radius factor. For
    /// example, scale 0.2 and factor 0.1 give ±0.005. The returned z is always 0.
    /// </summary>
    private Vector3 GetRandomShakeLocalPositionForSimpleEquity(Vector3 p_startPosition, GameObject p_child)
    {
      float extraDisplacementMark =
          p_child.transform.localScale.x / 4.0f * _shakeMovementPercentage;
      float randomX = UnityEngine.Random.Range(p_startPosition.x - extraDisplacementMark,
          p_startPosition.x + extraDisplacementMark);
      float randomY = UnityEngine.Random.Range(p_startPosition.y - extraDisplacementMark,
          p_startPosition.y + extraDisplacementMark);

      return new Vector3(randomX, randomY, 0.0f);
    }

    /// <summary>
    /// Runs three things together: a 3.5 s group scale, outlines starting after 1 s, and a 5 s card
    /// zoom. p_callbackFinish runs 1.5 s after the zoom ends.
    /// </summary>
    private void StartZoomOutAnimation(Action p_callbackFinish)
    {
      System.Action<float> __changeScaleCallbackStep = delegate(float p_value)
      {
        for (int i = 0; i < _listParents.Count; ++i)
        {
          // Interpolates each parent's scale from 1 to its finalScale, with CUBIC_IN easing.
          float __scale = 1f + (_listParents[i].finalScale - 1f) * p_value;
          _listParents[i].transform.localScale = new Vector3(__scale, __scale, 1f);
        }
      };
      System.Action __changeScaleCallbackFinished = delegate ()
      {
        // Stops the shake and hides every quad once the groups reach their final scale.
        DeactivateParentsChilds();
      };

      _changeScaleTweenService.StartNewTween(0.0f, 1.0f, 3.5f, EaseType.CUBIC_IN, __changeScaleCallbackStep,
          __changeScaleCallbackFinished);

      
      _animateOutlinesTimerNode?.Cancel();
      // The outline chain takes 0.25 + 0.25 + 1.0 + 1.5 = 3 s, so starting at 1 s it ends at 4 s,
      // before the 5 s zoom finishes.
      _animateOutlinesTimerNode = Timer.WaitSeconds(1.0f, delegate
      {
        HintOptions __hintOptions = new HintOptions(HintManager.PivotType.CENTER,
            HintManager.ColorType.TRANSPARENT_BLACK, HintManager.TextAlignmentType.TOP, true);

        __hintOptions.SetAnimationTextTime(3.0f);

        HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_STOCK_ANIMATION_2", false,
            880.0f, new Vector2(CameraManager.instance.screenWidth * 0.5f,
                CameraManager.instance.screenHeight * 0.3f), __hintOptions);

        // Draw the outlines one after another: right, bottom, left, top
        System.Action<float> __outlineRightCallbackStep = delegate (float p_value)
        {
          // The vertical sides grow to the card height and the horizontal sides to the card width,
          // each keeping its thickness from initialization.
          _outlineRight.localScale = new Vector3(_outlineRight.localScale.x, _cardSize.y * p_value, 0.0f);
        };

        _outlineRightTweenService.StartNewTween(0.0f, 1.0f, 0.25f, EaseType.LINEAR, __outlineRightCallbackStep,
            delegate
            {
              System.Action<float> __outlineBottomCallbackStep = delegate (float p_value)
              {
                _outlineBottom.localScale = new Vector3(_cardSize.x * p_value, _outlineBottom.localScale.y, 0.0f);
              };

              _outlineBottomTweenService.StartNewTween(0.0f, 1.0f, 0.25f, EaseType.LINEAR,
                  __outlineBottomCallbackStep,
                  delegate
                  {
                    System.Action<float> __outlineLeftCallbackStep = delegate (float p_value)
                    {
                      _outlineLeft.localScale = new Vector3(_outlineLeft.localScale.x, _cardSize.y * p_value, 0.0f);
                    };

                    _outlineLeftTweenService.StartNewTween(0.0f, 1.0f, 1.0f, EaseType.LINEAR,
                        __outlineLeftCallbackStep,
                        delegate
                        {
                          System.Action<float> __outlineTopCallbackStep = delegate (float p_value)
                          {
                            _outlineTop.localScale =
                                new Vector3(_cardSize.x * p_value, _outlineTop.localScale.y, 0.0f);
                          };

                          _outlineTopTweenService.StartNewTween(0.0f, 1.0f, 1.5f, EaseType.LINEAR,
                              __outlineTopCallbackStep);
                        });
                  });
            });
      });

      // The card grows from half its full size to full size while the outline parent scales from
      // 0.5 to 1. At p_value 0.5 both are at 0.75.
      Vector2 __cardStartScale = _cardSize / 2.0f;

      _zoomOutAnimationTweenService.StartNewTween(0.0f, 1.0f, 5.0f, EaseType.LINEAR,
          delegate (float p_value)
          {
            // Update the outline
            float __scale = 0.5f + 0.5f * p_value;

            Vector2 __cardSize = __cardStartScale +
                                 (_cardSize - __cardStartScale) * p_value;

            _outlinesParent.transform.localScale = new Vector3(__scale, __scale, 0);
            _mainCard.SetCardSize(__cardSize);

            // Virtual mark that is the center of the screen
            if (p_value >= 0.5f)
            {
              float __mappedAlpha = (p_value - 0.5f) / 0.5f;
              _mainCard.SetAlpha(__mappedAlpha);

              Color __finalBackgroundColor = _colorBackground;
              __finalBackgroundColor.a = 1.0f - __mappedAlpha;

              _background.material.color = __finalBackgroundColor;
            }
          },
          delegate
          {
            _hideTutorialStock2TimerNode?.Cancel();
            // After 1.5 s the second hint hides and the panel deactivates before p_callbackFinish,
            // which starts ReactivateEquities.
            _hideTutorialStock2TimerNode = Timer.WaitSeconds(1.5f, delegate
            {
              HintManager.instance.HideTargetHint("TUTORIAL_STOCK_ANIMATION_2",
                  HintManager.HintTransitionType.NONE);
              gameObject.SetActive(false);

              if (p_callbackFinish != null)
              {
                p_callbackFinish();
              }
            });
          });
    }

    /// <summary>
    /// The shake tween is cancelled first, so its step callback no longer moves quads that are
    /// being hidden.
    /// </summary>
    private void DeactivateParentsChilds()
    {
      StopShakingEquitiesAnimation();

      for (int i = 0; i < _listParents.Count; ++i)
      {
        for (int j = 0; j < _listParents[i].transform.childCount; ++j)
        {
          _listParents[i].transform.GetChild(j).gameObject.SetActive(false);
        }
      }
    }

    /// <summary>
    /// Each recorded equity is activated with a zero shape size, keeping its z scale. After 1.2 s
    /// it bounces back to its saved scale over 0.8 s, and then p_callbackFinish runs.
    /// </summary>
    private void ReactivateEquities(Action p_callbackFinish)
    {
      // Index-aligned with _listDeactivatedEquities; the scale tween reads both by the same index.
      List<Vector3> __listOriginalScales = new List<Vector3>();

      for (int i = 0; i < _listDeactivatedEquities.Count; ++i)
      {
        __listOriginalScales.Add(_listDeactivatedEquities[i].GetShapeScale());
        _listDeactivatedEquities[i].SetOverridedShapeSize(new Vector3(0.0f, 0.0f,
            _listDeactivatedEquities[i].transform.localScale.z));

        _listDeactivatedEquities[i].gameObject.SetActive(true);
      }

      _deactivateTimerNode?.Cancel();
      _deactivateTimerNode = Timer.WaitSeconds(1.2f, delegate
      {
        _deactivateTweenService.StartNewTween(0.0f, 1.0f, 0.8f, EaseType.BOUNCE_OUT,
            delegate (float p_value)
            {
              for (int i = 0; i < _listDeactivatedEquities.Count; ++i)
              {
                // BOUNCE_OUT makes each equity overshoot and settle on its saved scale at p_value
                // 1.
                Vector3 __newScale = __listOriginalScales[i] * p_value;
                _listDeactivatedEquities[i].SetOverridedShapeSize(__newScale);
              }
            },
            delegate ()
            {
              if (p_callbackFinish != null)
              {
                p_callbackFinish();
              }
            });
      });
    }
  }
}
