/*
 * A Unity canvas screen that owns the front-view UI widgets: the playback button, portfolio and
 * security toggles, competition HUD manager, period slide bar, time period HUD, and several popups
 * and panels. ListenEvents subscribes to each widget and re-raises its callbacks through this
 * class's own actions and events, so outside code listens only here. Most public methods forward
 * calls directly to one widget. ChangeFrontViewCanvasState records a state and shows or hides
 * groups of widgets for it, and AUpdate uses that recorded state to choose which child to tick.
 * AInitialize creates the tween service that Show and Hide later use for fading the canvas alpha.
 */
using System;
using System.Collections.Generic;
using Beltato;
using static Beltato.BusinessObject;
using Beltato.Optimization.Render;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;

public class FrontViewCanvas : CanvasScreen
{
	/// <summary>
	/// Pairs a sprite with a playback action so SetPlaybackButtonImageForAction can look up the
	/// sprite by action.
	/// </summary>
	[Serializable]
	public class ButtonImageByAction
	{
		public Sprite buttonSprite;

		public ButtonActionType actionType;
	}

	public enum ButtonActionType
	{
		PLAY,
		PAUSE
	}

	public enum FrontViewCanvasStateType
	{
		NONE,
		DISABLED,
		COMPETITION_HUD,
		UNLOCK_STRATEGY,
		PORTFOLIO_NAME
	}

	public enum PlaybackButtonState
	{
		ENABLED,
		DISABLED,
		IDLE
	}

	public Action onCompeteStrategyPurchasePopupHide;

	public Action<List<BusinessObjectType>, bool> onClickActivateBusinessObjectToggle;

	public event Action<StrategyType> onCompeteStrategyPurchased;

	public event Action onPlaybackButtonClick;

	public event Action<float, TimePeriodType> onPeriodSliderStartDragging;

	public event Action<float, TimePeriodType> onPeriodSliderValueChangeDragging;

	public event Action<float, TimePeriodType> onPeriodSliderStopDragging;

	public event Action<float, TimePeriodType> onPeriodSliderChange;

	public Action<string> onCompeteLevelButtonClick;

	public Action<CompetitionHUDManager.TimeRangeType> onCompetitionTimeRangeTypeChanged;

	public Action<bool> onCompetitionHudManagerEnableDropdownList;

	public event Action onClickUnlockStrategyContinueButton;

	private Action onSwitchFormButtonClick;

	[Header("Playback Button")]
	[SerializeField]
	private Button _buttonPlayback;

	[SerializeField]
	private List<ButtonImageByAction> _listImageForAction;

	[Header("UI Buttons")]
	[SerializeField]
	private BusinessObjectToggle _toggleActivatePortfolio;

	[SerializeField]
	private BusinessObjectToggle _toggleActivateSecurity;

	[Header("HUDs / Popups")]
	[SerializeField]
	private CompetePurchaseStrategyPopup _competePurchaseStrategyPopup;

	[SerializeField]
	private CompetitionHUD _competitionHUD;

	[SerializeField]
	private CompetitionHUDManager _competitionHUDManager;

	[SerializeField]
	private PeriodSlideBar _periodSlideBar;

	[SerializeField]
	private TimePeriodHUD _timePeriodHUD;

	[SerializeField]
	private Image _dimBackground;

	[SerializeField]
	private SandboxCheckPopup _sandboxCheckPopup;

	[Header("Unlock Strategy Panel")]
	[SerializeField]
	private UnlockStrategyPanel _unlockStrategyPanel;

	[Header("Sandbox Tooltip")]
	public SandboxTooltipContentProvider sandboxTooltipContentProvider;

	/// <summary>
	/// Set only by ChangeFrontViewCanvasState; AUpdate reads it to decide which child gets ticked.
	/// </summary>
	private FrontViewCanvasStateType _currentStateType;

	/// <summary>
	/// Drives the canvas group alpha fades in Show and Hide; it stays null until AInitialize runs,
	/// so those calls need initialization first.
	/// </summary>
	private ITweenService _alphaCanvasTweenService;

