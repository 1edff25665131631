/*
 * Declares the kinds of screen fade and a service that fades over a duration with an EaseType
 * curve, then takes an Action callback.
 */
using System;
using UnityEngine;

namespace Albeza
{
	public enum FadeScreenType
	{
		NONE,
		FADE_IN_BLACK,
		FADE_IN_WHITE,
		FADE_OUT_BLACK,
		FADE_OUT_WHITE
	}

    public interface IScreenFadeService
    {
        void FadeScreen(FadeScreenType p_fadeType, float p_duration, EaseType p_curve, Action p_callback);
    }
}
