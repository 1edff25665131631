/*
 * Runs a debug panel that moves a simulated current day for a compete test mode and keeps it in
 * step with a per-user record on the backend. The lazily created instance is set up by
 * AInitialize, which loads the stored record and only then wires the buttons and re-enables input.
 * Add and remove buttons shift _currentDay, with removal bounded below by _latestDate, and
 * SetDates commits the day as the latest (and, on the first attempt, the initial) date before
 * saving. The Reset/Apply button swaps between two roles on each click, and
 * UpdateCanvasSelectionDate redraws the texts, remove-button limits and sync status from the
 * shared fields after every change.
 */
using Beltato.Optimization.Render;
using System;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.Utilities;
using Albeza.TweenService;

namespace Beltato
{
    public class CanvasSelectionDate : MonoBehaviour
    {
        /// <summary>
        /// Invoked after the backend reset in ResetDate completes, whether or not the wipe
        /// succeeded.
        /// </summary>
        public Action onResetCompetition;
        /// <summary>
        /// Invoked by the APPLY role of the Reset/Apply button and when InvertUserType turns tester
        /// mode off.
        /// </summary>
        public Action onClickApply;
        [SerializeField] private Text _lastestDateText;
        [SerializeField] private Text _initialDateText;
        [SerializeField] private Text _currentDateText;
        [SerializeField] private Text _beltatoVersionText;
        [SerializeField] private Text _syncDataText;
        [SerializeField] private Text _textResetOrApply;
        [SerializeField] private Image _parentImageBackground;
        [SerializeField] private Button _buttonAddDay;
        [SerializeField] private Button _buttonAddWeek;
        [SerializeField] private Button _buttonAddMonth;
        [SerializeField] private Button _buttonRemoveDay;
        [SerializeField] private Button _buttonRemoveWeek;
        [SerializeField] private Button _buttonRemoveMonth;
        [SerializeField] private Button _buttonResetOrApply;
        [SerializeField] private Button _buttonSync;
        [SerializeField] private Button _buttonUserType;
        [SerializeField] private Button _buttonShowHide;

        /// <summary>
        /// Decides which way the show/hide button slides the panel; AInitialize starts it as
        /// HIDDEN, and a successful reset sets it back to HIDDEN.
        /// </summary>
        private StateType _currentState;
        /// <summary>
        /// Created in AInitialize, so the show/hide button and InvertUserType need AInitialize to
        /// have run first.
        /// </summary>
        private ITweenService _noduleMovement;
        /// <summary>
        /// While true, RemoveDates ignores _latestDate and the sync text reads NEVER PLAYED; the
        /// first SetDates clears it and ResetDate sets it again.
        /// </summary>
        private bool _firstPlayAttempt = true;
        private DateTime _currentDay = DateTime.Today;
        private bool _isTester = false;
        private string __oldTextDate;
        /// <summary>
        /// Lower bound for the remove buttons; after ResetDate it is default(DateTime), the first
        /// day of year 1, so every removal step passes the check.
        /// </summary>
        private DateTime _latestDate;
        private DateTime _initialDate;
        /// <summary>
        /// Snapshot of the last loaded or sent record, with dates as yyyy-MM-dd strings; null means
        /// nothing has been loaded or saved since the last reset, which the sync text shows as
        /// NEVER PLAYED.
        /// </summary>
        private CompeteTestUserProperties _userProperties;

        private const string _fieldDataPath = "Framework/Resources/AlbezaEditorData/DebugData/";

        private static CanvasSelectionDate _instance;
        /// <summary>
        /// Creates the panel from the HUD/CanvasSelectDate prefab on first access and leaves it
        /// inactive until AInitialize activates it; Unity's null check also treats a destroyed
        /// instance as null, so a new one is created then.
        /// </summary>
        public static CanvasSelectionDate instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ((GameObject)Instantiate(Resources.Load("HUD/CanvasSelectDate"))).GetComponent<CanvasSelectionDate>();
                    _instance.gameObject.SetActive(false);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Static and set to true only by AInitialize; nothing in this class sets it back.
        /// </summary>
        private static bool _isEnabled = false;

