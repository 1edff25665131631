/*
 * Shows, edits and animates a leaderboard member's info card. Open creates a tween service and
 * checks whether the member is the logged-in user by comparing emails. It then sets up the bio and
 * contact panels and subscribes to their edit events. Next it fills in name, group and cash,
 * spawns eight pooled metric lines under a header, and scales and fades the card in. A finished
 * edit updates the member record locally, disables the card during the backend call, and on
 * success refreshes the text and raises an update event. Close runs the reverse tween, and only
 * its completion despawns the lines and deactivates the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;
using Beltato.Static;

namespace Beltato
{
    /// <summary>
    /// Relies on inherited members such as _infoCardName, _closeButton, _inputShield, _isOpened,
    /// ANIMATION_DURATION and the open/close events, all declared outside this class.
    /// </summary>
    public class LeaderboardsInfoCard : UIInfoCard
    {
        #region structs
        /// <summary>
        /// Keys _dictLines; the eight lines built in InitializeInfoCardInformation each use a
        /// different value, one per enum member.
        /// </summary>
        public enum UILineType
        {
            CUMULATIVE_RETURN,
            GAIN,
            PERIODIC_RETURN,
            RISK,
            SHARPE_RATIO,
            MRAP,
            ALPHA,
            BETA
        }

        /// <summary>
        /// Carries the fields FillInfoData writes to the top of the card; portfolioCash is the
        /// portfolio's market cap, or 0 when the member has no portfolio.
        /// </summary>
        public struct UIInfoCardPlayerProfileDataStruct
        {
            public string userName;
            public string groupName;
            public string userbio;
            public float portfolioCash;
        }

        public struct HeaderLineUIDataStruct
        {
            public string firstCollumn;
            public string secondCollumn;
            public string thirdCollumn;
        }

        /// <summary>
        /// A null value marks a number the member or the benchmark does not have, e.g. a missing
        /// leaderboard key or a missing Benchmark object.
        /// </summary>
        public struct LineUIDataStruct
        {
            public UILineType lineType;
            public string label;
            public float? firstValue;
            public float? secondValue;
            public float? thirdValue;
        }
        #endregion

        #region UI reference
        [Header("UI Info Card Group")]
        [SerializeField] GameObject _UIInfoCardPlayerProfileGroup;

        [Header("Portfolio Information")]
        [SerializeField] LeaderboardsInfoCardInformationHeader _header;
        [SerializeField] Text _portfolioCash;
        [SerializeField] Text _groupName;

        [Header("User Bio")]
        [SerializeField] UIInfoCardBio _uiInfoCardBio;

        [Header("InfoLinesParent")]
        [SerializeField] Transform _parentInformationLines;

        [Header("Contact Panel")]
        [SerializeField] LeaderboardsContactPanel _contactPanel;
        #endregion

        /// <summary>
        /// Raised with a null sender, and only after the backend reports success, carrying the
        /// member's email and the new bio text.
        /// </summary>
        public EventHandler<RequestUpdateUserBioEventArgs> onRequestUpdateUserBio;

        /// <summary>
        /// Raised like onRequestUpdateUserBio, but after a successful contact email save.
        /// </summary>
        public EventHandler<RequestUpdateUserContactEventArgs> onRequestUpdateUserContact;

        /// <summary>
        /// A new instance is created on every Open; both the open and close tweens run on it.
        /// </summary>
        ITweenService _animationTweenService;

        /// <summary>
        /// Member currently shown; the edit handlers write the new bio and contact email into its
        /// MemberInfo.
        /// </summary>
        LeaderboardMember _leaderboardsMember;

        /// <summary>
        /// Rebuilt by every CreateInfoLines call and emptied by DespawnInfoLines; SetAlpha iterates
        /// it, so it must exist before any alpha change.
        /// </summary>
        Dictionary<UILineType, LeaderboardsInfoCardInformationLine> _dictLines;

        /// <summary>
        /// True when the member's email exactly equals the logged-in user's email; it enables bio
        /// editing and makes the bio/contact text come from the user object.
        /// </summary>
        bool _isPlayer;

        #region Open
        /// <summary>
        /// The order matters: the tween service must exist before StarOpenAnimation, and
        /// ResetTransformValues zeroes the scale so the tween grows the card from nothing. The
        /// lines are built before the animation because its per-frame SetAlpha walks _dictLines.
        /// </summary>
        public override void Open(LeaderboardMember p_leaderboardsMember)
        {
            _animationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            base.Open(p_leaderboardsMember);

            _leaderboardsMember = p_leaderboardsMember;

            Activate();

            _isOpened = true;

            // Plain string equality, so emails that differ only in letter case count as different
            // users.
            _isPlayer = p_leaderboardsMember.Email == BeltatoBackend.instance.UserManager.User.email;

            _uiInfoCardBio.Initialize(_isPlayer);

            _contactPanel.Initialize(p_leaderboardsMember.MemberInfo.contactEmail, _isPlayer);

            // Runs on every Open, so ListenEvents removes each handler before adding it to keep
            // exactly one subscription.
            ListenEvents();

            ResetTransformValues();

            InitializeInfoCardInformation(p_leaderboardsMember);

            UpdateUserBioText();

            InitializePlayerBio(_isPlayer);

            StarOpenAnimation();
        }

        /// <summary>
        /// Only the player's own card gets the EDIT state; any other member's bio is shown
        /// read-only.
        /// </summary>
        void InitializePlayerBio(bool p_isPlayer)
        {
            _uiInfoCardBio.SetState(p_isPlayer ? UIInfoCardBio.PlayerBioState.EDIT : UIInfoCardBio.PlayerBioState.NONE);
        }

        void ListenEvents()
        {
            _uiInfoCardBio.onEndEdit -= UIInfoCardBio_OnClickDoneButton;
            _uiInfoCardBio.onEndEdit += UIInfoCardBio_OnClickDoneButton;

            _contactPanel.onEndEdit -= ContactPanel_OnEndeEdit;
            _contactPanel.onEndEdit += ContactPanel_OnEndeEdit;

            // RemoveAllListeners drops every listener on the close button, including any added
            // elsewhere, before attaching the single close handler.
            _closeButton.onClick.RemoveAllListeners();
            _closeButton.onClick.AddListener(HandleCloseInfoCard);
        }

        /// <summary>
        /// Acts only when the panel reports isDone. The member record is updated before the backend
        /// call, so it keeps the new email even if the call fails.
        /// </summary>
        void ContactPanel_OnEndeEdit(object source, LeaderboardsContactPanel.OnEndEditClickEventArgs p_args)
        {
            if(p_args.isDone)
            {
                _leaderboardsMember.MemberInfo.UpdateContactEmail(p_args.text);

                UpdateLeaderboardsUserContactParams dataUserContact = new UpdateLeaderboardsUserContactParams()
                {
                    id = _leaderboardsMember.Email,
                    contactEmail = p_args.text
                };

                // The loading indicator and Enable(false) block input until the backend callback
                // stops the indicator and re-enables the card, on success and failure alike.
                PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO, false);
                Enable(false);

                BeltatoBackend.instance.UserManager.FillUserContact(_leaderboardsMember.Email, p_args.text, delegate (object p_source, Backend.Connector.OnConnectFinishEventArgs p_eventArgs)
                {
                    PersistentStaticCanvas.instance.StopLoadingIndicator(false);
                    Enable(true);
                    // On failure nothing is refreshed and no event is raised; the displayed text
                    // stays as the user typed it.
                    if (p_eventArgs.IsSuccess)
                    {
                        // For the player, UpdateUserContactText reads User.contactEmail rather
                        // than the member record, so the field reflects whatever that object holds
                        // after the save.
                        UpdateUserContactText();
                        onRequestUpdateUserContact?.Invoke(null, new RequestUpdateUserContactEventArgs(_leaderboardsMember.Email, p_args.text));
                    }
                });

            }
        }

        /// <summary>
        /// Same flow as the contact handler: update the local record, block input, save through the
        /// backend, then refresh and notify only on success.
        /// </summary>
        void UIInfoCardBio_OnClickDoneButton(object source, UIInfoCardBio.OnEndEditClickEventArgs p_args)
        {
            if (p_args.isDone)
            {
                _leaderboardsMember.MemberInfo.UpdateBio(p_args.text);

                UpdateLeaderboardsUserBioParams dataUserBio = new UpdateLeaderboardsUserBioParams()
                {
                    id = _leaderboardsMember.Email,
                    bio = p_args.text
                };

                PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO, false);
                Enable(false);

                BeltatoBackend.instance.UserManager.FillUserRegistrationBio(_leaderboardsMember.Email, p_args.text, delegate (object p_source, Backend.Connector.OnConnectFinishEventArgs p_eventArgs)
                {
                    PersistentStaticCanvas.instance.StopLoadingIndicator(false);
                    Enable(true);
                    if (p_eventArgs.IsSuccess)
                    {
                        UpdateUserBioText();
                        onRequestUpdateUserBio?.Invoke(null, new RequestUpdateUserBioEventArgs(_leaderboardsMember.Email, p_args.text));
                    }
                });
            }
        }

        void HandleCloseInfoCard()
        {
            Close();
        }

        /// <summary>
        /// There are three cases. The player's own card with an empty member bio shows an empty
        /// text with the extra flag set. Another member shows the member's bio. The player's own
        /// card with a bio shows the logged-in user's bio.
        /// </summary>
        void UpdateUserBioText()
        {
            if (string.IsNullOrEmpty(_leaderboardsMember.MemberInfo.bio) && _isPlayer)
            {
                _uiInfoCardBio.SetBioText(string.Empty, true);
                return;
            }
            
            if(!_isPlayer)
                _uiInfoCardBio.SetBioText(_leaderboardsMember.MemberInfo.bio);
            else
                _uiInfoCardBio.SetBioText(BeltatoBackend.instance.UserManager.User.bio);
        }

        /// <summary>
        /// Mirrors UpdateUserBioText for the contact email, with the same three cases.
        /// </summary>
        void UpdateUserContactText()
        {
            if (string.IsNullOrEmpty(_leaderboardsMember.MemberInfo.contactEmail) && _isPlayer)
            {
                _contactPanel.SetText(string.Empty, true);
                return;
            }

            if (!_isPlayer)
                _contactPanel.SetText(_leaderboardsMember.MemberInfo.contactEmail);
            else
                _contactPanel.SetText(BeltatoBackend.instance.UserManager.User.contactEmail);
        }

        /// <summary>
        /// Builds one row per metric. firstValue is the member's rank, secondValue the member's
        /// value, and thirdValue the benchmark's value. Return, periodic return, risk, MRAP and
        /// alpha are multiplied by 100 (e.g. a return of 0.125 becomes 12.5), while gain, Sharpe
        /// ratio and beta stay unscaled.
        /// </summary>
        void InitializeInfoCardInformation(LeaderboardMember p_leaderboardsMember)
        {
            UIInfoCardPlayerProfileDataStruct uiInfoCardPlayerProfileDataStruct = new UIInfoCardPlayerProfileDataStruct()
            {
                userName = p_leaderboardsMember.Name,
                groupName = p_leaderboardsMember.MemberInfo.userGroupName,
                userbio = p_leaderboardsMember.MemberInfo.bio,
                portfolioCash = p_leaderboardsMember.Portfolio != null ? p_leaderboardsMember.Portfolio.marketCap : 0
            };

            // Column titles for the header line; the rows fill these columns in the same order:
            // rank, member value, benchmark value.
            HeaderLineUIDataStruct headerLineUIData = new HeaderLineUIDataStruct()
            {
                firstCollumn = "RANK",
                secondCollumn = "PORTFOLIO",
                thirdCollumn = "BENCHMARK"
            };

            List<LineUIDataStruct> listLineData = new List<LineUIDataStruct>();

            #region 8 lines
            // Each row checks ContainsKey first, so a metric missing from dictLeaderboardsValues
            // yields null rank and value instead of a KeyNotFoundException.
            LineUIDataStruct lineUIDataStruct = new LineUIDataStruct()
            {
                label = "Cumulative Return",
                lineType = UILineType.CUMULATIVE_RETURN,
                firstValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Return) ? (float)p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Return].rank : (float?)null,
                secondValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Return) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Return].value * 100 : (float?)null,
                thirdValue = p_leaderboardsMember.Benchmark != null ? p_leaderboardsMember.Benchmark.cumulativeReturn * 100 : (float?)null
            };

            listLineData.Add(lineUIDataStruct);

            // The gain benchmark is derived as initialCash times the benchmark's cumulative
            // return; e.g. 10000 × 0.08 = 800. It is null unless both Portfolio and Benchmark
            // exist.
            lineUIDataStruct = new LineUIDataStruct()
            {
                label = "Gain",
                lineType = UILineType.GAIN,
                firstValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Gain) ? (float)p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Gain].rank : (float?)null,
                secondValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Gain) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Gain].value : (float?)null,
                thirdValue = p_leaderboardsMember.Portfolio != null && p_leaderboardsMember.Benchmark != null ? p_leaderboardsMember.Portfolio.initialCash * p_leaderboardsMember.Benchmark.cumulativeReturn : (float?)null
            };
            listLineData.Add(lineUIDataStruct);

            lineUIDataStruct = new LineUIDataStruct()
            {
                label = "Periodic Return",
                lineType = UILineType.PERIODIC_RETURN,
                firstValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.AveragePeriodicReturn) ? (float)p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.AveragePeriodicReturn].rank : (float?)null,
                secondValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.AveragePeriodicReturn) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.AveragePeriodicReturn].value * 100 : (float?)null,
                thirdValue = p_leaderboardsMember.Benchmark != null ? p_leaderboardsMember.Benchmark.averagePeriodicReturn * 100 : (float?)null
            };
            listLineData.Add(lineUIDataStruct);

            lineUIDataStruct = new LineUIDataStruct()
            {
                label = "Risk",
                lineType = UILineType.RISK,
                firstValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Risk) ? (float)p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Risk].rank : (float?)null,
                secondValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Risk) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Risk].value * 100 : (float?)null,
                thirdValue = p_leaderboardsMember.Benchmark != null ? p_leaderboardsMember.Benchmark.risk * 100 : (float?)null
            };
            listLineData.Add(lineUIDataStruct);

            lineUIDataStruct = new LineUIDataStruct()
            {
                label = "Sharpe Ratio",
                lineType = UILineType.SHARPE_RATIO,
                firstValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.SharpeRatio) ? (float)p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.SharpeRatio].rank : (float?)null,
                secondValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.SharpeRatio) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.SharpeRatio].value : (float?)null,
                thirdValue = p_leaderboardsMember.Benchmark != null ? p_leaderboardsMember.Benchmark.sharpeRatio : (float?)null
            };
            listLineData.Add(lineUIDataStruct);

            // MRAP and Alpha will always have a null value for the benchmarkValue since we do not have a value representing the Market's (or Industry, or Security's) MRAP and Alpha
            lineUIDataStruct = new LineUIDataStruct()
            {
                label = "MRAP",
                lineType = UILineType.MRAP,
                firstValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.MRAP) ? (float)p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.MRAP].rank : (float?)null,
                secondValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.MRAP) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.MRAP].value * 100 : (float?)null,
                thirdValue = null
            };
            listLineData.Add(lineUIDataStruct);

            lineUIDataStruct = new LineUIDataStruct()
            {
                label = "Alpha",
                lineType = UILineType.ALPHA,
                firstValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Alpha) ? (float)p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Alpha].rank : (float?)null,
                secondValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Alpha) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Alpha].value * 100 : (float?)null,
                thirdValue = null
            };
            listLineData.Add(lineUIDataStruct);

            // Beta is likewise given no benchmark value, and its member value is kept unscaled.
            lineUIDataStruct = new LineUIDataStruct()
            {
                label = "Beta",
                lineType = UILineType.BETA,
                firstValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Beta) ? (float)p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Beta].rank : (float?)null,
                secondValue = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Beta) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Beta].value : (float?)null,
                thirdValue = null
            };
            listLineData.Add(lineUIDataStruct);

            #endregion

            // The list order set here becomes the top-to-bottom order of the spawned lines.
            SetDataToInfoCard(uiInfoCardPlayerProfileDataStruct, headerLineUIData, listLineData);
        }

        /// <summary>
        /// Writes the profile fields, then spawns the metric lines.
        /// </summary>
        public void SetDataToInfoCard(UIInfoCardPlayerProfileDataStruct p_UIInfoCardPlayerProfileDataStruct, HeaderLineUIDataStruct p_headerLineUIData, List<LineUIDataStruct> p_listLineData)
        {
            FillInfoData(p_UIInfoCardPlayerProfileDataStruct);

            CreateInfoLines(p_headerLineUIData.firstCollumn, p_headerLineUIData.secondCollumn, p_headerLineUIData.thirdCollumn, p_listLineData);
        }

        void FillInfoData(UIInfoCardPlayerProfileDataStruct p_UIInfoCardPlayerProfileDataStruct)
        {
            _infoCardName.text = p_UIInfoCardPlayerProfileDataStruct.userName;

            // A null or empty group name clears the label to an empty string.
            if (string.IsNullOrEmpty(p_UIInfoCardPlayerProfileDataStruct.groupName))
            {
                _groupName.text = "";
            }
            else
            {
                _groupName.text = p_UIInfoCardPlayerProfileDataStruct.groupName;
            }

            float portfolioCashValue = p_UIInfoCardPlayerProfileDataStruct.portfolioCash;
            // The zero case is handled separately because the custom "#" format prints nothing for
            // 0. Other values are rounded and grouped, e.g. 1234567.6 becomes "1,234,568".
            string strPortfolio = "0";
            if (portfolioCashValue != 0)
            {
                strPortfolio = portfolioCashValue.ToString("###,###,###,###");
            }

            // The currency symbol from the user manager is prefixed directly, e.g. "$1,234,568".
            _portfolioCash.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + strPortfolio;
        }

        void CreateInfoLines(string p_firstCollumn, string p_secondCollumn, string p_thirdCollumn, List<LineUIDataStruct> p_listLineData)
        {
            PoolManager.PoolType linePool = PoolManager.PoolType.LEADERBOARDS_INFOCARD_PROFILE_INFO_LINE;

            // The header is initialised before its height is read, since the running layout
            // position starts from its bottom edge.
            _header.InitializeLine(p_firstCollumn, p_secondCollumn, p_thirdCollumn);

            // Running y starts at the header's local y minus half its height. Each line's centre
            // goes half its height below that, and y then moves to the returned position minus
            // half the height again. With the header at 0 and height 40, start is -20; a line of
            // height 30 is centred at -35 and the next starts at -50.
            float collumnHeight = _header.transform.localPosition.y - _header.GetLineHeight() / 2;

            _dictLines = new Dictionary<UILineType, LeaderboardsInfoCardInformationLine>();
            for (int i = 0; i < p_listLineData.Count; i++)
            {
                LineUIDataStruct lineUIData = p_listLineData[i];
                // Lines come from the pool as children of _parentInformationLines;
                // DespawnInfoLines returns them to the same pool type.
                GameObject lineGameObject = PoolManager.Instance.Spawn(linePool, _parentInformationLines);
                LeaderboardsInfoCardInformationLine newLine = lineGameObject.GetComponent<LeaderboardsInfoCardInformationLine>();

                newLine.InitializeLine(lineUIData);
                collumnHeight = newLine.SetLocalPosition(new Vector3(0, collumnHeight - newLine.GetLineHeight() / 2, 0)).y - newLine.GetLineHeight() / 2;

                // Dictionary.Add throws if two rows share a lineType; the rows built here are all
                // distinct.
                _dictLines.Add(lineUIData.lineType, newLine);
            }
        }

        /// <summary>
        /// Runs from the close tween's completion. Clearing the dictionary afterwards leaves
        /// SetAlpha nothing stale to touch.
        /// </summary>
        void DespawnInfoLines()
        {
            foreach(var pair in _dictLines)
            {
                PoolManager.Instance.Despawn(PoolManager.PoolType.LEADERBOARDS_INFOCARD_PROFILE_INFO_LINE, pair.Value.gameObject);
            }
            _dictLines.Clear();
        }
        #endregion

        #region Open/Close Animations
        /// <summary>
        /// Shows the input shield, then over 0.75 s with cubic easing scales the card 0→1, fades
        /// every text via SetAlpha, and sets the black dim's alpha to the tween value times
        /// ANIMATION_DURATION; onFinishOpenInfoCard runs when the tween ends.
        /// </summary>
        void StarOpenAnimation()
        {
            onStartOpenInfoCard?.Invoke();

            _inputShield.gameObject.SetActive(true);

            Color __dimBackgroundColor = Color.black;
            _animationTweenService.StartNewTween(0, 1, 0.75f, EaseType.CUBIC_IN_OUT, delegate (float p_value)
            {
                _UIInfoCardPlayerProfileGroup.transform.localScale = new Vector3(p_value, p_value, p_value);
                __dimBackgroundColor.a = p_value * ANIMATION_DURATION;
                _inputShield.color = __dimBackgroundColor;
                SetAlpha(p_value);
            }, onFinishOpenInfoCard, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        /// <summary>
        /// The base close runs first, then the start-close event, then the reverse animation.
        /// </summary>
        public override void Close(bool p_isCancel = false)
        {
            base.Close(p_isCancel);
            onStartCloseInfoCard?.Invoke();

            StartCloseAnimation();
        }

        /// <summary>
        /// Reverse of the open tween, 1→0 over 0.75 s. The shield is hidden, the lines despawned
        /// and the object deactivated only in the completion delegate, so the content stays visible
        /// while it fades out.
        /// </summary>
        void StartCloseAnimation()
        {
            Color __dimBackgroundColor = Color.black;
            _animationTweenService.StartNewTween(1, 0, 0.75f, EaseType.CUBIC_IN_OUT, delegate (float p_value)
            {
                _UIInfoCardPlayerProfileGroup.transform.localScale = new Vector3(p_value, p_value, p_value);
                SetAlpha(p_value);
                __dimBackgroundColor.a = p_value * ANIMATION_DURATION;
                _inputShield.color = __dimBackgroundColor;
                // Runs on every frame of the tween; removing an already-removed handler is a no-op
                // in C#, and ListenEvents re-adds it on the next Open.
                _uiInfoCardBio.onEndEdit -= UIInfoCardBio_OnClickDoneButton;
            }, delegate ()
            {
                _inputShield.gameObject.SetActive(false);

                DespawnInfoLines();
                Activate(false);
                onFinishCloseInfoCard?.Invoke();
            }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        /// <summary>
        /// Forwards the alpha to the bio panel, contact panel, header and every metric line. For
        /// the two Text fields it copies the current colour and changes only its alpha, so the tint
        /// set elsewhere is kept.
        /// </summary>
        public override void SetAlpha(float p_alpha)
        {
            base.SetAlpha(p_alpha);

            _uiInfoCardBio.SetAlpha(p_alpha);
            _contactPanel.SetAlpha(p_alpha);

            _header.SetAlpha(p_alpha);
            Color portfolioAlphaColor = _groupName.color;
            Color groupNamePortfolioAlphaColor = _portfolioCash.color;
            portfolioAlphaColor.a = groupNamePortfolioAlphaColor.a = p_alpha;
            _groupName.color = portfolioAlphaColor;
            _portfolioCash.color = groupNamePortfolioAlphaColor;

            // Throws if _dictLines has not yet been created by CreateInfoLines.
            foreach (KeyValuePair<UILineType, LeaderboardsInfoCardInformationLine> pair in _dictLines)
            {
                pair.Value.SetTextsAlpha(p_alpha);
                pair.Value.SetRulerAlpha(p_alpha);
            }
        }

        /// <summary>
        /// Toggles the whole GameObject; Open activates it and the close tween's completion
        /// deactivates it.
        /// </summary>
        public void Activate(bool p_isActive = true)
        {
            gameObject.SetActive(p_isActive);
        }

        /// <summary>
        /// Also forwards the state to the bio panel, which is how the backend save callbacks lock
        /// and unlock bio editing.
        /// </summary>
        public override void Enable(bool p_isEnable)
        {
            base.Enable(p_isEnable);
            _uiInfoCardBio.Enable(p_isEnable);
        }

        /// <summary>
        /// Places the group at world origin and zero scale so the open tween starts the card from
        /// an invisible, unscaled state.
        /// </summary>
        void ResetTransformValues()
        {
            _UIInfoCardPlayerProfileGroup.transform.position = Vector3.zero;
            _UIInfoCardPlayerProfileGroup.transform.localScale = Vector3.zero;
        }
        #endregion
    }
}
