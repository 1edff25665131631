/*
 * Tests that entering the competition ranks the player in its region, and that the bio and contact
 * e-mail edited through UserManager are stored on the user and come back with the region's
 * leaderboard. Each backend call is asynchronous, so every step pumps the engine with
 * TestSupport.RunUntil until its callback has set the captured result.
 */
using System;
using Beltato.Backend;
using Beltato.Backend.Connector;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>Compete's leaderboards and the player's own profile on them.</summary>
    public class ProfileTests
    {
        /// <summary>
        /// Passes a handler that captures the finish arguments, runs frames until they arrive and
        /// fails the test unless IsSuccess is true.
        /// </summary>
        private static void Await(Action<EventHandler<OnConnectFinishEventArgs>> p_request)
        {
            OnConnectFinishEventArgs __args = null;
            p_request((p_source, p_args) => __args = p_args);
            TestSupport.RunUntil(() => __args != null);
            Assert.True(__args.IsSuccess);
        }

        // Entering the competition (PortfolioViewerApplyStrategy) ranks the player in the region (MenuTOCState's leaderboards row);
        // a bio and a contact e-mail edited on the leaderboards card are stored and read back with the leaderboard (LeaderboardsManager).
        [Fact]
        public void AnEnteredPlayerIsRankedAndItsBioAndContactComeBackOnTheLeaderboard()
        {
            using var __server = TestSupport.StartGame();
            UserManager __users = BeltatoBackend.instance.UserManager;
            string __email = __users.User.email, __region = __users.User.region;

            OnEnterFinishEventArgs __entered = null;
            BeltatoBackend.instance.CompeteManager.Enter(__email, BeltatoBackend.instance.CurrentDate, 10, (p_source, p_args) => __entered = p_args);
            TestSupport.RunUntil(() => __entered != null);
            Assert.True(__entered.IsSuccess);
            LeaderboardUserRank __rank = null;
            BeltatoBackend.instance.CompeteManager.GetLeaderboardsRank(__email, __region, (p_rank, p_cached) => __rank = p_rank);
            TestSupport.RunUntil(() => __rank != null);
            // The player is expected to be the region's only entrant, so rank 1 out of 1 total
            // users.
            Assert.Equal((1, 1), (__rank.rank, __rank.totalUsersAmount));

            Await(c => __users.FillUserRegistrationBio(__email, "Long-term investor", c));
            Await(c => __users.FillUserContact(__email, "lab@contact.example", c));
            Assert.Equal(("Long-term investor", "lab@contact.example"), (__users.User.bio, __users.User.contactEmail));

            OnGetLeaderboardsFinishEventArgs __board = null;
            // A freshly constructed LeaderboardsPeriod gives the period that the query is made
            // for.
            ConnectorManager.BeltatoAPI.Leaderboards.Get(__region, new LeaderboardsPeriod().period, (p_source, p_args) => __board = p_args);
            TestSupport.RunUntil(() => __board != null);
            // Assert.Single fails unless the leaderboard holds exactly one member, and it returns
            // that member.
            LeaderboardMember __member = Assert.Single(__board.ListLeaderboardMembers);
            Assert.Equal((__email, "Long-term investor", "lab@contact.example", 1), (__member.Email, __member.MemberInfo.bio, __member.MemberInfo.contactEmail, __member.dictLeaderboardsValues[LeaderboardValue.BeltatoNumber].rank));
        }
    }
}
