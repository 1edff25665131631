/*
 * Drives a HUD that shows a row of portfolio levels and a period dropdown, and hands the
 * elapsed-time caption and user choices to listeners through its delegates and events. Initialize
 * must run first: it hooks the dropdown, fills its labels and creates the table of active levels
 * that the Add methods and SetLevel need. Level slots come from a fixed inspector list; the Add
 * methods fill them from either end and index them by portfolio id, while SetLevel trims the slots
 * after a chosen one. Dropdown positions map to TimeRangeType through _listAvailableTimeRanges,
 * and each caption is rebuilt by UpdatePortfolioInceptionText from the shared dates, step and
 * frequency.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato {
	public class CompetitionHUDManager : MonoBehaviour {
		/// <summary>
		/// Labels are indexed by TimeRangeType value, so PeriodDropdownOptions[(int)ONE_YEAR] is "1
		/// year" and [(int)FIVE_YEARS] is "5 years"; reordering either side breaks the lookups in
		/// SetPeriodDropdownAvailableOptions.
		/// </summary>
		private static readonly string[] PeriodDropdownOptions = new string[] { "portfolio inception", "5 years", "1 year", "6 months", "3 months", "1 month" };

		/// <summary>
		/// The numeric values double as label indices and as loop bounds; from ONE_YEAR (2) to
		/// ONE_MONTH (5) the ranges run from longest to shortest.
		/// </summary>
		public enum TimeRangeType {
			NONE = -1,
			PORTFOLIO_INCEPTION = 0,
			ONE_YEAR = 2,
			SIX_MONTHS = 3,
			THREE_MONTHS = 4,
			ONE_MONTH = 5,
			FIVE_YEARS = 1,
			// Older names of the range from the portfolio's inception.
			INCEPTION = PORTFOLIO_INCEPTION,
			MAX = PORTFOLIO_INCEPTION
		}

		/// <summary>
		/// Receives the finished caption from UpdatePortfolioInceptionText; while it is null the
		/// text is built and dropped.
		/// </summary>
		public Action<string> onRequestUpdateTimeRangeText = null;
		public event Action<string> onLevelButtonClick;
		/// <summary>
		/// Relays the open or closed state reported by the dropdown's UnityDropdownFixer, as wired
		/// in ListenEvents.
		/// </summary>
		public Action<bool> onEnableDropdownList = null;
		public event Action<TimeRangeType> onTimePeriodRangeChanged;

		[SerializeField] Dropdown _periodDropdown = null;
		[SerializeField] UnityDropdownFixer _periodDropdownFixer = null;
		[SerializeField] Image _periodDropdownArrow = null;

		[Header("Sub Levels")]
		[SerializeField] List<PortfolioSubLevel> _listSubLevels = null;
		[SerializeField] Button _debugSubLevelButton = null;

		/// <summary>
		/// Step count shown in the caption outside COMPETE mode.
		/// </summary>
		int _currentStep = 0;

		AnalysisFrequencyType _analysisFrequencyType = AnalysisFrequencyType.DAILY;
		TimeRangeType _timeRangeType = TimeRangeType.PORTFOLIO_INCEPTION;

		DateTime _periodStartDate;
		DateTime _periodEndDate;
		DateTime _currentDate;

		/// <summary>
		/// Active levels by portfolio id, holding the same PortfolioSubLevel objects as
		/// _listSubLevels but only those currently shown; null until Initialize.
		/// </summary>
		Dictionary<string,PortfolioSubLevel> _dictActiveSubLevels;

		string _currentLevelId = string.Empty;
		
		/// <summary>
		/// Maps each dropdown position to its TimeRangeType; null until options are set or
		/// ShowPortfolioInceptionText forces the inception range.
		/// </summary>
		List<TimeRangeType> _listAvailableTimeRanges = null;

		/// <summary>
		/// False only while SetPeriodDropDownValueByCode writes the value, so changes made by code
		/// update _timeRangeType without raising onTimePeriodRangeChanged.
		/// </summary>
		bool _isPeriodDropdownGesture = true;
		/// <summary>
		/// The listener is added before the value is set to 0, but _listAvailableTimeRanges is
		/// still null so the handler returns at once; the dictionary must exist before any level is
		/// added.
		/// </summary>
		public void Initialize() {
			ActivateComepetitionHudManager(false);
			ListenEvents();
			SetPeriodDropDownValueByCode(0);
			InitializePeriodDropdown();
			InitializeDictionaryPortfolioSubLevels();
		}

		void InitializeDictionaryPortfolioSubLevels() {
			_dictActiveSubLevels = new Dictionary<string, PortfolioSubLevel>();

			foreach (PortfolioSubLevel _subLevel in _listSubLevels) {
				_subLevel.Initialize();
			}
		}

		void InitializePeriodDropdown() {
			_periodDropdown.ClearOptions();
			_periodDropdown.AddOptions(new List<string>(PeriodDropdownOptions));
			_periodDropdownFixer.Initialize();
		}

		void ListenEvents() {
			Debug.LogWarning("When using Unity 2018, update dropdown fake logic");
			// The lambda reads onEnableDropdownList when it fires, so a handler assigned after
			// Initialize is still reached.
			_periodDropdown.GetComponent<UnityDropdownFixer>().onEnableDropdownList = (p_isDropdownOpen) => {
				if (onEnableDropdownList != null) {
					onEnableDropdownList(p_isDropdownOpen);
				}
			};
			_periodDropdown.onValueChanged.AddListener(HandlePeriodDropdownValueChanged);
		}

		public void AUpdate() {
			_periodDropdownFixer.AUpdate();
		}

		/// <summary>
		/// Dates are stored before the caption is rebuilt because UpdatePortfolioInceptionText
		/// reads them.
		/// </summary>
		public void Show(DateTime p_cardDate, DateTime p_startDate, DateTime p_endDate) {
			_currentDate = p_cardDate;
			_periodStartDate = p_startDate;
			_periodEndDate = p_endDate;

			UpdatePortfolioInceptionText();
			ActivateComepetitionHudManager(true);
		}

		public void Hide() {
			ActivateComepetitionHudManager(false);
		}

		void ActivateComepetitionHudManager(bool p_value) {
			gameObject.SetActive(p_value);
		}

		public void SetAnalysisFrequencyType(AnalysisFrequencyType p_value) {
			_analysisFrequencyType = p_value;
		}

		/// <summary>
		/// Keeps the chosen level and removes each slot after it, walking down from index Count-1;
		/// with four active levels in slots 0 to 3 and p_portfolioId in slot 1, slots 3 then 2 are
		/// removed and deactivated. An id that is not active makes the lookup throw
		/// KeyNotFoundException.
		/// </summary>
		public void SetLevel(string p_portfolioId) {
			PortfolioSubLevel _subLevel = _dictActiveSubLevels[p_portfolioId];
			int _indexCurrentLevel = _listSubLevels.IndexOf(_subLevel);
			int _totalLevel = _dictActiveSubLevels.Count - 1;

			for (int i = _totalLevel; i > _indexCurrentLevel; --i) {
				_dictActiveSubLevels.Remove(_listSubLevels[i].GetPortfolioId());
				_listSubLevels[i].Deactivate();
			}
		}

		public void SetCompetitionHUDNewPortfolioPeriodDates(DateTime p_newPeriodStartDate, DateTime p_newPeriodEndDate) {
			_periodStartDate = p_newPeriodStartDate;
			_periodEndDate = p_newPeriodEndDate;
		}

		public void SetCurrentDate(DateTime p_dateTime) {
			_currentDate = p_dateTime;
		}

		public void UpdatePortfolioInceptionCurrentStep(int p_value) {
			_currentStep = p_value;
			UpdatePortfolioInceptionText();
		}

		public void EnablePortfolioHierarchyInputs(bool p_isInteractable) {
			foreach (PortfolioSubLevel _subLevel in _listSubLevels) {
				_subLevel.SetInteractable(p_isInteractable);
			}
		}

		/// <summary>
		/// The arrow is dimmed to half alpha while the dropdown is disabled.
		/// </summary>
		public void SetPeriodDropdownInteractable(bool p_isInteractable) {
			_periodDropdown.interactable = p_isInteractable;
			Color newArrowAlpha = _periodDropdownArrow.color;

			if (p_isInteractable == true) {
				newArrowAlpha.a = 1;
			}
			else {
				newArrowAlpha.a = 0.5f;
			}

			_periodDropdownArrow.color = newArrowAlpha;
		}

		public void SetPeriodDropdownActive(bool p_isActive) {
			_periodDropdown.gameObject.SetActive(p_isActive);
		}

		/// <summary>
		/// Rebuilds the options as an optional "portfolio inception" entry followed by ranges from
		/// p_minorTimeRange up to ONE_YEAR; for THREE_MONTHS with inception the entries are
		/// inception, 3 months, 6 months, 1 year, stored as [0,4,3,2]. FIVE_YEARS is never added by
		/// the loop, and a p_minorTimeRange below ONE_YEAR adds no ranges.
		/// </summary>
		public void SetPeriodDropdownAvailableOptions(TimeRangeType p_minorTimeRange, bool p_addPortfolioInception) {
			TimeRangeType currentTimeRange = TimeRangeType.NONE;

			// The previous selection is read as an enum before the list is replaced, so it can be
			// found again at its new position.
			if (_listAvailableTimeRanges != null && _listAvailableTimeRanges.Count > _periodDropdown.value) {
				currentTimeRange = _listAvailableTimeRanges[_periodDropdown.value];
			}

			List<string> options = new List<string>();
			_listAvailableTimeRanges = new List<TimeRangeType>();

			if (p_addPortfolioInception) {
				options.Add(PeriodDropdownOptions[(int)TimeRangeType.PORTFOLIO_INCEPTION]);
				_listAvailableTimeRanges.Add(TimeRangeType.PORTFOLIO_INCEPTION);
			}

			for (int i = (int)p_minorTimeRange; i >= (int)TimeRangeType.ONE_YEAR; i--) {
				options.Add(PeriodDropdownOptions[i]);
				_listAvailableTimeRanges.Add((TimeRangeType)i);
			}

			_periodDropdown.ClearOptions();
			_periodDropdown.AddOptions(options);

			// With no earlier selection the first entry is chosen, and the caption and dropdown
			// visibility stay as they were.
			if (currentTimeRange == TimeRangeType.NONE) {
				SetPeriodDropDownValueByCode(0);
			}
			else {
				SetPeriodDropDownValueByCode(_listAvailableTimeRanges.IndexOf(currentTimeRange));

				// With a single option there is nothing to choose, so the dropdown is hidden.
				if (_listAvailableTimeRanges.Count > 1) {
					ShowPortfolioInceptionText(_currentStep, _analysisFrequencyType, false);
					SetPeriodDropdownActive(true);
				}
				else {
					SetPeriodDropdownActive(false);
				}
			}
		}

		public void SetPeriodDropdownSelectedTimeRange(TimeRangeType p_currentTimeRange) {
			SetPeriodDropDownValueByCode(_listAvailableTimeRanges.IndexOf(p_currentTimeRange));
			// RefreshShownValue updates the dropdown's caption label to the new selection.
			_periodDropdown.RefreshShownValue();

			if (_listAvailableTimeRanges.Count > 1) {
				ShowPortfolioInceptionText(_currentStep, _analysisFrequencyType, false);
				SetPeriodDropdownActive(true);
			}
			else {
				ShowPortfolioInceptionText(_currentStep, _analysisFrequencyType, true);
				SetPeriodDropdownActive(false);
			}
		}

		/// <summary>
		/// Stores the step and frequency, then rebuilds the caption; with p_forceShow the inception
		/// entry is selected, and a one-entry list is created first when none exists so the
		/// position lookup has something to search.
		/// </summary>
		public void ShowPortfolioInceptionText(int p_currentStep, AnalysisFrequencyType p_analysisFrequencyType, bool p_forceShow) {
			_analysisFrequencyType = p_analysisFrequencyType;
			_currentStep = p_currentStep;

			if (p_forceShow == true) {
				if (_listAvailableTimeRanges == null) {
					_listAvailableTimeRanges = new List<TimeRangeType>();
					_listAvailableTimeRanges.Add(TimeRangeType.PORTFOLIO_INCEPTION);
				}
				SetPeriodDropDownValueByCode(_listAvailableTimeRanges.IndexOf(TimeRangeType.PORTFOLIO_INCEPTION));
			}

			UpdatePortfolioInceptionText();
		}

		/// <summary>
		/// Setting value raises onValueChanged synchronously when it changes, so the flag is
		/// cleared around the write to mark the change as coming from code.
		/// </summary>
		void SetPeriodDropDownValueByCode(int p_value) {
			_isPeriodDropdownGesture = false;
			_periodDropdown.value = p_value;
			_isPeriodDropdownGesture = true;
		}

		/// <summary>
		/// Builds "N unit": in COMPETE mode N is the whole days from _periodStartDate to
		/// _currentDate, divided by 7, 30, 90 or 365 for weekly, monthly, quarterly or yearly;
		/// otherwise N is _currentStep. Example: COMPETE, WEEKLY, 20 days gives 20/7 = 2 and "2
		/// weeks".
		/// </summary>
		void UpdatePortfolioInceptionText() {
			string currentStep = string.Empty;
			string timeFormat = string.Empty;
			int currentStepInDays = BeltatoBackend.instance.CurrentMode == ModeType.COMPETE ? (_currentDate - _periodStartDate).Days : _currentStep;

			switch (_analysisFrequencyType) {
				case AnalysisFrequencyType.DAILY:
					timeFormat = "day";
                    break;
				case AnalysisFrequencyType.WEEKLY:
					if (BeltatoBackend.instance.CurrentMode == ModeType.COMPETE) {
						currentStepInDays = currentStepInDays / 7;
					}
					timeFormat = "week";
					break;
				case AnalysisFrequencyType.MONTHLY:
					if (BeltatoBackend.instance.CurrentMode == ModeType.COMPETE) {
						currentStepInDays = currentStepInDays / 30;
					}
					timeFormat = "month";
					break;
				case AnalysisFrequencyType.QUARTERLY:
					if (BeltatoBackend.instance.CurrentMode == ModeType.COMPETE) {
						currentStepInDays = currentStepInDays / 90;
					}
					timeFormat = "quarter";
					break;
				case AnalysisFrequencyType.YEARLY:
					if (BeltatoBackend.instance.CurrentMode == ModeType.COMPETE) {
						currentStepInDays = currentStepInDays / 365;
					}
					timeFormat = "year";
					break;
			}

			// Only counts above 1 get the "s", so 0 and 1 stay singular.
			timeFormat += currentStepInDays > 1 ? "s" : string.Empty; //Pluralize

			if (_timeRangeType == TimeRangeType.PORTFOLIO_INCEPTION) {
				currentStep = currentStepInDays.ToString();
			}
			else {
				// At the end of a non-inception period the selected dropdown label, such as "6
				// months", replaces the number, and the next check leaves it without a unit.
				currentStep = _currentDate == _periodEndDate ? _periodDropdown.options[_periodDropdown.value].text : currentStepInDays.ToString();
			}

			if (_timeRangeType == TimeRangeType.PORTFOLIO_INCEPTION || _currentDate != _periodEndDate) {
				currentStep = currentStep + " " + timeFormat;
			}

			if (onRequestUpdateTimeRangeText != null) {			
				onRequestUpdateTimeRangeText(currentStep);
			}
		}

		public string GetLevelPortfolioId()
		{
			return _currentLevelId;
		}

		public AnalysisFrequencyType GetAnalysisFrequencyType()
		{
			return _analysisFrequencyType;
		}

		public TimeRangeType GetTimeRangeType()
		{
			return _timeRangeType;
		}

		/// <summary>
		/// Always fills slot 0, however many slots are active; an id already active is ignored.
		/// </summary>
		public void AddLevelAtLeft(string p_levelName, string p_portfolioId, bool p_isCurrentLevel) {
			if (_dictActiveSubLevels.ContainsKey (p_portfolioId)) {
				return;
			}

			AddLevel(p_levelName, p_portfolioId, 0, p_isCurrentLevel);
		}

		/// <summary>
		/// The slot index equals the active count, so levels fill from the left and a full list
		/// ignores the call.
		/// </summary>
		public void AddLevelLeftToRight(string p_levelName, string p_portfolioId, bool p_isCurrentLevel) {
			if (_dictActiveSubLevels.ContainsKey(p_portfolioId)) {
				return;
			}

			int index = _dictActiveSubLevels.Count;
			if (index >= _listSubLevels.Count) {
				return;
			}

			AddLevel(p_levelName, p_portfolioId, index, p_isCurrentLevel);		
		}

		/// <summary>
		/// Fills from the right: with four slots and one active level the new level goes into slot
		/// 2.
		/// </summary>
		public void AddLevelRightToLeft(string p_levelName, string p_portfolioId, bool p_isCurrentLevel) {
			if (_dictActiveSubLevels.ContainsKey(p_portfolioId)) {
				return;
			}

			int index = _listSubLevels.Count - 1 - _dictActiveSubLevels.Count;
			if (index < 0) {
				return;
			}

			AddLevel(p_levelName, p_portfolioId, index, p_isCurrentLevel);
		}

		/// <summary>
		/// Deactivates every slot, empties the active table and clears the current level, so clicks
		/// on any id are forwarded afterwards.
		/// </summary>
		public void ClearLevel() {
			for (int i = 0; i < _listSubLevels.Count; i++) {
				_dictActiveSubLevels = new Dictionary<string, PortfolioSubLevel>();
				_listSubLevels[i].Deactivate();
			}

			_currentLevelId = string.Empty;
		}

		/// <summary>
		/// Activates the slot, routes its clicks here and registers it under p_portfolioId;
		/// p_isCurrentLevel marks it as the level whose clicks are ignored.
		/// </summary>
		void AddLevel(string p_levelName, string p_portfolioId, int p_currentIndex, bool p_isCurrentLevel) {
			_listSubLevels[p_currentIndex].Activate(p_levelName, p_portfolioId);
			// The handler is removed before being added, so a reused slot keeps a single handler.
			_listSubLevels[p_currentIndex].onButtonClick -= HandleSubLevelButtonClick;
			_listSubLevels[p_currentIndex].onButtonClick += HandleSubLevelButtonClick;
			_dictActiveSubLevels.Add(p_portfolioId, _listSubLevels[p_currentIndex]);

			if (p_isCurrentLevel == true) {
				_currentLevelId = p_portfolioId;
			}
		}

		void HandleSubLevelButtonClick(string p_id) {
			// A click on the current level raises nothing.
			if (onLevelButtonClick != null && p_id != _currentLevelId) {
				onLevelButtonClick(p_id);
			}
		}

		/// <summary>
		/// Translates the dropdown position into a TimeRangeType; before the list exists the change
		/// is ignored.
		/// </summary>
		void HandlePeriodDropdownValueChanged(int p_value) {
			if (_listAvailableTimeRanges == null) {
				return;
			}
			
			_timeRangeType = _listAvailableTimeRanges[p_value];
			
			if (_isPeriodDropdownGesture == true && onTimePeriodRangeChanged != null) {
				onTimePeriodRangeChanged(_timeRangeType);
			}
		}

		public RectTransform GetSubLevel1RectTransform() {
			return _listSubLevels[0].GetComponent<RectTransform>();
		}
	}
}
