/*
 * Each test starts from TestSupport.FreshEngine and then drives the engine by hand, running a set
 * number of frames with EngineLoop.Run or RunFrame, or running frames with TestSupport.RunUntil
 * until a callback has set a local flag. The tests cover timers, tweens and the render-frame-rate
 * services, a scene load that hands over arguments, and a SQLite-backed DAO. Asynchronous results
 * arrive only through callbacks, so every check waits on frames first. ArgsScene keeps its records
 * in static fields, because the scene manager builds the scene itself from the registered type.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Albeza;
using Albeza.TimerService;
using Albeza.Utilities;
using Albeza.Utilities.Unity;
using Beltato.Backend.DAO;
using Beltato.Optimization.Render;
using Mono.Data.Sqlite;
using UnityEngine;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>The engine's frame loop and the game's framework: timers, tweens, scene loads, the query builder.</summary>
    public class FrameworkTests
    {
        // The logo holds its frames (Timer), fades out (Tween), hides and calls back, all driven by the engine's frames;
        // the tween services come from the locator that StarterScene.SceneAwake builds.
        [Fact]
        public void LogoCanvasHoldsThenFadesOutAndHides()
        {
            TestSupport.FreshEngine();
            var __frameRateController = new RenderFrameRateController(new OnDemandRenderingService(), new FrameRateService(), new TimerService());
            // The locator is kept by no variable here; it is built only so that it exists for the
            // logo's tweens.
            new RenderFrameRateServiceLocator(new RenderFrameRateTweenServiceFactory(__frameRateController), __frameRateController);
            var __logo = EngineLoop.CreateSceneObject<BeltatoLogoCanvas>();
            __logo.Initialize();
            __logo.ShowBeltatoLogo();
            var __image = __logo.GetComponentsInChildren<UnityEngine.UI.Image>(true)[0];
            bool __finished = false;

            // The checks below read 10 as the number of frames the logo holds at full alpha. After
            // those 10 frames alpha is still 1, and 8 more frames leave it between 0.01 and 0.99.
            __logo.FadeOutBeltatoLogo(10, 0.5f, () => __finished = true);
            EngineLoop.Run(10);
            Assert.Equal(1f, __image.color.a);
            EngineLoop.Run(8);
            Assert.InRange(__image.color.a, 0.01f, 0.99f);
            // Runs frames until the finish callback has set the flag, with 30 as the bound.
            TestSupport.RunUntil(() => __finished, 30);
            Assert.Equal(0f, __image.color.a);
            Assert.False(__logo.gameObject.activeSelf);
        }

        // A wait started inside another's callback (as StarterScene nests them) counts from the next frame.
        [Fact]
        public void TimerWaitsFireAfterTheirFramesOrSecondsAndCancelledOnesNever()
        {
            TestSupport.FreshEngine();
            int __framesFired = 0, __secondsFired = 0, __cancelledFired = 0;
            // Frames 1 and 2 fire nothing and frame 3 fires this wait. The half-second wait it
            // starts has still not fired after 14 more frames, and fires on the 15th.
            Timer.WaitFrames(3, () =>
            {
                __framesFired++;
                Timer.WaitSeconds(0.5f, () => __secondsFired++);
            });
            TimerNode __cancelled = Timer.WaitFrames(3, () => __cancelledFired++);

            EngineLoop.Run(2);
            // The cancel comes after two frames, one before this wait would fire, so its callback
            // must never run.
            __cancelled.Cancel();
            Assert.Equal(0, __framesFired);
            EngineLoop.Run(1);
            Assert.Equal(1, __framesFired);
            EngineLoop.Run(14);
            Assert.Equal(0, __secondsFired);
            EngineLoop.Run(1);
            Assert.Equal(1, __secondsFired);
            // Thirty more frames show that neither wait fires a second time.
            EngineLoop.Run(30);
            Assert.Equal(1, __framesFired);
            Assert.Equal(1, __secondsFired);
            Assert.Equal(0, __cancelledFired);
        }

        // The scenes' fade keeps full-rate rendering through a coroutine on the shared service; its end stops that one alone.
        [Fact]
        public void AFadeEndingLeavesTheOtherCoroutinesOfTheSharedServiceRunning()
        {
            TestSupport.FreshEngine();
            var __frameRateController = new RenderFrameRateController(new OnDemandRenderingService(), new FrameRateService(), new TimerService());
            int __ticks = 0;
            IEnumerator Count() { while (true) { __ticks++; yield return null; } }
            // This counter runs on a separate CoroutineService instance and adds one tick for each
            // frame it resumes.
            new CoroutineService().StartCoroutine(Count());
            bool __faded = false;

            new RenderFrameRateScreenFadeService(new ScreenFadeService(), __frameRateController, new CoroutineService()).FadeScreen(FadeScreenType.FADE_IN_BLACK, 0.2f, EaseType.LINEAR, () => __faded = true);
            TestSupport.RunUntil(() => __faded, 30);
            int __ticksAtFadeEnd = __ticks;
            EngineLoop.Run(3);
            // Exactly 3 more ticks over 3 frames means the fade's end left the counter running.
            Assert.Equal(__ticksAtFadeEnd + 3, __ticks);
        }

        // A frame's coroutines run between its updates and its late updates: a float tween asked to run in late update
        // has not moved yet when they run, and has moved once the frame ends.
        [Fact]
        public void AFloatTweenOfTheRenderServiceRunsInTheUpdateItAsksFor()
        {
            TestSupport.FreshEngine();
            var __frameRateController = new RenderFrameRateController(new OnDemandRenderingService(), new FrameRateService(), new TimerService());
            var __tween = new RenderFrameRateTweenServiceFactory(__frameRateController).Create();
            float __value = 0f, __valueSeenByCoroutine = -1f;
            // The coroutine yields once, so it reads the value during the first frame's coroutine
            // pass.
            IEnumerator Watch() { yield return null; __valueSeenByCoroutine = __value; }

            __tween.StartNewTween(0f, 1f, 1f, EaseType.LINEAR, p => __value = p, null, TweenLoopType.NONE, UpdateTimeType.LATE_UPDATE);
            new CoroutineService().StartCoroutine(Watch());
            EngineLoop.RunFrame();
            // A tween running in late update has not moved when the coroutine looks, yet it has
            // moved by the end of the frame.
            Assert.Equal(0f, __valueSeenByCoroutine);
            Assert.True(__value > 0f);
        }

        /// <summary>
        /// The fields are static and are overwritten on every call, never reset. After a load, a
        /// null therefore shows that this call got no arguments. starts counts the SceneStart
        /// calls, so the test can wait for each load in turn.
        /// </summary>
        private class ArgsScene : Albeza.Scene
        {
            public static object[] awakeArgs, startArgs;
            public static int starts;

            public override void SceneAwake(object[] p_argsToReceive = null, GameObject[] p_objectsToReceive = null)
            {
                awakeArgs = p_argsToReceive;
            }

            public override void SceneStart(object[] p_argsToReceive = null, GameObject[] p_objectsToReceive = null)
            {
                startArgs = p_argsToReceive;
                starts++;
            }
        }

        [Fact]
        public void SceneLoadHandsItsArgsToTheMethodItNames()
        {
            TestSupport.FreshEngine();
            EngineLoop.RegisterScene("argsScene", typeof(ArgsScene));
            var __args = new object[] { "BLACK", 7 };

            // START sends the arguments to SceneStart only; SceneAwake still receives null.
            SceneManager.LoadScene("argsScene", LoadSceneMode.SINGLE, true, true, "DontClear", ReceiveArgsMethodType.START, __args);
            TestSupport.RunUntil(() => ArgsScene.starts == 1, 5);
            Assert.Null(ArgsScene.awakeArgs);
            Assert.Same(__args, ArgsScene.startArgs);

            // AWAKE reverses this, so the second load leaves startArgs null.
            SceneManager.LoadScene("argsScene", LoadSceneMode.SINGLE, true, false, null, ReceiveArgsMethodType.AWAKE, __args);
            TestSupport.RunUntil(() => ArgsScene.starts == 2, 5);
            Assert.Same(__args, ArgsScene.awakeArgs);
            Assert.Null(ArgsScene.startArgs);
        }

        // The DAO's upsert inserts and then updates, its select and delete match on quoted values.
        [Fact]
        public void DaoQueriesSelectInsertUpdateAndDeleteOnSqlite()
        {
            // The table is created first in temp.sqdb under the fresh root, and that connection is
            // closed before the DAO is initialized.
            string __documents = Path.Combine(TestSupport.FreshEngine(), "Documents", "Briratix", "Beltato", "DBData");
            Directory.CreateDirectory(__documents);
            using (var __connection = new SqliteConnection("URI=file:" + Path.Combine(__documents, "temp.sqdb")))
            {
                __connection.Open();
                using var __command = __connection.CreateCommand();
                __command.CommandText = "CREATE TABLE UserPurchasesBackup (email TEXT, product TEXT, storeType TEXT, receiptPayload TEXT)";
                __command.ExecuteNonQuery();
            }
            var __dao = new UserPurchaseBackupDAO("UserPurchasesBackup");
            __dao.AInitialize();
            // The apostrophes in the email and the payload check that values are quoted when they
            // reach the SQL.
            var __purchase = new UserPurchasesBackupVO { email = "o'neil@example.com", product = "premium", storeType = "APPLE", receiptPayload = "{\"r\":\"it's\"}" };
            List<UserPurchasesBackupVO> __rows = null;
            // __rows is reset to null so that the wait ends on this call's reply and not on an
            // earlier one.
            void Get() { __rows = null; __dao.Get(__purchase.email, p => __rows = p); TestSupport.RunUntil(() => __rows != null); }
            // Wraps any call that takes a completion callback and runs frames until the callback
            // fires.
            void Wait(System.Action<System.Action> p_call) { bool __done = false; p_call(() => __done = true); TestSupport.RunUntil(() => __done); }

            Wait(p => __dao.Add(__purchase, p));
            __purchase.product = "premium_plus";
            // A second Add with the same email has to update the row, which is why exactly one row
            // comes back, carrying the new product.
            Wait(p => __dao.Add(__purchase, p));
            Get();
            Assert.Single(__rows);
            Assert.Equal("premium_plus", __rows[0].product);
            Assert.Equal("{\"r\":\"it's\"}", __rows[0].receiptPayload);

            // After the delete, the matching select returns an empty list rather than null, so the
            // wait still ends.
            Wait(p => __dao.Delete(__purchase, p));
            Get();
            Assert.Empty(__rows);
        }
    }
}
