/*
 * Drives a scrollable table of contents for four menu tabs (LEARN, SIMULATE, ACTIVITY, COMPETE).
 * It builds a tree of element data for each tab, caches it by tab, and spawns pooled row objects
 * for the visible part of that tree. Reload runs the data step first and then Populate. ReloadData
 * draws on the user's TOC entries or on the Compete portfolio caches, and Populate despawns every
 * row and spawns new ones in tree order. Row clicks come back through TOC_OnClick, which folds
 * Learn headers, raises onProductPurchase for locked items, or forwards the click through
 * onClickTOCElement. Init must run before any reload, because it creates the per-tab cache that
 * ReloadData indexes.
 */
using Beltato.Static;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    /// <summary>
    /// Keeps rows in two forms: the cached data trees per tab and the flat list of spawned row
    /// objects. Folding and repopulating edit both, and the flat list's count drives the scroll
    /// content height.
    /// </summary>
    public class MenuTOCState : BaseMenuBodyState
    {
        #region Variables

        /// <summary>
        /// A public delegate field rather than an event, so outside code assigns it directly.
        /// TOC_OnClick raises it with the original sender and arguments, and only for the cases
        /// that method lets through.
        /// </summary>
        public EventHandler<OnClickTOCElementArgs> onClickTOCElement;
        /// <summary>
        /// Raised with the item's TOCVO whenever a locked header is folded in or out (see
        /// RequestProductPurchaseForMenuItem). Nothing is raised for unlocked items.
        /// </summary>
        public event Action<TOCVO> onProductPurchase;

        /// <summary>
        /// Lessons strategies order
        /// </summary>
        private readonly StrategyType[] _readonlyArrayLessonsStrategies = new StrategyType[] { StrategyType.BASIC_KNOWLEDGE, StrategyType.MOMENTUM, StrategyType.PAIRS_TRADING, StrategyType.VALUE_INVESTING, StrategyType.ACCRUAL };

        /// <summary>
        /// Simulate strategies order
        /// </summary>
        private readonly StrategyType[] _readonlyArraySimulateStrategies = new StrategyType[] { StrategyType.MOMENTUM, StrategyType.PAIRS_TRADING, StrategyType.VALUE_INVESTING, StrategyType.ACCRUAL };

        /// <summary>
        /// Compete strategies order
        /// </summary>
        private readonly StrategyType[] _readonlyArrayCompeteStrategies = new StrategyType[] { StrategyType.PORTFOLIO_VIEWER };

        /// <summary>
        /// Activity types order
        /// </summary>
        private readonly ActivityType[] _readonlyArrayActivity = new ActivityType[] { ActivityType.STATS_PAGE, ActivityType.LEADERBOARDS };
        
        /// <summary>
        /// The reference to the scroll content RectTransform
        /// </summary>
        [SerializeField]
        private RectTransform _rectTransformScrollContent = null;

        /// <summary>
        /// The toggle group used to select/deselect the TOC elements 
        /// </summary>
        [SerializeField]
        private ToggleGroup _scrollToggleGroup = null;

        /// <summary>
        /// The CanvasGroup of the TOC
        /// </summary>
        [SerializeField]
        private CanvasGroup _canvasGroup = null;

        /// <summary>
        /// The current MenuTab
        /// </summary>
        private ModeType _currentMenuTab = ModeType.COMPETE;

        /// <summary>
        /// The TOC ConnectionMode
        /// </summary>
        private ConnectionMode _currentConnectionMode;

        /// <summary>
        /// The instantiated TOCElements
        /// </summary>
        private List<BaseTOCElement> _listTOCElement = new List<BaseTOCElement>();

        /// <summary>
        /// The list of TOCElementData per ModeType
        /// </summary>
        private Dictionary<ModeType, List<BaseTOCElementData>> _dictListTOCElementData;
        
        /// <summary>
        /// Bool to block Compete TOC
        /// </summary>
        private bool _blockCompeteTOC;

        /// <summary>
        /// The Leaderboards TOCElementData that a rank retry applies to
        /// </summary>
        private ActivityTOCElementData _leaderboardsRankRetryData;
        #endregion


        #region Class Methods

        /// <summary>
        /// Initializes the MenuTOCState
        /// </summary>
        public override void Init(ModeType p_modeType)
        {
            // Gives each of the four tabs a key with a null list, meaning the tab has not been
            // built yet. ReloadData reads the current list through the indexer, which throws
            // KeyNotFoundException for a missing key, so every tab that can be reloaded needs its
            // key here.
            _dictListTOCElementData = new Dictionary<ModeType, List<BaseTOCElementData>>();
            _dictListTOCElementData.Add(ModeType.LEARN, null);
            _dictListTOCElementData.Add(ModeType.SIMULATE, null);
            _dictListTOCElementData.Add(ModeType.COMPETE, null);
            _dictListTOCElementData.Add(ModeType.ACTIVITY, null);
        }

        /// <summary>
        /// Shows the MenuTOCState
        /// </summary>
        /// <param name="p_args">The arguments object that contains the initialization data of the state</param>
        public override void Show(BaseMenuBodyStateArgs p_args)
        {
            base.Show(p_args);
        }

        /// <summary>
        /// Executed on each frame
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            // Forwards the per-frame tick to every spawned row in list order, after the base state
            // has run its own update.
            _listTOCElement.ForEach(x => x.OnUpdate());
        }

        /// <summary>
        /// Sets the MenuTab
        /// </summary>
        /// <param name="p_menuTab">The designated MenuTab</param>
        public override void SetMenuTab(ModeType p_menuTab)
        {
            base.SetMenuTab(p_menuTab);

            // The tab is stored before the reload, so TryReloadForMenuTab compares against the new
            // value and the reload below always runs.
            _currentMenuTab = p_menuTab;

            TryReloadForMenuTab(_currentMenuTab); // Refresh current TOC
            // Input is re-enabled after the rebuild. While Compete inputs are blocked and COMPETE
            // is shown, EnableTOCElementsInput still keeps the canvas non-interactable.
            EnableTOCElementsInput(true);
        }

        /// <summary>
        /// Signals change of MenuTab
        /// </summary>
        /// <param name="p_menuTab">The MenuTab that is going to become active in MenuBody</param>
        public override void ChangeMenuTab(ModeType p_menuTab)
        {
            base.ChangeMenuTab(p_menuTab);

            // Follows the same sequence as SetMenuTab: store the tab first, so the reload that
            // follows always targets the newly chosen tab.
            _currentMenuTab = p_menuTab;

            TryReloadForMenuTab(_currentMenuTab); // Refresh current TOC
            EnableTOCElementsInput(true);
        }
        
        /// <summary>
        /// Sets the TOCElements state to be valid or not, based on the ConnectionMode
        /// </summary>
        /// <param name="p_isValid">The state, whether or not to be valid</param>
        public void SetTOCElementsIsValidState(bool p_isValid)
        {
            // This mode is read by every data factory in this class to set isValid, so rows built
            // after this call follow the new state as well.
            _currentConnectionMode = p_isValid ? ConnectionMode.ONLINE : ConnectionMode.OFFLINE;

            // Updates the cached trees of every built tab. Tabs not built yet still hold a null
            // list and are skipped.
            foreach (var tocData in _dictListTOCElementData.Values)
            {
                if (tocData != null)
                {
                    SetTOCElementIsValidStateRecursion(tocData, p_isValid);
                }
            }

            for (int i = 0; i < _listTOCElement.Count; i++)
            {
                // Only rows that are already spawned are redrawn, each with its own selection
                // flag. No rows are added or removed here, so changes to the tree shape wait for
                // the next Populate.
                _listTOCElement[i].UpdateRenderer(_currentMenuTab, _listTOCElement[i].Data.isSelected);
            }
        }

        /// <summary>
        /// Enables element inputs
        /// </summary>
        public override void EnableInputs(bool p_enable)
        {
            // Routes the base state's input switch through the Compete block check.
            EnableTOCElementsInput(p_enable);
        }

        /// <summary>
        /// Controls the CanvasGroup interctable property
        /// </summary>
        public void EnableTOCElementsInput(bool p_interactable)
        {
            // A Compete block overrides the request. For example, with the block set and COMPETE
            // shown, a request for true gives false; with LEARN shown, the same request gives
            // true.
            if (_blockCompeteTOC && _currentMenuTab == ModeType.COMPETE)
            {
                _canvasGroup.interactable = false;
            }
            else
            {
                _canvasGroup.interactable = p_interactable;
            }
        }

        /// <summary>
        /// Records the block and applies it at once only when COMPETE is the shown tab. On other
        /// tabs it takes effect on the next EnableTOCElementsInput call made while COMPETE is
        /// shown. Unblocking on COMPETE makes the canvas interactable again even if inputs had been
        /// disabled through EnableInputs.
        /// </summary>
        public void BlockCompeteTOCInputs(bool p_block)
        {
            _blockCompeteTOC = p_block;

            if (_currentMenuTab == ModeType.COMPETE)
            {
                _canvasGroup.interactable = !_blockCompeteTOC;
            }
        }

        /// <summary>
        /// Reloads the TOC for the current MenuTab
        /// </summary>
        public void Reload()
        {
            // Both branches of ReloadData call the callback synchronously, so Populate runs before
            // Reload returns and uses the data just stored for the current tab.
            ReloadData(_currentMenuTab, () =>
            {
                Populate(_currentMenuTab);
            });
        }

        /// <summary>
        /// Tries Reloading for the designated MenuTab
        /// </summary>
        /// <param name="p_menuTab">The designated ModeType</param>
        public void TryReloadForMenuTab(ModeType p_menuTab)
        {
            // Reloads only when the given tab is the one on screen. The leaderboard rank callback
            // relies on this to redraw after a late answer.
            if (_currentMenuTab == p_menuTab)
            {
                Reload();
            }
        }

        /// <summary>
        /// Sets the TOCElement valid state recursively, based on the provided array and the ConnectionMode
        /// </summary>
        /// <param name="p_listBaseTocElementData"> TOC data to updated </param>
        /// <param name="p_isValid"> True for valid, false for not valid based on connection state </param>
        private void SetTOCElementIsValidStateRecursion(List<BaseTOCElementData> p_listBaseTocElementData, bool p_isValid)
        {
            // Walks the tree depth-first, handling an element's children before the element
            // itself.
            for (int i = 0; i < p_listBaseTocElementData.Count; i++)
            {
                if (p_listBaseTocElementData[i].listChildren != null)
                {
                    SetTOCElementIsValidStateRecursion(p_listBaseTocElementData[i].listChildren, p_isValid);
                }

                // Only elements that need a connection (ONLINE) or that are locked take the new
                // value. Unlocked items that work offline keep their current isValid, so going
                // offline leaves them usable.
                if (p_listBaseTocElementData[i].connectionMode == ConnectionMode.ONLINE || p_listBaseTocElementData[i].isLocked)
                {
                    p_listBaseTocElementData[i].isValid = p_isValid;
                }
            }
        }

        /// <summary>
        /// Spawns a TOCElement that corresponds to the current ModeType
        /// </summary>
        /// <param name="p_menuTab">The current ModeType</param>
        /// <param name="p_data">The rendering data</param>
        private BaseTOCElement SpawnTOCElement(ModeType p_menuTab, BaseTOCElementData p_data)
        {
            // Takes an instance from the pool and parents it under the scroll content, which
            // UpdateScrollContentHeight later sizes and rebuilds. The local scale is then reset to
            // one.
            GameObject tocElementInstance = PoolManager.Instance.Spawn(GetPoolTypeForTab(_currentMenuTab), _rectTransformScrollContent, false, true);
            tocElementInstance.transform.localScale = Vector3.one;

            BaseTOCElement tocElement = null;
            // Fetches from the spawned instance the row component type that matches the tab.
            switch (p_menuTab)
            {
                case (ModeType.LEARN):
                    tocElement = tocElementInstance.GetComponent<LessonsTOCElement>();
                    break;

                case (ModeType.SIMULATE):
                    tocElement = tocElementInstance.GetComponent<SimulateTOCElement>();
                    break;

                case (ModeType.ACTIVITY):
                    tocElement = tocElementInstance.GetComponent<ActivityTOCElement>();
                    break;

                case (ModeType.COMPETE):
                    tocElement = tocElementInstance.GetComponent<CompeteTOCElement>();
                    break;
                default:
                    break;
            }

            // Every row reports clicks to TOC_OnClick and is initialized with the shared toggle
            // group, together with its tab and data.
            tocElement.onClick = TOC_OnClick;
            tocElement.Initialize(p_menuTab, p_data, _scrollToggleGroup);

            return tocElement;
        }

        /// <summary>
        /// Reloads the correct TOC data
        /// </summary>
        /// <param name="p_menuTab">The ModeType </param>
        /// <param name="p_callbackFinish"> Callback action invoked after the method has been executed </param>
        private void ReloadData(ModeType p_menuTab, Action p_callbackFinish)
        {
            // COMPETE data comes from the portfolio caches and is updated in place across reloads.
            // Every other tab is rebuilt from the user's TOC entries.
            if (p_menuTab == ModeType.COMPETE)
            {
                // A missing cache, or one with no MASTER portfolio, goes to the last branch,
                // whose null cache gives the BLANK 'Enter Compete' row.
                if (BeltatoBackend.instance.CompeteManager.DictPortfolioCache?.Values.FirstOrDefault(x => x.portfolioType == PortfolioType.MASTER).dictFixedPerDateData != null)
                {
                    // The game's chosen analysis frequency applies only while the backend is in
                    // Compete mode. Otherwise the tree is built from the DAILY child lists.
                    if(BeltatoBackend.instance.CurrentMode == ModeType.COMPETE)
                    {
                        // The cached list is passed in so CreateOrUpdateListCompeteTOCElement can
                        // refresh existing rows instead of rebuilding them.
                        _dictListTOCElementData[p_menuTab] = CreateOrUpdateListCompeteTOCElement(new PopulateCompeteTOCArgs(BeltatoBackend.instance.CurrentGame.Compete.currentAnalysisFrequencyType, BeltatoBackend.instance.CompeteManager.DictPortfolioCache), _dictListTOCElementData[p_menuTab]);
                    }
                    else
                    {
                        _dictListTOCElementData[p_menuTab] = CreateOrUpdateListCompeteTOCElement(new PopulateCompeteTOCArgs(AnalysisFrequencyType.DAILY, BeltatoBackend.instance.CompeteManager.DictPortfolioCache), _dictListTOCElementData[p_menuTab]);
                    }
                }
                else
                {
                    // A null cache makes CreateOrUpdateListCompeteTOCElement reduce the list to
                    // the single BLANK row.
                    _dictListTOCElementData[p_menuTab] = CreateOrUpdateListCompeteTOCElement(new PopulateCompeteTOCArgs(AnalysisFrequencyType.DAILY, null), _dictListTOCElementData[p_menuTab]);
                }

                p_callbackFinish?.Invoke();
            }
            else
            {
                // Non-Compete tabs ignore the cached list and build a new tree on every reload.
                // Fold state and selection therefore come only from the current-game lookup in
                // CreateOrUpdateListDefaultTOCElement, plus any folding done afterwards.
                _dictListTOCElementData[p_menuTab] = CreateOrUpdateListDefaultTOCElement(BeltatoBackend.instance.UserManager.GetListUserTOC(p_menuTab), p_menuTab);

                p_callbackFinish?.Invoke();
            }
        }
        
        /// <summary>
        /// Populates the provided TOC
        /// </summary>
        /// <param name="p_menuTab">The ModeType </param>
        private void Populate(ModeType p_menuTab)
        {
            // Remove any old data
            for (int i = 0; i < _listTOCElement.Count; i++)
            {
                // Each row is despawned into the pool of its own data's mode. That mode can differ
                // from p_menuTab when the tab has just changed.
                PoolManager.Instance.Despawn(GetPoolTypeForTab(_listTOCElement[i].Data.modeType), _listTOCElement[i].gameObject);
            }

            // The flat row list is replaced only when the tab has data. Rows are added in display
            // order, each parent followed by the descendants it shows.
            if (_dictListTOCElementData.ContainsKey(p_menuTab) && _dictListTOCElementData[p_menuTab] != null)
            {
                _listTOCElement = new List<BaseTOCElement>();

                for (int i = 0; i < _dictListTOCElementData[p_menuTab].Count; i++)
                {
                    BaseTOCElementData parentTOCElementData = _dictListTOCElementData[p_menuTab][i];

                    // Top-level rows are always spawned; how deep the tree goes depends on the
                    // tab.
                    _listTOCElement.Add(SpawnTOCElement(p_menuTab, parentTOCElementData));

                    switch (p_menuTab)
                    {
                        // LEARN shows children only under height-1 rows that are folded out and
                        // have children, and only one level deep. SIMULATE and ACTIVITY have no
                        // case here, so only their top-level rows appear.
                        case ModeType.LEARN:
                            // Populate till subsections
                            if (parentTOCElementData.height == 1 && parentTOCElementData.isFoldedOut && parentTOCElementData.listChildren != null)
                            {
                                for (int j = 0; j < parentTOCElementData.listChildren.Count; j++)
                                {
                                    _listTOCElement.Add(SpawnTOCElement(p_menuTab, parentTOCElementData.listChildren[j]));
                                }
                            }
                   
                            break;
                        // COMPETE shows the whole tree up to three levels, whatever the fold
                        // state. For example, master M with strategies S1 (subs a, b) and S2 (no
                        // subs) gives the rows M, S1, a, b, S2.
                        case ModeType.COMPETE:
                        {
                            // Populate till sub strategies
                            if (parentTOCElementData.listChildren != null)
                            {
                                for (int j = 0; j < parentTOCElementData.listChildren.Count; j++)
                                {
                                    _listTOCElement.Add(SpawnTOCElement(p_menuTab, parentTOCElementData.listChildren[j]));

                                    if (parentTOCElementData.listChildren[j].listChildren != null)
                                    {
                                        // Populate till sub sub strategies
                                        for (int k = 0; k < parentTOCElementData.listChildren[j].listChildren.Count; k++)
                                        {
                                            _listTOCElement.Add(SpawnTOCElement(p_menuTab, parentTOCElementData.listChildren[j].listChildren[k]));
                                        }
                                    }
                                }
                            }

                            break;    
                        }
                    }
                }

            }

            // Resizes and lays out the content for the new row count, which is zero when the tab
            // has no rows.
            UpdateScrollContentHeight();
        }

        /// <summary>
        /// Folds in a top level list section
        /// </summary>
        /// <param name="p_menuTab">The Current ModeType</param>
        /// <param name="p_parentTOCElement">The TOCElement that folds in</param>
        private void FoldIn(ModeType p_menuTab, BaseTOCElement p_parentTOCElement)
        {
            // Marks the header folded in and deselects it before its children are removed.
            p_parentTOCElement.Data.isFoldedOut = false;
            p_parentTOCElement.Deselect();

            // Deselect children toc elements
            int childrenLength = p_parentTOCElement.Data.listChildren == null ? 0 : p_parentTOCElement.Data.listChildren.Count;
            // Only direct children are looked up, matched by contentID against the spawned rows.
            // Children that are not spawned are skipped.
            for (int i = 0; i < childrenLength; i++)
            {
                BaseTOCElement toc = _listTOCElement.Find(x => x.Data.contentID == p_parentTOCElement.Data.listChildren[i].contentID);
                if (toc != null)
                {
                    toc.Deselect();
                    // The row leaves the flat list before it is despawned, so later lookups and
                    // the height calculation no longer count it.
                    _listTOCElement.Remove(toc);
                    PoolManager.Instance.Despawn(GetPoolTypeForTab(toc.Data.modeType), toc.gameObject);
                }
            }

            UpdateScrollContentHeight();

            // Folding in a locked header asks for a purchase, just as folding out does.
            RequestProductPurchaseForMenuItem(p_parentTOCElement.Data);
        }

        /// <summary>
        /// Folds out a TOC element
        /// </summary>
        /// <param name="p_menuTab">The MenuTab that is currently selected</param>
        /// <param name="p_parentTOCElement">The TOC element that folds out</param>
        private void FoldOut(ModeType p_menuTab, BaseTOCElement p_parentTOCElement)
        {
            // Rows to drop are gathered first and removed after the scan. The scan indexes
            // _listTOCElement directly, so removing rows inside it would shift the indices.
            List<BaseTOCElement> tocElementsCheckForRemove = new List<BaseTOCElement>();

            p_parentTOCElement.Select();
            p_parentTOCElement.Data.isFoldedOut = true;

            for (int i = 0; i < _listTOCElement.Count; i++)
            {
                BaseTOCElement toc = _listTOCElement[i];

                // If not itself, point at a higher height and is not a puzzle continuation, then deselect.
                if (toc.Data.contentID != p_parentTOCElement.Data.contentID && toc.Data.height >= p_parentTOCElement.Data.height && toc.Data.contentType != ContentType.TUTORIAL)
                {
                    // The header's own parent is spared, so opening a nested header keeps its
                    // ancestor open. Other rows at the same or greater height are closed, apart
                    // from TUTORIAL content.
                    if (p_parentTOCElement.Data.parent == null || p_parentTOCElement.Data.parent.contentID != toc.Data.contentID)
                    {
                        _listTOCElement[i].Deselect();
                        _listTOCElement[i].Data.isFoldedOut = false;

                        // The closed row's spawned direct children are deselected and queued for
                        // removal. Deeper descendants are not searched.
                        if (_listTOCElement[i].Data != null && _listTOCElement[i].Data.listChildren != null)
                        {
                            // Deselect children toc elements and add their toc element to the check list
                            for (int j = 0; j < _listTOCElement[i].Data.listChildren.Count; j++)
                            {
                                BaseTOCElement childToc = _listTOCElement.Find(x => x.Data.contentID == _listTOCElement[i].Data.listChildren[j].contentID);
                                if (childToc != null)
                                {
                                    childToc.Deselect();
                                    tocElementsCheckForRemove.Add(childToc);
                                }
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < tocElementsCheckForRemove.Count; i++)
            {
                _listTOCElement.Remove(tocElementsCheckForRemove[i]);
                PoolManager.Instance.Despawn(GetPoolTypeForTab(tocElementsCheckForRemove[i].Data.modeType), tocElementsCheckForRemove[i].gameObject);
            }

            if (p_parentTOCElement.Data.listChildren != null)
            {
                // Children are spawned from last to first, each placed right after the header, so
                // they end up in list order. For example, children A, B, C with the header at
                // sibling index 4: C goes to 5, then B to 5 (C moves to 6), then A to 5, giving A,
                // B, C.
                for (int i = p_parentTOCElement.Data.listChildren.Count - 1; i > -1; i--)
                {
                    BaseTOCElementData childTOCData = p_parentTOCElement.Data.listChildren[i];

                    if (childTOCData != null)
                    {
                        BaseTOCElement childTOCElement = SpawnTOCElement(p_menuTab, childTOCData);
                        childTOCElement.transform.SetSiblingIndex(p_parentTOCElement.transform.GetSiblingIndex() + 1);

                        // Appending makes the flat list's order differ from the on-screen order.
                        // The list serves lookups, counts and despawning, while display order
                        // comes from sibling indices.
                        _listTOCElement.Add(childTOCElement);
                    }
                }
            }

            UpdateScrollContentHeight();

            // The purchase request comes after the layout update, so the rows are already in place
            // when listeners react.
            RequestProductPurchaseForMenuItem(p_parentTOCElement.Data);
        }
        
        private void RequestProductPurchaseForMenuItem(BaseTOCElementData p_menuItemData)
        {
            // Only locked items raise the event; the item's TOCVO is passed along unchanged.
            if (p_menuItemData.isLocked)
            {
                onProductPurchase?.Invoke(p_menuItemData.tocVO);
            }
        }

        /// <summary>
        /// Updates the height of the TOC scroll content
        /// </summary>
        private void UpdateScrollContentHeight()
        {
            // NOTE: Enable and Disable gameobject to trigger layout group replace properly.
            if (this.gameObject.activeSelf)
            {
                // The off-and-on toggle is skipped when the object is itself inactive, so a hidden
                // TOC is not shown by this call.
                this.gameObject.SetActive(false);
                this.gameObject.SetActive(true);
            }

            // NOTE: Set size delta to ensure scroll empty space when to the point of the content moving off screen
            _rectTransformScrollContent.sizeDelta = new Vector2(_rectTransformScrollContent.sizeDelta.x, (56f * _listTOCElement.Count));

            // Force the scroll content to be updated without delay
            for (int i = 0; i < 3; i++)
            {
                // The height set above is 56 units per spawned row whatever each row's own size,
                // so 12 rows give 672. The layout is then rebuilt three times within the same
                // frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransformScrollContent);
            }
        }

        /// <summary>
        /// Links one level of the tree and recurses into it. For each element it sets the parent,
        /// finds the element's children in the map keyed by parent ID, links those children first,
        /// then stores them as listChildren.
        /// </summary>
        bool SetParentTOCElementDataRecursively(Dictionary<int, List< DefaultTOCElementData >> p_dictTOCElementDataByParentID, List<DefaultTOCElementData> p_listTOCElementData, DefaultTOCElementData p_parentTOCElement = null)
        {
            bool somethingChanged = false;

            if (p_listTOCElementData != null)
            {
                // Collects this level for the data service: each element's direct children,
                // followed by the element itself.
                var __listTOCElementData = new List<DefaultTOCElementData>();

                for (int i = 0; i < p_listTOCElementData.Count; i++)
                {
                    p_listTOCElementData[i].parent = p_parentTOCElement;
                    
                    List<DefaultTOCElementData> __listTOCData = null;
                    // Child lists are keyed by parent_id, so an element's contentID must parse as
                    // an int; int.Parse throws FormatException otherwise.
                    if (p_dictTOCElementDataByParentID.TryGetValue(int.Parse(p_listTOCElementData[i].contentID), out __listTOCData))
                    {
                        SetParentTOCElementDataRecursively(p_dictTOCElementDataByParentID, __listTOCData, p_listTOCElementData[i]);
                    }

                    // Stores a fresh copy typed as the base class. Leaf elements get null rather
                    // than an empty list, and the tree walkers in this class test for that null.
                    p_listTOCElementData[i].listChildren = __listTOCData != null ? new List<BaseTOCElementData>(__listTOCData) : null;

                    // A locked element passes its lock on to its direct children.
                    if (p_listTOCElementData[i].isLocked && p_listTOCElementData[i].listChildren != null)
                    {
                        for (int j = 0; j < p_listTOCElementData[i].listChildren.Count; j++)
                        {
                            p_listTOCElementData[i].listChildren[j].isLocked = true;
                        }
                    }

                    __listTOCData?.ForEach((element) => { __listTOCElementData.Add(element); });

                    __listTOCElementData.Add(p_listTOCElementData[i]);
                }
                // Each recursion level makes its own update call, and a deeper level's call comes
                // before that of the level above it.
                BeltatoBackend.instance.TOCDataService.UpdateTOCElementData(__listTOCElementData);
            }
            

            return somethingChanged;
        }

        /// <summary>
        /// Creates a new TOCElementData List with updated data from current one
        /// </summary>
        /// <param name="p_listTOCVO">The TOCVOs</param>
        /// <param name="p_currentMode">The ModeType for which processing is allowed</param>
        /// <returns>A new TOCElementData List with updated data from current one</returns>
        private List<BaseTOCElementData> CreateOrUpdateListDefaultTOCElement(List<TOCVO> p_listTOCVO, ModeType p_currentMode)
        {
            // Turns flat TOCVO entries into a tree for one non-Compete tab. Each entry becomes a
            // data object by mode, is filtered by lock state, and is grouped by parent_id. The
            // groups are then linked, and the roots (parent_id 0) are returned.
            List<BaseTOCElementData> __rootTOCElementData = new List<BaseTOCElementData>();
            Dictionary<int, List<DefaultTOCElementData>> __dictTOCElementDataByParentID = new Dictionary<int, List<DefaultTOCElementData>>();

            var __listTOCElementDefault = new List<DefaultTOCElementData>();
            for (int i = 0; i < p_listTOCVO.Count; i++)
            {
                DefaultTOCElementData __tocElementData;
                // LEARN and ACTIVITY entries get their own data types. Every other mode, SIMULATE
                // included, becomes strategy data.
                switch (p_listTOCVO[i].mode)
                {
                    case (ModeType.LEARN):
                        __tocElementData = new LessonsTOCElementData(p_listTOCVO[i]);
                        break;

                    case (ModeType.ACTIVITY):
                        __tocElementData = new ActivityTOCElementData(p_listTOCVO[i]);
                        break;

                    default:
                        __tocElementData = new StrategyTOCElementData(p_listTOCVO[i]);
                        break;
                }

                // Only root entries are checked against premium features. Deeper entries keep the
                // lock set by their data object, and may inherit one from a locked parent during
                // linking.
                if(__tocElementData.tocVO.parent_id == 0)
                {
                    __tocElementData.isLocked = !BeltatoBackend.instance.InAppPurchaseManager.IsPremiumFeatureEnabled(__tocElementData.tocVO.feature);
                }

                // An entry is kept if it is unlocked, or if it is locked but names a product. A
                // locked entry without a product is dropped, and its children are never linked
                // because nothing looks up its ID.
                if (!__tocElementData.isLocked || !string.IsNullOrEmpty(__tocElementData.tocVO.product))
                {
                    __tocElementData.textSideNote = string.Empty;
                    // Online, every kept entry is valid. Offline, only unlocked entries that do
                    // not need a connection are valid. For example, offline plus unlocked plus an
                    // OFFLINE connection mode gives true; offline plus locked gives false.
                    __tocElementData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : (__tocElementData.isLocked == false && __tocElementData.connectionMode != ConnectionMode.ONLINE) ? true : false;

                    if (__tocElementData.contentType == ContentType.LEADERBOARDS)
                    {
                        // Starts a rank request whose answer fills this entry's side note, either
                        // right away or through a later reload.
                        TryGetLeaderboardsRank((ActivityTOCElementData)__tocElementData);                       
                    }

                    if(!__dictTOCElementDataByParentID.ContainsKey(__tocElementData.tocVO.parent_id))
                    {
                        __dictTOCElementDataByParentID.Add(__tocElementData.tocVO.parent_id, new List<DefaultTOCElementData>());
                    }
                    __dictTOCElementDataByParentID[__tocElementData.tocVO.parent_id].Add(__tocElementData);

                    __listTOCElementDefault.Add(__tocElementData);

                    if(__tocElementData.tocVO.parent_id == 0)
                    {
                        __rootTOCElementData.Add(__tocElementData);
                    }
                }
            }

            // Links the tree starting from the roots, which are stored under parent_id 0.
            SetParentTOCElementDataRecursively(__dictTOCElementDataByParentID, __dictTOCElementDataByParentID[0]);

#region Create new folds for current game
            // NOTE: Looking for current game and select it, unfold it, and look for parents.
            if (BeltatoBackend.instance.CurrentMode == p_currentMode)
            {
                // Runs only when the backend is in this tab's mode. The entry whose id matches the
                // current game's contentID is opened and selected.
                var __iteratedTOCElement = __listTOCElementDefault.Find(x => x.tocVO.id == BeltatoBackend.instance.CurrentGame.contentID);

                __iteratedTOCElement.isFoldedOut = true;
                __iteratedTOCElement.isSelected = true;
                // Climbs through parent_id, opening each ancestor without selecting it, and stops
                // at a root. For example, game 12 under 7 under root 5: 12 is selected and open, 7
                // is open, 5 is open, and the climb stops because 5's parent_id is 0.
                while (__iteratedTOCElement.tocVO.parent_id != 0)
                {
                    __iteratedTOCElement = __listTOCElementDefault.Find(x => x.tocVO.id == __iteratedTOCElement.tocVO.parent_id);

                    __iteratedTOCElement.isFoldedOut = true;
                    __iteratedTOCElement.isSelected = false;
                }
            }
#endregion

            return __rootTOCElementData;
        }

        /// <summary>
        /// Creates a new TOCElementData List with updated data from current one for Compete
        /// </summary>
        /// <param name="p_args">The PopulateCompeteTOCArgs containing the new portfolio caches.</param>
        /// <param name="p_listTOCElementData">The current TOCElementData List</param>
        /// <returns>A new TOCElementData List for the Compete menu with updated data from current one</returns>
        private List<BaseTOCElementData> CreateOrUpdateListCompeteTOCElement(PopulateCompeteTOCArgs p_args, List<BaseTOCElementData> p_listTOCElementData)
        {
            // Handles three cases. No portfolios gives a lone BLANK row. A missing list, an empty
            // one, or one holding only that BLANK row is built from scratch. Otherwise the
            // existing row objects are kept and refreshed.
            if (p_args.DictPortfolioCache == null || p_args.DictPortfolioCache.Count == 0)
            {
                CompeteTOCElementData __emptyTOCData = new CompeteTOCElementData();
                // The BLANK row is keyed by the user ID, which is how the next call recognizes a
                // list holding only this row.
                __emptyTOCData.contentID = BeltatoBackend.instance.UserManager.User.userID;
                __emptyTOCData.contentType = ContentType.COMPETITION;
                __emptyTOCData.modeType = ModeType.COMPETE;
                __emptyTOCData.textMessage = "Enter Compete";
                __emptyTOCData.portfolioType = PortfolioType.BLANK;
                __emptyTOCData.connectionMode = ConnectionMode.ONLINE;

                __emptyTOCData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : false;

                // An existing list object is cleared and reused, so the per-tab cache keeps the
                // same instance.
                if (p_listTOCElementData != null)
                { 
                    p_listTOCElementData.Clear();
                }
                else
                {
                    p_listTOCElementData = new List<BaseTOCElementData>();
                }
                p_listTOCElementData.Add(__emptyTOCData);
            }
            else
            {
                // A missing or empty list, or one holding only the BLANK row keyed by the user ID,
                // is rebuilt from scratch; otherwise the update branch below keeps the existing
                // rows.
                if (p_listTOCElementData == null || p_listTOCElementData.Count == 0 || p_listTOCElementData[0].contentID == BeltatoBackend.instance.UserManager.User.userID)
                {
                    p_listTOCElementData = new List<BaseTOCElementData>();

                    // ReloadData passes a null cache when there is no MASTER entry, so one is
                    // always found here.
                    PortfolioCache __masterPortfolioCache = p_args.DictPortfolioCache.FirstOrDefault(x => x.Value.portfolioType == PortfolioType.MASTER).Value;
                    CompeteTOCElementData __masterData = CreateMasterTOCElementData(__masterPortfolioCache);

                    List<BaseTOCElementData> __listChildStrategies = new List<BaseTOCElementData>();

                    // Strategies come from the first child-ID list the master holds for the
                    // analysis frequency. With no entry for that frequency, the master gets no
                    // strategy rows.
                    if (__masterPortfolioCache.dictPeriodicChildPortfolioIDs.ContainsKey(p_args.AnalysisFrequencyType))
                    {
                        for (int i = 0; i < __masterPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0].Count; i++)
                        {
                            string __strategyId = __masterPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0][i];
                            // Each listed ID is read through the indexer, which throws
                            // KeyNotFoundException if the cache lacks it. Closed strategies are
                            // skipped.
                            PortfolioCache __strategyPortfolioCache = p_args.DictPortfolioCache[__strategyId];

                            if (__strategyPortfolioCache.isClosed)
                                continue;

                            CompeteTOCElementData __strategyData = new CompeteTOCElementData();

                            // Master -> Strategies -> Subs

                            bool __isLocked = false;

                            // Row heights are 2 for the master, 1 for strategies and 0 for subs;
                            // FoldOut compares these heights.
                            __strategyData.height = 1;
                            __strategyData.textMessage = BeltatoBackend.GetStrategyName(__strategyPortfolioCache.investmentStrategy) + " Portfolio";
                            __strategyData.isLocked = __isLocked;
                            __strategyData.strategyType = __strategyPortfolioCache.investmentStrategy;
                            __strategyData.contentType = ContentType.COMPETITION;
                            __strategyData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : false;
                            __strategyData.connectionMode = ConnectionMode.ONLINE;
                            __strategyData.modeType = ModeType.COMPETE;
                            __strategyData.parent = __masterData;

                            // A strategy shown as a sub becomes a single row standing for its
                            // first sub portfolio. It takes that sub's ID, value, type and
                            // inception date, and gets no children.
                            if (CheckIfMustShowAsSub(__strategyPortfolioCache, p_args.DictPortfolioCache, p_args.AnalysisFrequencyType))
                            {
                                PortfolioCache __subPortfolioCache = p_args.DictPortfolioCache[__strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0][0]];
                                __strategyData.contentID = __subPortfolioCache.portfolioID;
                                // The side note is the market value at the latest date key; for
                                // example, keys for the 1st and 3rd give the 3rd's value. An
                                // empty dictFixedPerDateData gives an empty side note.
                                __strategyData.textSideNote = __subPortfolioCache.dictFixedPerDateData.Count > 0 ? __subPortfolioCache.dictFixedPerDateData[__subPortfolioCache.dictFixedPerDateData.Keys.Max()].marketValue.ToString() : "";
                                __strategyData.portfolioType = __subPortfolioCache.portfolioType;
                                __strategyData.creationDate = __subPortfolioCache.inceptionDate;
                                __strategyData.listChildren = null;
                            }
                            else
                            {
                                __strategyData.contentID = __strategyPortfolioCache.portfolioID;
                                __strategyData.textSideNote = __strategyPortfolioCache.dictFixedPerDateData.Count > 0 ? __strategyPortfolioCache.dictFixedPerDateData[__strategyPortfolioCache.dictFixedPerDateData.Keys.Max()].marketValue.ToString() : "";
                                if(__strategyPortfolioCache.dictFixedPerDateData.Count == 0)
                                {
                                    Debug.Log("NO CACHED PER DATE DATA FOR STRATEGY PORTFOLIO: " + __strategyData.contentID);
                                }
                                __strategyData.portfolioType = __strategyPortfolioCache.portfolioType;
                                __strategyData.creationDate = __strategyPortfolioCache.inceptionDate;

                                // Otherwise the strategy row lists each open sub from the
                                // strategy's own first child-ID list for the same frequency.
                                List<BaseTOCElementData> __listChildSubPortfolios = new List<BaseTOCElementData>();
                                for (int j = 0; j < __strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0].Count; j++)
                                {
                                    string __subId = __strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0][j];
                                    PortfolioCache __subPortfolioCache = p_args.DictPortfolioCache[__subId];

                                    if (__subPortfolioCache.isClosed)
                                        continue;

                                    CompeteTOCElementData __subData = CreateCompeteSubPortfolioTOCElementData(__subPortfolioCache, __strategyData);
                                    __listChildSubPortfolios.Add(__subData);
                                }
                                __strategyData.listChildren = __listChildSubPortfolios;
                            }

                            __listChildStrategies.Add(__strategyData);
                        }
                    }

                    // In this branch the master gets only strategy rows; no 'New Strategy
                    // Portfolio' row is added.
                    __masterData.listChildren = __listChildStrategies;
                    p_listTOCElementData.Add(__masterData);
                }
                else
                {
                    PortfolioCache __masterPortfolioCache = p_args.DictPortfolioCache.FirstOrDefault(x => x.Value.portfolioType == PortfolioType.MASTER).Value;

                    // In the update branch the master row is the list's first element, and it is
                    // refreshed in place rather than rebuilt.
                    CompeteTOCElementData __masterData = p_listTOCElementData[0] as CompeteTOCElementData;

                    __masterData.textSideNote = __masterPortfolioCache.dictFixedPerDateData.Count > 0 ? __masterPortfolioCache.dictFixedPerDateData[__masterPortfolioCache.dictFixedPerDateData.Keys.Max()].marketValue.ToString() : "";
                    if(__masterPortfolioCache.dictFixedPerDateData.Count == 0)
                    {
                        Debug.Log("NO CACHED PER DATE DATA FOR MASTER PORTFOLIO: " + __masterData.contentID);
                    }
                    __masterData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : false;

                    // Prunes master children whose portfolio is gone, closed, or a STRATEGY_SUB no
                    // longer flagged showAsSub. The index steps back after each RemoveAt so the
                    // next element is not skipped. The 'ADD_STRATEGY' row is never a cache key, so
                    // this loop removes it on every update.
                    for (int i = 0; i < __masterData.listChildren.Count; i++)
                    {
                        if (p_args.DictPortfolioCache.ContainsKey(__masterData.listChildren[i].contentID))
                        {
                            PortfolioCache __cache = p_args.DictPortfolioCache[__masterData.listChildren[i].contentID];

                            if (__cache.isClosed || (!__cache.showAsSub && __cache.portfolioType == PortfolioType.STRATEGY_SUB))
                            {
                                __masterData.listChildren.RemoveAt(i);
                                i--;
                            }
                        }
                        else
                        {
                            __masterData.listChildren.RemoveAt(i);
                            i--;
                        }
                    }

                    // Next, each open strategy listed for the frequency is matched to an existing
                    // row or gets a new one.
                    for (int i = 0; i < __masterPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0].Count; i++)
                    {
                        string __strategyId = __masterPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0][i];
                        PortfolioCache __strategyPortfolioCache = p_args.DictPortfolioCache[__strategyId];

                        if (__strategyPortfolioCache.isClosed)
                            continue;

                        bool __isLocked = false;

                        bool __mustShowAsSub = CheckIfMustShowAsSub(__strategyPortfolioCache, p_args.DictPortfolioCache, p_args.AnalysisFrequencyType);
                        if (__mustShowAsSub)
                        {
                            // A strategy shown as a sub is matched under its first sub's ID,
                            // because that is the contentID its row was built with.
                            __strategyId = p_args.DictPortfolioCache[__strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0][0]].portfolioID;
                        }

                        BaseTOCElementData __strategyDataFind = __masterData.listChildren.Find(x => x.contentID == __strategyId);
                        if (__strategyDataFind != null)
                        {
                            CompeteTOCElementData __strategyData = __strategyDataFind as CompeteTOCElementData;

                            __strategyData.isLocked = __isLocked;
                            __strategyData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : false;
                            __strategyData.connectionMode = ConnectionMode.ONLINE;

                            // For a row standing for a sub, only the side note is refreshed; its
                            // name, type and dates stay as they were built.
                            if (__mustShowAsSub)
                            {
                                var __subPortfolioCache = p_args.DictPortfolioCache[__strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0][0]];

                                __strategyData.textSideNote = __subPortfolioCache.dictFixedPerDateData.Count > 0 ? __subPortfolioCache.dictFixedPerDateData[__subPortfolioCache.dictFixedPerDateData.Keys.Max()].marketValue.ToString() : "";
                                if(__subPortfolioCache.dictFixedPerDateData.Count == 0)
                                {
                                    Debug.Log("NO CACHED PER DATE DATA FOR STRATEGY PORTFOLIO: " + __strategyData.contentID);
                                }
                            }
                            else
                            {
                                __strategyData.textMessage = BeltatoBackend.GetStrategyName(__strategyPortfolioCache.investmentStrategy) + " Portfolio";
                                __strategyData.strategyType = __strategyPortfolioCache.investmentStrategy;
                                __strategyData.contentType = ContentType.COMPETITION;
                                __strategyData.modeType = ModeType.COMPETE;
                                __strategyData.portfolioType = __strategyPortfolioCache.portfolioType;
                                __strategyData.creationDate = __strategyPortfolioCache.inceptionDate;
                                __strategyData.textSideNote = __strategyPortfolioCache.dictFixedPerDateData.Count > 0 ? __strategyPortfolioCache.dictFixedPerDateData[__strategyPortfolioCache.dictFixedPerDateData.Keys.Max()].marketValue.ToString() : "";
                                if(__strategyPortfolioCache.dictFixedPerDateData.Count == 0)
                                {
                                    Debug.Log("NO CACHED PER DATE DATA FOR STRATEGY PORTFOLIO: " + __strategyData.contentID);
                                }

                                // Subs that have left the cache or closed are pruned before the
                                // remaining ones are refreshed and new ones appended.
                                for (int j = 0; j < __strategyData.listChildren.Count; j++)
                                {
                                    if (p_args.DictPortfolioCache.ContainsKey(__strategyData.listChildren[j].contentID))
                                    {
                                        if (p_args.DictPortfolioCache[__strategyData.listChildren[j].contentID].isClosed)
                                        {
                                            __strategyData.listChildren.RemoveAt(j);
                                            j--;
                                        }
                                    }
                                    else
                                    {
                                        __strategyData.listChildren.RemoveAt(j);
                                        j--;
                                    }
                                }

                                for (int j = 0; j < __strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0].Count; j++)
                                {
                                    string __subId = __strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0][j];
                                    PortfolioCache __subPortfolioCache = p_args.DictPortfolioCache[__subId];

                                    if (__subPortfolioCache.isClosed)
                                        continue;

                                    BaseTOCElementData __subDataFind = __strategyData.listChildren.Find(x => x.contentID == __subId);
                                    // Known subs get a fresh name and value from their latest date
                                    // entry; open subs without a row are appended after them.
                                    if (__subDataFind != null)
                                    {
                                        CompeteTOCElementData __subData = __subDataFind as CompeteTOCElementData;

                                        __subData.isLocked = __isLocked;
                                        __subData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : false;

                                        if(__subPortfolioCache.dictFixedPerDateData.Count > 0)
                                        {
                                            __subData.textMessage = BeltatoBackend.GetSubPortfolioName(__subPortfolioCache.investmentStrategy) +" Sub Portfolio " + __subPortfolioCache.dictFixedPerDateData[__subPortfolioCache.dictFixedPerDateData.Keys.Max()].subPortfolioNumber;
                                            __subData.textSideNote = __subPortfolioCache.dictFixedPerDateData[__subPortfolioCache.dictFixedPerDateData.Keys.Max()].marketValue.ToString();
                                        }
                                        else
                                        {
                                            __subData.textMessage = "Sub Portfolio";
                                            __subData.textSideNote = "";
                                            Debug.Log("NO CACHED PER DATE DATA FOR SUB PORTFOLIO: " + __subData.contentID);
                                        }
                                    }
                                    else
                                    {
                                        __strategyData.listChildren.Add(CreateCompeteSubPortfolioTOCElementData(__subPortfolioCache, __strategyData));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A strategy without a row is built the same way as in the rebuild
                            // branch and appended to the master's children.
                            CompeteTOCElementData __strategyData = new CompeteTOCElementData();

                            // Master -> Strategies -> Subs

                            __strategyData.height = 1;
                            __strategyData.textMessage = BeltatoBackend.GetStrategyName(__strategyPortfolioCache.investmentStrategy) + " Portfolio";
                            __strategyData.isLocked = __isLocked;
                            __strategyData.strategyType = __strategyPortfolioCache.investmentStrategy;
                            __strategyData.contentType = ContentType.COMPETITION;
                            __strategyData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : false;
                            __strategyData.connectionMode = ConnectionMode.ONLINE;
                            __strategyData.modeType = ModeType.COMPETE;
                            __strategyData.parent = __masterData;

                            if (CheckIfMustShowAsSub(__strategyPortfolioCache, p_args.DictPortfolioCache, p_args.AnalysisFrequencyType))
                            {
                                PortfolioCache __subPortfolioCache = p_args.DictPortfolioCache[__strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0][0]];
                                __strategyData.contentID = __subPortfolioCache.portfolioID;
                                __strategyData.textSideNote = __subPortfolioCache.dictFixedPerDateData.Count > 0 ? __subPortfolioCache.dictFixedPerDateData[__subPortfolioCache.dictFixedPerDateData.Keys.Max()].marketValue.ToString() : "";
                                __strategyData.portfolioType = __subPortfolioCache.portfolioType;
                                __strategyData.creationDate = __subPortfolioCache.inceptionDate;
                                __strategyData.listChildren = null;
                            }
                            else
                            {
                                __strategyData.contentID = __strategyPortfolioCache.portfolioID;
                                __strategyData.textSideNote = __strategyPortfolioCache.dictFixedPerDateData.Count > 0 ? __strategyPortfolioCache.dictFixedPerDateData[__strategyPortfolioCache.dictFixedPerDateData.Keys.Max()].marketValue.ToString() : "";
                                __strategyData.portfolioType = __strategyPortfolioCache.portfolioType;
                                __strategyData.creationDate = __strategyPortfolioCache.inceptionDate;

                                List<BaseTOCElementData> __listChildSubPortfolios = new List<BaseTOCElementData>();

                                // Adding Child           
                                for (int j = 0; j < __strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0].Count; j++)
                                {
                                    string __subId = __strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_args.AnalysisFrequencyType][0][j];
                                    PortfolioCache __subPortfolioCache = p_args.DictPortfolioCache[__subId];

                                    if (__subPortfolioCache.isClosed)
                                        continue;

                                    CompeteTOCElementData __subData = CreateCompeteSubPortfolioTOCElementData(__subPortfolioCache, __strategyData);

                                    __listChildSubPortfolios.Add(__subData);
                                }
                                __strategyData.listChildren = __listChildSubPortfolios;
                            }

                            __masterData.listChildren.Add(__strategyData);
                        }
                    }

                    // In Compete mode, a 'New Strategy Portfolio' row is appended while the master
                    // has fewer than five children. For example, three strategies give four rows.
                    // The next update prunes the add row and appends it again, so it does not pile
                    // up.
                    if (BeltatoBackend.instance.CurrentMode == ModeType.COMPETE)
                    {
                        if (__masterData.listChildren.Count < 5)
                        {
                            __masterData.listChildren.Add(CreateCompeteAddStrategyTOCElementData(__masterData));
                        }
                    }
                }
            }

            // In Compete mode, each row across the three levels is selected only if its contentID
            // equals the current portfolio ID. This overrides the master's default selection.
            // Outside Compete mode the flags are left unchanged.
            if (BeltatoBackend.instance.CurrentMode == ModeType.COMPETE) // Set IsSelected
            {
                CompeteInfo __competeInfo = BeltatoBackend.instance.CurrentGame.Compete;
                p_listTOCElementData?.ForEach((x) =>
                {
                    CompeteTOCElementData __element = x as CompeteTOCElementData;
                    __element.isSelected = __element.contentID == __competeInfo.currentPortfolioID;

                    if (__element.listChildren != null)
                    {
                        for (int i = 0; i < __element.listChildren.Count; i++)
                        {
                            __element.listChildren[i].isSelected = __element.listChildren[i].contentID == __competeInfo.currentPortfolioID;

                            if (__element.listChildren[i].listChildren != null)
                            {
                                for (int j = 0; j < __element.listChildren[i].listChildren.Count; j++)
                                {
                                    __element.listChildren[i].listChildren[j].isSelected = __element.listChildren[i].listChildren[j].contentID == __competeInfo.currentPortfolioID;
                                }
                            }
                        }
                    }
                });
            }

            // Returns the list object it was given, unless that was null or the tree was rebuilt
            // from scratch.
            return p_listTOCElementData;
        }

        private bool CheckIfMustShowAsSub(PortfolioCache p_strategyPortfolioCache, Dictionary<string, PortfolioCache> p_dictPortfolioCache, AnalysisFrequencyType p_analysisFrequencyType)
        {
            bool __check = false;

            // True only when the strategy is flagged showAsSub, its first child-ID list for the
            // frequency is non-empty, and that list's first sub is in the cache and open.
            if (p_strategyPortfolioCache.showAsSub && p_strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_analysisFrequencyType][0].Count > 0)
            {
                var __subID = p_strategyPortfolioCache.dictPeriodicChildPortfolioIDs[p_analysisFrequencyType][0][0];

                PortfolioCache __subCache;
                // A first sub missing from the cache gives false here rather than throwing, so
                // such a strategy keeps its normal row.
                if (p_dictPortfolioCache.TryGetValue(__subID, out __subCache))
                {
                    __check = __subCache.isClosed == false;
                }
            }

            return __check;
        }

        /// <summary>
        /// Tries to get updated ActivityTOCElementData containing TOC element texts
        /// </summary>
        /// <param name="p_activityTOCElementData"> Data to update </param>
        private void TryGetLeaderboardsRank(ActivityTOCElementData p_activityTOCElementData)
        {
            // The leaderboard group is the user's group, or the region when the group is null or
            // empty.
            string __group = String.IsNullOrEmpty(BeltatoBackend.instance.UserManager.User.userGroup) == true ? BeltatoBackend.instance.UserManager.User.region : BeltatoBackend.instance.UserManager.User.userGroup;

            BeltatoBackend.instance.CompeteManager.GetLeaderboardsRank(BeltatoBackend.instance.UserManager.User.email, __group, (p_rank, p_immediate) =>
            {
                if (p_rank != null)
                {
                    // Removes the retry handler subscribed in the null-rank branch, if any.
                    DataManager.instance.External.onInternetConnectionSuccess -= RetryLeaderboardsRank;

                    // For example, rank 3 out of 120 users gives the side note '3 of 120'.
                    p_activityTOCElementData.textSideNote = String.Format("{0} of {1}", p_rank.rank, p_rank.totalUsersAmount);
                }
                else
                {
                    // A single retry handler stays subscribed to onInternetConnectionSuccess,
                    // applied to the latest Leaderboards data.
                    _leaderboardsRankRetryData = p_activityTOCElementData;
                    DataManager.instance.External.onInternetConnectionSuccess -= RetryLeaderboardsRank;
                    DataManager.instance.External.onInternetConnectionSuccess += RetryLeaderboardsRank;

                    // A dash stands in the side note until a later retry returns a rank.
                    p_activityTOCElementData.textSideNote = "-";
                }

                // When p_immediate is false, the current tab is reloaded so the new side note
                // reaches spawned rows. When it is true, no reload happens here.
                if (!p_immediate)
                {
                    TryReloadForMenuTab(_currentMenuTab);
                }
            });
        }

        /// <summary>
        /// Runs on onInternetConnectionSuccess and retries the request for the data stored by the
        /// last null-rank answer.
        /// </summary>
        private void RetryLeaderboardsRank()
        {
            TryGetLeaderboardsRank(_leaderboardsRankRetryData);
        }

        /// <summary>
        /// Builds the 'New Strategy Portfolio' row under the master. Its fixed contentID never
        /// matches a cache key, and its MASTER type lets a selected click pass the Compete check in
        /// TOC_OnClick.
        /// </summary>
        private CompeteTOCElementData CreateCompeteAddStrategyTOCElementData(CompeteTOCElementData __masterData)
        {
            CompeteTOCElementData __newData = new CompeteTOCElementData();

            __newData.contentID = "ADD_STRATEGY";
            __newData.height = 1;
            __newData.textMessage = "New Strategy Portfolio";
            __newData.isLocked = false;
            __newData.strategyType = StrategyType.NONE;
            __newData.contentType = ContentType.COMPETITION;
            __newData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : false;
            __newData.connectionMode = ConnectionMode.ONLINE;
            __newData.modeType = ModeType.COMPETE;
            __newData.parent = __masterData;
            __newData.portfolioType = PortfolioType.MASTER;
            __newData.isAddPortfolio = true;

            return __newData;
        }

        /// <summary>
        /// Builds the height-2 root row from the master cache, selected by default. The Compete
        /// selection pass in CreateOrUpdateListCompeteTOCElement may clear that flag later.
        /// </summary>
        private CompeteTOCElementData CreateMasterTOCElementData(PortfolioCache __masterPortfolioCache)
        {
            CompeteTOCElementData __masterData = new CompeteTOCElementData();
            __masterData.contentID = __masterPortfolioCache.portfolioID;
            __masterData.height = 2;
            __masterData.textMessage = "Master Portfolio";
            __masterData.textSideNote = __masterPortfolioCache.dictFixedPerDateData.Count > 0 ? __masterPortfolioCache.dictFixedPerDateData[__masterPortfolioCache.dictFixedPerDateData.Keys.Max()].marketValue.ToString() : "";
            if(__masterPortfolioCache.dictFixedPerDateData.Count == 0)
            {
                Debug.Log("NO CACHED PER DATE DATA FOR MASTER PORTFOLIO: " + __masterData.contentID);
            }
            __masterData.isLocked = false;
            __masterData.isSelected = true;
            __masterData.strategyType = StrategyType.NONE;
            __masterData.contentType = ContentType.COMPETITION;
            __masterData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : false;
            __masterData.connectionMode = ConnectionMode.ONLINE;
            __masterData.portfolioType = __masterPortfolioCache.portfolioType;
            __masterData.creationDate = __masterPortfolioCache.inceptionDate;
            __masterData.modeType = ModeType.COMPETE;
            __masterData.parent = null;

            return __masterData;
        }

        /// <summary>
        /// Builds an add row for a strategy at sub height 0, typed STRATEGY_SUB and marked
        /// isAddPortfolio. Its contentID joins the 'ADD_SUB_' prefix with the strategy enum's name.
        /// </summary>
        private CompeteTOCElementData CreateCompeteAddSubPortfolioTOCElementData(PortfolioCache __strategyPortfolioCache, CompeteTOCElementData __strategyData)
        {
            CompeteTOCElementData __newData = new CompeteTOCElementData();

            __newData.contentID = "ADD_SUB_" + __strategyPortfolioCache.investmentStrategy;
            __newData.height = 0;
            __newData.textMessage = "New " + BeltatoBackend.GetSubPortfolioName(__strategyPortfolioCache.investmentStrategy) +" Sub Portfolio";
            __newData.isLocked = false;
            __newData.strategyType = __strategyPortfolioCache.investmentStrategy;
            __newData.contentType = ContentType.COMPETITION;
            __newData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : false;
            __newData.connectionMode = ConnectionMode.ONLINE;
            __newData.modeType = ModeType.COMPETE;
            __newData.parent = __strategyData;
            __newData.portfolioType = PortfolioType.STRATEGY_SUB;
            __newData.isAddPortfolio = true;

            return __newData;
        }

        /// <summary>
        /// Builds a height-0 sub row under the given strategy row. It is named from the strategy's
        /// sub name and the subPortfolioNumber of the latest date entry. With no date entries, it
        /// falls back to 'Sub Portfolio' and an empty side note.
        /// </summary>
        private CompeteTOCElementData CreateCompeteSubPortfolioTOCElementData(PortfolioCache __subPortfolioCache, CompeteTOCElementData __strategyData)
        {
            CompeteTOCElementData __newData = new CompeteTOCElementData();

            __newData.contentID = __subPortfolioCache.portfolioID;
            __newData.height = 0;
            if(__subPortfolioCache.dictFixedPerDateData.Count > 0)
            {
                __newData.textMessage = BeltatoBackend.GetSubPortfolioName(__subPortfolioCache.investmentStrategy)+" Sub Portfolio " + __subPortfolioCache.dictFixedPerDateData[__subPortfolioCache.dictFixedPerDateData.Keys.Max()].subPortfolioNumber;
                __newData.textSideNote = __subPortfolioCache.dictFixedPerDateData[__subPortfolioCache.dictFixedPerDateData.Keys.Max()].marketValue.ToString();
            }
            else
            {
                __newData.textMessage = "Sub Portfolio";
                __newData.textSideNote = "";
                Debug.Log("NO CACHED PER DATE DATA FOR SUB PORTFOLIO: "+__newData.contentID);
            }
            __newData.isLocked = false;
            __newData.strategyType = __subPortfolioCache.investmentStrategy;
            __newData.contentType = ContentType.COMPETITION;
            __newData.isValid = _currentConnectionMode == ConnectionMode.ONLINE ? true : false;
            __newData.connectionMode = ConnectionMode.ONLINE;
            __newData.portfolioType = __subPortfolioCache.portfolioType;
            __newData.creationDate = __subPortfolioCache.inceptionDate;
            __newData.modeType = ModeType.COMPETE;
            __newData.parent = __strategyData;
            __newData.listChildren = null;

            return __newData;
        }

        /// <summary>
        /// Gets the pool type for the designated MenuTab
        /// </summary>
        private PoolManager.PoolType GetPoolTypeForTab(ModeType p_menuTab)
        {
            // Each tab has its own pool, and any other mode throws ArgumentException. Spawning and
            // despawning therefore work only for these four tabs.
            switch (p_menuTab)
            {
                case (ModeType.LEARN):
                    return PoolManager.PoolType.TOC_ELEMENT_LESSONS;

                case (ModeType.SIMULATE):
                    return PoolManager.PoolType.TOC_ELEMENT_SIMULATE;

                case (ModeType.ACTIVITY):
                    return PoolManager.PoolType.TOC_ELEMENT_ACTIVITY;

                case (ModeType.COMPETE):
                    return PoolManager.PoolType.TOC_ELEMENT_COMPETE;

                default:
                    throw new ArgumentException(string.Format("{0} is not supported", p_menuTab));
            }
        }

        #region Listeners
        /// <summary>
        /// Treat TOCEelement on click
        /// </summary>
        private void TOC_OnClick(object p_source, OnClickTOCElementArgs p_args)
        {
            BaseTOCElement tocElement = p_source as BaseTOCElement;
            // Handling depends on the tab on screen, not on the mode stored in the row's data.
            switch (_currentMenuTab)
            {
                case (ModeType.LEARN):
                    // A valid Learn header toggles folding. An invalid header forwards the click
                    // instead, and a non-header is forwarded only when its data is selected.
                    if (tocElement.Data.isHeader)
                    {
                        if (tocElement.Data.isValid)
                        {
                            switch (tocElement.Data.isFoldedOut)
                            {
                                case (true):
                                    FoldIn(_currentMenuTab, tocElement);
                                    break;

                                case (false):
                                    FoldOut(_currentMenuTab, tocElement);
                                    break;
                            }
                        }
                        else
                        {
                            onClickTOCElement?.Invoke(p_source, p_args);
                        }
                    }
                    else
                    {
                        if (tocElement.Data.isSelected)
                        {
                            onClickTOCElement?.Invoke(p_source, p_args);
                        }
                    }
                    break;

                // SIMULATE and ACTIVITY forward a click only when the row's data is selected.
                case (ModeType.SIMULATE):
                    if (tocElement.Data.isSelected)
                    {
                        onClickTOCElement?.Invoke(p_source, p_args);
                    }

                    break;
                case (ModeType.ACTIVITY):
                    if (tocElement.Data.isSelected)
                    {
                        onClickTOCElement?.Invoke(p_source, p_args);
                    }

                    break;
                case (ModeType.COMPETE):
                    // Compete forwards a selected row only when its type is MASTER or BLANK. That
                    // covers the master row, the 'Enter Compete' row and the 'New Strategy
                    // Portfolio' row; rows with any other portfolio type are not forwarded.
                    CompeteTOCElementData competeTocData = tocElement.Data as CompeteTOCElementData;

                    if (tocElement.Data.isSelected)
                    {
                        if (competeTocData.portfolioType == PortfolioType.MASTER || competeTocData.portfolioType == PortfolioType.BLANK)
                        {
                            onClickTOCElement?.Invoke(p_source, p_args);
                        }
                    }
                    break;
            }

        }


        #endregion

        #endregion
    }
}
