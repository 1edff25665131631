/*
 * Connects a GridViewManager to the rest of the program. Grid events are re-raised through this
 * class's own events, and callers reach the grid through pass-through methods. It also owns a
 * switch-form button, whose click closes the grid dropdowns and then runs a callback set by the
 * caller, and a lab experiment title text. Initialize must run first: it hides the button, hides
 * and initializes the grid, and subscribes to the grid's events. Showing or hiding the grid also
 * records the state on the current game's strategy, except in ACTIVITY and NONE modes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato {
	public class GenericCanvas : MonoBehaviour {
		#region Events
		public event Action onShowGridDisplay;
		public event Action onHideGridDisplay;
		public event Action onGridViewSelectAll;
		public event Action onGridViewSelectNone;

		public event Action onRequestStackedTileDeactivateAllActiveTiles;
		public event Action onRequestStackedTileFilterBySectorAndMarketCap;
		public event Action onRequestStackedTileFilterByObjectType;
		/// <summary>
		/// Delegates that return a value rather than events; when one is unassigned, the handlers
		/// below answer false or 0.
		/// </summary>
		public Func<bool> onRequestStackedTileFormIsAllTilesActivated;
		public Func<string, int> onRequestStackedTileFormGetNumberOfEquitiesBySector;
		public event Action<List<Security.MarketCapType>> onRequestStackedTileUpdateListCurrentMarketCaps;
		public event Action<List<string>> onRequestStackedTileUpdateListCurrentSectors;
		public event Action<List<string>> onRequestStackedTileUpdateListCurrentTypes;
		public event Action<bool> onGridViewSelectDropdown;
		#endregion
		#region Actions
		/// <summary>
		/// Holds one callback at a time; SetSwitchFormButtonCallback replaces it.
		/// </summary>
		private Action onSwitchFormButtonClick;
		#endregion
		#region Serialized Variables
		[Header("Popups")]
		[SerializeField]
		private GridViewManager _gridDisplay;

		[Header("UI Buttons")]
		[SerializeField]
		private Button _buttonSwitchForm;

		[Header("Lab Experiment Title")]
		[SerializeField]
		private Text _textLabExperimentTitle;

		[Header("Portfolio Creation")]
		public Image portfolioCreationExitImage;
		public Image portfolioCreationExitBackgroundImage;
		public Image portfolioCreationConfirmImage;
		public Image portfolioCreationConfirmBackgroundImage;
		public Image portfolioCreationOuterGlow;
		public FeedbackAnimator feedbackAnimatorReporting;
		#endregion

		public void Initialize() {
			InitializeSwitchFormButton();
			InitializeGridDisplay();
			InitializeLabExperimentTitle();
		}

		#region Switch Form Button
		private void InitializeSwitchFormButton() {
			// The button starts hidden until ActivateSwitchFormButton(true) is called.
			_buttonSwitchForm.gameObject?.SetActive(false);
			ListenSwitchFormButtonEvents();
		}

		private void ListenSwitchFormButtonEvents() {
			// Clearing first keeps repeated Initialize calls from adding the handler twice.
			_buttonSwitchForm.onClick.RemoveAllListeners();
			_buttonSwitchForm.onClick.AddListener(HandleSwitchFormButtonClick);
		}

		/// <summary>
		/// Replaces any earlier callback instead of adding to it; the wrapper closes the grid
		/// dropdowns even when p_callback is null.
		/// </summary>
		public void SetSwitchFormButtonCallback(Action p_callback) {
			onSwitchFormButtonClick = null;
			onSwitchFormButtonClick = () => {
				_gridDisplay.CloseDropdowns();
				p_callback?.Invoke();
			};
		}

		public void EnableSwitchFormButtonInputs(bool p_isInteractable = true) {
			_buttonSwitchForm.interactable = p_isInteractable;
		}

		public void ActivateSwitchFormButton(bool p_isActivated) {
			_buttonSwitchForm.gameObject.SetActive(p_isActivated);
		}

		/// <summary>
		/// The click listener goes through this field, so the callback can change after the
		/// listener is registered.
		/// </summary>
		private void HandleSwitchFormButtonClick() {
			onSwitchFormButtonClick?.Invoke();
		}

		public bool GetSwitchFormInteractable() {
			return _buttonSwitchForm.interactable;
		}

		public RectTransform GetSwitchFormButtonRectTramsform() {
			return _buttonSwitchForm.GetComponent<RectTransform>();
		}
		#endregion

		#region Grid Display
		private void InitializeGridDisplay() {
			// The grid is deactivated before its AInitialize runs, so it starts hidden.
			_gridDisplay.gameObject.SetActive(false);
			_gridDisplay.AInitialize();
			ListenGridDisplayEvents();
		}

		private void ListenGridDisplayEvents() {
			// Each lambda reads the outer event when the grid fires, so ClearGridDisplayEvents can
			// drop outside subscribers without touching these grid subscriptions; they are added
			// with +=, so Initialize should run only once.
			_gridDisplay.onSelectAllClick += () => onGridViewSelectAll?.Invoke();
			_gridDisplay.onSelectNoneClick += () => onGridViewSelectNone?.Invoke();
			_gridDisplay.onRequestStackedTileFormIsAllTilesActivated += HandleOnRequestStackedTileFormIsAllTilesActivated;
			_gridDisplay.onRequestStackedTileFormGetNumberOfEquitiesBySector += HandleOnRequestStackedTileGetNumberOfEquitiesBySector;
			_gridDisplay.onRequestStackedTileDeactivateAllActiveTiles += () => onRequestStackedTileDeactivateAllActiveTiles?.Invoke();
			_gridDisplay.onRequestStackedTileFilterBySectorAndMarketCap += () => onRequestStackedTileFilterBySectorAndMarketCap?.Invoke();
			_gridDisplay.onRequestStackedTileFilterByObjectType += () => onRequestStackedTileFilterByObjectType?.Invoke();
			_gridDisplay.onRequestStackedTileUpdateListCurrentMarketCaps += (List<Security.MarketCapType> p_listCurrentMarketCaps) => onRequestStackedTileUpdateListCurrentMarketCaps?.Invoke(p_listCurrentMarketCaps);
			_gridDisplay.onRequestStackedTileUpdateListCurrentSectors += (List<string> p_listCurrentSectors) => onRequestStackedTileUpdateListCurrentSectors?.Invoke(p_listCurrentSectors);
			_gridDisplay.onRequestStackedTileUpdateListCurrentTypes += (List<string> p_listCurrentTypes) => onRequestStackedTileUpdateListCurrentTypes?.Invoke(p_listCurrentTypes);
			_gridDisplay.onSelectDropbox += (bool p_value) => { onGridViewSelectDropdown?.Invoke(p_value); };
		}

		private bool HandleOnRequestStackedTileFormIsAllTilesActivated() {
			// Short-circuits to false when nothing is assigned.
			return onRequestStackedTileFormIsAllTilesActivated != null && onRequestStackedTileFormIsAllTilesActivated();
		}

		private int HandleOnRequestStackedTileGetNumberOfEquitiesBySector(string p_sector) {
			// Returns 0 when no handler is assigned; with several handlers chained, only the last
			// one's return value comes back.
			if (onRequestStackedTileFormGetNumberOfEquitiesBySector != null) return onRequestStackedTileFormGetNumberOfEquitiesBySector(p_sector);
			return 0;
		}

		public void GridDisplaySetUpObjectTypes(List<string> p_listTypes) {
			_gridDisplay.InitializeObjectTypeDropdown(p_listTypes);
		}

		public void GridDisplaySetUpSectorsDropdown(List<string> p_sectorList) {
			_gridDisplay.InitializeSectorDropdown(p_sectorList);
		}

		public void GridDisplayUpdateSecuritiesCount(int p_securityCount, int p_avaliableSecurityCount) {
			_gridDisplay.UpdateSecuritiesCount(p_securityCount, p_avaliableSecurityCount);
		}

		public void EnableGridDisplayInputs(bool p_isInteractable) {
			_gridDisplay.EnableGridViewInputs(p_isInteractable);
		}

		public void EnableGridDisplaySelectionButtons(bool p_isInteractable) {
			_gridDisplay.TryEnableSelectionButtonsInputs(p_isInteractable);
		}

		public void ShowGridDisplay(StrategyType p_strategyType, bool p_gridInputs = true) {
			// Like HideGridDisplay, the flag is set only outside ACTIVITY and NONE modes.
			if (BeltatoBackend.instance.CurrentMode != ModeType.ACTIVITY && BeltatoBackend.instance.CurrentMode != ModeType.NONE) BeltatoBackend.instance.CurrentGame.Strategy.showingGridDisplay = true;
			// Listeners are notified before the grid's Show runs; p_gridInputs is passed to the
			// grid unchanged.
			onShowGridDisplay?.Invoke();
			_gridDisplay.Show(p_strategyType, p_gridInputs);
		}

		public void GridDisplayEnableDropdowns(bool p_enabled) {
			_gridDisplay.EnableDropdowns(p_enabled);
		}

		public void ActivateInputBlocker(bool p_value, bool p_withEvents = false) {
			_gridDisplay.ActivateInputBlocker(p_value, p_withEvents);
		}

		public void HideGridDisplay() {
			// Same mode check as ShowGridDisplay, so CurrentGame.Strategy is read only outside
			// ACTIVITY and NONE modes.
			if (BeltatoBackend.instance.CurrentMode != ModeType.ACTIVITY && BeltatoBackend.instance.CurrentMode != ModeType.NONE) BeltatoBackend.instance.CurrentGame.Strategy.showingGridDisplay = false;
			onHideGridDisplay?.Invoke();
			_gridDisplay.Hide();
		}

		/// <summary>
		/// Drops the outer subscribers of the forwarded grid events and both delegates;
		/// onShowGridDisplay and onHideGridDisplay keep their subscribers.
		/// </summary>
		public void ClearGridDisplayEvents() {
			onGridViewSelectNone = null;
			onGridViewSelectAll = null;
			onGridViewSelectDropdown = null;
			onRequestStackedTileDeactivateAllActiveTiles = null;
			onRequestStackedTileFilterBySectorAndMarketCap = null;
			onRequestStackedTileUpdateListCurrentMarketCaps = null;
			onRequestStackedTileUpdateListCurrentSectors = null;
			onRequestStackedTileUpdateListCurrentTypes = null;
			onRequestStackedTileFilterByObjectType = null;
			onRequestStackedTileFormIsAllTilesActivated = null;
			onRequestStackedTileFormGetNumberOfEquitiesBySector = null;
		}

		public Strategy.SecurityLimit GetSecurityLimitForStrategy(StrategyType p_strategyType) {
			return _gridDisplay.GetSecurityLimitForStrategy(p_strategyType);
		}
		#endregion
		#region Lab Experiment Title
		private void InitializeLabExperimentTitle() {
			HideLabExperimentTitle();
		}

		public void ShowLabExperimentTitle(string p_title) {
			// Visibility is controlled by enabling the Text component, not by activating its
			// GameObject.
			_textLabExperimentTitle.enabled = true;
			_textLabExperimentTitle.text = p_title;
		}

		public void HideLabExperimentTitle() {
			// Only hiding checks for a missing reference; ShowLabExperimentTitle expects the text
			// to be assigned.
			if (_textLabExperimentTitle != null) {
				_textLabExperimentTitle.enabled = false;
			}
		}
		#endregion
	}
}
