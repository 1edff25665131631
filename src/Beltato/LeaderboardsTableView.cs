/*
 * Shows a leaderboard as a table with a fixed name column that scrolls vertically and a body of
 * metric columns that scrolls both ways. A header row also scrolls sideways, and the three scroll
 * views copy positions to one another. Only a fixed pool of row objects exists, and
 * HandlerScrollValueChanged reuses them on every scroll by repainting each with the member that
 * falls under it. Sorting by a header column reorders the displayed member list, resizes the
 * scroll contents, works out the scroll range where the current user's row is visible, and
 * repaints the rows. Initialize must run before Activate, FinishRefresh or any scrolling, because
 * it creates the tween service, the listeners and the rows that everything else uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using Albeza;
using Albeza.TweenService;
using Beltato.Static;
using Beltato.Optimization.Render;

namespace Beltato
{
    /// <summary>
    /// Members used here but not declared here, such as _listLeaderboardMembersDisplayed,
    /// getListLeaderboardsMembers, _rankIsOn, _allGroupsIsOn and onRequestOpenLeaderboardsInfoCard,
    /// are inherited from LeaderboardsView.
    /// </summary>
    public sealed class LeaderboardsTableView : LeaderboardsView
    {
        /// <summary>
        /// Raised at the end of every sort with the column that is now active, including sorts
        /// started by FinishRefresh and ShowAllGroups.
        /// </summary>
        public Action<LeaderboardsToggleValueType> onToggleValueChanged;

        /// <summary>
        /// Size of the row pool. Only this many name/body row pairs ever exist, however many
        /// members the list holds.
        /// </summary>
        private const int NUMBER_LINES = 25;
        /// <summary>
        /// Added to the scroll shadow heights so the shadows also cover the header row.
        /// </summary>
        private const float LINE_HEADER_HEIGHT = 73f;
        /// <summary>
        /// Height of a normal row. It is also the step used to turn a content scroll offset into a
        /// member index.
        /// </summary>
        private const float LINE_HEIGHT = 86f;
        /// <summary>
        /// The current user's row is taller. LINE_PLAYER_HEIGHT - LINE_HEIGHT = 48 is the extra
        /// space, which matches the heightOffset used to push later rows down.
        /// </summary>
        private const float LINE_PLAYER_HEIGHT = 134f;

        [Header("Go To Buttons")]
        [SerializeField] private float _goToDuration = 0.75f;

        [SerializeField] private Transform _contentsHeaderHorizontal;
        /// <summary>
        /// Parent for the pooled name-column rows.
        /// </summary>
        [SerializeField] private Transform _contentsVertical;
        /// <summary>
        /// Parent for the pooled body rows, which scroll horizontally with the metric columns.
        /// </summary>
        [SerializeField] private Transform _contentsHorizontal;

        [Header("UI Components")]
        [SerializeField] private Image _loadingView;
        /// <summary>
        /// The two shadows are hidden on wide screens. On narrower ones, the header scroll handler
        /// shows or hides them by horizontal offset.
        /// </summary>
        [SerializeField] private Image _scrollShadowLeft;
        [SerializeField] private Image _scrollShadowRight;

        [SerializeField] private ScrollRect _scrollViewHeaderHorizontal;
        /// <summary>
        /// Drives row recycling. Its content y offset is the value every index and button
        /// calculation reads.
        /// </summary>
        [SerializeField] private ScrollRect _scrollViewVertical;
        [SerializeField] private ScrollRect _scrollViewHorizontal;

        [SerializeField] private LeaderboardsHeaderLine _leaderboardsHeaderLine;
        [SerializeField] private Button _goToTopButton;
        [SerializeField] private Button _goToMeTopButton;
        [SerializeField] private Button _goToMeBottomButton;

        /// <summary>
        /// _isUpdated lets a sort tell whether moving the scroll position already repainted the
        /// rows. _hasPlayer is set only in FinishRefresh and stays fixed until the next refresh.
        /// </summary>
        private bool _isUpdated, _hasPlayer;
        /// <summary>
        /// Number of rows that fit in the vertical viewport, rounded up.
        /// </summary>
        private int _visibleFieldsCount;
        /// <summary>
        /// Content y thresholds worked out at each sort. At or above the min, the user's row has
        /// scrolled off the top. At or below the max, it is still below the viewport.
        /// </summary>
        private float _fieldsHeight, _maxVisiblePlayerRankHeight, _minVisiblePlayerRankHeight;
        /// <summary>
        /// None marks that no activation has happened yet, which Activate uses to pick the default
        /// sort.
        /// </summary>
        private LeaderboardsToggleValueType _currentToggle = LeaderboardsToggleValueType.None;
        /// <summary>
        /// One tween at a time drives the go-to scrolling. Sorting, a mouse press and Deactivate
        /// all cancel it.
        /// </summary>
        private ITweenService _scrollTweenService;

        /// <summary>
        /// Pool of name rows. Each one holds a link to its paired body row through
        /// leaderboardsBodyLine.
        /// </summary>
        private List<LeaderboardsUserLine> _listLeaderboardLines;
        private LeaderboardsToggle.ToggleStateType _currentToggleState;

        #region Main methods
        /// <summary>
        /// Sets up the view once and must run before Activate. The rows must exist before Activate
        /// touches them, and the tween service must exist before AUpdate or Deactivate use it.
        /// </summary>
        public void Initialize()
        {
            _scrollTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            gameObject.SetActive(true);
            ListenEvents();
            _leaderboardsHeaderLine.Initialize();
            // Uses the vertical scroll view's rect height to work out _visibleFieldsCount, so that
            // rect must already have its final size.
            CreateLeaderboardsUserInfoLines();

            RectTransform goToMeBottomButtonRecTransform = _goToMeBottomButton.GetComponent<RectTransform>();
            RectTransform goToMeTopButtonRecTransform = _goToMeTopButton.GetComponent<RectTransform>();
            RectTransform goToTopButtonRecTransform = _goToTopButton.GetComponent<RectTransform>();

            // Setting anchorMin.x and anchorMax.x both to 0.5 pins each go-to button to the
            // horizontal center of its parent and leaves its vertical anchoring as it was.
            goToMeBottomButtonRecTransform.anchorMin = new Vector2(0.5f, goToMeBottomButtonRecTransform.anchorMin.y);
            goToMeBottomButtonRecTransform.anchorMax = new Vector2(0.5f, goToMeBottomButtonRecTransform.anchorMax.y);

            goToMeTopButtonRecTransform.anchorMin = new Vector2(0.5f, goToMeTopButtonRecTransform.anchorMin.y);
            goToMeTopButtonRecTransform.anchorMax = new Vector2(0.5f, goToMeTopButtonRecTransform.anchorMax.y);

            goToTopButtonRecTransform.anchorMin = new Vector2(0.5f, goToTopButtonRecTransform.anchorMin.y);
            goToTopButtonRecTransform.anchorMax = new Vector2(0.5f, goToTopButtonRecTransform.anchorMax.y);

            // Only the vertical and body scroll views get this sensitivity. The header scroll view
            // keeps its own, since its position follows the body.
            _scrollViewVertical.scrollSensitivity = 40f;
            _scrollViewHorizontal.scrollSensitivity = 40f;
        }

        /// <summary>
        /// AddListener does not skip duplicates, so each call adds another copy of every handler.
        /// It is reached only through Initialize.
        /// </summary>
        private void ListenEvents()
        {
            _goToTopButton.onClick.AddListener(GoToTop);
            _goToMeTopButton.onClick.AddListener(GoToPlayer);
            _goToMeBottomButton.onClick.AddListener(GoToPlayer);
            // Every vertical scroll change repaints and repositions the pooled rows.
            _scrollViewVertical.onValueChanged.AddListener(HandlerScrollValueChanged);
            _scrollViewHorizontal.onValueChanged.AddListener(ScrollViewHorizontal_OnValueChanged);
            _scrollViewHeaderHorizontal.onValueChanged.AddListener(ScrollViewHeaderHorizontal_OnValueChanged);
            _leaderboardsHeaderLine.onToggleValue += LeaderboardsHeaderLine_OnToggleValue;
        }

        /// <summary>
        /// A click on a header column re-sorts by that column and then scrolls to the current user.
        /// </summary>
        private void LeaderboardsHeaderLine_OnToggleValue(object p_sender, LeaderboardsToggle.ValueChangedEventArgs p_args)
        {
            SortLeaderboardsDictByToggleValue(p_args.toggleValueType, p_args.toggleStateType);
        }

        /// <summary>
        /// Refreshes the layout for the current camera and restores the view state. ShowAllGroups
        /// ends in a sort with the saved column, so the rows are repainted and the view jumps to
        /// the user.
        /// </summary>
        public override void Activate(LeaderboardsPageArgs p_leaderboardsPageArgs)
        {
            base.Activate(p_leaderboardsPageArgs);
            // On first activation only, the default sort is the Beltato score, descending. Later
            // activations keep the user's column.
            if (_currentToggle == LeaderboardsToggleValueType.None)
            {
                _currentToggle = LeaderboardsToggleValueType.Beltato;
                _currentToggleState = LeaderboardsToggle.ToggleStateType.DESCENDING;
            }

            // The header and every pooled row recompute their rect transforms before
            // InitializeScrollViews reads the header's NameFieldWidth.
            _leaderboardsHeaderLine.UpdateLineRectTransformForCurrentCameraPerspective();
            _listLeaderboardLines.ForEach(x => x.UpdateLineRectTransformForCurrentCameraPerspective());
            InitializeScrollViews();
            ActivateRank(_rankIsOn, true);
            ShowAllGroups(_allGroupsIsOn);
        }

        /// <summary>
        /// Public and not a Unity message name, so it runs only when something calls it. On the
        /// frame the left button goes down, it stops the go-to tween and all scroll inertia so the
        /// user's drag takes over at once.
        /// </summary>
        public void AUpdate()
        {
            if (Input.GetMouseButtonDown(0))
            {
                _scrollTweenService.CancelTween();
                _scrollViewVertical.StopMovement();
                _scrollViewHorizontal.StopMovement();
                _scrollViewHeaderHorizontal.StopMovement();
            }
        }

        /// <summary>
        /// Cancelling the tween stops it from writing scroll positions while the view is hidden.
        /// </summary>
        public void Deactivate()
        {
            gameObject.SetActive(false);
            _scrollTweenService.CancelTween();
        }

        /// <summary>
        /// Sizes the name column to the header's NameFieldWidth and starts both horizontal scroll
        /// views 6 units to the right of it, so the header and body columns line up beside the
        /// names.
        /// </summary>
        private void InitializeScrollViews()
        {
            RectTransform scrollViewVerticalRectTransform = _scrollViewVertical.GetComponent<RectTransform>();
            scrollViewVerticalRectTransform.sizeDelta = new Vector2(_leaderboardsHeaderLine.NameFieldWidth, scrollViewVerticalRectTransform.sizeDelta.y);

            RectTransform scrollViewHeaderHorizontalRectTransform = _scrollViewHeaderHorizontal.GetComponent<RectTransform>();
            RectTransform scrollViewHorizontalRectTransform = _scrollViewHorizontal.GetComponent<RectTransform>();
            scrollViewHeaderHorizontalRectTransform.offsetMin = new Vector2(_leaderboardsHeaderLine.NameFieldWidth + 6f, scrollViewHeaderHorizontalRectTransform.offsetMin.y);
            scrollViewHorizontalRectTransform.offsetMin = new Vector2(_leaderboardsHeaderLine.NameFieldWidth + 6f, scrollViewHorizontalRectTransform.offsetMin.y);

            // At an aspect ratio of 1.7 or more, both shadows are turned off here. The header
            // scroll handler only toggles them below 1.7, so they stay off on wide screens.
            if (CameraManager.instance.GetCurrentAspectRatio() >= 1.7)
            {
                _scrollShadowLeft.gameObject.SetActive(false);
                _scrollShadowRight.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Spawns NUMBER_LINES pairs from the pool: a name row under the vertical content and a
        /// body row under the horizontal content. The two are linked so that each repaint fills
        /// both halves together.
        /// </summary>
        private void CreateLeaderboardsUserInfoLines()
        {
            if (_listLeaderboardLines == null)
            {
                _listLeaderboardLines = new List<LeaderboardsUserLine>();
            }

            for (int i = 0; i < NUMBER_LINES; i++)
            {
                LeaderboardsUserLine leaderboardsUserLine = PoolManager.Instance.Spawn<LeaderboardsUserLine>(PoolManager.PoolType.LEADERBOARDS_USER_INFO_LINE, _contentsVertical);
                LeaderboardsUserBodyLine leaderboardsUserBodyLine = PoolManager.Instance.Spawn<LeaderboardsUserBodyLine>(PoolManager.PoolType.LEADERBOARDS_USER_BODY_LINE, _contentsHorizontal);

                Vector3 posY = leaderboardsUserLine.RectTransform.localPosition;
                // Stacks the rows downward by their own height. HandlerScrollValueChanged later
                // overwrites these positions on every repaint.
                posY.y = -leaderboardsUserLine.RectTransform.sizeDelta.y * i;

                leaderboardsUserLine.leaderboardsBodyLine = leaderboardsUserBodyLine;
                leaderboardsUserLine.Initialize();
                // A pooled row may still hold the handler from an earlier spawn. Removing it first
                // keeps exactly one subscription.
                leaderboardsUserLine.onClickButtonName -= Line_OnClickButtonName;
                leaderboardsUserLine.onClickButtonName += Line_OnClickButtonName;
                leaderboardsUserLine.SetLocalPosition(posY);
                leaderboardsUserLine.SetHighlight(false);
                _listLeaderboardLines.Add(leaderboardsUserLine);
            }

            // The list order follows the GameObject names rather than spawn order, and
            // HandlerScrollValueChanged maps list slot i to member index + i.
            _listLeaderboardLines = _listLeaderboardLines.OrderBy(field => field.name).ToList();

            _fieldsHeight = LINE_HEIGHT;
            // Example: a viewport 600 high gives 600 / 86 = 6.98, which rounds up to 7 visible
            // rows.
            _visibleFieldsCount = Mathf.CeilToInt(Mathf.Abs((_scrollViewVertical.transform as RectTransform).rect.height) / Mathf.Abs(_fieldsHeight));
        }

        /// <summary>
        /// Looks the clicked row up by email in the full member list rather than the displayed one.
        /// If no member matches, Find yields null and that null is passed in the event args.
        /// </summary>
        private void Line_OnClickButtonName(object p_sender, EventArgs p_args)
        {
            LeaderboardMember leaderboardMember = getListLeaderboardsMembers().Find(x => x.Email == (p_sender as LeaderboardsUserLine).Email);
            onRequestOpenLeaderboardsInfoCard?.Invoke(p_sender, new RequestOpenLeaderboardsInfoCardEventArgs(leaderboardMember));
        }

        /// <summary>
        /// Returns each body row and its name row to their own pools, then empties the list. The
        /// body row is reached through the name row's link.
        /// </summary>
        private void DestroyLeaderboardsUserInfoLines()
        {
            for (int i = 0; i < _listLeaderboardLines.Count; i++)
            {
                PoolManager.Instance.Despawn(PoolManager.PoolType.LEADERBOARDS_USER_BODY_LINE, _listLeaderboardLines[i].leaderboardsBodyLine.gameObject);
                PoolManager.Instance.Despawn(PoolManager.PoolType.LEADERBOARDS_USER_INFO_LINE, _listLeaderboardLines[i].gameObject);
            }

            _listLeaderboardLines.Clear();
        }

        /// <summary>
        /// Reorders _listLeaderboardMembersDisplayed for the chosen column, resizes both scroll
        /// contents, recomputes the user's visibility thresholds and repaints. The column and
        /// direction are saved first so that ShowAllGroups can repeat the sort later.
        /// </summary>
        private void SortLeaderboardsDictByToggleValue(LeaderboardsToggleValueType p_toggleValueType, LeaderboardsToggle.ToggleStateType p_toggleStateType, bool p_goToPlayer = true)
        {
            _currentToggle = p_toggleValueType;
            _currentToggleState = p_toggleStateType;

            // For rank-based columns, DESCENDING lists members that have the value by rank 1, 2, 3
            // and so on, followed by members without it. The other direction puts members without
            // the value first, then the highest rank number down to 1. OrderBy is stable, so tied
            // ranks keep their previous order.
            Func<LeaderboardValue, List<LeaderboardMember>> OrderListByRanks = p_leaderboardsValue =>
            {
                if (p_toggleStateType == LeaderboardsToggle.ToggleStateType.DESCENDING)
                {
                    return new List<LeaderboardMember>(_listLeaderboardMembersDisplayed.Where(c => c.dictLeaderboardsValues.ContainsKey(p_leaderboardsValue))
                        .OrderBy(c => c.dictLeaderboardsValues[p_leaderboardsValue].rank)
                        .Concat(_listLeaderboardMembersDisplayed.Where(c => !c.dictLeaderboardsValues.ContainsKey(p_leaderboardsValue))));
                }
                else
                {
                    return new List<LeaderboardMember>(_listLeaderboardMembersDisplayed.Where(x => !x.dictLeaderboardsValues.ContainsKey(p_leaderboardsValue))
                        .Concat(_listLeaderboardMembersDisplayed.Where(x => x.dictLeaderboardsValues.ContainsKey(p_leaderboardsValue))
                        .OrderByDescending(x => x.dictLeaderboardsValues[p_leaderboardsValue].rank)));
                }
            };

            // The switch has no default, so any other toggle value leaves the current order
            // unchanged.
            switch (p_toggleValueType)
            {
                case LeaderboardsToggleValueType.Name:
                    // For the Name column, the directions are reversed relative to their labels:
                    // ASCENDING gives Z to A and DESCENDING gives A to Z.
                    if (p_toggleStateType == LeaderboardsToggle.ToggleStateType.ASCENDING)
                    {
                        _listLeaderboardMembersDisplayed = _listLeaderboardMembersDisplayed.OrderByDescending(x => x.Name).ToList();
                    }
                    else
                    {
                        _listLeaderboardMembersDisplayed = _listLeaderboardMembersDisplayed.OrderBy(x => x.Name).ToList();
                    }

                    break;

                case LeaderboardsToggleValueType.Beltato:
                    _listLeaderboardMembersDisplayed = OrderListByRanks.Invoke(LeaderboardValue.BeltatoNumber);
                    break;

                case LeaderboardsToggleValueType.Alpha:
                    _listLeaderboardMembersDisplayed = OrderListByRanks.Invoke(LeaderboardValue.Alpha);
                    break;

                case LeaderboardsToggleValueType.Beta:
                    _listLeaderboardMembersDisplayed = OrderListByRanks.Invoke(LeaderboardValue.Beta);
                    break;

                case LeaderboardsToggleValueType.PortfolioRisk:
                    _listLeaderboardMembersDisplayed = OrderListByRanks.Invoke(LeaderboardValue.Risk);
                    break;

                case LeaderboardsToggleValueType.PortfolioReturn:
                    _listLeaderboardMembersDisplayed = OrderListByRanks.Invoke(LeaderboardValue.AveragePeriodicReturn);
                    break;

                case LeaderboardsToggleValueType.PortfolioSharpeRatio:
                    _listLeaderboardMembersDisplayed = OrderListByRanks.Invoke(LeaderboardValue.SharpeRatio);
                    break;

                case LeaderboardsToggleValueType.Mrap:
                    _listLeaderboardMembersDisplayed = OrderListByRanks.Invoke(LeaderboardValue.MRAP);
                    break;
            }

            // A running go-to tween would otherwise keep scrolling toward a position from the old
            // order.
            _scrollTweenService.CancelTween();

            // One-based position of the current user in the new order, or 0 when the user is not
            // listed, because FindIndex returns -1.
            int playerIndex = _listLeaderboardMembersDisplayed.FindIndex(x => x.Email == BeltatoBackend.instance.UserManager.User.email) + 1;

            // Example: with playerIndex 10 and 7 visible rows, min = 10*86 + 134 - 86 - 67 = 841
            // and max = (10 - 7)*86 + 48 - 67 = 239. Above 841 the top go-to-me button shows, and
            // below 239 the bottom one shows.
            _minVisiblePlayerRankHeight = playerIndex * LINE_HEIGHT + LINE_PLAYER_HEIGHT - LINE_HEIGHT - 67f;
            _maxVisiblePlayerRankHeight = (playerIndex - _visibleFieldsCount) * LINE_HEIGHT + LINE_PLAYER_HEIGHT - LINE_HEIGHT - 67f;

            // With the user present, one row is 134 high instead of 86. For example, 100 members
            // give 99*86 + 134 = 8648 instead of 8600.
            _scrollViewVertical.content.sizeDelta = playerIndex > 0 ? new Vector2(_scrollViewVertical.content.sizeDelta.x, (_listLeaderboardMembersDisplayed.Count - 1f) * _fieldsHeight + LINE_PLAYER_HEIGHT) :
                new Vector2(_scrollViewVertical.content.sizeDelta.x, _listLeaderboardMembersDisplayed.Count * _fieldsHeight);

            _scrollViewHorizontal.content.sizeDelta = playerIndex > 0 ? new Vector2(_scrollViewHorizontal.content.sizeDelta.x, (_listLeaderboardMembersDisplayed.Count - 1f) * _fieldsHeight + LINE_PLAYER_HEIGHT) :
                new Vector2(_scrollViewHorizontal.content.sizeDelta.x, _listLeaderboardMembersDisplayed.Count * _fieldsHeight);

            // Both shadows span the whole scrollable body plus the header row.
            _scrollShadowLeft.rectTransform.sizeDelta = new Vector2(_scrollShadowLeft.rectTransform.sizeDelta.x, _scrollViewHorizontal.content.rect.height + LINE_HEADER_HEIGHT);
            _scrollShadowRight.rectTransform.sizeDelta = new Vector2(_scrollShadowRight.rectTransform.sizeDelta.x, _scrollViewHorizontal.content.rect.height + LINE_HEADER_HEIGHT);

            // Cleared so the check below can tell whether setting the scroll position fired
            // HandlerScrollValueChanged.
            _isUpdated = false;

            // FinishRefresh passes false because it tweens to the user itself right after sorting.
            if (p_goToPlayer)
                _scrollViewVertical.verticalNormalizedPosition = GetPlayerNormalizedVerticalPosition();

            // If no scroll event repainted the rows, they are repainted here, so every sort ends
            // with rows that match the new order.
            if (!_isUpdated)
                HandlerScrollValueChanged(Vector2.zero);
            onToggleValueChanged?.Invoke(_currentToggle);
        }

        /// <summary>
        /// Moves each ordinal suffix just past its rank text: x = max(text length + 2, 20). A
        /// 30-wide rank text gives 32, and a 10-wide one gives the minimum of 20. It is called only
        /// for the user's own row.
        /// </summary>
        private void PositionOrdinalNumbers(LeaderboardsUserLine p_userLine)
        {
            p_userLine.leaderboardsBodyLine.rankField.ordinalText.anchoredPosition = new Vector3(Mathf.Max(p_userLine.leaderboardsBodyLine.rankField.rankLabel.CalculateLengthOfMessage() + 2, 20), 0);
            p_userLine.leaderboardsBodyLine.alphaField.ordinalText.anchoredPosition = new Vector3(Mathf.Max(p_userLine.leaderboardsBodyLine.alphaField.rankLabel.CalculateLengthOfMessage() + 2, 20), 0);
            p_userLine.leaderboardsBodyLine.betaField.ordinalText.anchoredPosition = new Vector3(Mathf.Max(p_userLine.leaderboardsBodyLine.betaField.rankLabel.CalculateLengthOfMessage() + 2, 20), 0);
            p_userLine.leaderboardsBodyLine.mrapField.ordinalText.anchoredPosition = new Vector3(Mathf.Max(p_userLine.leaderboardsBodyLine.mrapField.rankLabel.CalculateLengthOfMessage() + 2, 20), 0);
            p_userLine.leaderboardsBodyLine.returnField.ordinalText.anchoredPosition = new Vector3(Mathf.Max(p_userLine.leaderboardsBodyLine.returnField.rankLabel.CalculateLengthOfMessage() + 2, 20), 0);
            p_userLine.leaderboardsBodyLine.riskField.ordinalText.anchoredPosition = new Vector3(Mathf.Max(p_userLine.leaderboardsBodyLine.riskField.rankLabel.CalculateLengthOfMessage() + 2, 20), 0);
            p_userLine.leaderboardsBodyLine.sharpeRatioField.ordinalText.anchoredPosition = new Vector3(Mathf.Max(p_userLine.leaderboardsBodyLine.sharpeRatioField.rankLabel.CalculateLengthOfMessage() + 2, 20), 0);
        }

        /// <summary>
        /// Maps the middle of the user's visibility band onto ScrollRect's normalized range, where
        /// 1 is the top. Example: 100 members with 7 visible gives bottom = 93*86 = 7998. A
        /// midpoint of (841 + 239)/2 = 540 gives (540 - 7998)/(0 - 7998) ≈ 0.93. InverseLerp clamps
        /// the result to 0..1.
        /// </summary>
        private float GetPlayerNormalizedVerticalPosition()
        {
            float bottomPosition = (_listLeaderboardMembersDisplayed.Count - _visibleFieldsCount) * _fieldsHeight;
            float upPosition = 0;
            float playerPosition = (_minVisiblePlayerRankHeight + _maxVisiblePlayerRankHeight) / 2;

            return Mathf.InverseLerp(bottomPosition, upPosition, playerPosition);
        }

        /// <summary>
        /// Picks the English suffix from the last two digits. 1 gives "st", 22 gives "nd", 103
        /// gives "rd", and 11, 12, 13, 111 and 0 give "th" because of the tens check. A negative
        /// number has a negative remainder in C#, so it falls to "th".
        /// </summary>
        public string GetOrdinalSufix(int p_number)
        {
            int lastDigit = p_number % 10;
            int tens = (p_number / 10) % 10;

            if (tens == 1)
                return "th";

            switch (lastDigit)
            {
                case 1: return "st";
                case 2: return "nd";
                case 3: return "rd";
                default: return "th";
            }
        }

        /// <summary>
        /// Colors signed metrics by sign after rounding to two decimals. Callers pass percentages
        /// already multiplied by 100, so 0.004 rounds to 0 and is neutral, while -0.006 rounds to
        /// -0.01 and is negative. Types not listed, such as Risk and Beta, are always neutral.
        /// </summary>
        private Color GetColorForValue(LeaderboardValue p_type, float p_value = 0)
        {
            switch (p_type)
            {
                case LeaderboardValue.Return:
                case LeaderboardValue.SharpeRatio:
                case LeaderboardValue.Alpha:
                case LeaderboardValue.MRAP:
                case LeaderboardValue.AveragePeriodicReturn:
                    double positive = Math.Round(p_value, 2);

                    if (positive > 0)
                    {
                        return LeaderboardsColors.colorPositive;
                    }
                    else if (positive < 0)
                    {
                        return LeaderboardsColors.colorNegative;
                    }
                    else
                    {
                        return LeaderboardsColors.colorNeutral;
                    }

                default:
                    return LeaderboardsColors.colorNeutral;
            }
        }

        private void HandlerBackToHubButtonClick()
        {
        }

        /// <summary>
        /// Eases the vertical scroll from where it is to 1, the top of the content. It passes no
        /// completion callback and ticks on the normal Update clock.
        /// </summary>
        private void GoToTop()
        {
            float currentValue = _scrollViewVertical.verticalNormalizedPosition;
            _scrollTweenService.StartNewTween(currentValue, 1f, _goToDuration, EaseType.SINE_OUT,
                p_value =>
                {
                    _scrollViewVertical.verticalNormalizedPosition = p_value;
                }, null, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        /// <summary>
        /// The target is computed at call time from the thresholds set by the last sort, so it
        /// reflects the current order.
        /// </summary>
        private void GoToPlayer()
        {
            float currentValue = _scrollViewVertical.verticalNormalizedPosition;
            float targetValue = GetPlayerNormalizedVerticalPosition();
            _scrollTweenService.StartNewTween(currentValue, targetValue, _goToDuration, EaseType.SINE_OUT,
                p_value =>
                {
                    _scrollViewVertical.verticalNormalizedPosition = p_value;
                }, null, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }
        #endregion

        #region Refresh methods
        /// <summary>
        /// Shows the loading overlay until StopRefresh or FinishRefresh hides it.
        /// </summary>
        public void StartRefresh()
        {
            _loadingView.enabled = true;
        }

        /// <summary>
        /// The overlay is hidden only when the member list exists and is not empty. A null or empty
        /// list leaves it showing.
        /// </summary>
        public void StopRefresh()
        {
            if (getListLeaderboardsMembers() == null)
                return;

            if (getListLeaderboardsMembers().Count > 0)
                _loadingView.enabled = false;
        }

        /// <summary>
        /// Takes the fresh member list from the base view, records whether the user is in it, and
        /// resets the header toggles. It then sorts by Beltato descending without jumping and
        /// tweens to the user's row.
        /// </summary>
        public override void FinishRefresh()
        {
            base.FinishRefresh();
            _listLeaderboardMembersDisplayed = getListLeaderboardsMembers();
            // This is the only place _hasPlayer is set. It controls the go-to-me buttons and the
            // 48-unit row offset until the next refresh.
            _hasPlayer = _listLeaderboardMembersDisplayed.Find(x => x.Email == BeltatoBackend.instance.UserManager.User.email) != null;
            _loadingView.enabled = false;
            _scrollViewVertical.verticalNormalizedPosition = GetPlayerNormalizedVerticalPosition();
            _leaderboardsHeaderLine.ResetTogglesDictionaryValues();
            // This sort passes false for going to the player, so the scroll is not snapped here.
            // GoToPlayer then animates to the user from the current position.
            SortLeaderboardsDictByToggleValue(LeaderboardsToggleValueType.Beltato, LeaderboardsToggle.ToggleStateType.DESCENDING, false);
            GoToPlayer();
        }
        #endregion

        /// <summary>
        /// Copies the header's horizontal offset to the body. On narrower screens, it shows the
        /// left shadow once the content has moved left past -1 and hides the right shadow at -384.9
        /// or beyond.
        /// </summary>
        private void ScrollViewHeaderHorizontal_OnValueChanged(Vector2 p_value)
        {
            _scrollViewHorizontal.content.anchoredPosition = new Vector2(_scrollViewHeaderHorizontal.content.anchoredPosition.x, _scrollViewHorizontal.content.anchoredPosition.y);
            if (CameraManager.instance.GetCurrentAspectRatio() < 1.7)
            {
                if (_scrollViewHeaderHorizontal.content.anchoredPosition.x > -1)
                {
                    _scrollShadowLeft.gameObject.SetActive(false);
                }
                else
                {
                    _scrollShadowLeft.gameObject.SetActive(true);
                }

                if (_scrollViewHeaderHorizontal.content.anchoredPosition.x <= -384.9)
                {
                    _scrollShadowRight.gameObject.SetActive(false);
                }
                else
                {
                    _scrollShadowRight.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Copies the body's x to the header and its y to the name column, so a drag on the body
        /// moves all three views together.
        /// </summary>
        private void ScrollViewHorizontal_OnValueChanged(Vector2 p_value)
        {
            _scrollViewHeaderHorizontal.content.anchoredPosition = new Vector2(_scrollViewHorizontal.content.anchoredPosition.x, _scrollViewHeaderHorizontal.content.anchoredPosition.y);
            _scrollViewVertical.content.anchoredPosition = new Vector2(_scrollViewVertical.content.anchoredPosition.x, _scrollViewHorizontal.content.anchoredPosition.y);
        }

        /// <summary>
        /// Repaints the row pool for the current vertical offset. It picks the first member index
        /// so the pool is centered on the viewport, fills each row from member index + i, and
        /// places each row at that member's absolute y, which lets a few rows cover any list
        /// length.
        /// </summary>
        private void HandlerScrollValueChanged(Vector2 p_value)
        {
            // With no members, every pooled row is hidden and nothing else is updated.
            if (_listLeaderboardMembersDisplayed == null || _listLeaderboardMembersDisplayed.Count == 0)
            {
                _listLeaderboardLines.ForEach(x => x.SetActive(false));
                return;
            }

            _isUpdated = true;
            _scrollViewHorizontal.content.anchoredPosition = new Vector2(_scrollViewHorizontal.content.anchoredPosition.x, _scrollViewVertical.content.anchoredPosition.y);

            float y = _scrollViewVertical.content.anchoredPosition.y;

            // The top go-to-me button shows once the user's row has scrolled above the viewport.
            // The go-to-top button shows only when that button is hidden and the content has moved
            // at least half a row. The bottom button shows while the user's row is still below.
            _goToMeTopButton.gameObject.SetActive(y >= _minVisiblePlayerRankHeight && _hasPlayer);
            _goToTopButton.gameObject.SetActive(!_goToMeTopButton.IsActive() && y >= _fieldsHeight / 2);
            _goToMeBottomButton.gameObject.SetActive(y <= _maxVisiblePlayerRankHeight && _hasPlayer);

            int index = 0;

            // Extra rows beyond the visible count are split evenly above and below the viewport.
            // Example: 25 rows and 7 visible give (25 - 7)/2 = 9. Without the user, y = 1720 gives
            // floor(1720/86) - 9 = 11. The clamp to 0..count - 25 keeps index + i inside the list.
            if (_listLeaderboardMembersDisplayed.Count > _listLeaderboardLines.Count)
            {
                if (_hasPlayer)
                {
                    // With the user present, the taller row is accounted for by subtracting 134
                    // and adding one row before dividing by 86.
                    index = Mathf.FloorToInt((_scrollViewVertical.content.anchoredPosition.y - LINE_PLAYER_HEIGHT) / _fieldsHeight + 1) - (_listLeaderboardLines.Count - _visibleFieldsCount) / 2;
                }
                else
                {
                    index = Mathf.FloorToInt(_scrollViewVertical.content.anchoredPosition.y / _fieldsHeight) - (_listLeaderboardLines.Count - _visibleFieldsCount) / 2;
                }

                index = Mathf.Clamp(index, 0, _listLeaderboardMembersDisplayed.Count - _listLeaderboardLines.Count);
            }

            int iterator = 0;
            float heightOffset = 48;
            // Zero-based here, unlike the one-based playerIndex used in the sort, and -1 when the
            // user is absent.
            int playerIndex = _listLeaderboardMembersDisplayed.FindIndex(x => x.Email == BeltatoBackend.instance.UserManager.User.email);

            for (int i = 0; i < _listLeaderboardLines.Count; i++)
            {
                LeaderboardsUserBodyLine leaderboardsUserLine = _listLeaderboardLines[i].leaderboardsBodyLine;

                LeaderboardsUserLine leaderboardsUserLineInfo = _listLeaderboardLines[i];

                // When there are no more members than rows, index stays 0 and the surplus rows are
                // hidden.
                if (i < _listLeaderboardMembersDisplayed.Count)
                {
                    if (_listLeaderboardMembersDisplayed[index + i].Email == BeltatoBackend.instance.UserManager.User.email)
                    {
                        leaderboardsUserLineInfo.SetHighlight(true);
                        leaderboardsUserLineInfo.BackgroundColor = LeaderboardsColors.colorPlayer;
                    }
                    else
                    {
                        leaderboardsUserLineInfo.SetHighlight(false);
                        // Parity comes from the absolute member index, so the striping stays fixed
                        // to members as rows are reused.
                        leaderboardsUserLineInfo.BackgroundColor = LeaderboardsColors.GetLeaderboardLineColor((index + i) % 2 == 0);
                    }

                    // Every displayed member is expected to have a BeltatoNumber entry, since it
                    // is read without ContainsKey. A missing key makes the dictionary indexer
                    // throw.
                    leaderboardsUserLineInfo.NameFieldRank = _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.BeltatoNumber].rank.ToString();
                    leaderboardsUserLineInfo.NameField = _listLeaderboardMembersDisplayed[index + i].Name;
                    leaderboardsUserLineInfo.SetUserEmail(_listLeaderboardMembersDisplayed[index + i].Email);

                    // The Beltato value is shown times 10000 with two decimals, so 0.0123 becomes
                    // "123.00". Risk, return, MRAP and alpha are shown times 100 with a percent
                    // sign, so 0.0525 becomes "5.25%".
                    leaderboardsUserLineInfo.BeltatoNumberField = (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.BeltatoNumber].value * 10000).ToString("0.00");
                    leaderboardsUserLineInfo.BeltatoNumberRankField = _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.BeltatoNumber].rank.ToString();
                    leaderboardsUserLine.rankField.ordinalNumberLabel.text = GetOrdinalSufix(_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.BeltatoNumber].rank);

                    if (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues.ContainsKey(LeaderboardValue.Risk))
                    {
                        leaderboardsUserLineInfo.RiskField = (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.Risk].value * 100).ToString("0.00") + "%";
                        leaderboardsUserLineInfo.RiskRankField = _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.Risk].rank.ToString();
                        leaderboardsUserLine.riskField.ordinalNumberLabel.text = GetOrdinalSufix(_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.Risk].rank);
                        leaderboardsUserLineInfo.RiskColor = GetColorForValue(LeaderboardValue.Risk);
                    }
                    else
                    {
                        // A missing metric shows "-" for both the value and the rank.
                        leaderboardsUserLineInfo.RiskField = "-";
                        leaderboardsUserLineInfo.RiskRankField = "-";
                        leaderboardsUserLineInfo.RiskColor = GetColorForValue(LeaderboardValue.Risk);
                    }

                    if (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues.ContainsKey(LeaderboardValue.AveragePeriodicReturn))
                    {
                        leaderboardsUserLineInfo.ReturnField = (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.AveragePeriodicReturn].value * 100).ToString("0.00") + "%";
                        leaderboardsUserLineInfo.ReturnRankField = _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.AveragePeriodicReturn].rank.ToString();
                        leaderboardsUserLine.returnField.ordinalNumberLabel.text = GetOrdinalSufix(_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.AveragePeriodicReturn].rank);
                        leaderboardsUserLineInfo.ReturnColor = GetColorForValue(LeaderboardValue.AveragePeriodicReturn, _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.AveragePeriodicReturn].value * 100);
                    }
                    else
                    {
                        leaderboardsUserLineInfo.ReturnField = "-";
                        leaderboardsUserLineInfo.ReturnRankField = "-";
                        leaderboardsUserLineInfo.ReturnColor = GetColorForValue(LeaderboardValue.AveragePeriodicReturn);
                    }

                    if (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues.ContainsKey(LeaderboardValue.SharpeRatio))
                    {
                        leaderboardsUserLineInfo.SharpeRatioField = (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.SharpeRatio].value).ToString("0.00");
                        leaderboardsUserLineInfo.SharpeRatioRankField = _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.SharpeRatio].rank.ToString();
                        leaderboardsUserLine.sharpeRatioField.ordinalNumberLabel.text = GetOrdinalSufix(_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.SharpeRatio].rank);
                        leaderboardsUserLineInfo.SharpeRatioColor = GetColorForValue(LeaderboardValue.SharpeRatio, _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.SharpeRatio].value);
                    }
                    else
                    {
                        leaderboardsUserLineInfo.SharpeRatioField = "-";
                        leaderboardsUserLineInfo.SharpeRatioRankField = "-";
                        leaderboardsUserLineInfo.SharpeRatioColor = GetColorForValue(LeaderboardValue.SharpeRatio);
                    }

                    if (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues.ContainsKey(LeaderboardValue.MRAP))
                    {
                        leaderboardsUserLineInfo.MrapField = (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.MRAP].value * 100).ToString("0.00") + "%";
                        leaderboardsUserLineInfo.MrapRankField = _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.MRAP].rank.ToString();
                        leaderboardsUserLine.mrapField.ordinalNumberLabel.text = GetOrdinalSufix(_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.MRAP].rank);
                        leaderboardsUserLineInfo.MrapColor = GetColorForValue(LeaderboardValue.MRAP, _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.MRAP].value * 100);
                    }
                    else
                    {
                        leaderboardsUserLineInfo.MrapField = "-";
                        leaderboardsUserLineInfo.MrapRankField = "-";
                        leaderboardsUserLineInfo.MrapColor = GetColorForValue(LeaderboardValue.MRAP);
                    }

                    if (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues.ContainsKey(LeaderboardValue.Alpha))
                    {
                        leaderboardsUserLineInfo.AlphaField = (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.Alpha].value * 100).ToString("0.00") + "%";
                        leaderboardsUserLineInfo.AlphaPercentileField = _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.Alpha].rank.ToString();
                        leaderboardsUserLine.alphaField.ordinalNumberLabel.text = GetOrdinalSufix(_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.Alpha].rank);
                        leaderboardsUserLineInfo.AlphaColor = GetColorForValue(LeaderboardValue.Alpha, _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.Alpha].value * 100);
                    }
                    else
                    {
                        leaderboardsUserLineInfo.AlphaField = "-";
                        leaderboardsUserLineInfo.AlphaPercentileField = "-";
                        leaderboardsUserLineInfo.AlphaColor = GetColorForValue(LeaderboardValue.Alpha);
                    }

                    if (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues.ContainsKey(LeaderboardValue.Beta))
                    {
                        leaderboardsUserLineInfo.BetaField = (_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.Beta].value).ToString("0.00");
                        leaderboardsUserLineInfo.BetaRankField = _listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.Beta].rank.ToString();
                        leaderboardsUserLine.betaField.ordinalNumberLabel.text = GetOrdinalSufix(_listLeaderboardMembersDisplayed[index + i].dictLeaderboardsValues[LeaderboardValue.Beta].rank);
                        leaderboardsUserLineInfo.BetaColor = GetColorForValue(LeaderboardValue.Beta);
                    }
                    else
                    {
                        leaderboardsUserLineInfo.BetaField = "-";
                        leaderboardsUserLineInfo.BetaRankField = "-";
                        leaderboardsUserLineInfo.BetaColor = GetColorForValue(LeaderboardValue.Beta);
                    }

                    // Only the user's row gets its ordinal suffixes repositioned to match the
                    // length of its rank texts.
                    if (_listLeaderboardMembersDisplayed[index + i].Email == BeltatoBackend.instance.UserManager.User.email)
                        PositionOrdinalNumbers(leaderboardsUserLineInfo);

                    leaderboardsUserLineInfo.SetActive(true);
                    iterator++;
                }
                else
                {
                    leaderboardsUserLineInfo.SetActive(false);
                }

                // Rows after the user's row are pushed down by heightOffset (48) to make room for
                // the taller row. Example: with the user at index 4, the row for index 5 sits at
                // -48 - 5*86 = -478. Hidden rows are positioned as well.
                if (_hasPlayer)
                    leaderboardsUserLineInfo.SetAnchoredPosition(new Vector2(0, (index + i <= playerIndex ? 0 : -heightOffset) - _fieldsHeight * (index + i)));
                else
                    leaderboardsUserLineInfo.SetAnchoredPosition(new Vector2(0, -_fieldsHeight * (index + i)));
            }
        }

        /// <summary>
        /// After the base view changes which groups are shown, the list is re-sorted with the saved
        /// column and direction, which also repaints the rows and jumps to the user.
        /// </summary>
        public override void ShowAllGroups(bool p_value)
        {
            base.ShowAllGroups(p_value);
            SortLeaderboardsDictByToggleValue(_currentToggle, _currentToggleState);
        }
    }
}
