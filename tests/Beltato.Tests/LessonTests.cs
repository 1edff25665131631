using System;
using System.Collections.Generic;
using Beltato.Backend;
using UnityEngine;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>The data sync that GameScene runs and runs again on Resync; lesson hints; the TOC's videos.</summary>
    public class LessonTests
    {
        // Each data sync (GameScene's first, then Resync's) runs the premium-feature refresh through IAPPremiumFeaturesModel:
        // the second reports its finish once, and its progress no further than 1.
        [Fact]
        public void ASecondPremiumSyncReportsItsFinishOnce()
        {
            using var __server = StrategyTests.StartGame();
            for (int i = 0; i < 2; i++)
            {
                int __finished = 0;
                float __progress = 0f;
                BeltatoBackend.instance.InAppPurchaseManager.StartRefresh(BeltatoBackend.instance.UserManager.User.email, p => __progress = Mathf.Max(__progress, p), () => __finished++, null);
                TestSupport.RunUntil(() => __finished > 0);
                for (int f = 0; f < 30; f++) EngineLoop.RunFrame();
                Assert.Equal(1, __finished);
                Assert.Equal(1f, __progress);
            }
        }
    }
}
