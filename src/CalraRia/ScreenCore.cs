using System;
using Albeza;
using UnityEngine;
using UnityEngine.UI;

namespace CalraRia
{
    /// <summary>
    /// Full-screen black or white image, kept across scenes above every canvas, whose alpha the
    /// screen fades animate: a FADE_OUT covers the screen (alpha 0 to 1), a FADE_IN uncovers it
    /// (1 to 0). Created on first use.
    /// </summary>
    public class ScreenCore : MonoBehaviour
    {
        private static ScreenCore _instance;

        public static ScreenCore instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject __gameObject = new GameObject("ScreenCore", typeof(RectTransform), typeof(Canvas), typeof(Image));
                    DontDestroyOnLoad(__gameObject);
                    __gameObject.GetComponent<Canvas>().sortingOrder = short.MaxValue;
                    __gameObject.GetComponent<Image>().color = Color.clear;
                    _instance = __gameObject.AddComponent<ScreenCore>();
                }
                return _instance;
            }
        }

        private readonly TweenNode _fadeNode = new TweenNode();
        private Action _callback;

        /// <summary>
        /// Replaces any fade in progress; p_callback runs when the new one ends.
        /// </summary>
        public void StartFadeScreen(FadeScreenType p_fadeType, float p_duration, EaseType p_curve, bool p_useDeltaTime, Action p_callback)
        {
            ClearFade();
            _callback = p_callback;

            if (p_fadeType == FadeScreenType.NONE)
            {
                HandleFadeFinish();
                return;
            }

            bool __isBlack = p_fadeType == FadeScreenType.FADE_IN_BLACK || p_fadeType == FadeScreenType.FADE_OUT_BLACK;
            bool __isFadeIn = p_fadeType == FadeScreenType.FADE_IN_BLACK || p_fadeType == FadeScreenType.FADE_IN_WHITE;
            Color __color = __isBlack ? Color.black : Color.white;

            SetAlpha(__color, __isFadeIn ? 1f : 0f);
            Tween.FloatTo(_fadeNode, __isFadeIn ? 1f : 0f, __isFadeIn ? 0f : 1f, p_duration, p_curve, p_useDeltaTime, TweenLoopType.NONE, UpdateTimeType.UPDATE,
                          (float p_alpha) => SetAlpha(__color, p_alpha));
            _fadeNode.onFinish = HandleFadeFinish;
        }

        /// <summary>
        /// The fade in progress goes on, but calls nothing when it ends.
        /// </summary>
        public void ClearCallback()
        {
            _callback = null;
        }

        /// <summary>
        /// Stops the fade in progress and uncovers the screen; its callback is dropped.
        /// </summary>
        public void ClearFade()
        {
            _fadeNode.Cancel();
            _callback = null;
            SetAlpha(Color.clear, 0f);
        }

        private void SetAlpha(Color p_color, float p_alpha)
        {
            GetComponent<Image>().color = new Color(p_color.r, p_color.g, p_color.b, p_alpha);
        }

        private void HandleFadeFinish()
        {
            Action __callback = _callback;
            _callback = null;
            __callback?.Invoke();
        }
    }
}
