/*
 * Base Unity component for a leaderboard screen. It stores the rank and group toggles passed on
 * activation and builds the list of members to display from a supplied delegate. It also converts
 * leaderboard members into UserPerformanceVO records. Subclasses override the virtual hooks; the
 * base EnableInputs and FinishRefresh do nothing. The member delegate must be assigned before
 * ShowAllGroups runs, because it is invoked without a null check.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Beltato.Backend.Connector;
using Beltato.Backend.Internal;
using Beltato.Static;

namespace Beltato
{
    public abstract class LeaderboardsView : MonoBehaviour
    {
        /// <summary>
        /// Source of all leaderboard members; ShowAllGroups calls it on every toggle, so the list
        /// is fetched again each time and not cached here.
        /// </summary>
        public Func<List<LeaderboardMember>> getListLeaderboardsMembers;

        /// <summary>
        /// Public event for info card requests; nothing in this base class raises it.
        /// </summary>
        public System.EventHandler<RequestOpenLeaderboardsInfoCardEventArgs> onRequestOpenLeaderboardsInfoCard;

        protected bool _rankIsOn;
        /// <summary>
        /// Starts true, but Activate overwrites it from the page arguments.
        /// </summary>
        protected bool _allGroupsIsOn = true;
        /// <summary>
        /// Null until ShowAllGroups first runs, because Activate only records flags and does not
        /// fill this list.
        /// </summary>
        protected List<LeaderboardMember> _listLeaderboardMembersDisplayed;

        public virtual void Activate(LeaderboardsPageArgs p_args)
        {
            gameObject.SetActive(true);
            // The rank flag comes from the arguments' percentileIsOn value.
            _rankIsOn = p_args.percentileIsOn;
            _allGroupsIsOn = p_args.allGroupsIsOn;
        }

        public virtual void ActivateRank(bool p_value, bool p_imediatly = false)
        {
            // Only the flag is stored here; the base version does not read p_imediatly.
            _rankIsOn = p_value;
        }

        public virtual void EnableInputs(bool p_value)
        {
            
        }

        public virtual void ShowAllGroups(bool p_value)
        {
            _allGroupsIsOn = p_value;

            if (p_value)
            {
                _listLeaderboardMembersDisplayed = getListLeaderboardsMembers();
            }
            else
            {
                // Keeps only members whose userGroup equals the signed-in user's group, so the
                // result can be empty when no member shares it.
                _listLeaderboardMembersDisplayed = getListLeaderboardsMembers().Where((x) => x.MemberInfo.userGroup == BeltatoBackend.instance.UserManager.User.userGroup).ToList();
            }
        }

        public virtual void FinishRefresh()
        {
            
        }

        protected UserPerformanceVO CreateUserPerformanceVO(LeaderboardMember p_leaderboardsMember)
        {
            // A member missing either a portfolio or a benchmark yields null, and
            // CreateListUserPerformanceVO drops it.
            if (p_leaderboardsMember.Portfolio == null || p_leaderboardsMember.Benchmark == null)
                return null;

            // Each leaderboard value absent from dictLeaderboardsValues becomes 0, while market
            // value, initial cash and the benchmark figures are read directly. benchmarkGain is
            // derived as initialCash times the benchmark cumulative return: 10000 initial cash and
            // a return of 0.05 give 500.
            return new UserPerformanceVO()
            {
                userEmail = p_leaderboardsMember.Email,

                //Performance
                alpha = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Alpha) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Alpha].value : 0,
                beta = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Beta) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Beta].value : 0,

                portfolioRisk = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Risk) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Risk].value : 0,
                portfolioCumulativeReturn = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Return) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Return].value : 0,
                portfolioGain = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Gain) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.Gain].value : 0,
                portfolioSharpeRatio = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.SharpeRatio) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.SharpeRatio].value : 0,
                portfolioPeriodicReturn = p_leaderboardsMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.AveragePeriodicReturn) ? p_leaderboardsMember.dictLeaderboardsValues[LeaderboardValue.AveragePeriodicReturn].value : 0,
                portfolioMarketValue = p_leaderboardsMember.Portfolio.marketCap,
                portfolioInitialCash = p_leaderboardsMember.Portfolio.initialCash,

                //Benchmark
                benchmarkCumulativeReturn = p_leaderboardsMember.Benchmark.cumulativeReturn,

                benchmarkGain = p_leaderboardsMember.Portfolio.initialCash * p_leaderboardsMember.Benchmark.cumulativeReturn,
                benchmarkPeriodicReturn = p_leaderboardsMember.Benchmark.averagePeriodicReturn,
                benchmarkRisk = p_leaderboardsMember.Benchmark.risk,
                benchmarkSharpeRatio = p_leaderboardsMember.Benchmark.sharpeRatio
            };
        }

        protected List<UserPerformanceVO> CreateListUserPerformanceVO(List<LeaderboardMember> p_listLeaderboardsMembers)
        {
            // Because null conversions are skipped, the result can be shorter than the input and
            // its indices need not line up with the member list.
            List<UserPerformanceVO> retList = new List<UserPerformanceVO>();

            for (int i = 0; i < p_listLeaderboardsMembers.Count; i++)
            {
                UserPerformanceVO userPerformanceVO = CreateUserPerformanceVO(p_listLeaderboardsMembers[i]);

                if(userPerformanceVO != null)
                    retList.Add(userPerformanceVO);
            }

            return retList;
        }
    }
}
