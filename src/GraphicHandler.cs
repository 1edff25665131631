/*
 * Drives per-object tweens of position, scale, rotation and material colour, each created by
 * RenderFrameRateServiceLocator's tween factory, and maps risk, return, share and price figures
 * into card positions and scales. MoveTo, ScaleTo, RotateTo and ColorTo each cancel and replace
 * any tween already registered for the same object in their dictionary, and the tween's completion
 * callback removes the entry again. Playback movement keeps an unscaled position, multiplies it by
 * the current zoom on each step and reports the result plus the pan offset through
 * onPlaybackMovementStep. ChangePositionOnScalingZoom reapplies that product when zoom changes.
 * AInitialize must run before the tween and mapping calls, since it creates the tween dictionaries
 * and sets the ranges.
 */
using System;
using System.Collections.Generic;
using Beltato.Optimization.Render;
using Albeza;
using Albeza.TweenService;
using UnityEngine;

public class GraphicHandler
{
    /// <summary>
    /// Running movement tween per transform, with the duration, start time and target that
    /// PauseMovement and ResumeMovement need to restart it.
    /// </summary>
    private Dictionary<Transform, MovementTweenData> _dictionaryMovementTweens;
    private Dictionary<Transform, ITweenService> _dictionaryScaleTweens;
    private Dictionary<Transform, ITweenService> _dictionaryRotationTweens;
    private Dictionary<Renderer, ITweenService> _dictionaryColorTweens;
    /// <summary>
    /// Counter per renderer that every FadeIn and FadeOut bumps; a FadeOut hides its object only if
    /// the counter still equals the value it took, so a later fade voids an earlier pending hide.
    /// </summary>
    private Dictionary<Renderer, int> _dictionaryFadeIds = new Dictionary<Renderer, int>();

    public event Action<Vector3, Vector3> onPlaybackMovementStep;
    public event Action<Vector3, Vector3> onSettledZoom;

    /// <summary>
    /// DEFAULT tweens world position from the object's current position; PLAYBACK tweens the
    /// unscaled position and writes the zoomed result to localPosition.
    /// </summary>
    public enum MoveToType
    {
        DEFAULT,
        PLAYBACK,
    }
    
    private struct MovementTweenData
    {
        public ITweenService nodule;
        public float duration;
        public float startingTime;
        public Vector3 finalPosition;
    }
    
    /// <summary>
    /// Source ranges for the mapping: x holds the risk bounds (0 to 30) and y the cumulative-return
    /// bounds (-50 to 50), as set in AInitialize.
    /// </summary>
    protected Vector2 _minValues;
    protected Vector2 _maxValues;

    /// <summary>
    /// Full card width and height; the mappings target plus or minus half of these, so 13.3 gives
    /// -6.65 to 6.65.
    /// </summary>
    protected float _cardRangeX;
    protected float _cardRangeY;

    /// <summary>
    /// Multipliers from price to y scale and from shares to x scale, used by GetNewScale.
    /// </summary>
    protected float _deltaPrice;
    protected float _deltaShares;

    protected Vector3 _currentZoomValue;
    /// <summary>
    /// Position before zoom; PLAYBACK tweens start from and write to it, and the shown
    /// localPosition is its x and y times _currentZoomValue with z unchanged.
    /// </summary>
    public Vector3 _currentPositionWithoutScaling;
    protected Vector3 _currentPanPosition;

    /// <summary>
    /// Calling this again replaces the tween dictionaries, so tweens started earlier are no longer
    /// tracked by them.
    /// </summary>
    public void AInitialize()
    {
        _dictionaryMovementTweens = new Dictionary<Transform, MovementTweenData>();
        _dictionaryScaleTweens = new Dictionary<Transform, ITweenService>();
        _dictionaryRotationTweens = new Dictionary<Transform, ITweenService>();
        _dictionaryColorTweens = new Dictionary<Renderer, ITweenService>();

        _cardRangeX = 13.3f;
        _cardRangeY = 9f;

        _minValues = new Vector2(0f, -50f);
        _maxValues = new Vector2(30f, 50f);

        _deltaPrice = .02f;
        _deltaShares = .0005f;
        _currentZoomValue = Vector3.one;
        _currentPanPosition = Vector3.zero;
    }
    
    public void InitializePositionWithoutScaling(Vector3 p_initialPosition)
    {
        _currentPositionWithoutScaling = p_initialPosition;
    }