        public DateTime currentDay
        {
            get { return _currentDay; }
            set { _currentDay = value; }
        }

        public static bool isEnabled
        {
            get { return _isEnabled; }
        }

        private enum SyncType : int
        {
            SYNCHRONIZED = 0,
            NOT_SYNCHRONIZED = 1,
            NOT_INITIALIZED = 2,
        }

        private enum StateType : int
        {
            SHOWING = 0, HIDDEN = 1
        }

        /// <summary>
        /// Order matters: the tween service must exist before any slide, and the buttons stay
        /// non-interactable until the backend load finishes, because the load overwrites the day,
        /// the dates and the tester flag. The load callback runs on failure as well, so the panel
        /// is always wired and enabled afterwards.
        /// </summary>
        public void AInitialize()
        {
            _noduleMovement = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _isEnabled = true;
            gameObject.SetActive(true);
            _currentDay = DateTime.Today;

            _initialDateText.color = Color.white;
            _lastestDateText.color = Color.white;
            _beltatoVersionText.color = Color.yellow;
            _beltatoVersionText.text =
                "Version: " + CurrentPlataformVersionManager.GetCommonVersion();

            _currentState = StateType.HIDDEN;
            _userProperties = null;
            // Draws today's date with the default initial and latest dates while the load is still
            // pending.
            UpdateCanvasSelectionDate();

            EnableInputs(false);
            LoadUserProperties((bool p_loadSuccess) =>
            {
                if (p_loadSuccess)
                {
                    _syncDataText.text = "SYNCHRONIZED";
                }
                else
                {
                    _syncDataText.text = "NOT SYNC";
                }

                UpdateCanvasSelectionDate();
                UpdateIsTesterButton(_isTester);
                ListenButtonEvents();
                EnableInputs(true);
                // EnableInputs(true) makes every remove button interactable, so the per-step
                // limits are recomputed afterwards.
                CheckIfRemoveButtonsAreEnabled();
            });
        }

        /// <summary>
        /// Sets all ten buttons together, remove buttons included, so any caller that enables input
        /// must rerun CheckIfRemoveButtonsAreEnabled to restore the removal limits.
        /// </summary>
        private void EnableInputs(bool p_enable)
        {
            _buttonAddDay.interactable = p_enable;
            _buttonAddWeek.interactable = p_enable;
            _buttonAddMonth.interactable = p_enable;
            _buttonRemoveDay.interactable = p_enable;
            _buttonRemoveWeek.interactable = p_enable;
            _buttonRemoveMonth.interactable = p_enable;
            _buttonResetOrApply.interactable = p_enable;
            _buttonSync.interactable = p_enable;
            _buttonUserType.interactable = p_enable;
            _buttonShowHide.interactable = p_enable;
        }

