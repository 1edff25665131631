using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Beltato.Backend;
using Beltato.Static;
using Mono.Data.Sqlite;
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
            using var __server = TestSupport.StartGame();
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
    
        // A lesson step's instruction hint (the pairs lesson's tip on opening a position), shown once GameScene has loaded the hints:
        // it holds its Hint row's text.
        [Fact]
        public void ALessonStepShowsItsInstructionHintWithItsRowsText()
        {
            using var __server = TestSupport.StartGame();
            // The scene's pool of rectangle hints: a prefab of the game's own hint, a UI object that fades through its CanvasGroup.
            GameObject __prefab = EngineLoop.CreateSceneObject<HintRectangle>().gameObject;
            __prefab.AddComponent<RectTransform>();
            __prefab.AddComponent<CanvasGroup>();
            PoolManager __pool = EngineLoop.CreateSceneObject<PoolManager>();
            __pool.poolData = new List<PoolManager.PoolData> { new PoolManager.PoolData { type = PoolManager.PoolType.HINT_RECTANGLE, prefabObject = __prefab, buffer = 1 } };
            TestSupport.RunUntil(() => PoolManager.Instance != null);
            // The HintManager resource is the hints' canvas, a UI object.
            HintManager.instance.gameObject.AddComponent<RectTransform>();
            bool __loaded = false;
            HintManager.instance.Initialize("NA", () => __loaded = true);
            TestSupport.RunUntil(() => __loaded);

            HintManager.instance.ShowNewInstructionHint("PAIR_TRANSACTION_TIP", 624f, HintManager.ColorType.YELLOW);

            HintRectangle __hint = HintManager.instance.GetHint<HintRectangle>("PAIR_TRANSACTION_TIP");
            Assert.Equal("PAIR_TRANSACTION_TIP", HintManager.instance.GetCurrentInstructionHintState());
            Assert.Equal(TestSupport.Scalar("SELECT standaloneText FROM Hint WHERE state = @state AND region = @region", ("@state", "PAIR_TRANSACTION_TIP"), ("@region", "NA")), __hint.hintText.text);
            // It fades in over its show animation.
            TestSupport.RunUntil(() => __hint.gameObject.activeInHierarchy && __hint.canvasGroup.alpha == 1f);
        }

        // The intro module's "tap a stock" hint placed at its "each circle is a stock" hint while that one is not on screen:
        // nothing is shown, and both show once the reference hint is up.
        [Fact]
        public void AHintPlacedAtAHintNotOnScreenIsNotShownAndShowsLater()
        {
            using var __server = TestSupport.StartGame();
            GameObject __prefab = EngineLoop.CreateSceneObject<HintRectangle>().gameObject;
            __prefab.AddComponent<RectTransform>();
            __prefab.AddComponent<CanvasGroup>();
            PoolManager __pool = EngineLoop.CreateSceneObject<PoolManager>();
            __pool.poolData = new List<PoolManager.PoolData> { new PoolManager.PoolData { type = PoolManager.PoolType.HINT_RECTANGLE, prefabObject = __prefab, buffer = 2 } };
            TestSupport.RunUntil(() => PoolManager.Instance != null);
            HintManager.instance.gameObject.AddComponent<RectTransform>();
            bool __loaded = false;
            HintManager.instance.Initialize("NA", () => __loaded = true);
            TestSupport.RunUntil(() => __loaded);
            HintOptions __options = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);

            HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_STOCK_ACTION", "TUTORIAL_STOCK", false, 469f, HintManager.AlignmentType.NONE, __options);
            Assert.Null(HintManager.instance.GetHint<HintRectangle>("TUTORIAL_STOCK_ACTION"));

            HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_STOCK", false, 780f, new Vector2(512f, 256f), new HintOptions());
            HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_STOCK_ACTION", "TUTORIAL_STOCK", false, 469f, HintManager.AlignmentType.NONE, __options);
            Assert.Equal(TestSupport.Scalar("SELECT standaloneText FROM Hint WHERE state = @state AND region = @region", ("@state", "TUTORIAL_STOCK_ACTION"), ("@region", "NA")),
                HintManager.instance.GetHint<HintRectangle>("TUTORIAL_STOCK_ACTION").hintText.text);
        }

        // Two players share the device: when the signed-in one finishes a TOC item and the server takes it, the other player's
        // row for the same item keeps its own state and stays unsent.
        [Fact]
        public void AFinishedTOCItemLeavesAnotherPlayersRowForItAsItWas()
        {
            using var __server = TestSupport.StartGame();
            using (var __connection = new SqliteConnection(DatabaseUtils.DB_CONNECTOR_PATH))
            {
                __connection.Open();
                using var __command = __connection.CreateCommand();
                __command.CommandText = "INSERT INTO UserTOC (userEmail, toc_id, completionState, sentToServer, lastUpdated) VALUES ('other@example.com', 2, 'HALF_FINISHED', 0, '2024-01-02 10:00:00')";
                __command.ExecuteNonQuery();
            }

            bool __done = false;
            BeltatoBackend.instance.UserManager.AddUserTOC(BeltatoBackend.instance.UserManager.User.email, 2, TOCVO.TOCVOStateType.FINISHED, () => __done = true);
            TestSupport.RunUntil(() => __done);

            Assert.Equal(1L, TestSupport.Scalar("SELECT sentToServer FROM UserTOC WHERE userEmail = @email AND toc_id = 2", ("@email", BeltatoBackend.instance.UserManager.User.email)));
            Assert.Equal("HALF_FINISHED", TestSupport.Scalar("SELECT completionState FROM UserTOC WHERE userEmail = 'other@example.com' AND toc_id = 2"));
            Assert.Equal(0L, TestSupport.Scalar("SELECT sentToServer FROM UserTOC WHERE userEmail = 'other@example.com' AND toc_id = 2"));
        }

        // A TOC video, opened as GameScene opens the item the user clicks: played to its end, its TOC item is stored finished.
        [Fact]
        public void AVideoPlayedToItsEndStoresItsTOCItemFinished()
        {
            using var __server = TestSupport.StartGame();
            string __clip = Path.Combine(TestSupport.AssetsFolder, "..", "..", "tests", "Beltato.Tests", "Data", "two-seconds.mp4");
            using (var __connection = new SqliteConnection(DatabaseUtils.DB_CONNECTOR_PATH))
            {
                __connection.Open();
                using var __command = __connection.CreateCommand();
                __command.CommandText = "INSERT INTO TOC (id, type, parent_id, title, numOrder, region, mode, content, scenario, level, requiredFeature, product) VALUES (90, 'VIDEO', 1, 'Momentum in two seconds', 9, 'NA', 'LEARN', @content, 0, 0, 'null', 'null')";
                __command.Parameters.AddWithValue("@content", __clip);
                __command.ExecuteNonQuery();
            }
            TOCVO __video = BeltatoBackend.instance.UserManager.GetListUserTOC(ModeType.LEARN).Find(t => t.id == 90);

            // The scene starts (in compete, up to GameManager.Initialize, where the pooled prefabs would be), then the user opens the video.
            GameScene __scene = EngineLoop.CreateSceneObject<GameScene>();
            TestSupport.RunUntil(() => BeltatoBackend.instance.CurrentMode == ModeType.COMPETE);
            // The scene's play button has a sprite for each of its two states.
            foreach (var __button in __scene.GetComponentsInChildren<Beltato.VideoPlayer.VideoPlayerButton>(true)) __button._sprites = new Sprite[2];
            typeof(GameScene).GetMethod("InitializeVideoPlayerManager", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__scene, null);
            typeof(GameScene).GetMethod("ActivateLessonsContent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__scene, new object[] { __video });
            Func<TOCVO.TOCVOStateType> __state = () => BeltatoBackend.instance.UserManager.GetListUserTOC(ModeType.LEARN).Find(t => t.id == 90).completionState;
            TestSupport.RunUntil(() => __state() == TOCVO.TOCVOStateType.HALF_FINISHED);
            TestSupport.RunUntil(() => __state() == TOCVO.TOCVOStateType.FINISHED);
        }
    }
}