	public override void AInitialize(params object[] p_args)
	{
		_alphaCanvasTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
		base.AInitialize();
		// The competition HUD is the only widget checked for null here and in EnableCompetitionHUD
		// and DisableCompetitionHUD; the other serialized references are used without a check.
		if (_competitionHUD != null)
		{
			_competitionHUD.gameObject.SetActive(false);
		}
		_competitionHUDManager.Initialize();
		_competePurchaseStrategyPopup.gameObject.SetActive(false);
		_competePurchaseStrategyPopup.AInitialize();
		_toggleActivatePortfolio.AInitialize();
		_toggleActivateSecurity.AInitialize();
		_buttonPlayback.gameObject.SetActive(true);
		SetDoneButtonVisibility(false, 0f);
		_timePeriodHUD.AInitialize();
		_unlockStrategyPanel.AInitialize();
	}

	protected override void ListenEvents()
	{
		base.ListenEvents();
		// RemoveAllListeners clears listeners added from script, so repeated calls leave the
		// button with a single handler that plays the click sound and then raises
		// onPlaybackButtonClick.
		_buttonPlayback.onClick.RemoveAllListeners();
		_buttonPlayback.onClick.AddListener(delegate
		{
			AudioManager.instance.PlayButton();
			this.onPlaybackButtonClick?.Invoke();
		});
		_competePurchaseStrategyPopup.onSubscriptionFinished += delegate(StrategyType p_strategyType)
		{
			this.onCompeteStrategyPurchased?.Invoke(p_strategyType);
		};
		// Undoes what ShowCompetePurchaseStrategyPopup turns off, bringing back the time period
		// HUD and slider input when the popup closes.
		_competePurchaseStrategyPopup.onHide += delegate
		{
			SetTimePeriodHUDVisibility(p_isEnabled: true);
			EnablePeriodSliderInputs(p_value: true);
		};
		// Plain assignment replaces any earlier handler on each toggle; both toggles feed the same
		// handler, so listeners tell them apart by the type list they receive.
		_toggleActivatePortfolio.onClickActivateBusinessObjectToggle = HandleClickOnActivateBusinessObjectToggle;
		_toggleActivateSecurity.onClickActivateBusinessObjectToggle = HandleClickOnActivateBusinessObjectToggle;
		_competitionHUDManager.onLevelButtonClick += delegate(string p_portfolioId)
		{
			if (onCompeteLevelButtonClick != null)
			{
				onCompeteLevelButtonClick(p_portfolioId);
			}
		};
		_competitionHUDManager.onRequestUpdateTimeRangeText = delegate(string p_value)
		{
			_timePeriodHUD.UpdateTimeRangeText(p_value);
		};
		// Maps popup animation progress to dim strength capped at 0.7; for example, progress 0.5
		// gives alpha 0.35.
		_sandboxCheckPopup.animationPercentage += delegate(float p_value)
		{
			SetDimBackgroundAlpha(p_value * 0.7f);
		};
		_competitionHUDManager.onTimePeriodRangeChanged += delegate(CompetitionHUDManager.TimeRangeType p_timeRangeType)
		{
			this.onCompetitionTimeRangeTypeChanged?.Invoke(p_timeRangeType);
		};
		_competitionHUDManager.onEnableDropdownList = delegate(bool p_isDropdownOpen)
		{
			this.onCompetitionHudManagerEnableDropdownList?.Invoke(p_isDropdownOpen);
		};
		_periodSlideBar.onPeriodSliderStartDragging += delegate(float p_value, TimePeriodType p_timePeriodType)
		{
			this.onPeriodSliderStartDragging?.Invoke(p_value, p_timePeriodType);
		};
		_periodSlideBar.onPeriodSliderValueChangeDragging += delegate(float p_value, TimePeriodType p_timePeriodType)
		{
			this.onPeriodSliderValueChangeDragging?.Invoke(p_value, p_timePeriodType);
		};
		_periodSlideBar.onPeriodSliderChange += delegate(float p_value, TimePeriodType p_timePeriodType)
		{
			this.onPeriodSliderChange?.Invoke(p_value, p_timePeriodType);
		};
		_periodSlideBar.onPeriodSliderStopDragging += delegate(float p_value, TimePeriodType p_timePeriodType)
		{
			this.onPeriodSliderStopDragging?.Invoke(p_value, p_timePeriodType);
		};
		_unlockStrategyPanel.onContinueClick += delegate
		{
			this.onClickUnlockStrategyContinueButton?.Invoke();
		};
	}

