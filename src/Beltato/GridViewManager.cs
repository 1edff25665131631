/*
 * Drives a grid screen's three filter dropdowns (sector, market cap, object type), its selection
 * buttons and its securities counter, and passes user choices on to whatever handles the stacked
 * tiles through public delegates and events. AInitialize must run first: it creates the tween
 * service, caches the CanvasGroup, rebinds listeners, builds per-strategy min/max limits and fills
 * the market-cap dropdown, while callers build the sector and type dropdowns from their own lists.
 * Show applies a strategy's limits and fades in, and Hide fades out and deactivates the object.
 * UpdateSecuritiesCount feeds counts back, which recolor the counter and decide which selection
 * buttons are clickable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;
using Beltato.Static.Popup;


namespace Beltato
{
    public class GridViewManager : MonoBehaviour
    {
        /// <summary>
        /// Queried through StackedTile_IsAllTilesActive, which yields false when this is unset; a
        /// true result can route a filter change through a confirmation popup.
        /// </summary>
        public System.Func<Boolean> onRequestStackedTileFormIsAllTilesActivated;
        /// <summary>
        /// Supplies the per-sector counts shown in the sector dropdown; 0 is used when this is
        /// unset.
        /// </summary>
        public System.Func<String, Int32> onRequestStackedTileFormGetNumberOfEquitiesBySector;
        public event System.Action onSelectAllClick;
        public event System.Action onSelectNoneClick;
        /// <summary>
        /// Raised with true when the sector dropdown starts opening and with false when it starts
        /// closing.
        /// </summary>
        public event System.Action<Boolean> onSelectDropbox;
        /// <summary>
        /// Raised the same way by both the market-cap dropdown and the type dropdown.
        /// </summary>
        public event System.Action<Boolean> onMarketDropdown;
        public event System.Action onRequestStackedTileDeactivateAllActiveTiles;
        public event System.Action onRequestStackedTileFilterBySectorAndMarketCap;
        public event System.Action onRequestStackedTileFilterByObjectType;
        public event System.Action<List<String>> onRequestStackedTileUpdateListCurrentSectors;
        public event System.Action<List<Security.MarketCapType>> onRequestStackedTileUpdateListCurrentMarketCaps;
        public event System.Action<List<String>> onRequestStackedTileUpdateListCurrentTypes;
        /// <summary>
        /// Button shown while a dropdown is open; see ActivateInputBlocker.
        /// </summary>
        [SerializeField] private Button _inputBlocker;
        [Header("Top Panel")]
        [SerializeField] private MultipleSelectionDropBox _sectorDropdown;
        [SerializeField] private MultipleSelectionDropBox _marketCapDropdown;
        [SerializeField] private MultipleSelectionDropBox _objectTypeDropdown;
        [Header("Bottom Panel")]
        [SerializeField] private Button _selectNoneButton;
        [SerializeField] private Button _selectAllButton;
        [SerializeField] private Text _securitiesCounterText;
        [SerializeField] private Text _pairsSecuritiesMaxTextWarning;
        [Header("Text Counter Colors")]
        [SerializeField] private Color _normalCounterColor;
        [SerializeField] private Color _invalidCounterColor;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// The selected and available counts are set only by UpdateSecuritiesCount; the min/max
        /// values are set only by AssignSecurityLimitForCurrentStrategy.
        /// </summary>
        private Int32 _securitiesCount;
        private Int32 _availableSecuritiesCount;
        private Int32 _minEquities;
        private Int32 _maxEquities;
        /// <summary>
        /// Holds the last value given to TryEnableSelectionButtonsInputs; a later count update can
        /// enable a selection button only while this is true.
        /// </summary>
        private Boolean _selectionButtonsInteractable;
        private StrategyType _currentStrategy = StrategyType.NONE;
        private Dictionary<StrategyType, Strategy.SecurityLimit> _dictStrategiesSecurityLimit;
        private ITweenService _showAnimationTweenService;

        /// <summary>
        /// The CanvasGroup must be cached before its alpha is set to 0. ClearAllEvents removes
        /// earlier button and dropdown-click listeners before they are added again, so a repeated
        /// AInitialize leaves one listener per button.
        /// </summary>
        public void AInitialize()
        {
            _showAnimationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            InitializeCanvasGroup();
            SetCanvasGroupAlpha(0f);
            ClearAllEvents();
            ListenEvents();
            ListenToDropdownsEvents();
            InitializeStrategiesSecurityLimits();
            InitializeMarketCapDropdown();
        }

        /// <summary>
        /// Every listed strategy needs at least 2 securities; pairs trading allows at most 12 and
        /// the others 500. StrategyType.NONE has no entry.
        /// </summary>
        private void InitializeStrategiesSecurityLimits()
        {
            _dictStrategiesSecurityLimit = new Dictionary<StrategyType, Strategy.SecurityLimit>();
            _dictStrategiesSecurityLimit.Add(StrategyType.MOMENTUM, new Strategy.SecurityLimit(2, 500));
            _dictStrategiesSecurityLimit.Add(StrategyType.PAIRS_TRADING, new Strategy.SecurityLimit(2, 12));
            _dictStrategiesSecurityLimit.Add(StrategyType.ACCRUAL, new Strategy.SecurityLimit(2, 500));
            _dictStrategiesSecurityLimit.Add(StrategyType.VALUE_INVESTING, new Strategy.SecurityLimit(2, 500));
            _dictStrategiesSecurityLimit.Add(StrategyType.AD_HOC, new Strategy.SecurityLimit(2, 500));
        }

        private void InitializeCanvasGroup()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }
        
        /// <summary>
        /// The selection handler is cleared before the rebuild and set again afterwards. Each entry
        /// pairs a sector with its equity count from the tile handler, or 0 when there is none. A
        /// repeated sector name makes Dictionary.Add throw, so the list must hold distinct names.
        /// </summary>
        public void InitializeSectorDropdown(List<String> p_listSector)
        {
            _sectorDropdown.onSelect = null;

            var inputData = new Dictionary<String, Int32>();
            for (Int32 i = 0; i < p_listSector.Count; i++)
            {
                var count = StackedTile_GetNumberOfEquitiesBySector(p_listSector[i]);
                inputData.Add(p_listSector[i], count);
            }
            _sectorDropdown.Initialize("Sector", inputData);
            ListenSectorDropdownEvents();
        }

        /// <summary>
        /// Types are given -1 as their count value; a repeated type makes Dictionary.Add throw.
        /// </summary>
        public void InitializeObjectTypeDropdown(List<String> p_listObjectType)
        {
            _objectTypeDropdown.onSelect = null;

            var inputData = new Dictionary<String, Int32>();
            foreach (var e in p_listObjectType)
            {
                inputData.Add(e, -1);
            }
            _objectTypeDropdown.Initialize("Type", inputData);
            ListenTypeDropdownEvents();
        }

        /// <summary>
        /// Labels come from the enum member names: the first character is kept and the rest is
        /// lowercased, so a name ABC becomes Abc. HandleMarketCapValueChange uppercases the label
        /// again to parse it back.
        /// </summary>
        private void InitializeMarketCapDropdown()
        {
            _marketCapDropdown.onSelect = null;
            
            var inputData = new Dictionary<String, Int32>();
            var names = Enum.GetNames(typeof(Security.MarketCapType));
            foreach (var e in names)
            {
                var firstChar = e[0];
                var remainingChars = e.TrimStart(firstChar).ToLower();

                var firstCharText = firstChar.ToString();
                inputData.Add(firstCharText + remainingChars, -1);
            }
            _marketCapDropdown.Initialize("Mkt Cap", inputData);
            ListenMarketCapDropdownEvents();
        }

        /// <summary>
        /// Also hides the input blocker and removes its click listener.
        /// </summary>
        public void CloseDropdowns()
        {
            if (_marketCapDropdown.isOpen) _marketCapDropdown.Close();
            if (_sectorDropdown.isOpen) _sectorDropdown.Close();
            if (_objectTypeDropdown.isOpen) _objectTypeDropdown.Close();
            ActivateInputBlocker(false, true);
        }

        /// <summary>
        /// Removing each handler before adding it keeps a single subscription when
        /// InitializeSectorDropdown runs again.
        /// </summary>
        private void ListenSectorDropdownEvents()
        {
            _sectorDropdown.onSelect = HandleSectorValueChange;

            _sectorDropdown.onStartOpenDropdown -= HandleOnStartOpenSectorDropdown;
            _sectorDropdown.onStartOpenDropdown += HandleOnStartOpenSectorDropdown;

            _sectorDropdown.onStartCloseDropdown -= HandleOnStartCloseSectorDropbox;
            _sectorDropdown.onStartCloseDropdown += HandleOnStartCloseSectorDropbox;
        }

        private void ListenMarketCapDropdownEvents()
        {
            _marketCapDropdown.onSelect = HandleMarketCapValueChange;

            _marketCapDropdown.onStartOpenDropdown -= HandleOnStartOpenMarketCapDropdown;
            _marketCapDropdown.onStartOpenDropdown += HandleOnStartOpenMarketCapDropdown;

            _marketCapDropdown.onStartCloseDropdown -= HandleOnStartCloseMarketCapDropdown;
            _marketCapDropdown.onStartCloseDropdown += HandleOnStartCloseMarketCapDropdown;
        }

        /// <summary>
        /// The type dropdown reuses the market-cap open and close handlers, so opening it raises
        /// onMarketDropdown rather than onSelectDropbox.
        /// </summary>
        private void ListenTypeDropdownEvents()
        {
            _objectTypeDropdown.onSelect = HandleObjectTypeValueChange;

            _objectTypeDropdown.onStartOpenDropdown -= HandleOnStartOpenMarketCapDropdown;
            _objectTypeDropdown.onStartOpenDropdown += HandleOnStartOpenMarketCapDropdown;

            _objectTypeDropdown.onStartCloseDropdown -= HandleOnStartCloseMarketCapDropdown;
            _objectTypeDropdown.onStartCloseDropdown += HandleOnStartCloseMarketCapDropdown;
        }

        /// <summary>
        /// Shows the blocker wired to close all dropdowns, then tells listeners that the sector
        /// dropdown opened.
        /// </summary>
        private void HandleOnStartOpenSectorDropdown()
        {
            ActivateInputBlocker(true, true);
                      
            this.onSelectDropbox?.Invoke(true);
        }

        private void HandleOnStartCloseSectorDropbox()
        {
            ActivateInputBlocker(false, true);
            
            this.onSelectDropbox?.Invoke(false);
        }

        private void HandleOnStartOpenMarketCapDropdown()
        {
            ActivateInputBlocker(true, true);
            
            this.onMarketDropdown?.Invoke(true);
        }

        private void HandleOnStartCloseMarketCapDropdown()
        {
            ActivateInputBlocker(false, true);
            
            this.onMarketDropdown?.Invoke(false);
        }
        
        /// <summary>
        /// Grid inputs stay off until the fade-in ends and then take the value of p_gridInputs.
        /// AssignSecurityLimitForCurrentStrategy runs before UpdateUI so the counter uses this
        /// strategy's limits; a strategy without an entry in the limits table makes it throw.
        /// </summary>
        public void Show(StrategyType p_currentStrategy, Boolean p_gridInputs)
        {
            _currentStrategy = p_currentStrategy;

            EnableGridViewInputs(false);
            ActivateGridViewManager(true);
            AssignSecurityLimitForCurrentStrategy();
            UpdateUI();
            StackedTile_FilterByObjectType();

            StartShowGridViewManagerAnimation(() =>
            {
                EnableGridViewInputs(p_gridInputs);
            });
        }

        /// <summary>
        /// Affects only the market-cap and sector dropdowns; open ones are closed before they are
        /// made non-interactive.
        /// </summary>
        public void EnableDropdowns(Boolean p_enabled)
        {
            if (p_enabled == false)
            {
                if (_marketCapDropdown.isOpen == true) _marketCapDropdown.Close();
                if (_sectorDropdown.isOpen == true) _sectorDropdown.Close();
            }

            _marketCapDropdown.SetInteractable(p_enabled);
            _sectorDropdown.SetInteractable(p_enabled);
        }

        /// <summary>
        /// Inputs are disabled and dropdowns closed at once, but the object is deactivated only
        /// after the fade-out finishes.
        /// </summary>
        public void Hide()
        {
            _currentStrategy = StrategyType.NONE;

            EnableGridViewInputs(false);
            CloseDropdowns();

            StartHideGridViewManagerAnimation(() =>
            {
                ActivateGridViewManager(false);
            });
        }

        /// <summary>
        /// The tween starts from the current alpha, so a show started during a hide continues from
        /// the present fade level and still takes 0.5. Show and hide share one tween service.
        /// </summary>
        private void StartShowGridViewManagerAnimation(System.Action p_callbackFinish)
        {
            var currentAlpha = _canvasGroup.alpha;
            _showAnimationTweenService.StartNewTween(currentAlpha, 1f, 0.5f, EaseType.LINEAR, p_alpha =>
            {
                _canvasGroup.alpha = p_alpha;
            }, p_callbackFinish, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        private void StartHideGridViewManagerAnimation(System.Action p_callbackFinish)
        {
            var currentAlpha = _canvasGroup.alpha;
            _showAnimationTweenService.StartNewTween(currentAlpha, 0f, 0.5f, EaseType.LINEAR, p_alpha =>
            {
                _canvasGroup.alpha = p_alpha;
            }, p_callbackFinish, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        private void ActivateGridViewManager(Boolean p_value)
        {
            gameObject.SetActive(p_value);
        }

        /// <summary>
        /// With p_withEvents false only visibility changes and earlier listeners remain. With true,
        /// old listeners are removed first: a visible blocker then gets one listener that closes
        /// all three dropdowns, and a hidden blocker is left with none.
        /// </summary>
        public void ActivateInputBlocker(Boolean p_value, Boolean p_withEvents = false)
        {
            _inputBlocker.gameObject.SetActive(p_value);

            if (p_withEvents)
            {
                _inputBlocker.onClick.RemoveAllListeners();

                if (p_value)
                {
                    _inputBlocker.onClick.AddListener(() =>
                    {
                        _sectorDropdown.Close();
                        _marketCapDropdown.Close();
                        _objectTypeDropdown.Close();
                    });
                }
            }
        }

        public void EnableGridViewInputs(Boolean p_value)
        {
            _canvasGroup.interactable = p_value;

            TryEnableSelectionButtonsInputs(p_value);
        }

        /// <summary>
        /// The flag is stored first so later count updates honour it; false disables both buttons
        /// at once.
        /// </summary>
        public void TryEnableSelectionButtonsInputs(Boolean p_isInteractable)
        {
            _selectionButtonsInteractable = p_isInteractable;

            if (_selectionButtonsInteractable == false)
            {
                _selectAllButton.interactable = false;
                _selectNoneButton.interactable = false;
                return;
            }

            UpdateSelectionButtonsInteractableState();
        }

        /// <summary>
        /// Select None is clickable only when something is selected. Select All is off when more
        /// securities are available than the strategy's maximum, for example 600 available against
        /// a limit of 500, or 13 against pairs trading's 12.
        /// </summary>
        private void UpdateSelectionButtonsInteractableState()
        {
            if (_securitiesCount == 0) _selectNoneButton.interactable = false;
            else _selectNoneButton.interactable = _selectionButtonsInteractable;

            if (_availableSecuritiesCount > _maxEquities)
            {
                _selectAllButton.interactable = false;
                return;
            }

            _selectAllButton.interactable = _selectionButtonsInteractable;
        }

        private void SetCanvasGroupAlpha(Single p_alpha)
        {
            _canvasGroup.alpha = p_alpha;
        }

        /// <summary>
        /// Unlike AssignSecurityLimitForCurrentStrategy this never throws: unknown strategies,
        /// including NONE, get limits of 0 and 0.
        /// </summary>
        public Strategy.SecurityLimit GetSecurityLimitForStrategy(StrategyType p_strategyType)
        {
            var hasValue = _dictStrategiesSecurityLimit.ContainsKey(p_strategyType);
            if (hasValue) return _dictStrategiesSecurityLimit[p_strategyType];
            return new Strategy.SecurityLimit(0, 0);
        }

        public void AssignSecurityLimitForCurrentStrategy()
        {
            // The dictionary indexer throws KeyNotFoundException when _currentStrategy has no
            // entry, such as NONE.
            var securityLimit = _dictStrategiesSecurityLimit[_currentStrategy];
            _minEquities = securityLimit.MinActivated;
            _maxEquities = securityLimit.MaxActivated;
        }

        /// <summary>
        /// Button states are refreshed before the text, and both read the values stored here.
        /// </summary>
        public void UpdateSecuritiesCount(Int32 p_securitiesCount, Int32 p_availableSecurityCount)
        {
            _securitiesCount = p_securitiesCount;
            _availableSecuritiesCount = p_availableSecurityCount;
            UpdateSelectionButtonsInteractableState();
            UpdateUI();
        }

        /// <summary>
        /// With a maximum of -1 only the selected count is shown and the warning text is left
        /// unchanged. For pairs trading (2 to 12) with 13 of 40 selected, the text reads "13 of 40
        /// securities selected", the warning reads "(max 12 for pairs trading)", and both take the
        /// invalid color because 13 &gt; 12. With 1 selected, the warning stays normal but the
        /// counter is invalid because 1 &lt; 2.
        /// </summary>
        private void UpdateUI()
        {
            if (_maxEquities != -1)
            {
                _securitiesCounterText.text = _securitiesCount + " of " + _availableSecuritiesCount + " securities selected";

                if (_currentStrategy == StrategyType.PAIRS_TRADING) _pairsSecuritiesMaxTextWarning.text = ("(max " + _maxEquities + " for pairs trading)");
                else _pairsSecuritiesMaxTextWarning.text = "";
            }
            else
            {
                _securitiesCounterText.text = _securitiesCount + " securities selected";
            }

            if (_securitiesCount > _maxEquities) _pairsSecuritiesMaxTextWarning.color = _invalidCounterColor;
            else _pairsSecuritiesMaxTextWarning.color = _normalCounterColor;

            if (_securitiesCount >= _minEquities && _securitiesCount <= _maxEquities) _securitiesCounterText.color = _normalCounterColor;
            else _securitiesCounterText.color = _invalidCounterColor;
        }

        /// <summary>
        /// Each click of the dropdown's button toggles it open or closed and shows or hides the
        /// blocker to match.
        /// </summary>
        public void HandleMarketCapDropdownPointerClick()
        {
            if (_marketCapDropdown.isOpen == false)
            {
                _marketCapDropdown.Open();
                ActivateInputBlocker(true, true);
            }
            else
            {
                _marketCapDropdown.Close();
                ActivateInputBlocker(false, true);
            }
        }

        public void HandleObjectTypeDropdownPointerClick()
        {
            if (_objectTypeDropdown.isOpen == false)
            {
                _objectTypeDropdown.Open();
                ActivateInputBlocker(true, true);
            }
            else
            {
                _objectTypeDropdown.Close();
                ActivateInputBlocker(false, true);
            }
        }

        public void HandleSectorDropdownPointerClick()
        {
            if (_sectorDropdown.isOpen == false)
            {
                _sectorDropdown.Open();
                ActivateInputBlocker(true, true);
            }
            else
            {
                _sectorDropdown.Close();
                ActivateInputBlocker(false, true);
            }
        }

        /// <summary>
        /// These helpers forward to the tile delegates and events; when none is set they do nothing
        /// or return false or 0.
        /// </summary>
        private Boolean StackedTile_IsAllTilesActive()
        {
            if (this.onRequestStackedTileFormIsAllTilesActivated != null)
            {
                return this.onRequestStackedTileFormIsAllTilesActivated();
            }

            return false;
        }

        private Int32 StackedTile_GetNumberOfEquitiesBySector(String p_sector)
        {
            if (this.onRequestStackedTileFormGetNumberOfEquitiesBySector != null)
            {
                return this.onRequestStackedTileFormGetNumberOfEquitiesBySector(p_sector);
            }

            return 0;
        }

        private void StackedTile_DeactivateAllActiveTiles()
        {
            if (this.onRequestStackedTileDeactivateAllActiveTiles != null)
            {
                this.onRequestStackedTileDeactivateAllActiveTiles();
            }
        }

        private void StackedTile_FilterBySectorAndMarketCap()
        {
            if (this.onRequestStackedTileFilterBySectorAndMarketCap != null)
            {
                this.onRequestStackedTileFilterBySectorAndMarketCap();
            }
        }

        private void StackedTile_FilterByObjectType()
        {
            this.onRequestStackedTileFilterByObjectType?.Invoke();
        }

        private void StackedTile_UpdateListCurrentSectors(List<String> p_listUpdatedCurrentSectors)
        {
            if (this.onRequestStackedTileUpdateListCurrentSectors != null)
            {
                this.onRequestStackedTileUpdateListCurrentSectors(p_listUpdatedCurrentSectors);
            }
        }

        private void StackedTile_UpdateListCurrentMarketCaps(List<Security.MarketCapType> p_listUpdatedMarketCaps)
        {
            if (this.onRequestStackedTileUpdateListCurrentMarketCaps != null)
            {
                this.onRequestStackedTileUpdateListCurrentMarketCaps(p_listUpdatedMarketCaps);
            }
        }
        
        private void StackedTile_UpdateListCurrentTypes(List<String> p_listUpdatedCurrentTypes)
        {
            this.onRequestStackedTileUpdateListCurrentTypes?.Invoke(p_listUpdatedCurrentTypes);
        }

        private void HandleSelectNoneClick()
        {
            if (this.onSelectNoneClick != null)
            {
                this.onSelectNoneClick();
            }
        }
        
        private void HandleSelectAllClick()
        {
            if (this.onSelectAllClick != null)
            {
                this.onSelectAllClick();
            }
        }
        
        /// <summary>
        /// The new sectors are applied and filtered at once unless every tile is active and
        /// p_lastValueWasEmpty is true. In that case AskPopup is shown with the update callback in
        /// its options and a second callback that first deactivates all active tiles and then
        /// applies the sectors and filter.
        /// </summary>
        private void HandleSectorValueChange(List<String> p_values, Boolean p_lastValueWasEmpty)
        {
            var isAllTilesActive = StackedTile_IsAllTilesActive();

            Action __updateListCurrentSectorsCallback = () =>
            {
                StackedTile_UpdateListCurrentSectors(p_values);
                StackedTile_FilterBySectorAndMarketCap();
            };

            if (isAllTilesActive)
            {
                if (p_lastValueWasEmpty == true)
                {
                    AskPopup.Instance.Show(new AskPopupOpenOptions(AskType.GRIDVIEW_DROPDOWN_FILTER_LOCKED, __updateListCurrentSectorsCallback),
                                                                   () =>
                                                                   {
                                                                       StackedTile_DeactivateAllActiveTiles();

                                                                       __updateListCurrentSectorsCallback();
                                                                   });
                }
                else __updateListCurrentSectorsCallback();
            }
            else __updateListCurrentSectorsCallback();
        }

        /// <summary>
        /// Follows the same flow as the sector handler, but stores the chosen types and filters by
        /// object type.
        /// </summary>
        private void HandleObjectTypeValueChange(List<String> p_values, Boolean p_lastValueWasEmpty)
        {
            var isAllTilesActive = StackedTile_IsAllTilesActive();

            System.Action __updateListCurrentSectorsCallback = () =>
                                                                {
                                                                    StackedTile_UpdateListCurrentTypes(p_values);
                                                                    StackedTile_FilterByObjectType();
                                                                };

            if (isAllTilesActive)
            {
                if (p_lastValueWasEmpty == true)
                {
                    AskPopup.Instance.Show(new AskPopupOpenOptions(AskType.GRIDVIEW_DROPDOWN_FILTER_LOCKED, __updateListCurrentSectorsCallback),
                                                                   () =>
                                                                   {
                                                                       StackedTile_DeactivateAllActiveTiles();

                                                                       __updateListCurrentSectorsCallback();
                                                                   });
                }
                else __updateListCurrentSectorsCallback();
            }
            else __updateListCurrentSectorsCallback();
        }

        /// <summary>
        /// Labels are turned back into enum values by uppercasing them, so "Abc" parses as ABC. A
        /// label with no matching member makes Enum.Parse throw before any filter runs. The popup's
        /// second callback updates the market caps, deactivates all active tiles and then filters,
        /// in that order.
        /// </summary>
        private void HandleMarketCapValueChange(List<String> p_values, Boolean p_lastValueWasEmpty)
        {
            var isAllTilesActive = StackedTile_IsAllTilesActive();
            var __marketCapValues = new List<Security.MarketCapType>();

            for (Int32 i = 0; i < p_values.Count; i++)
            {
                Security.MarketCapType marketCap = (Security.MarketCapType) Enum.Parse(typeof(Security.MarketCapType), p_values[i].ToUpper());
                __marketCapValues.Add(marketCap);
            }

            Action __updateListCurrentMarketCapCallback = () =>
            {
                StackedTile_UpdateListCurrentMarketCaps(__marketCapValues);
                StackedTile_FilterBySectorAndMarketCap();
            };

            if (isAllTilesActive)
            {
                if (p_lastValueWasEmpty == true)
                {
                    AskPopup.Instance.Show(new AskPopupOpenOptions(AskType.GRIDVIEW_DROPDOWN_FILTER_LOCKED, __updateListCurrentMarketCapCallback),
                                                                   () =>
                                                                   {
                                                                       StackedTile_UpdateListCurrentMarketCaps(__marketCapValues);
                                                                       StackedTile_DeactivateAllActiveTiles();
                                                                       StackedTile_FilterBySectorAndMarketCap();
                                                                   });
                }
                else __updateListCurrentMarketCapCallback();
            }
            else __updateListCurrentMarketCapCallback();
        }

        /// <summary>
        /// Only the select-all and select-none events are reset; the other events and the two
        /// request delegates keep their subscribers.
        /// </summary>
        public void ClearAllEvents()
        {
            onSelectAllClick = null;
            onSelectNoneClick = null;
            StopListenToButtonsEvents();
            StopListenToDropdownsEvents();
        }

        private void ListenEvents()
        {
            _selectNoneButton.onClick.AddListener(HandleSelectNoneClick);
            _selectAllButton.onClick.AddListener(HandleSelectAllClick);
        }

        /// <summary>
        /// Each dropdown object must carry a Button, because the result of
        /// GetComponent&lt;Button&gt;() is used without a check.
        /// </summary>
        private void ListenToDropdownsEvents()
        {
            _sectorDropdown.gameObject.GetComponent<Button>().onClick.AddListener(HandleSectorDropdownPointerClick);
            _marketCapDropdown.gameObject.GetComponent<Button>().onClick.AddListener(HandleMarketCapDropdownPointerClick);
            _objectTypeDropdown.gameObject.GetComponent<Button>().onClick.AddListener(HandleObjectTypeDropdownPointerClick);
        }

        private void StopListenToButtonsEvents()
        {
            _selectNoneButton.onClick.RemoveAllListeners();
            _selectAllButton.onClick.RemoveAllListeners();
        }

        private void StopListenToDropdownsEvents()
        {
            _sectorDropdown.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            _marketCapDropdown.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            _objectTypeDropdown.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        }
    }
}