    public void MoveTo(MoveToType p_moveToType, Transform p_object, Vector3 p_newPosition, float p_time, EaseType p_easeType)
    {
        if (p_object == null)
        {
            return;
        }

        // Cancelling first keeps a single movement tween writing to the object; otherwise two
        // tweens would set its position each step.
        if (_dictionaryMovementTweens.ContainsKey(p_object))
        {
            _dictionaryMovementTweens[p_object].nodule.CancelTween();
            _dictionaryMovementTweens.Remove(p_object);
        }
        // PLAYBACK starts from the stored unscaled position because the transform holds the zoomed
        // value.
        Vector3 startingPosition = p_moveToType == MoveToType.PLAYBACK ? _currentPositionWithoutScaling : p_object.position;
        ITweenService l_tween = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        l_tween.StartNewTween(startingPosition, p_newPosition, p_time, p_easeType,
            p_newPos =>
            {

                switch (p_moveToType)
                {
                    case MoveToType.DEFAULT:
                        p_object.position = p_newPos;
                        break;
                    case MoveToType.PLAYBACK:
                    {
                        _currentPositionWithoutScaling = p_newPos;
                        // E.g. unscaled (2, 3, 0) with zoom (1.5, 2, 1) gives localPosition (3, 6,
                        // 0).
                        p_object.localPosition =
                            new Vector3(_currentPositionWithoutScaling.x * _currentZoomValue.x,
                                _currentPositionWithoutScaling.y * _currentZoomValue.y, _currentPositionWithoutScaling.z);
                        onPlaybackMovementStep?.Invoke(p_object.localPosition + _currentPanPosition,
                            p_object.localScale);
                        break;
                    }
                }
            },
            () =>
            {
                // Removing the entry on completion makes IsMovingObject report false once the move
                // ends.
                _dictionaryMovementTweens.Remove(p_object);
            }
        );
        MovementTweenData l_newData = new MovementTweenData();
        l_newData.nodule = l_tween;
        l_newData.duration = p_time;
        // Start time and duration let PauseMovement compute the time left.
        l_newData.startingTime = Time.time;
        l_newData.finalPosition = p_newPosition;
        _dictionaryMovementTweens.Add(p_object, l_newData);
    }

    /// <summary>
    /// Cancels the tween but keeps the entry, with its duration cut to the time left: a 4 s move
    /// started at t=10 and paused at t=13 stores 1 s. The struct is a copy, so it is written back
    /// before cancelling.
    /// </summary>
    public void PauseMovement(Transform p_transform)
    {
        if (!_dictionaryMovementTweens.ContainsKey(p_transform))
        {
            return;
        }
        MovementTweenData l_data = _dictionaryMovementTweens[p_transform];
        l_data.duration = _dictionaryMovementTweens[p_transform].duration -
                          (Time.time - _dictionaryMovementTweens[p_transform].startingTime);
        _dictionaryMovementTweens[p_transform] = l_data;
        l_data.nodule.CancelTween();
    }
    
    public void ResumeMovement(Transform p_transform)
    {
        if (!_dictionaryMovementTweens.ContainsKey(p_transform))
        {
            return;
        }
        // Restarts as a linear PLAYBACK tween from the unscaled position toward the stored target
        // over the remaining duration, whatever type and ease the first move used; MoveTo replaces
        // the entry and resets its start time.
        MoveTo(MoveToType.PLAYBACK, p_transform, _dictionaryMovementTweens[p_transform].finalPosition, _dictionaryMovementTweens[p_transform].duration, EaseType.LINEAR);
    }
    
    public bool IsMovingObject(Transform p_transform)
    {
        return _dictionaryMovementTweens.ContainsKey(p_transform);
    }
    
    /// <summary>
    /// Activating first makes the fade visible, and bumping the fade id stops a pending FadeOut
    /// from hiding the object afterwards.
    /// </summary>
    public void FadeIn(Renderer p_renderer, float p_time)
    {
        p_renderer.gameObject.SetActive(true);
        NextFadeId(p_renderer);
        Fade(p_renderer, p_time, 0f, 1f);
    }

    /// <summary>
    /// TryGetValue leaves 0 for an unseen renderer, so its first id is 1.
    /// </summary>
    private int NextFadeId(Renderer p_renderer)
    {
        int l_id;
        _dictionaryFadeIds.TryGetValue(p_renderer, out l_id);
        l_id++;
        _dictionaryFadeIds[p_renderer] = l_id;
        return l_id;
    }
    