	/// <summary>
	/// Adapter that re-raises a toggle click through the public onClickActivateBusinessObjectToggle
	/// action.
	/// </summary>
	private void HandleClickOnActivateBusinessObjectToggle(List<BusinessObjectType> p_listBusinessObjectType, bool p_toggle)
	{
		onClickActivateBusinessObjectToggle?.Invoke(p_listBusinessObjectType, p_toggle);
	}

	public override void Show(params object[] p_args)
	{
		_timePeriodHUD.Activate();
		base.gameObject.SetActive(value: true);
		// Fading from the current alpha lets a canvas that is partly faded out continue to 1
		// without jumping.
		float alpha = _canvasGroup.alpha;
		_alphaCanvasTweenService.StartNewTween(alpha, 1f, 1f, EaseType.CUBIC_OUT, delegate(float p_value)
		{
			_canvasGroup.alpha = p_value;
		});
		// Inception text is updated only when at least two arguments arrive as an int step and an
		// AnalysisFrequencyType; otherwise it stays unchanged. It is forced to show unless the
		// current strategy is PORTFOLIO_VIEWER.
		if (p_args != null && p_args.Length > 1 && p_args[0] is int && p_args[1] is AnalysisFrequencyType)
		{
			_competitionHUDManager.ShowPortfolioInceptionText((int)p_args[0], (AnalysisFrequencyType)p_args[1], BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy != StrategyType.PORTFOLIO_VIEWER);
		}
	}

	public override void Hide(bool p_animated = true, Action p_callbackFinish = null)
	{
		// Cancelling first keeps a running Show fade from writing alpha while the fade-out runs.
		_alphaCanvasTweenService.CancelTween();
		if (p_animated)
		{
			// The fade always starts at 1, not the current alpha, and lasts 0.2 compared with 1 in
			// Show; the object is deactivated and the callback runs only when the tween completes.
			_alphaCanvasTweenService.StartNewTween(1f, 0f, 0.2f, EaseType.CUBIC_OUT, delegate(float p_alpha)
			{
				_canvasGroup.alpha = p_alpha;
			}, delegate
			{
				base.gameObject.SetActive(value: false);
				p_callbackFinish?.Invoke();
			});
		}
		else
		{
			// The immediate path does the same work synchronously, so the callback runs before
			// Hide returns.
			_canvasGroup.alpha = 0f;
			base.gameObject.SetActive(value: false);
			p_callbackFinish?.Invoke();
		}
	}

	public void ShowCompetitionHUDPortfolioInceptionText(int p_currentStep, AnalysisFrequencyType p_analysisFrequencyType, bool p_forceShow)
	{
		_competitionHUDManager.ShowPortfolioInceptionText(p_currentStep, p_analysisFrequencyType, p_forceShow);
	}

	/// <summary>
	/// This method only runs when a caller invokes it each frame. Only the COMPETITION_HUD and
	/// UNLOCK_STRATEGY states tick a child; the other states do nothing.
	/// </summary>
	public void AUpdate()
	{
		switch (_currentStateType)
		{
		case FrontViewCanvasStateType.COMPETITION_HUD:
			_competitionHUDManager.AUpdate();
			break;
		case FrontViewCanvasStateType.UNLOCK_STRATEGY:
			_unlockStrategyPanel.AUpdate();
			break;
		}
	}

	public void ChangePlaybackButtonState(PlaybackButtonState p_state)
	{
		switch (p_state)
		{
		// IDLE is the button at rest, usable as when ENABLED.
		case PlaybackButtonState.IDLE:
		case PlaybackButtonState.ENABLED:
			_buttonPlayback.interactable = true;
			break;
		case PlaybackButtonState.DISABLED:
			_buttonPlayback.interactable = false;
			break;
		}
	}

	public void SetPlaybackButtonVisibility(bool p_isEnabled)
	{
		_buttonPlayback.gameObject.SetActive(p_isEnabled);
	}

	public void SetPlaybackButtonImageForAction(ButtonActionType p_buttonActionType)
	{
		// Needs an entry for the requested action, because Find returns null when none matches and
		// reading buttonSprite would then throw; with duplicate entries the first one wins.
		_buttonPlayback.GetComponent<Image>().sprite = _listImageForAction.Find((ButtonImageByAction x) => x.actionType == p_buttonActionType).buttonSprite;
	}

	public RectTransform GetPlaybackButtonRectTransform()
	{
		return _buttonPlayback.GetComponent<RectTransform>();
	}

