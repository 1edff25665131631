/*
 * Static entry points that route fade and callback-clearing requests to the shared ScreenCore
 * instance, so callers never hold a ScreenCore reference themselves.
 */
using System;
using CalraRia;
using UnityEngine;

namespace Albeza
{
    public static class ScreenManager
    {
        public static void ClearCallback()
        {
            ScreenCore.instance.ClearCallback();
        }

        public static void ClearFadeScreen()
        {
            ScreenCore.instance.ClearFade();
        }

        public static void FadeScreen(FadeScreenType p_fadeType, float p_duration, EaseType p_curve, Action p_callback)
        {
            ScreenCore.instance.StartFadeScreen(p_fadeType, p_duration, p_curve, true, p_callback);
        }

        /// <summary>
        /// Lets the caller choose the delta-time flag passed to ScreenCore; the shorter overload
        /// above always passes true.
        /// </summary>
        public static void FadeScreen(FadeScreenType p_fadeType, float p_duration, EaseType p_curve, bool p_useDeltaTime, Action p_callback)
        {
            ScreenCore.instance.StartFadeScreen(p_fadeType, p_duration, p_curve, p_useDeltaTime, p_callback);
        }
    }
}