    public void FadeOut(Renderer p_renderer, float p_time)
    {
        int l_fadeId = NextFadeId(p_renderer);
        Fade(p_renderer, p_time, 1f, 0f);
        // When the delayed callback runs, the object is hidden only if no other fade began in
        // between.
        Timer.WaitSeconds(p_time, () =>
        {
            int l_currentId;
            if (_dictionaryFadeIds.TryGetValue(p_renderer, out l_currentId) && l_currentId == l_fadeId)
            {
                p_renderer.gameObject.SetActive(false);
            }
        });

    }

    /// <summary>
    /// Tweens only alpha, keeping the material's current RGB; these tweens go into no dictionary,
    /// so later fades or ColorTo calls do not cancel them.
    /// </summary>
    private void Fade(Renderer p_renderer, float p_time, float p_initialAlpha, float p_finalAlpha)
    {
        if (p_renderer == null)
        {
            return;
        } 
        Color l_currentColor = p_renderer.material.color;
        Color l_initialColor = new Color(l_currentColor.r, l_currentColor.g, l_currentColor.b, p_initialAlpha);
        Color l_finalColor = new Color(l_currentColor.r, l_currentColor.g, l_currentColor.b, p_finalAlpha);
        RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(l_initialColor, l_finalColor, p_time, EaseType.LINEAR,
            p_color =>
            {
                p_renderer.material.color = p_color;
            }, null);
    }
    
    /// <summary>
    /// Starts from the material's present colour, so a replacing tween continues from wherever the
    /// cancelled one stopped.
    /// </summary>
    public void ColorTo(Renderer p_renderer, Color p_newColor, float p_time, EaseType p_easeType)
    {
        if (_dictionaryColorTweens.ContainsKey(p_renderer))
        {
            _dictionaryColorTweens[p_renderer].CancelTween();
            _dictionaryColorTweens.Remove(p_renderer);
        }
        ITweenService l_tween = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        l_tween.StartNewTween(
            p_renderer.material.color, 
            p_newColor, 
            p_time, 
            p_easeType, 
            p_color => { p_renderer.material.color = p_color; }, 
            () =>
            {
                _dictionaryColorTweens.Remove(p_renderer);
            });
        _dictionaryColorTweens.Add(p_renderer, l_tween);
    }

    /// <summary>
    /// Colour, scale and rotation pause and resume act on the same tween and keep its entry, unlike
    /// movement, which is cancelled and later restarted.
    /// </summary>
    public void PauseColor(Renderer p_renderer)
    {
        
        if (!_dictionaryColorTweens.ContainsKey(p_renderer))
        {
            return;
        }
        _dictionaryColorTweens[p_renderer].PauseTween();
    }
    
    public void ResumeColor(Renderer p_renderer)
    {
        
        if (!_dictionaryColorTweens.ContainsKey(p_renderer))
        {
            return;
        }
        _dictionaryColorTweens[p_renderer].ResumeTween();
    }
    
    /// <summary>
    /// Same replace-then-track pattern as MoveTo, on localScale.
    /// </summary>
    public void ScaleTo(Transform p_object, Vector3 p_newScale, float p_time, EaseType p_easeType)
    {
        if (p_object == null)
        {
            return;
        }
        if (_dictionaryScaleTweens.ContainsKey(p_object))
        {
            _dictionaryScaleTweens[p_object].CancelTween();
            _dictionaryScaleTweens.Remove(p_object);
        }
        ITweenService l_tween = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        l_tween.StartNewTween(p_object.localScale, p_newScale, p_time, p_easeType, p_scale => { p_object.localScale = p_scale; }, () => { _dictionaryScaleTweens.Remove(p_object); });
        _dictionaryScaleTweens.Add(p_object, l_tween);
    }
    
    public void PauseScale(Transform p_transform)
    {
        if (!_dictionaryScaleTweens.ContainsKey(p_transform))
        {
            return;
        }
        _dictionaryScaleTweens[p_transform].PauseTween();
    }
    
    public void ResumeScale(Transform p_transform)
    {
        if (!_dictionaryScaleTweens.ContainsKey(p_transform))
        {
            return;
        }
        _dictionaryScaleTweens[p_transform].ResumeTween();
    }
    
    public bool IsScalingObject(Transform p_transform)
    {
        return _dictionaryScaleTweens.ContainsKey(p_transform);
    }
    