	public void UpdateDateTimeText(string p_value)
	{
		_timePeriodHUD.UpdateDateTimeText(p_value);
	}

	public void ShowCompetePurchaseStrategyPopup(StrategyType p_strategyType, CompeteFeatureProduct p_competeFeature)
	{
		// Hides the time HUD and locks the slider while the popup is up; the onHide handler from
		// ListenEvents restores both.
		SetTimePeriodHUDVisibility(p_isEnabled: false);
		EnablePeriodSliderInputs(p_value: false);
		_competePurchaseStrategyPopup.ShowPopup(p_strategyType, p_competeFeature);
		// Removing before adding keeps the external hide handler attached once, even when the
		// popup is shown repeatedly.
		_competePurchaseStrategyPopup.onHide -= onCompeteStrategyPurchasePopupHide;
		_competePurchaseStrategyPopup.onHide += onCompeteStrategyPurchasePopupHide;
	}

	private void EnableCompetitionHUD(float p_daysRemaining, float p_totalDaysForCompetition, int p_playerCount)
	{
		// Forces the canvas fully opaque even when no competition HUD is assigned.
		_canvasGroup.alpha = 1f;
		if (_competitionHUD != null)
		{
			_competitionHUD.SetCompetitionBarInformation(p_daysRemaining, p_totalDaysForCompetition, p_playerCount);
			_competitionHUD.gameObject.SetActive(value: true);
		}
	}

	public void SetCompetitionHUDNewPortfolioPeriodDates(DateTime p_newPeriodStartDate, DateTime p_newPeriodEndDate)
	{
		_competitionHUDManager.SetCompetitionHUDNewPortfolioPeriodDates(p_newPeriodStartDate, p_newPeriodEndDate);
	}

	public void SetCompetitionHUDDate(DateTime p_currentDate)
	{
		_competitionHUDManager.SetCurrentDate(p_currentDate);
	}

	private void DisableCompetitionHUD()
	{
		if (_competitionHUD != null)
		{
			_competitionHUD.gameObject.SetActive(value: false);
		}
	}

	public void UpdatePortfolioInceptionCurrentStep(int p_currentStep)
	{
		_competitionHUDManager.UpdatePortfolioInceptionCurrentStep(p_currentStep);
	}

	public void SetAnalysisFrequencyType(AnalysisFrequencyType p_analysisFrequencyType)
	{
		_competitionHUDManager.SetAnalysisFrequencyType(p_analysisFrequencyType);
	}

	public void EnablePortfolioHierarchyInputs(bool p_interactable)
	{
		_competitionHUDManager.EnablePortfolioHierarchyInputs(p_interactable);
	}

	public void SetPeriodDropdownAvailableOptions(CompetitionHUDManager.TimeRangeType p_minorTimeRange, bool p_addPortfolioInception)
	{
		_competitionHUDManager.SetPeriodDropdownAvailableOptions(p_minorTimeRange, p_addPortfolioInception);
	}

	public void SetPeriodDropdownSelectedTimeRange(CompetitionHUDManager.TimeRangeType p_currentTimeRange)
	{
		_competitionHUDManager.SetPeriodDropdownSelectedTimeRange(p_currentTimeRange);
	}

	public void AddLevelAtLeftToCompetition(string p_levelName, string p_portfolioId, bool p_isCurrentLevel)
	{
		_competitionHUDManager.AddLevelAtLeft(p_levelName, p_portfolioId, p_isCurrentLevel);
	}

	public void AddLevelToCompetitionRightToLeft(string p_levelName, string p_portfolioId, bool p_isCurrentLevel)
	{
		_competitionHUDManager.AddLevelRightToLeft(p_levelName, p_portfolioId, p_isCurrentLevel);
	}

	public void ClearLevelInCompetition()
	{
		_competitionHUDManager.ClearLevel();
	}

	public void SetLevelInCompetition(string p_portfolioId)
	{
		_competitionHUDManager.SetLevel(p_portfolioId);
	}

	public string GetLevelPortfolioIdFromCompetition()
	{
		return _competitionHUDManager.GetLevelPortfolioId();
	}

	public CompetitionHUDManager.TimeRangeType GetCompetitionTimeRangeType()
	{
		return _competitionHUDManager.GetTimeRangeType();
	}

