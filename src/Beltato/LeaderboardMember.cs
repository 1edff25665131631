/*
 * Plain serializable data types for leaderboards: per-metric rank, value and percentile entries, a
 * member's profile strings, portfolio and benchmark figures, and a user's rank summary.
 * LeaderboardMember groups a member's profile, portfolio and benchmark objects with a dictionary
 * of values keyed by LeaderboardValue. Those three objects are assigned only through its setter
 * methods, and its Email and Name properties read through to the profile.
 */
using System.Collections.Generic;

namespace Beltato
{
    [System.Serializable]
    public class LeaderboardMemberValue
    {
    	#region PUBLIC
        public int rank;
        public float value;
        public float percentile;
    	#endregion
    }

    [System.Serializable]
    public class LeaderboardMemberInfo
    {
    	#region Public
        /// <summary>
        /// Profile strings start empty rather than null, so comparisons and display need no null
        /// check unless a caller assigns null later.
        /// </summary>
        public string email = string.Empty;
    	public string contactEmail = string.Empty;
        public string name = string.Empty;
        public string bio = string.Empty;
        public string userGroup = string.Empty;
        public string userGroupName = string.Empty;
        #endregion

    	#region PUBLIC
    	/// <summary>
    	/// Replaces the bio in place, so every holder of this same instance sees the new text at
    	/// once.
    	/// </summary>
    	public void UpdateBio(string p_bio)
    	{
    		bio = p_bio;
    	}

    	public void UpdateContactEmail(string p_contactEmail)
    	{
    		contactEmail = p_contactEmail;
    	}
    	#endregion
    }

    [System.Serializable]
    public class LeaderboardPortfolioData
    {
    	#region PUBLIC
        public float currentCash;
        public float initialCash;
        public float marketCap;
        public float totalBookValue;
    	#endregion
    }

    [System.Serializable]
    public class LeaderboardBenchmarkData
    {
    	#region PUBLIC
        public float risk;
        public float cumulativeReturn;
        public float averagePeriodicReturn;
        public float sharpeRatio;
    	#endregion
    }

    [System.Serializable]
    public class LeaderboardUserRank
    {
    	#region PUBLIC
        public float beltatoNumber;
        public float lastWeekBeltatoNumber;
        public float lastYearBeltatoNumber;
        public int rank;
        public int totalUsersAmount;
    	#endregion
    }

    [System.Serializable]
    public class LeaderboardMember
    {
    	#region PUBLIC
        /// <summary>
        /// One entry per leaderboard metric; nothing in this class fills or reads it.
        /// </summary>
        public Dictionary<LeaderboardValue, LeaderboardMemberValue> dictLeaderboardsValues;
    	#endregion

    	#region PROPERTIES
        /// <summary>
        /// Both read through MemberInfo, so they throw until SetLeaderboardMemberInfo has stored a
        /// non-null value.
        /// </summary>
        public string Email { get { return MemberInfo.email; } }
        public string Name { get { return MemberInfo.name; } }

        /// <summary>
        /// The setters are private, so these three objects change only through the Set methods
        /// below, each of which stores the reference it is given.
        /// </summary>
        public LeaderboardMemberInfo MemberInfo { get; private set; }
        public LeaderboardPortfolioData Portfolio { get; private set; }
        public LeaderboardBenchmarkData Benchmark { get; private set; }
    	#endregion

    	#region PUBLIC
        public void SetLeaderboardMemberInfo(LeaderboardMemberInfo p_memberInfo)
        {
            MemberInfo = p_memberInfo;
        }

        public void SetLeaderboardPortfolioData(LeaderboardPortfolioData p_leaderboardsPortfolioData)
        {
            Portfolio = p_leaderboardsPortfolioData;
        }

        public void SetLeaderboardBenchmarkData(LeaderboardBenchmarkData p_leaderboardsBenchmarkData)
        {
            Benchmark = p_leaderboardsBenchmarkData;
        }
    	#endregion
    }
}
