/*
 * Drives the leaderboards screen: Init wires a tween service, the period dropdown, the toggle set,
 * the table and spatial views and a pooled info card, and Show and Hide bring it up and tear it
 * down. Activation restores the last successful period and the toggle flags, puts the table view
 * in front and asks the backend for members of the user's region or group. A successful response
 * replaces the member list that both views pull through their getListLeaderboardsMembers delegate.
 * Toggle events switch between the views, between rank and name display, and between region and
 * group scope, and a scope change fetches again. Init must run before Show, and OnUpdate must be
 * called each frame to tick the active view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beltato.Backend;
using Beltato.Backend.Connector;
using Beltato.Optimization.Render;
using Beltato.Static;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;

namespace Beltato
{
    /// <summary>
    /// Holds the period string sent with the leaderboard request; a new instance starts at
    /// "allTime", which matches dropdown index 2.
    /// </summary>
    public class LeaderboardsPeriod
    {
        #region PROPERTIES
        public string period { get; private set; }
        #endregion

        #region CONSTRUCTORS
        public LeaderboardsPeriod()
        {
            ToOneYear();
        }
        #endregion

        #region PUBLIC
        public void ToOneWeek()
        {
            period = "1w";
        }

        public void ToOneMonth()
        {
            period = "1y";
        }

        public void ToOneYear()
        {
            period = "allTime";
        }

        /// <summary>
        /// Maps dropdown positions to period strings: 0 gives "1w", 1 gives "1y" and 2 gives
        /// "allTime". Any other index logs an error and leaves the period unchanged.
        /// </summary>
        public void UpdateFromIndex(int p_index)
        {
            switch (p_index)
            {
                case 0:
                    ToOneWeek();
                    break;
                case 1:
                    ToOneMonth();
                    break;
                case 2:
                    ToOneYear();
                    break;
                default:
                    Debug.LogError("Invalid period dropdown value!");
                    break;
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries the member that a view wants shown in the info card.
    /// </summary>
    public class RequestOpenLeaderboardsInfoCardEventArgs : EventArgs
    {
        #region Public
        public LeaderboardMember leaderboardsMember;
        #endregion

        #region CONSTRUCTORS
        public RequestOpenLeaderboardsInfoCardEventArgs(LeaderboardMember p_leaderboardsMember)
        {
            leaderboardsMember = p_leaderboardsMember;
        }
        #endregion
    }


    public class LeaderboardsManager : MonoBehaviour
    {
        #region INSPECTOR
        [SerializeField] private RectTransform _rectTransform;

        [Header("TopPanel")]
        [SerializeField] private Dropdown _periodDropdown;

        [Header("TogglePanel")]
        [SerializeField] private List<LeaderboardsToggle> _listLeaderboardsToggles;

        [Header("BottomPanel")]
        [SerializeField] private GameObject _bottomPanel;

        [Header("Rank Views")]
        [SerializeField] private LeaderboardsTableView _tableView;
        [SerializeField] private LeaderboardsSpatialView _spatialView;
        #endregion

        #region PRIVATE FIELDS
        /// <summary>
        /// Dropdown index restored on each activation. It is updated only after a successful
        /// refresh, so a failed request does not change what the next Show selects.
        /// </summary>
        private int _lastPeriodDropdownValue = 2;

        private LeaderboardsViewType _currentLeaderboardsView;
        private Type _currentState;
        /// <summary>
        /// Off-screen x where the show tween starts; Init sets it to twice the screen width, e.g.
        /// 2160 on a screen 1080 wide.
        /// </summary>
        private int _XRestPosition;
        /// <summary>
        /// Nothing resets these two flags on Hide, so they carry over to the next Show, where they
        /// seed the toggles and the page args passed to the views.
        /// </summary>
        private bool _rankDisplayOn;
        private bool _everyoneIsOn;

        private LeaderboardsPeriod _currentPeriod;
        private LeaderboardsInfoCard _leaderboardsInfoCard;

        /// <summary>
        /// Shared with both views through View_GetListLeaderboardsMember. The reference is replaced
        /// on each successful refresh, so a view has to ask again to see new data.
        /// </summary>
        private List<LeaderboardMember> _listLeaderboardsMember;
        private Dictionary<LeaderboardsToggleValueType, LeaderboardsToggle> _dictToggles;

        private ITweenService _animationTweenService;
        #endregion

        #region PUBLIC
        /// <summary>
        /// Order matters here: the toggle dictionary must exist before Activate reads it, the info
        /// card must be spawned before its events are subscribed, and the member list must exist
        /// before Deactivate clears it.
        /// </summary>
        public void Init()
        {
            _animationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            _XRestPosition = CameraManager.instance.screenWidth * 2;

            _periodDropdown.onValueChanged.AddListener(HandlerPeriodDropdownValueChanged);
            _currentPeriod = new LeaderboardsPeriod();
            _lastPeriodDropdownValue = 2;

            InitializeTogglesDictionary();

            _tableView.Initialize();
            _spatialView.Initialize();

            ListenLeaderBoardsSpatialView();
            ListenLeaderboardsTableView();

            CreateLeaderboardsInfoCard();
            ListenLeaderboardsInfoCard();

            _listLeaderboardsMember = new List<LeaderboardMember>();
        }
        
        /// <summary>
        /// Only one view is ticked per call; any state other than TABLE_VIEW, including DISABLED,
        /// ticks the spatial view.
        /// </summary>
        public void OnUpdate()
        {
            if (_currentLeaderboardsView == LeaderboardsViewType.TABLE_VIEW)
            {
                _tableView.AUpdate();
                return;
            }

            _spatialView.AUpdate();
        }

        /// <summary>
        /// Opens in table view with the bottom panel off, then fetches for the current scope.
        /// </summary>
        private void Activate()
        {
            SetEnable(true);

            _currentLeaderboardsView = LeaderboardsViewType.TABLE_VIEW;

            // Restores the last successfully loaded period; RefreshShownValue updates the caption
            // text.
            _periodDropdown.value = _lastPeriodDropdownValue;
            _periodDropdown.RefreshShownValue();

            LoadTogglesDictionaryValues();

            _tableView.Activate(new LeaderboardsPageArgs(_rankDisplayOn, _everyoneIsOn));
            _tableView.ActivateRank(false, true);
            _bottomPanel.SetActive(false);

            // Fetches for the region when everyone is on or the user has no group, and for the
            // user's group otherwise.
            RefreshStart(GetCurrentRegionOrGroup());
        }

        private void Deactivate()
        {
            SetEnable(false);

            // Only the current view is deactivated, because the toggle handlers keep only one of
            // the two views active at a time.
            if (_currentLeaderboardsView == LeaderboardsViewType.TABLE_VIEW)
            {
                _tableView.Deactivate();
            }
            else
            {
                _spatialView.Deactivate();
            }

            RefreshStop();
            // Clears the shared list in place, so a view still holding this reference sees it
            // empty.
            _listLeaderboardsMember.Clear();

            _currentLeaderboardsView = LeaderboardsViewType.DISABLED;
        }

        public void Show(Action p_callbackFinish = null)
        {
            Activate();
            StartAnimation(p_callbackFinish, true);
        }

        /// <summary>
        /// Runs the callback first and then hides at once, with no tween, unlike Show.
        /// </summary>
        public void Hide(Action p_callbackFinish = null)
        {
            if (p_callbackFinish != null)
            {
                p_callbackFinish();
            }

            Deactivate();
        }
        #endregion

        #region PROTECTED
        /// <summary>
        /// With _p_isActive true, the panel moves linearly from x = _XRestPosition to 0 over 0.25
        /// s, with Animate applied on each Update step. False reverses the range. p_callbackFinish
        /// is handed to the tween service as its finish callback.
        /// </summary>
        protected void StartAnimation(Action p_callbackFinish, bool _p_isActive)
        {
            float start = _p_isActive ? _XRestPosition : 0.0f;
            float end = _p_isActive ? 0.0f : _XRestPosition;

            _animationTweenService.StartNewTween(
                start,
                end,
                0.25f,
                EaseType.LINEAR,
                Animate,
                p_callbackFinish,
                TweenLoopType.NONE,
                UpdateTimeType.UPDATE
            );
        }

        /// <summary>
        /// The tween value becomes the anchored x directly, and y is kept as it is.
        /// </summary>
        protected virtual void Animate(float p_progress)
        {
            _rectTransform.anchoredPosition = new Vector2(p_progress, _rectTransform.anchoredPosition.y);
        }
        #endregion

        #region PRIVATE
        private void SetEnable(bool p_value)
        {
            gameObject.SetActive(p_value);
        }

        #region Listeners
        /// <summary>
        /// Each pair removes the handler and then adds it, so calling these methods again does not
        /// stack subscriptions.
        /// </summary>
        public void ListenLeaderboardsInfoCard()
        {
            _leaderboardsInfoCard.onRequestUpdateUserBio -= InfoCard_UpdateUserBio;
            _leaderboardsInfoCard.onRequestUpdateUserBio += InfoCard_UpdateUserBio;

            _leaderboardsInfoCard.onRequestUpdateUserContact -= InfoCard_UpdateUserContactEmail;
            _leaderboardsInfoCard.onRequestUpdateUserContact += InfoCard_UpdateUserContactEmail;

            _leaderboardsInfoCard.onStartOpenInfoCard -= InfoCard_StartOpenInfoCard;
            _leaderboardsInfoCard.onStartOpenInfoCard += InfoCard_StartOpenInfoCard;

            _leaderboardsInfoCard.onFinishCloseInfoCard -= InfoCard_FinishCloseInfoCard;
            _leaderboardsInfoCard.onFinishCloseInfoCard += InfoCard_FinishCloseInfoCard;
        }

        public void ListenLeaderBoardsSpatialView()
        {
            _spatialView.onSimpleBusinessObjectSelectorStartOpen -= HandleOnSimpleBusinessObjectSelectorStartOpen;
            _spatialView.onSimpleBusinessObjectSelectorStartOpen += HandleOnSimpleBusinessObjectSelectorStartOpen;

            _spatialView.onSimpleBusinessObjectSelectorFinishClose -= HandleOnSimpleBusinessObjectSelectorFinishClose;
            _spatialView.onSimpleBusinessObjectSelectorFinishClose += HandleOnSimpleBusinessObjectSelectorFinishClose;

            _spatialView.onRequestOpenLeaderboardsInfoCard -= View_RequestOpenLeaderboardsInfoCard;
            _spatialView.onRequestOpenLeaderboardsInfoCard += View_RequestOpenLeaderboardsInfoCard;

            _spatialView.getListLeaderboardsMembers -= View_GetListLeaderboardsMember;
            _spatialView.getListLeaderboardsMembers += View_GetListLeaderboardsMember;

            // Repeats the subscription above; because the handler is removed before it is added,
            // only one copy stays attached.
            _spatialView.onRequestOpenLeaderboardsInfoCard -= View_RequestOpenLeaderboardsInfoCard;
            _spatialView.onRequestOpenLeaderboardsInfoCard += View_RequestOpenLeaderboardsInfoCard;
        }

        public void ListenLeaderboardsTableView()
        {
            _tableView.onRequestOpenLeaderboardsInfoCard -= View_RequestOpenLeaderboardsInfoCard;
            _tableView.onRequestOpenLeaderboardsInfoCard += View_RequestOpenLeaderboardsInfoCard;

            _tableView.getListLeaderboardsMembers -= View_GetListLeaderboardsMember;
            _tableView.getListLeaderboardsMembers += View_GetListLeaderboardsMember;

            _tableView.onToggleValueChanged -= View_OnToggleValueChange;
            _tableView.onToggleValueChanged += View_OnToggleValueChange;
        }

        private void InfoCard_UpdateUserBio(object p_source, RequestUpdateUserBioEventArgs p_eventArgs)
        {
            // Edits the first member whose email matches the event's email; this is the same
            // object the views read from the shared list.
            _listLeaderboardsMember.Find(x => x.Email == p_eventArgs.email).MemberInfo.UpdateBio(p_eventArgs.bio);
        }

        private void InfoCard_UpdateUserContactEmail(object p_source, RequestUpdateUserContactEventArgs p_eventArgs)
        {
            _listLeaderboardsMember.Find(x => x.Email == p_eventArgs.email).MemberInfo.UpdateContactEmail(p_eventArgs.contact);
        }

        /// <summary>
        /// Blocks input on the active view while the card is open, and InfoCard_FinishCloseInfoCard
        /// restores it. In DISABLED state neither method changes anything.
        /// </summary>
        private void InfoCard_StartOpenInfoCard()
        {
            switch (_currentLeaderboardsView)
            {
                case LeaderboardsViewType.TABLE_VIEW:
                    _tableView.EnableInputs(false);
                    break;
                case LeaderboardsViewType.SPATIAL_VIEW:
                    _spatialView.EnableInputs(false);
                    break;
            }
        }

        private void InfoCard_FinishCloseInfoCard()
        {
            switch (_currentLeaderboardsView)
            {
                case LeaderboardsViewType.TABLE_VIEW:
                    _tableView.EnableInputs(true);
                    break;
                case LeaderboardsViewType.SPATIAL_VIEW:
                    _spatialView.EnableInputs(true);
                    break;
            }
        }

        private List<LeaderboardMember> View_GetListLeaderboardsMember()
        {
            return _listLeaderboardsMember;
        }

        /// <summary>
        /// Passes the toggle selection reported by the table view on to the spatial view.
        /// </summary>
        private void View_OnToggleValueChange(LeaderboardsToggleValueType p_leaderboardsToggleValueType)
        {
            _spatialView.SetCurrentToggle(p_leaderboardsToggleValueType);
        }

        private void View_RequestOpenLeaderboardsInfoCard(object p_sender, RequestOpenLeaderboardsInfoCardEventArgs p_eventArgs)
        {
            _leaderboardsInfoCard.Open(p_eventArgs.leaderboardsMember);
        }
        #endregion

        #region Toggles
        /// <summary>
        /// Keys the toggles by their value type; Dictionary.Add throws if two toggles in the list
        /// share a type.
        /// </summary>
        private void InitializeTogglesDictionary()
        {
            _dictToggles = new Dictionary<LeaderboardsToggleValueType, LeaderboardsToggle>();

            LeaderboardsToggle localToggle;
            for (int i = 0; i < _listLeaderboardsToggles.Count; ++i)
            {
                localToggle = _listLeaderboardsToggles[i];
                localToggle.Initialize();
                ListenToggleEvents(localToggle);
                _dictToggles.Add(localToggle.LeaderboardsToggleValueType, localToggle);
            }
        }

        /// <summary>
        /// Needs a toggle for each of the six types used here, or the indexer throws
        /// KeyNotFoundException. Each pair is set to opposite states: with _rankDisplayOn false,
        /// NameDisplay is on and RankDisplay is off. The view pair is reset to table.
        /// </summary>
        private void LoadTogglesDictionaryValues()
        {
            _dictToggles[LeaderboardsToggleValueType.NameDisplay].SetActive(false);
            _dictToggles[LeaderboardsToggleValueType.NameDisplay].SetIsOn(!_rankDisplayOn);
            _dictToggles[LeaderboardsToggleValueType.RankDisplay].SetActive(false);
            _dictToggles[LeaderboardsToggleValueType.RankDisplay].SetIsOn(_rankDisplayOn);

            _dictToggles[LeaderboardsToggleValueType.AllGroups].SetIsOn(_everyoneIsOn);
            _dictToggles[LeaderboardsToggleValueType.MyGroup].SetIsOn(!_everyoneIsOn);
            // Label used until HandlerRefreshSuccess sets the group name or "None".
            _dictToggles[LeaderboardsToggleValueType.MyGroup].SetLabelText("My Group");

            _dictToggles[LeaderboardsToggleValueType.SpatialView].SetIsOn(false);
            _dictToggles[LeaderboardsToggleValueType.TableView].SetIsOn(true);
        }

        #region Listeners
        private void ListenToggleEvents(LeaderboardsToggle p_toggle)
        {
            p_toggle.onValueChanged += Toggle_OnValueChanged;
        }

        /// <summary>
        /// Events that switch a toggle off are ignored, so only the toggle being switched on
        /// triggers handling.
        /// </summary>
        private void Toggle_OnValueChanged(object p_sender, LeaderboardsToggle.ValueChangedEventArgs p_args)
        {
            if (p_args.isOn)
            {
                HandlerToggleValueChanged(p_args.toggleValueType);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Chooses the fetch scope and can change state while doing so. For example, with everyone
        /// off and an empty userGroup, it sets _everyoneIsOn to true and returns the region.
        /// </summary>
        private string GetCurrentRegionOrGroup()
        {
            if (_everyoneIsOn)
            {
                return BeltatoBackend.instance.UserManager.User.region;
            }

            if (!string.IsNullOrEmpty(BeltatoBackend.instance.UserManager.User.userGroup))
            {
                return BeltatoBackend.instance.UserManager.User.userGroup;
            }

            _everyoneIsOn = true;

            return BeltatoBackend.instance.UserManager.User.region;
        }

        #region Refresh
        /// <summary>
        /// On success the members are stored and then p_callbackFinish runs. On failure the
        /// indicator and table refresh are stopped and the callback never runs, so follow-up steps
        /// such as re-enabling spatial input happen only on success.
        /// </summary>
        private void RefreshStart(string p_regionOrGroup, Action p_callbackFinish = null)
        {
            if (_currentLeaderboardsView == LeaderboardsViewType.TABLE_VIEW)
            {
                _tableView.StartRefresh();
            }

            PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO);

            ConnectorManager.BeltatoAPI.Leaderboards.Get(p_regionOrGroup, _currentPeriod.period, (p_source, p_eventArgs) =>
            {
                if (p_eventArgs.IsSuccess)
                {
                    HandlerRefreshSuccess(p_eventArgs.ListLeaderboardMembers);

                    if (p_callbackFinish != null)
                    {
                        p_callbackFinish();
                    }
                }
                else
                {
                    PersistentStaticCanvas.instance.StopLoadingIndicator();
                    RefreshStop();
                }
            });
        }

        private void RefreshStop()
        {
            if (_currentLeaderboardsView == LeaderboardsViewType.TABLE_VIEW)
            {
                _tableView.StopRefresh();
            }

            PersistentStaticCanvas.instance.StopLoadingIndicator();
        }
        #endregion

        #region Infocard
        private void CreateLeaderboardsInfoCard()
        {
            _leaderboardsInfoCard = PoolManager.Instance.Spawn<LeaderboardsInfoCard>(PoolManager.PoolType.LEADERBOARDS_INFOCARD, transform, false);
            _leaderboardsInfoCard.Activate(false);
        }

        /// <summary>
        /// Sets interactability on the dropdown and on every toggle; ToList copies the entries
        /// before they are walked.
        /// </summary>
        private void EnableInputs(bool p_value)
        {
            _periodDropdown.interactable = p_value;

            _dictToggles.ToList().ForEach(x =>
            {
                x.Value.SetInteractable(p_value);
            });
        }

        #endregion

        #region Listeners
        private void HandleOnSimpleBusinessObjectSelectorStartOpen()
        {
            EnableInputs(false);
        }

        private void HandleOnSimpleBusinessObjectSelectorFinishClose()
        {
            EnableInputs(true);
        }

        /// <summary>
        /// Input on the spatial view stays off until the refresh for the new period succeeds and
        /// its callback turns it back on.
        /// </summary>
        private void HandlerPeriodDropdownValueChanged(int p_index)
        {
            if (_currentLeaderboardsView == LeaderboardsViewType.SPATIAL_VIEW)
            {
                _spatialView.EnableInputs(false);
            }

            _currentPeriod.UpdateFromIndex(p_index);

            PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO);
            RefreshStart(GetCurrentRegionOrGroup(), () =>
            {
                if (_currentLeaderboardsView == LeaderboardsViewType.SPATIAL_VIEW)
                {
                    _spatialView.EnableInputs(true);
                }
            });
        }

        /// <summary>
        /// Each case returns early when the state already matches, so selecting the same option
        /// again does nothing.
        /// </summary>
        private void HandlerToggleValueChanged(LeaderboardsToggleValueType p_toggleType)
        {
            switch (p_toggleType)
            {
                // DISPLAY CONTROL
                case LeaderboardsToggleValueType.RankDisplay:
                    if (_rankDisplayOn)
                    {
                        return;
                    }
                    _rankDisplayOn = true;
                    // Rank or name display is applied only to the spatial view; Activate sets the
                    // table view's rank display once.
                    _spatialView.ActivateRank(_rankDisplayOn, false);
                    break;
                case LeaderboardsToggleValueType.NameDisplay:
                    if (!_rankDisplayOn)
                    {
                        return;
                    }
                    _rankDisplayOn = false;
                    _spatialView.ActivateRank(_rankDisplayOn, false);
                    break;

                // GROUP CONTROL
                case LeaderboardsToggleValueType.AllGroups:
                    if (_everyoneIsOn)
                    {
                        return;
                    }
                    _everyoneIsOn = true;

                    // The everyone scope fetches by region directly, without going through
                    // GetCurrentRegionOrGroup.
                    RefreshStart(BeltatoBackend.instance.UserManager.User.region, () =>
                    {
                        if (_currentLeaderboardsView == LeaderboardsViewType.TABLE_VIEW)
                        {
                            _tableView.ShowAllGroups(_everyoneIsOn);
                            return;
                        }

                        _spatialView.ShowAllGroups(_everyoneIsOn);
                    });
                    break;
                case LeaderboardsToggleValueType.MyGroup:
                    if (!_everyoneIsOn)
                    {
                        return;
                    }
                    _everyoneIsOn = false;

                    // With _everyoneIsOn now false, this returns the user's group. If the user has
                    // none, it returns the region and sets _everyoneIsOn back to true, and the
                    // callback passes that value on.
                    RefreshStart(GetCurrentRegionOrGroup(), () =>
                    {
                        if (_currentLeaderboardsView == LeaderboardsViewType.TABLE_VIEW)
                        {
                            _tableView.ShowAllGroups(_everyoneIsOn);
                            return;
                        }

                        _spatialView.ShowAllGroups(_everyoneIsOn);
                    });
                    break;

                // VIEW CONTROL
                case LeaderboardsToggleValueType.TableView:
                    if (_currentLeaderboardsView == LeaderboardsViewType.TABLE_VIEW)
                    {
                        return;
                    }

                    // bottom panel
                    _bottomPanel.SetActive(false);

                    // Switching views does not fetch again; the new view is activated with the
                    // current flags and reads the existing member list.
                    _spatialView.Deactivate();
                    _tableView.Activate(new LeaderboardsPageArgs(_rankDisplayOn, _everyoneIsOn));
                    _currentLeaderboardsView = LeaderboardsViewType.TABLE_VIEW;

                    // rank and name toggles not visible
                    _dictToggles[LeaderboardsToggleValueType.RankDisplay].SetActive(false);
                    _dictToggles[LeaderboardsToggleValueType.NameDisplay].SetActive(false);
                    break;
                case LeaderboardsToggleValueType.SpatialView:
                    if (_currentLeaderboardsView == LeaderboardsViewType.SPATIAL_VIEW)
                    {
                        return;
                    }

                    // bottom panel
                    _bottomPanel.SetActive(true);

                    // The spatial view alone shows the bottom panel and the rank and name toggles,
                    // which the table branch hides again.
                    _tableView.Deactivate();
                    _spatialView.Activate(new LeaderboardsPageArgs(_rankDisplayOn, _everyoneIsOn));
                    _currentLeaderboardsView = LeaderboardsViewType.SPATIAL_VIEW;

                    // rank and name toggles visible
                    _dictToggles[LeaderboardsToggleValueType.RankDisplay].SetActive(true);
                    _dictToggles[LeaderboardsToggleValueType.NameDisplay].SetActive(true);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Stops the indicator, stores the members (null becomes an empty list) and records the
        /// period as the last good one. It then sets the scope toggles: with no group, both are
        /// disabled and MyGroup reads "None"; otherwise both are enabled and show the group name.
        /// Last, the current view finishes its refresh.
        /// </summary>
        private void HandlerRefreshSuccess(List<LeaderboardMember> p_listLeaderboardsMember)
        {
            PersistentStaticCanvas.instance.StopLoadingIndicator();

            _listLeaderboardsMember = p_listLeaderboardsMember ?? new List<LeaderboardMember>();

            // The dropdown value is committed here and nowhere else, so only periods that loaded
            // successfully are remembered.
            _lastPeriodDropdownValue = _periodDropdown.value;

            if (string.IsNullOrEmpty(BeltatoBackend.instance.UserManager.User.userGroup))
            {
                _dictToggles[LeaderboardsToggleValueType.AllGroups].SetInteractable(false);
                _dictToggles[LeaderboardsToggleValueType.MyGroup].SetInteractable(false);
                _dictToggles[LeaderboardsToggleValueType.MyGroup].SetLabelText("None");
            }
            else
            {
                _dictToggles[LeaderboardsToggleValueType.AllGroups].SetInteractable(true);
                _dictToggles[LeaderboardsToggleValueType.MyGroup].SetInteractable(true);
                _dictToggles[LeaderboardsToggleValueType.MyGroup].SetLabelText(BeltatoBackend.instance.UserManager.User.userGroupName);
            }

            if (_currentLeaderboardsView == LeaderboardsViewType.TABLE_VIEW)
            {
                _tableView.FinishRefresh();
                return;
            }
            
            _spatialView.FinishRefresh();
        }
        #endregion
    }
}