	public void SetCompetitionPeriodDropdownInteractable(bool p_isInteractable = true)
	{
		_competitionHUDManager.SetPeriodDropdownInteractable(p_isInteractable);
	}

	public RectTransform GetSubLevel1RectTransform()
	{
		return _competitionHUDManager.GetSubLevel1RectTransform();
	}

	public void ShowTargetPeriodSliderType(TimePeriodType p_timePeriodType, bool p_activateInputs)
	{
		_periodSlideBar.ShowTargetPeriodSliderBar(p_timePeriodType, p_activateInputs);
	}

	public void ResetPeriodSliderData()
	{
		_periodSlideBar.ResetSliderData();
	}

	public void SetTargetPeriodState(TimePeriodType p_timePeriodType, PeriodData.PeriodStateType p_state)
	{
		_periodSlideBar.SetPeriodState(p_timePeriodType, p_state);
	}

	public void HidePeriodSlider()
	{
		_periodSlideBar.Hide();
	}

	public void SetPeriodSlideBarVisibility(bool p_visible)
	{
		if (p_visible)
		{
			_periodSlideBar.Activate();
		}
		else
		{
			_periodSlideBar.Deactivate();
		}
	}

	public RectTransform GetHandRectTransform()
	{
		return _periodSlideBar.GetHandle();
	}

	public void CalculatePeriodSliderBarValues(Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriod)
	{
		// Passes this canvas's own RectTransform so the slide bar can compute its values relative
		// to it.
		_periodSlideBar.CalculatePeriodSliderBarValues(p_dictTimePeriod, GetComponent<RectTransform>());
	}

	public void SetPeriodSliderValue(float p_value)
	{
		_periodSlideBar.SetSliderValue(p_value);
	}

	/// <summary>
	/// Returns whatever the slide bar reports for the input change.
	/// </summary>
	public bool EnablePeriodSliderInputs(bool p_value)
	{
		return _periodSlideBar.EnablePeriodSliderInputs(p_value);
	}

	public void ChangeCurrentPeriodSliderTimePeriod(TimePeriodType p_timePeriodType)
	{
		_periodSlideBar.ChangeCurrentPeriodSliderTimePeriod(p_timePeriodType);
	}

	private void HandleClickActivateBusinessObjectToggle(BusinessObjectType p_bussinessObject, bool p_toggle)
	{
	}

	public FrontViewCanvasStateType GetCurrentFrontViewCanvasStateType()
	{
		return _currentStateType;
	}

	/// <summary>
	/// The state is stored before the switch, so AUpdate sees it at once. PORTFOLIO_NAME is
	/// recorded without any UI change. COMPETITION_HUD needs three DateTime arguments in the order
	/// current, start, end, and UNLOCK_STRATEGY needs a StrategyType; fewer arguments or other
	/// types throw when indexed or unboxed.
	/// </summary>
	public void ChangeFrontViewCanvasState(FrontViewCanvasStateType p_stateType, params object[] p_args)
	{
		_currentStateType = p_stateType;
		switch (p_stateType)
		{
		case FrontViewCanvasStateType.NONE:
			NoneState();
			break;
		case FrontViewCanvasStateType.DISABLED:
			DisabledState();
			break;
		case FrontViewCanvasStateType.COMPETITION_HUD:
			ActivateCompetitionHUDState((DateTime)p_args[0], (DateTime)p_args[1], (DateTime)p_args[2]);
			break;
		case FrontViewCanvasStateType.UNLOCK_STRATEGY:
			ActivateUnlockStrategyPanel((StrategyType)p_args[0]);
			break;
		}
	}

	/// <summary>
	/// Mirrors DisabledState with every flag reversed: toggles active, time HUD shown and playback
	/// button visible, while both states hide the competition HUD.
	/// </summary>
	private void NoneState()
	{
		ActivateToggleButtons(p_activated: true);
		_timePeriodHUD.Activate();
		DeactivateCompetitionHUDState();
		_buttonPlayback.gameObject.SetActive(true);
	}

	private void DisabledState()
	{
		ActivateToggleButtons(p_activated: false);
		_timePeriodHUD.Deactivate();
		DeactivateCompetitionHUDState();
		_buttonPlayback.gameObject.SetActive(false);
	}

