/*
 * Base for every view step of the lab strategy. Start binds the view and canvas, creates a fresh
 * substep list and interval hint table, and starts background audio. Substeps are queued with
 * AddSubStep and run in order by NextSubstep, each optionally followed by tap listening; once the
 * list is exhausted, OnFinishedAllSubSteps changes to GetNextStep. Hints are addressed by a
 * counter, _currentHintId, turned into keys from the level and the step's hint offset, optionally
 * with a region suffix. The class also saves portfolio performance through the strategy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Beltato.Optimization.Render;

namespace Beltato
{
    public partial class ExperimentStrategy
    {
        public abstract class ViewStrategyStep : Strategy.StrategyStep
        {
            
            /// <summary>
            /// Null if the owning strategy is not an ExperimentStrategy.
            /// </summary>
            protected ExperimentStrategy _strategy => strategy as ExperimentStrategy;
            protected int _level => _strategy._currentLevel;
            protected View _view { get; private set; }
            protected CanvasScreen _canvas { get; private set; }

            /// <summary>
            /// Filled with the level and the one-based hint index after adding _hintOffset.
            /// </summary>
            private const string HINT_BASE_NAME = "MODULE_0_LAB_{0}_HINT_{1}";
            /// <summary>
            /// Ordered pairs of an optional setting and an action; a null setting disables tap
            /// advancing for that substep.
            /// </summary>
            protected List<KeyValuePair<SubstepSetting, Action>> _actions;
            private Albeza.TweenService.ITweenService _tweenService;
            /// <summary>
            /// -1 before the first NextSubstep, which raises it to 0.
            /// </summary>
            protected int _currentAction = -1;
            /// <summary>
            /// Keys are (start, end) progress pairs and values are (hint id, settings); adding the
            /// same interval twice throws.
            /// </summary>
            protected Dictionary<KeyValuePair<float, float>, KeyValuePair<int, HintSettings>> _hintDisplayedAtPlaybackInterval;
            /// <summary>
            /// Starts at -1, so the first auto-incrementing ShowHint uses index 0.
            /// </summary>
            protected int _currentHintId = -1;
            protected Albeza.TimerNode _inputTimer;
            protected int _hintOffset;

            protected Portfolio _portfolioBO;
            protected List<Security> _securities;

#region #Colors
            protected HintOptions _greenHintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintOptions.GetDefaultHintTextStyle().SetTextColor(Color.white).UseBoldFontStyle());
            protected HintOptions _yellowHintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintOptions.GetDefaultHintTextStyle().UseBoldFontStyle());
#endregion

#region #Hints  
            /// <summary>
            /// Value type: the fluent setters change the copy they run on and return it, so the
            /// result must be used, as in settings = settings.SetPosY(...).
            /// </summary>
            public struct HintSettings
            {
                public bool _autoIncrementOnShow { get; private set; }
                public bool _useRegionInHintID { get; private set; }
                public float _hintWidth;
                /// <summary>
                /// Fractions of the screen size; ShowHint multiplies x by screenWidth and y by
                /// screenHeight.
                /// </summary>
                public Vector2 _hintPosition;
                public HintOptions _hintOptions { 
                    get 
                    { 
                        if (_hintColor == HintColor.YELLOW)
                            return _yellowHintOptions;
                        return _greenHintOptions;
                    } 
                }
                private HintOptions _greenHintOptions;
                private HintOptions _yellowHintOptions;

                private HintColor _hintColor;

                private enum HintColor
                {
                    GREEN,
                    YELLOW
                }

                private static HintSettings DefaultHint()
                {
                    // Green, auto-incrementing, 1180 wide, centred horizontally at 0.24 of the
                    // screen height, with no region suffix.
                    return new HintSettings
                    {
                        _autoIncrementOnShow = true,
                        _useRegionInHintID = false,
                        _hintWidth = 1180,
                        _hintPosition = new Vector2(0.5f, 0.24f),
                        _hintColor = HintColor.GREEN,
                        _yellowHintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintOptions.GetDefaultHintTextStyle().UseBoldFontStyle()),
                        _greenHintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintOptions.GetDefaultHintTextStyle().SetTextColor(Color.white).UseBoldFontStyle())
                    };
                }

                public static HintSettings DefaultHintGreen()
                {
                    return DefaultHint();
                }

                public static HintSettings DefaultHintYellow()
                {
                    return DefaultHint().SetToYellow();
                }

                public static HintSettings DefaultHintYellowBottom()
                {
                    HintSettings hintSettings = DefaultHint().SetToYellow();
                    hintSettings = hintSettings.SetPosY(0.1f);

                    return hintSettings;
                }

                public static HintSettings DefaultHintGreenBottom()
                {
                    HintSettings hintSettings = DefaultHint();
                    hintSettings = hintSettings.SetPosY(0.1f);
                    return hintSettings;
                  
                }

                public static HintSettings DefaultHintGreenTop()
                {
                    HintSettings hintSettings = DefaultHint();
                    hintSettings = hintSettings.SetPosY(0.8f);
                    return hintSettings;
                }
                
                public static HintSettings DefaultHintYellowTop()
                {
                    HintSettings hintSettings = DefaultHint().SetToYellow();
                    hintSettings = hintSettings.SetPosY(0.8f);
                    return hintSettings;
                }
                
                public HintSettings AutoIncrementOnShow(bool p_enabled)
                {
                    _autoIncrementOnShow = p_enabled;
                    return this;
                }

                public HintSettings SetToGreen()
                {
                    _hintColor = HintColor.GREEN;
                    return this;
                }

                public HintSettings SetToYellow()
                {
                    _hintColor = HintColor.YELLOW;
                    return this;
                }

                public HintSettings SetWidth(float p_width)
                {
                    _hintWidth = p_width;
                    return this;
                }
                
                public HintSettings SetPosX(float p_x)
                {
                    _hintPosition.x = p_x;
                    return this;
                }

                public HintSettings SetPosY(float p_y)
                {
                    _hintPosition.y = p_y;
                    return this;
                }

                public HintSettings SetPos(Vector2 p_pos)
                {
                    _hintPosition = p_pos;
                    return this;
                }

                public HintSettings SetUseRegionInHint(bool p_value)
                {
                    _useRegionInHintID = p_value;
                    return this;
                }
            }

            private string GetHintKey(int p_level, int p_hintIndex, bool p_useRegion)
            {
                // For example, level 3, hint index 0 and offset 2 give "MODULE_0_LAB_3_HINT_3".
                string hintName = string.Format(HINT_BASE_NAME, p_level, p_hintIndex + _hintOffset + 1);

                // The region-suffixed key is used only when the hint manager holds it; otherwise
                // the plain key is returned.
                if (p_useRegion)
                {
                    string regionFormat = "{0}_{1}";
                    string hintKey = string.Format(regionFormat, hintName, BeltatoBackend.instance.UserManager.User.region.ToUpper());
                    if (HintManager.instance.ContainsHint(hintKey))
                    {
                        return hintKey;
                    }
                }

                return hintName;
            }

            protected void ShowHint(HintSettings p_settings)
            {
                // Incrementing before building the key makes the shown hint the next one; with
                // auto-increment off, the current id is shown again.
                if (p_settings._autoIncrementOnShow)
                {
                    _currentHintId++;
                }
                string key = GetHintKey(_level, _currentHintId, p_settings._useRegionInHintID);

                HintManager.instance.ShowNewRectangleHintAtScreenPosition(key, false, p_settings._hintWidth,
                    new Vector2(CameraManager.instance.screenWidth * p_settings._hintPosition.x, CameraManager.instance.screenHeight * p_settings._hintPosition.y), p_settings._hintOptions);
            }

            protected void AddHintAtInterval(float p_start, float p_end, HintSettings? p_settings = null)
            {
                // Each interval takes the next hint id when registered, so intervals must be added
                // in hint order.
                _currentHintId++;
                // The default settings do not auto-increment, so ShowHintForStepValue shows
                // exactly the stored id.
                _hintDisplayedAtPlaybackInterval.Add(new KeyValuePair<float, float>(p_start, p_end), new KeyValuePair<int, HintSettings>(_currentHintId, p_settings ?? HintSettings.DefaultHintGreen().AutoIncrementOnShow(false)));
            }

            protected void ShowHintForStepValue(float p_step)
            {
                // Bounds are inclusive: with intervals (0, 0.5) and (0.5, 1), progress 0.5 shows
                // both. Every non-matching interval's hint is hidden, and _currentHintId ends at
                // the last matching entry enumerated.
                foreach (KeyValuePair<float, float> key in _hintDisplayedAtPlaybackInterval.Keys.ToList())
                {
                    float start = key.Key;
                    float end = key.Value;
                    int hintId = _hintDisplayedAtPlaybackInterval[key].Key;
                    HintSettings p_settings = _hintDisplayedAtPlaybackInterval[key].Value;
                    if (p_step >= start && p_step <= end)
                    {
                        _currentHintId = hintId;
                        ShowHint(p_settings);
                    }
                    else
                    {
                        HideHint(hintId);
                    }
                }
            }

            /// <summary>
            /// Shows the hint with the given id, preserving the current hint id
            /// </summary>
            protected void ShowHintButKeepCurrentID(int p_hintID, HintSettings p_hintSettings)
            {
                // Restores _currentHintId afterwards, so later auto-incrementing hints continue
                // from where they were.
                int hintActual = _currentHintId;
                _currentHintId = p_hintID;
                ShowHint(p_hintSettings.AutoIncrementOnShow(false));
                _currentHintId = hintActual;
            }


            protected void HideAllHints()
            {
                HintManager.instance.HideAndDestroyAllHints(false, null, true);
            }

            protected void HideHint(int p_hintId)
            {
                // Uses the region lookup, which falls back to the plain key, so either variant
                // resolves to the key that was shown.
                HintManager.instance.HideTargetHint(GetHintKey(_level, p_hintId, true));
            }

            #endregion

            public ViewStrategyStep()
            {
            }

            public ViewStrategyStep(int p_hintOffest)
            {
                _hintOffset = p_hintOffest;
            }

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                // Start resets the substep list and interval table, so a restarted step begins
                // with none.
                _tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                base.Start(p_strategy, p_view);

                _view = p_view;
                _canvas = p_view.canvas;
                _actions = new List<KeyValuePair<SubstepSetting, Action>>();
                _hintDisplayedAtPlaybackInterval = new Dictionary<KeyValuePair<float, float>, KeyValuePair<int, HintSettings>>();
                AudioManager.instance.PlayBackground("momentum", true, ModeType.SIMULATE, 0);
            }

            public override void Finish()
            {
                HideAllHints();
                DisableAllInteractionsAndTimers();
            }
            #region Json Substeps Handling
            protected void AddSubStep(Action p_action)
            {
                // A one-argument call picks this overload and gets the default 0.25 s tap delay;
                // passing null explicitly to the other overload disables tap advancing.
                AddSubStep(p_action, SubstepSetting.Default);
            }

            protected void AddSubStep(Action p_action, SubstepSetting p_setting = null)
            {
                _actions.Add(new KeyValuePair<SubstepSetting, Action>(p_setting, p_action));
            }

            protected void ExecuteSubStep()
            {
                SubstepSetting setting = _actions[_currentAction].Key;
                Action action = _actions[_currentAction].Value;

                // Hints are cleared before the action runs, so the hints the action shows remain.
                HideAllHints();

                action?.Invoke();

                // Tap listening starts only after the action and only when a delay value exists; a
                // zero delay listens at once.
                if (setting != null && setting.inputDelay != null)
                {
                    ListenToViewTaps(setting.inputDelay.GetValueOrDefault());
                }
            }

            protected void ListenToViewTaps(float p_delay = 0f)
            {
                if (p_delay > 0f)
                {
                    // Subscribing after the delay means taps within it do not advance.
                    DelayActionSafe(() =>
                    {
                        _view.SubscribeOnTap(NextSubstep);
                    }, p_delay);
                }
                else
                {
                    _view.SubscribeOnTap(NextSubstep);
                }
            }

            protected void ClearViewTaps()
            {
                _view.UnSubscribeOnTap(NextSubstep);
            }

            protected virtual void NextSubstep()
            {
                // Incrementing first and then clearing taps and the timer means the previous
                // substep's tap listener and timer no longer fire.
                _currentAction++;
                ClearViewTaps();
                _inputTimer?.Cancel();
                FinishSubStep();
                // Past the last substep, OnFinishedAllSubSteps runs, which by default changes to
                // GetNextStep.
                if (_currentAction < _actions.Count)
                {
                    ExecuteSubStep();
                }
                else
                {
                    OnFinishedAllSubSteps();
                }
            }

            protected virtual void FinishSubStep()
            {
                ClearViewTaps();
                _inputTimer?.Cancel();
            }

            protected virtual void StartSubSteps(Action p_onAlphaFinished = null, float p_duration = 1f)
            {
                // Fades every cached security from alpha 0 to 1 over p_duration, then calls the
                // optional callback and NextSubstep to run the first substep. _securities must be
                // set by a subclass Start before this.
                _tweenService.StartNewTween(0, 1, p_duration, EaseType.LINEAR,
                    (p_value) =>
                    {
                        OnSafe(() =>
                        {
                            _securities.ForEach(p => p.SetAlpha(p_value));
                        });
                    },
                    () =>
                    {
                        OnSafe(() =>
                        {
                            p_onAlphaFinished?.Invoke();
                            NextSubstep();
                        });
                    },
                Albeza.TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE);
            }

            protected virtual void OnFinishedAllSubSteps()
            {
                ChangeStep(GetNextStep());
            }

            #endregion

            protected void DelayActionSafe(Action p_action, float p_delay = 2f)
            {
                Albeza.Timer.WaitSeconds(p_delay,
                () =>
                {
                    // The delayed action is routed through OnSafe.
                    OnSafe(p_action);
                });
            }

            protected void OnSafe(Action p_action)
            {
                if (this == null)
                {
                    return; //avoid unreference
                }
                p_action?.Invoke();
            }

            protected virtual StepType GetNextStep()
            {
                // Steps that do not override this move to END after their substeps.
                return StepType.END;
            }

            protected virtual void DisableAllInteractionsAndTimers()
            {
                ClearViewTaps();
                _inputTimer?.Cancel();
            }

            public override StepType GetStepType()
            {
                return StepType.NONE;
            }

            protected virtual void OpenInfoCardForBusinessObject(BusinessObject p_businessObject, bool p_editMode)
            {
            }

            protected virtual void OpenCompetePortfolioCreationInfoCard(StrategyType p_strategy)
            {
            }

            protected virtual void OpenSimulateResultsInfoCard(Portfolio p_portfolio)
            {
            }

            protected virtual void OpenIntroModuleInfoCard(Portfolio p_portfolio, bool p_isFromHUB)
            {
            }

            protected void SaveUserPortfolioPerformance()
            {
                // Takes the active portfolio from the main card data and the first composite
                // index, or null when none is present, then saves them with the TRADING time
                // period and the current level.
                PortfolioSerializedData portfolioData = _view.GetMainCardData(true).GetActivePortfolioData();
                _view.GetBackendBusinessObjectData().GetListBusinessObjectVOByType<CompositeIndexVO>(BusinessObject.BusinessObjectType.COMPOSITE_INDEX);
                List<CompositeIndexSerializedData> compositeIndexes = _view.GetMainCardData(false).GetListBusinessObjectDataForType<CompositeIndexSerializedData>(BusinessObject.BusinessObjectType.COMPOSITE_INDEX);
                CompositeIndexSerializedData compositeIndex = compositeIndexes.Count > 0 ? compositeIndexes[0] : null;
                _strategy.SaveUserPortfolioPerformance(portfolioData, compositeIndex, _view.GetTimePeriodsDictionary()[TimePeriodType.TRADING], _strategy._currentLevel);
            }
        }
    }
}