        /// <summary>
        /// Each button has its listeners cleared before one is added, so calling this again never
        /// stacks handlers. Day and week steps are 1 and 7 days; month steps are 1 with the month
        /// flag.
        /// </summary>
        private void ListenButtonEvents()
        {
            // Add Date Buttons
            _buttonAddDay.onClick.RemoveAllListeners();
            _buttonAddDay.onClick.AddListener(() =>
            {
                AddDates(1, false);
            });
            _buttonAddWeek.onClick.RemoveAllListeners();
            _buttonAddWeek.onClick.AddListener(() =>
            {
                AddDates(7, false);
            });
            _buttonAddMonth.onClick.RemoveAllListeners();
            _buttonAddMonth.onClick.AddListener(() =>
            {
                AddDates(1, true);
            });

            // Remove Date Buttons
            _buttonRemoveDay.onClick.RemoveAllListeners();
            _buttonRemoveDay.onClick.AddListener(() =>
            {
                RemoveDates(1, false);
            });
            _buttonRemoveWeek.onClick.RemoveAllListeners();
            _buttonRemoveWeek.onClick.AddListener(() =>
            {
                RemoveDates(7, false);
            });
            _buttonRemoveMonth.onClick.RemoveAllListeners();
            _buttonRemoveMonth.onClick.AddListener(() =>
            {
                RemoveDates(1, true);
            });

            // Set Button(Apply or Reset)
            SetResetApplyButtonState(AreAllRemoveButtonsDisabled());

            // Sync Button
            _buttonSync.onClick.RemoveAllListeners();
            // Reloads the stored record with input locked behind a loading indicator; the tester
            // button is refreshed only when the load succeeds, but input is re-enabled and the
            // removal limits are recomputed either way.
            _buttonSync.onClick.AddListener(() =>
            {
                EnableInputs(false);
                PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO, false, 0f, "", false);

                LoadUserProperties((bool p_loadSuccess) =>
                {
                    PersistentStaticCanvas.instance.StopLoadingIndicator(false);

                    if (p_loadSuccess)
                    {
                        UpdateIsTesterButton(_isTester);
                    }
                    UpdateCanvasSelectionDate();
                    EnableInputs(true);
                    CheckIfRemoveButtonsAreEnabled();
                });
            });

            // User Button
            _buttonUserType.onClick.RemoveAllListeners();
            _buttonUserType.onClick.AddListener(() =>
            {
                InvertUserType();
            });

            // ShowHide Button
            _buttonShowHide.onClick.RemoveAllListeners();
            // Slides the panel's anchored y with a cubic-out tween lasting 1 unit of the tween
            // service's time, starting from wherever the panel is now.
            _buttonShowHide.onClick.AddListener(() =>
            {
                if (_currentState == StateType.HIDDEN)
                {
                    _currentState = StateType.SHOWING;

                    float newPos = 0;
                    if (_isTester)
                    {
                        newPos = 0;
                    }
                    else
                    {
                        // For non-testers the panel stops at 77% of its height, showing only part
                        // of it; with a rect height of 400, newPos = 400 - 92 = 308.
                        newPos = _parentImageBackground.rectTransform.rect.height -
                                       (_parentImageBackground.rectTransform.rect.height * 0.23f);
                    }

                    _noduleMovement.StartNewTween(_parentImageBackground.rectTransform.anchoredPosition.y,
                                                                                 newPos, 1, EaseType.CUBIC_OUT,
                                                                                 (p_value) =>
                    {
                        _parentImageBackground.rectTransform.anchoredPosition = new Vector2(
                                                                                     _parentImageBackground.rectTransform.anchoredPosition.x, p_value);
                    }, null);
                }
                else if (_currentState == StateType.SHOWING)
                {
                    _currentState = StateType.HIDDEN;
                    // Hiding moves the panel to y equal to its full rect height.
                    _noduleMovement.StartNewTween(_parentImageBackground.rectTransform.anchoredPosition.y,
                                                                                 _parentImageBackground.rectTransform.rect.height, 1, EaseType.CUBIC_OUT,
                                                                                 (p_value) =>
                    {
                        _parentImageBackground.rectTransform.anchoredPosition = new Vector2(
                                                                                     _parentImageBackground.rectTransform.anchoredPosition.x, p_value);
                    }, null);
                }
                UpdateCanvasSelectionDate();
            });
        }

        /// <summary>
        /// Add dates to Current Day Property
        /// </summary>
        private void AddDates(int p_dates, bool p_isMonth)
        {
            DateTime newDate;

            if (p_isMonth)
            {
                // The threshold is today minus the step plus one day, for months as for days or
                // weeks. If the current day is at or past the threshold, it snaps back to today
                // instead of advancing past it. With step 7 that is today - 6.
                newDate = DateTime.Today.AddMonths(-p_dates).AddDays(1);
            }
            else
            {
                newDate = DateTime.Today.AddDays(-p_dates + 1);
            }

            // Worked example with today on June 10 and a week step: the threshold is June 4, so
            // June 1 advances to June 8, while June 8 snaps to June 10. A day step has today as
            // its threshold, so any past day advances by one. A month step has May 11 as its
            // threshold, so April 30 moves to May 30.
            if (_currentDay < newDate)
            {
                AddDatesToCurrentDay(p_dates, p_isMonth);
            }
            else
            {
                _currentDay = DateTime.Today;
            }

            UpdateCanvasSelectionDate();
        }

