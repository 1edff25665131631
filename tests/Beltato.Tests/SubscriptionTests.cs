using System.Reflection;
using Beltato.Hub;
using UnityEngine;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>The subscription screen, its products and descriptions synced from the game-server stand-in at start-up.</summary>
    public class SubscriptionTests
    {
        // The start-up's sync fills the products and feature descriptions; a locked lab of the TOC opens the menu's
        // subscription screen, which lists the region's products with the lab's banner.
        [Fact]
        public void ALockedLabOpensTheSubscriptionScreenWithTheRegionsProducts()
        {
            using var __server = StrategyTests.StartGame();
            bool __synced = false;
            BeltatoBackend.instance.SyncDataService.Sync(null, () => __synced = true, null);
            TestSupport.RunUntil(() => __synced);

            // HUBManager.Initialize's first part builds the screen (its menu states come from the scene); then the TOC click's path.
            HUBManager __hub = EngineLoop.CreateSceneObject<HUBManager>();
            typeof(HUBManager).GetMethod("RegisterObjectGraph", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__hub, new object[] { null, null });
            TOCVO __lab = BeltatoBackend.instance.UserManager.GetListUserTOC(ModeType.LEARN).Find(t => t.type == ContentType.EXPERIMENT);
            typeof(HUBManager).GetMethod("WindowsShowHideSubscriptionScreen", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__hub, new object[] { __lab });

            var __screen = (SubscriptionScreenContainer)typeof(HUBManager).GetField("_subscriptionScreenContainer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(__hub);
            var __products = __screen.parentProducts.GetComponentsInChildren<SubscriptionProductView>();
            // 59.99 less 5 a year is dearer per month than 49.99 a year, which is listed last as the best value.
            Assert.Equal(new[] { "VALUE INVESTING", "MOMENTUM" }, System.Array.ConvertAll(__products, p => p.transform.Find("_textButton").GetComponent<TMPro.TextMeshProUGUI>().text));
            Assert.Equal("Momentum", __screen.textBannerHeader.text);
        }
    }
}