	/// <summary>
	/// Leaves the playback button's visibility as it was, unlike the other states.
	/// </summary>
	private void ActivateCompetitionHUDState(DateTime p_currentDate, DateTime p_startDate, DateTime p_endDate)
	{
		ActivateToggleButtons(p_activated: true);
		_timePeriodHUD.Activate();
		_competitionHUDManager.Show(p_currentDate, p_startDate, p_endDate);
	}

	private void DeactivateCompetitionHUDState()
	{
		_competitionHUDManager.Hide();
	}

	public void ActivateToggleButtons(bool p_activated)
	{
		// Both toggles are activated with the backend's current mode, so they follow whatever mode
		// is active when this is called.
		_toggleActivatePortfolio.Activate(BeltatoBackend.instance.CurrentMode, p_activated);
		_toggleActivateSecurity.Activate(BeltatoBackend.instance.CurrentMode, p_activated);
	}

	public bool EnablePortfolioToggleButtonInput(bool p_enabled)
	{
		return _toggleActivatePortfolio.EnableInputs(p_enabled);
	}

	public bool EnableSecurityToggleButtonInput(bool p_enabled)
	{
		return _toggleActivateSecurity.EnableInputs(p_enabled);
	}

	public void SetPortfolioToggleState(bool p_toggle, bool p_useCallback = true)
	{
		_toggleActivatePortfolio.SetToggleState(p_toggle, p_useCallback);
	}

	public void SetSecurityToggleState(bool p_toggle, bool p_useCallback = true)
	{
		_toggleActivateSecurity.SetToggleState(p_toggle, p_useCallback);
	}

	public void ShowSandboxCheckPopup(Action p_callbackFinish)
	{
		_sandboxCheckPopup.ShowPopup(p_callbackFinish);
	}

	public void HideSandboxCheckPopup(bool p_immediate = true, Action p_callbackFinish = null)
	{
		_sandboxCheckPopup.HidePopup(p_immediate, p_callbackFinish);
	}

	/// <summary>
	/// Clears the usual HUD first, in the same way as DisabledState, so the unlock panel shows
	/// without competing widgets.
	/// </summary>
	private void ActivateUnlockStrategyPanel(StrategyType p_strategyType)
	{
		DeactivateCompetitionHUDState();
		_toggleActivatePortfolio.Activate(BeltatoBackend.instance.CurrentMode, false);
		_toggleActivateSecurity.Activate(BeltatoBackend.instance.CurrentMode, false);
		_buttonPlayback.gameObject.SetActive(false);
		_timePeriodHUD.Deactivate();
		_unlockStrategyPanel.Show(p_strategyType);
	}

	/// <summary>
	/// Does not change the recorded state, so AUpdate keeps ticking the panel until
	/// ChangeFrontViewCanvasState moves to another state.
	/// </summary>
	public void DeactivateUnlockStrategyPanel(Action p_callbackFinish = null)
	{
		_unlockStrategyPanel.Hide(p_callbackFinish);
	}

	public void SetTimePeriodHUDVisibility(bool p_isEnabled)
	{
		if (p_isEnabled)
		{
			_timePeriodHUD.Activate();
		}
		else
		{
			_timePeriodHUD.Deactivate();
		}
	}

	public void SetDateTimeTextVisibility(bool p_value)
	{
		_timePeriodHUD.SetDateTimeTextVisibility(p_value);
	}

	public void SetDateRangeHUDVisibility(bool p_isEnabled)
	{
		_timePeriodHUD.SetTimePickerHUD(p_isEnabled);
	}

	/// <summary>
	/// Only turns the dim image on or off; its strength is set separately through
	/// SetDimBackgroundAlpha.
	/// </summary>
	public void EnableDimBackground(bool p_value)
	{
		_dimBackground.gameObject.SetActive(p_value);
	}

	public void SetDimBackgroundAlpha(float p_alpha)
	{
		Color backgroundColorByMode = BeltatoBackgroundColors.GetBackgroundColorByMode(BeltatoBackend.instance.CurrentMode);
		// RGB is premultiplied by alpha; for example, a mode colour of (1, 0.5, 0) at alpha 0.7
		// becomes (0.7, 0.35, 0, 0.7).
		_dimBackground.color = new Color(backgroundColorByMode.r * p_alpha, backgroundColorByMode.g * p_alpha, backgroundColorByMode.b * p_alpha, p_alpha);
	}
}