    /// <summary>
    /// Same pattern on localRotation.
    /// </summary>
    public void RotateTo(Transform p_object, Quaternion p_newRotation, float p_time, EaseType p_easeType)
    {
        if (p_object == null)
        {
            return;
        }
        if (_dictionaryRotationTweens.ContainsKey(p_object))
        {
            _dictionaryRotationTweens[p_object].CancelTween();
            _dictionaryRotationTweens.Remove(p_object);
        }
        ITweenService l_tween = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        l_tween.StartNewTween(
            p_object.localRotation, 
            p_newRotation, 
            p_time, 
            p_easeType, 
            p_rotation => { p_object.localRotation = p_rotation; },
            () => { _dictionaryRotationTweens.Remove(p_object); }
            );
        _dictionaryRotationTweens.Add(p_object, l_tween);
    }
    
    public void PauseRotation(Transform p_transform)
    {
        if (!_dictionaryRotationTweens.ContainsKey(p_transform))
        {
            return;
        }
        _dictionaryRotationTweens[p_transform].PauseTween();
    }
    
    public void ResumeRotation(Transform p_transform)
    {
        if (!_dictionaryRotationTweens.ContainsKey(p_transform))
        {
            return;
        }
        _dictionaryRotationTweens[p_transform].ResumeTween();
    }

    /// <summary>
    /// Passes risk with source bounds 0 to 30 and target bounds -6.65 to 6.65 to AUtilities'
    /// clamping variant; GetReturnPosition does the same for return with -50 to 50 and -4.5 to 4.5.
    /// </summary>
    public float GetRiskPosition(float p_risk)
    {
        return AUtilities.GetRelativeNewPositionWithClamp(p_risk, _minValues.x, _maxValues.x, -(_cardRangeX / 2f), _cardRangeX / 2f);
    }
    
    public float GetReturnPosition(float p_cumulativeReturn)
    {
        return AUtilities.GetRelativeNewPositionWithClamp(p_cumulativeReturn, _minValues.y, _maxValues.y, -(_cardRangeY / 2f), _cardRangeY / 2f);
    }

    public Vector2 GetNewPosition(float p_risk, float p_cumulativeReturn)
    {
        // Uses the non-clamping variant on both axes, unlike GetRiskPosition and
        // GetReturnPosition.
        float l_xPosition = AUtilities.GetRelativeNewPosition(p_risk, _minValues.x, _maxValues.x, -(_cardRangeX / 2f), _cardRangeX / 2f);
        float l_yPosition = AUtilities.GetRelativeNewPosition(p_cumulativeReturn, _minValues.y, _maxValues.y, -(_cardRangeY / 2f), _cardRangeY / 2f);
        return new Vector2(l_xPosition, l_yPosition);
    }
    
    public Vector3 GetNewScale(float p_shares, float p_price)
    {
        // E.g. 1000 shares and a price of 50 give scale (0.5, 1, 1).
        float shares = p_shares * _deltaShares;
        float price = p_price * _deltaPrice;
        return new Vector3(shares, price, 1f);
    }

    /// <summary>
    /// Stores zoom and pan for later playback steps, reapplies the zoom to the unscaled position
    /// and reports the shown position plus pan, with the scale, through onSettledZoom.
    /// </summary>
    public void ChangePositionOnScalingZoom(Transform p_objectTransform, Vector3 p_zoomValue, Vector3 p_parentPosition)
    {
        _currentZoomValue = p_zoomValue;
        _currentPanPosition = p_parentPosition;
        p_objectTransform.localPosition =
            new Vector3(_currentPositionWithoutScaling.x * _currentZoomValue.x,
                _currentPositionWithoutScaling.y * _currentZoomValue.y, _currentPositionWithoutScaling.z);
        onSettledZoom?.Invoke(p_objectTransform.localPosition + _currentPanPosition, p_objectTransform.localScale);
    }

    /// <summary>
    /// Raises onSettledZoom with the caller's parent position, leaving stored zoom, pan and the
    /// object unchanged.
    /// </summary>
    public void CheckBusinessObjectOutOfCard(Transform p_objectTransform, Vector3 p_parentPosition)
    {
        onSettledZoom?.Invoke(p_objectTransform.localPosition + p_parentPosition,
                            p_objectTransform.localScale);
    }

    public Vector3 GetCurrentZoomValue()
    {
        return _currentZoomValue;
    }
    
    /// <summary>
    /// Only later playback steps and zoom changes use the new value; the object's localPosition is
    /// not updated here.
    /// </summary>
    public void SetCurrentZoomValue(Vector3 p_zoomValue)
    {
        _currentZoomValue = p_zoomValue;
    }
    
    public Vector3 GetCurrentPanPosition()
    {
        return _currentPanPosition;
    }
    
    public void SetCurrentPanPosition(Vector3 p_panPosition)
    {
        _currentPanPosition = p_panPosition;
    }
}