        /// <summary>
        /// Remove dates to Current Day Property
        /// </summary>
        private void RemoveDates(int p_dates, bool p_isMonth)
        {
            // Only blocks removal when the current day is at or before _latestDate; the step size
            // itself is bounded by the interactable state set in CheckIfRemoveButtonsAreEnabled.
            if (_firstPlayAttempt || _currentDay > _latestDate)
            {
                AddDatesToCurrentDay(-p_dates, p_isMonth);
                UpdateCanvasSelectionDate();
            }
        }

        /// <summary>
        /// Set dates to Current Day Property
        /// </summary>
        private void AddDatesToCurrentDay(int p_dates, bool p_isMonth)
        {
            // A negative p_dates moves backwards; AddMonths clamps to the last valid day, so
            // January 31 plus one month becomes the end of February.
            _currentDay = p_isMonth ? _currentDay.AddMonths(p_dates) : _currentDay.AddDays(p_dates);
        }

        /// <summary>
        /// Sets the dates to current or latest.
        /// </summary>
        public void SetDates()
        {
            if (_firstPlayAttempt == true)
            {
                _firstPlayAttempt = false;
                _initialDate = _currentDay;
            }

            _latestDate = _currentDay;
            SetResetApplyButtonState(true);
            SaveUserProperties();
        }

        /// <summary>
        /// Set the Reset/Apply button. If p_isReset is true, the button will reset the dates to today. Otherwise,
        /// the button will apply the dates.
        /// </summary>
        /// <param name="p_isReset"></param>
        private void SetResetApplyButtonState(bool p_isReset)
        {
            // Listeners are cleared first so the button holds only the handler for its current
            // role; each click swaps the role before doing its work.
            _buttonResetOrApply.onClick.RemoveAllListeners();
            if (p_isReset == true)
            {
                _textResetOrApply.text = "RESET GAME";
                _buttonResetOrApply.onClick.AddListener(() =>
                {
                    SetResetApplyButtonState(false);
                    // The save runs only after the backend wipe answers, so the sent record
                    // carries today, default dates and a first-attempt flag of true.
                    ResetDate(SaveUserProperties);
                });
            }
            else
            {
                _textResetOrApply.text = "APPLY";
                _buttonResetOrApply.onClick.AddListener(() =>
                {
                    SetResetApplyButtonState(true);
                    onClickApply?.Invoke();
                });
            }
        }

