using System.Linq;
using System.Net.Http;
using System.Text;
using Beltato.Backend;
using Mono.Data.Sqlite;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>The start's sync (SyncDataService with the models BeltatoBackend hands it) and the market-data refresh after it (DataManager.StartDataRefreshAsync).</summary>
    public class SyncTests
    {
        private static long Count(string p_sql) => (long)TestSupport.Scalar(p_sql);

        private static void Refresh()
        {
            DataManager.instance.StartDataRefreshAsync();
            TestSupport.RunUntil(() => DataManager.instance.External.state == RefreshStateType.DONE, 30000);
        }

        // A lesson finished on another device reaches the local UserTOC at the sync; a second sync (GameScene.Resync's) finishes
        // too and leaves the products and feature descriptions as the first left them; the refresh brings the server's weekly
        // prices into a local EquityHistory that lacks them, and a second refresh adds none.
        [Fact]
        public void TheSyncAndTheRefreshBringTheServersRowsOnce()
        {
            using var __server = TestSupport.StartGame();
            string __email = BeltatoBackend.instance.UserManager.User.email;
            using (var __http = new HttpClient())
            {
                var __body = new StringContent("{\"email\":\"" + __email + "\",\"toc_id\":\"2\",\"completionState\":\"FINISHED\"}", Encoding.UTF8, "application/json");
                Assert.True(__http.PostAsync(EnvironmentVariables.serverURL + "/api/userToc/", __body).Result.IsSuccessStatusCode);
            }
            using (var __connection = new SqliteConnection(DatabaseUtils.DB_CONNECTOR_PATH))
            {
                __connection.Open();
                using var __command = __connection.CreateCommand();
                __command.CommandText = "DELETE FROM EquityHistory";
                __command.ExecuteNonQuery();
            }

            bool? __synced = null;
            BeltatoBackend.instance.SyncDataService.Sync(null, () => __synced = true, () => __synced = false);
            TestSupport.RunUntil(() => __synced != null);
            Assert.True(__synced);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM UserTOC WHERE toc_id = 2 AND completionState = 'FINISHED'"));
            var __products = BeltatoBackend.instance.productsProvider.products.Select(p => p.storeIndependentID).ToList();
            var __description = BeltatoBackend.instance.featureDescriptionProvider.GetDescriptionData("learn_momentum");
            Assert.NotEmpty(__products);

            __synced = null;
            BeltatoBackend.instance.SyncDataService.Sync(null, () => __synced = true, () => __synced = false);
            TestSupport.RunUntil(() => __synced != null);
            Assert.True(__synced);
            Assert.Equal(__products, BeltatoBackend.instance.productsProvider.products.Select(p => p.storeIndependentID));
            Assert.Equal(__description, BeltatoBackend.instance.featureDescriptionProvider.GetDescriptionData("learn_momentum"));

            Refresh();
            long __weekly = Count("SELECT COUNT(*) FROM EquityHistory");
            Assert.True(__weekly > 0);
            Refresh();
            Assert.Equal(__weekly, Count("SELECT COUNT(*) FROM EquityHistory"));
        }

        // A play recorded on another device reaches the local UserPerformance at the sync with the server's initial cash and market cap each in its own column.
        [Fact]
        public void TheSyncStoresAServerPlaysInitialCashApartFromItsMarketCap()
        {
            using var __server = TestSupport.StartGame();
            string __email = BeltatoBackend.instance.UserManager.User.email;
            using (var __http = new HttpClient())
            {
                var __body = new StringContent("{\"userID\":\"" + __email + "\",\"scenario\":\"1\",\"level\":\"1\",\"datePlayed\":\"2024-01-02\",\"portfolioID\":\"7\","
                    + "\"marketCap\":\"11500\",\"initialCash\":\"10000\",\"compositeIndex\":\"SPX\",\"playMode\":\"LEARN\"}", Encoding.UTF8, "application/json");
                Assert.True(__http.PostAsync(EnvironmentVariables.serverURL + "/api/userPerformance/", __body).Result.IsSuccessStatusCode);
            }

            bool? __synced = null;
            BeltatoBackend.instance.SyncDataService.Sync(null, () => __synced = true, () => __synced = false);
            TestSupport.RunUntil(() => __synced != null);
            Assert.True(__synced);
            Assert.Equal(10000.0, System.Convert.ToDouble(TestSupport.Scalar("SELECT portfolioInitialCash FROM UserPerformance WHERE userEmail = @email", ("@email", __email))));
            Assert.Equal(11500.0, System.Convert.ToDouble(TestSupport.Scalar("SELECT portfolioMarketCap FROM UserPerformance WHERE userEmail = @email", ("@email", __email))));
        }
    }
}
