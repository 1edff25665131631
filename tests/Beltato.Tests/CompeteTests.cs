using System;
using System.Collections.Generic;
using Beltato.Backend.Connector;
using Beltato.Backend.Internal;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>Compete through the CompeteManager calls that PortfolioViewerApplyStrategy makes, against the game-server stand-in.</summary>
    public class CompeteTests
    {
        private static readonly DateTime INCEPTION = new DateTime(2024, 1, 10), LAST_DAY = new DateTime(2024, 1, 22);

        private static T Wait<T>(Action<Action<T>> p_request) where T : class
        {
            T __result = null;
            p_request(r => __result = r);
            TestSupport.RunUntil(() => __result != null);
            return __result;
        }

        // Create a strategy portfolio: its page comes back calculated (so the viewer's change of level calls its finish);
        // pick two of its ratios' securities, buy one and sell part of it: the page carries the picks and the open position.
        [Fact]
        public void AStrategyPortfolioIsCreatedPickedBoughtAndSoldAndItsPageComesBackCalculated()
        {
            using var __server = StrategyTests.StartGame();
            CompeteManager __compete = BeltatoBackend.instance.CompeteManager;
            string __email = BeltatoBackend.instance.UserManager.User.email;
            Assert.True(Wait<OnEnterFinishEventArgs>(cb => __compete.Enter(__email, LAST_DAY, 10, (s, a) => cb(a))).IsSuccess);

            var __created = Wait<OnCreateFinishEventArgs>(cb => __compete.CreatePortfolio(__email, PortfolioType.STRATEGY, StrategyType.MOMENTUM, 100000, INCEPTION, (s, a) => cb(a)));
            Assert.True(__created.IsSuccess);
            string __id = __created.CreatedPortfolioID;
            Func<CompetePaginationObject> __page = () => Wait<CompetePaginationObject>(cb => __compete.GetPagination(RequestProcessType.USER_GET, CompeteConnector.TagType.COMPETE, __id, INCEPTION, LAST_DAY, 10, 0, AnalysisFrequencyType.DAILY, cb, null, true));
            Assert.True(__page().calculated);
            var __ratios = Wait<List<EquityRatioPaginationObject>>(cb => __compete.GetEquityRatiosForPortfolio(RequestProcessType.USER_GET, __id, StrategyType.MOMENTUM, cb, null));
            Assert.Equal(3, __ratios.Count);
            var __picked = new List<string> { __ratios[0].cusip, __ratios[2].cusip };
            var __saved = Wait<OnSaveSecurityFinishEventArgs>(cb => __compete.CommitEquitiesSelectionToPortfolio(__id, __picked, INCEPTION, INCEPTION, LAST_DAY, 10, AnalysisFrequencyType.DAILY, (s, a) => cb(a)));
            Assert.Equal(__picked, __saved.ListSecurityPageData.ConvertAll(e => e.cusip));

            foreach (var (__type, __value, __day) in new[] { (TransactionType.OL, 10000, 11), (TransactionType.CL, 4000, 12) })
            {
                var __transaction = Wait<OnAddTransactionFinishEventArgs>(cb => __compete.CommitTransactionInPortfolio(__id, AnalysisFrequencyType.DAILY, INCEPTION, Security.SecurityType.EQUITY, __picked[0], __ratios[0].symbol, __day - 10, __type, __value, new DateTime(2024, 1, __day), (s, a) => cb(a)));
                Assert.True(__transaction.IsSuccess);
            }

            CompetePaginationObject __traded = __page();
            Assert.Equal(__picked, __traded.listSecurityPageData.ConvertAll(e => e.cusip));
            Assert.Equal(__picked[0], Assert.Single(__traded.listPositionPageData).cusip);
        }
    }
}