        /// <summary>
        /// Sets the dates with today date.
        /// </summary>
        public void ResetDate(Action p_callbackFinish = null)
        {
            _userProperties = null;
            _currentDay = DateTime.Today;
            // new DateTime() is the first day of year 1, the earliest value DateTime can hold.
            _latestDate = new DateTime();
            _initialDate = new DateTime();
            _firstPlayAttempt = true;

            // Wipe server test userdata.
            BeltatoBackend.instance.CompeteManager.ResetMasterPortfolio(BeltatoBackend.instance.UserManager.User.email,
                                                                          (object p_src, Backend.Connector.OnConnectFinishEventArgs p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    _currentState = StateType.HIDDEN;
                }
                UpdateCanvasSelectionDate();
                onResetCompetition?.Invoke();
                p_callbackFinish?.Invoke();
            });
        }

        /// <summary>
        /// Toggle tester mode after resetting the dates.
        /// </summary>
        private void InvertUserType()
        {
            ResetDate(() =>
            {
                _isTester = !_isTester;
                SetResetApplyButtonState(false);
                UpdateIsTesterButton(_isTester);
                SaveUserProperties();

                if (!_isTester)
                {
                    onClickApply?.Invoke();
                }

                float newPos = _isTester ? 0 : _parentImageBackground.rectTransform.rect.height -
                                   (_parentImageBackground.rectTransform.rect.height * 0.23f);

                _noduleMovement.StartNewTween(_parentImageBackground.rectTransform.anchoredPosition.y,
                                              newPos, 1, EaseType.CUBIC_OUT,
                                                                 (p_value) =>
                                                                 {
                                                                     _parentImageBackground.rectTransform.anchoredPosition = new Vector2(
                                                                                                 _parentImageBackground.rectTransform.anchoredPosition.x,
                                                                                                 p_value);
                                                                 }, null);
            });
        }

        /// <summary>
        /// Set the user button visual. If tester is true, the button will be green and show ON. Otherwise, the button will be white and 
        /// will show OFF.
        /// </summary>
        /// <param name="p_value"></param>
        private void UpdateIsTesterButton(bool p_value)
        {
            Image buttonUserTypeImage = _buttonUserType.GetComponent<Image>();
            // Expects an Image on the button and a Text on its first child.
            Text buttonTextUserType = _buttonUserType.transform.GetChild(0).GetComponent<Text>();

            if (p_value == true)
            {
                buttonUserTypeImage.color = new Color(18f / 255f, 157f / 255f, 12f / 255f);
                buttonTextUserType.text = "ON";
            }
            else
            {
                buttonUserTypeImage.color = Color.white;
                buttonTextUserType.text = "OFF";
            }
        }

        /// <summary>
        /// Reads the buttons' interactable state, so the result reflects whichever of EnableInputs
        /// or CheckIfRemoveButtonsAreEnabled last set them.
        /// </summary>
        private bool AreAllRemoveButtonsDisabled()
        {
            return _buttonRemoveDay.interactable == false &&
                   _buttonRemoveWeek.interactable == false &&
                   _buttonRemoveMonth.interactable == false;
        }

        /// <summary>
        /// Sets all the panel UI.
        /// </summary>
        public void UpdateCanvasSelectionDate()
        {
            CheckIfRemoveButtonsAreEnabled();
            SetResetApplyButtonState(AreAllRemoveButtonsDisabled());

            // ToLongDateString formats with the current culture.
            _currentDateText.text = "Current Date: " + _currentDay.ToLongDateString();
            _initialDateText.text = "Initial Date: " + _initialDate.ToLongDateString();
            _lastestDateText.text = "Latest Date: " + _latestDate.ToLongDateString();

            if (_currentDay == DateTime.Today)
            {
                _currentDateText.color = new Color(0f, 0.6f, 0f);
            }
            else
            {
                _currentDateText.color = Color.white;
            }

            // The sync status compares the four fields against the snapshot through yyyy-MM-dd
            // strings, so differences in time of day are ignored. A mismatch in any field, tester
            // flag included, shows NOT SYNC.
            if (_firstPlayAttempt == false)
            {
                if (_userProperties != null)
                {
                    if (_currentDay.ToString("yyyy-MM-dd") == _userProperties.currentDate &&
                        _initialDate.ToString("yyyy-MM-dd") == _userProperties.startDate &&
                        _latestDate.ToString("yyyy-MM-dd") == _userProperties.latestDate &&
                        _isTester == _userProperties.testMode)
                    {
                        _syncDataText.text = "SYNCHRONIZED";

                    }
                    else
                    {
                        _syncDataText.text = "NOT SYNC";
                    }
                }
                else
                {
                    _syncDataText.text = "NEVER PLAYED";
                }
            }
            else
            {
                _syncDataText.text = "NEVER PLAYED";
            }
        }

        /// <summary>
        /// Dates before 1800, including default(DateTime), skip every check, since subtracting a
        /// day or month from the earliest DateTime would fall out of range and throw.
        /// </summary>
        private void CheckIfRemoveButtonsAreEnabled()
        {
            if (_currentDay < new DateTime(1800, 01, 01)) return;

            //Days
            if (_currentDay.AddDays(-1) >= _latestDate)
            {
                _buttonRemoveDay.interactable = true;
            }
            else
            {
                _buttonRemoveDay.interactable = false;
            }

            //Weeks
            if (_currentDay.AddDays(-7) >= _latestDate)
            {
                _buttonRemoveWeek.interactable = true;
            }
            else
            {
                _buttonRemoveWeek.interactable = false;
            }

            //Months
            if (_currentDay.AddMonths(-1) >= _latestDate)
            {
                _buttonRemoveMonth.interactable = true;
            }
            else
            {
                _buttonRemoveMonth.interactable = false;
            }
        }

        private void SaveUserProperties()
        {
            AlbezaDebug.Log(DebugTagType.COMPETE_TEST_INTERFACE, "Save User Properties--------------------------------------------------");

            // The snapshot is built from the values being sent, so once the callback redraws the
            // panel the status reads SYNCHRONIZED unless a field changed in between.
            _userProperties = new CompeteTestUserProperties()
            {
                email = BeltatoBackend.instance.UserManager.User.email,
                currentDate = _currentDay.ToString("yyyy-MM-dd"),
                startDate = _initialDate.ToString("yyyy-MM-dd"),
                latestDate = _latestDate.ToString("yyyy-MM-dd"),
                testMode = _isTester,
                firstPlayAttempt = _firstPlayAttempt
            };

            _syncDataText.text = "Sending...";

            // The callback redraws the panel without checking the result, so a failed send still
            // compares against the new snapshot.
            BeltatoBackend.instance.CompeteManager.AddCompeteTestData(BeltatoBackend.instance.UserManager.User.email,
                      _currentDay, _initialDate, _latestDate, _isTester, _firstPlayAttempt,
                      (object p_src, Backend.Connector.OnAddCompeteTestDataFinishEventArgs p_args) =>
                      {
                          UpdateCanvasSelectionDate();
                      });
        }

        /// <summary>
        /// Sets the status to loading... and keeps the previous text. A successful load that
        /// returns a record overwrites the day, dates, first-attempt flag, tester flag and
        /// snapshot, then restores the previous text. Otherwise the state and the loading text stay
        /// as they are. The callback receives only IsSuccess, so a success that returns no record
        /// still reports true.
        /// </summary>
        private void LoadUserProperties(Action<bool> p_callbackFinish)
        {
            AlbezaDebug.Log(DebugTagType.COMPETE_TEST_INTERFACE, "LoadUserProperties--------------------------------------------------");

            string _oldText_ = _syncDataText.text;
            _syncDataText.text = "loading...";

            BeltatoBackend.instance.CompeteManager.GetCompeteTestData(BeltatoBackend.instance.UserManager.User.email,
                    (object p_src, Backend.Connector.OnGetCompeteTestDataFinishEventArgs p_args) =>
                    {
                        if (p_args.IsSuccess && p_args.CompeteTestUser != null)
                        {
                            _currentDay = p_args.CompeteTestUser.CurrentDate;
                            _initialDate = p_args.CompeteTestUser.StartDate;
                            _latestDate = p_args.CompeteTestUser.LatestDate;
                            _firstPlayAttempt = p_args.CompeteTestUser.FirstPlayAttempt;
                            _isTester = p_args.CompeteTestUser.TestMode;

                            _userProperties = new CompeteTestUserProperties()
                            {
                                email = p_args.CompeteTestUser.UserEmail,
                                currentDate = _currentDay.ToString("yyyy-MM-dd"),
                                startDate = _initialDate.ToString("yyyy-MM-dd"),
                                latestDate = _latestDate.ToString("yyyy-MM-dd"),
                                testMode = _isTester,
                                firstPlayAttempt = _firstPlayAttempt
                            };
                            _syncDataText.text = _oldText_;
                        }
                        p_callbackFinish?.Invoke(p_args.IsSuccess);
                    });
        }

        public DateTime GetLatestDate()
        {
            return _latestDate;
        }

        public bool IsTester()
        {
            return _isTester;
        }
    }
}
