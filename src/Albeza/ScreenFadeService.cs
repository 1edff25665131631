/*
 * Implements the fade-screen interface by handing every fade request unchanged to the static
 * ScreenManager.
 */
using System;

namespace Albeza
{
    public class ScreenFadeService : IScreenFadeService
    {
        public void FadeScreen(FadeScreenType p_fadeType, float p_duration, EaseType p_curve, Action p_callback)
        {
            ScreenManager.FadeScreen(p_fadeType, p_duration, p_curve, p_callback);
        }
    }
}
