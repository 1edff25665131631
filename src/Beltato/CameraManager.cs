using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    /// <summary>
    /// The scene's cameras. It keeps the game viewport within the supported aspect ratios (bars
    /// fill the rest of the screen), plays the environment camera's animations, and sets the
    /// background colour for the game mode. The scene calls Initialize, then UpdateOnGUI every GUI
    /// frame; the last initialized manager is the instance.
    /// </summary>
    public class CameraManager : MonoBehaviour
    {
        public static CameraManager instance { get; private set; }

        public Camera cameraGameUI;
        public Camera cameraGameUIOverlay;
        [SerializeField] private Camera _cameraEnvironment;

        [SerializeField] private float _minAspectRatio = 4f / 3f;
        [SerializeField] private float _maxAspectRatio = 16f / 9f;
        [SerializeField] private float _animationDuration = 1f;
        [SerializeField] private float _backgroundFadeDuration = 0.5f;

        /// <summary>
        /// Raised after the viewport changed with the screen size.
        /// </summary>
        public event Action onChangeAspectRatio;

        /// <summary>
        /// Size of the game viewport in pixels.
        /// </summary>
        public int screenWidth { get; private set; }
        public int screenHeight { get; private set; }

        /// <summary>
        /// Pixels from the screen's corner to the viewport's corner.
        /// </summary>
        public int xOffset { get; private set; }
        public int yOffset { get; private set; }

        /// <summary>
        /// The mouse in screen pixels, as the cameras take it.
        /// </summary>
        public Vector2 mousePosition
        {
            get { return Input.mousePosition; }
        }

        private readonly List<GameObject> _listOverlayKeepers = new List<GameObject>();
        private int _lastScreenWidth = -1;
        private int _lastScreenHeight = -1;

        private CameraAnimations _currentAnimation;
        private bool _isAnimating;
        private float _normalizedTime;
        private float _speed;
        private Action _callbackAnimationFinish;

        private Color _backgroundColorFrom;
        private Color _backgroundColorTo;
        private float _backgroundFadeElapsed = -1f;

        public void Initialize()
        {
            instance = this;
            UpdateViewport();
        }

        /// <summary>
        /// Follows a change of the screen's size.
        /// </summary>
        public void UpdateOnGUI()
        {
            if (Screen.width != _lastScreenWidth || Screen.height != _lastScreenHeight)
            {
                UpdateViewport();
                onChangeAspectRatio?.Invoke();
                RebuildOverlayKeepers();
            }
        }

        public float GetCurrentAspectRatio()
        {
            return (float)screenWidth / screenHeight;
        }

        /// <summary>
        /// The keeper's layout is rebuilt whenever the viewport changes.
        /// </summary>
        public void AddOverlayAspectRatioKeeper(GameObject p_keeper)
        {
            _listOverlayKeepers.Add(p_keeper);
        }

        private void UpdateViewport()
        {
            _lastScreenWidth = Screen.width;
            _lastScreenHeight = Screen.height;
            float aspect = (float)Screen.width / Screen.height;

            screenWidth = Screen.width;
            screenHeight = Screen.height;
            if (aspect > _maxAspectRatio)
            {
                screenWidth = Mathf.RoundToInt(Screen.height * _maxAspectRatio);
            }
            else if (aspect < _minAspectRatio)
            {
                screenHeight = Mathf.RoundToInt(Screen.width / _minAspectRatio);
            }
            xOffset = (Screen.width - screenWidth) / 2;
            yOffset = (Screen.height - screenHeight) / 2;

            Rect viewport = new Rect((float)xOffset / Screen.width, (float)yOffset / Screen.height,
                (float)screenWidth / Screen.width, (float)screenHeight / Screen.height);
            Camera[] cameras = GetComponentsInChildren<Camera>(true);
            for (int i = 0; i < cameras.Length; i++)
            {
                cameras[i].rect = viewport;
            }
        }

        private void RebuildOverlayKeepers()
        {
            _listOverlayKeepers.RemoveAll(p_keeper => p_keeper == null);
            for (int i = 0; i < _listOverlayKeepers.Count; i++)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(_listOverlayKeepers[i].GetComponent<RectTransform>());
            }
        }

        #region Animations

        /// <summary>
        /// One clip per animation at every aspect ratio.
        /// </summary>
        public CameraAnimations GetAnimationForAspectRatio(CameraAnimations p_animation)
        {
            return p_animation;
        }

        /// <summary>
        /// Plays the animation from its start; the callback runs when it reaches its end.
        /// </summary>
        public void PlayAnimation(CameraAnimations p_animation, Action p_callbackFinish = null)
        {
            StartAnimation(p_animation, 0f, 1f, p_callbackFinish);
        }

        /// <summary>
        /// Plays the animation at p_speed (1 is normal, 0 holds it) from p_normalizedTime.
        /// </summary>
        public void PlayAnimation(CameraAnimations p_animation, float p_speed, float p_normalizedTime)
        {
            StartAnimation(p_animation, p_normalizedTime, p_speed, null);
        }

        public void SetAnimationToFrame(CameraAnimations p_animation, float p_normalizedTime)
        {
            StartAnimation(p_animation, p_normalizedTime, 0f, null);
        }

        public void SetAnimationToEndFrame(CameraAnimations p_animation)
        {
            StartAnimation(p_animation, 1f, 0f, null);
        }

        /// <summary>
        /// Plays the animation backwards from where it is; the callback runs at its start.
        /// </summary>
        public void RewindAnimation(CameraAnimations p_animation, Action p_callbackFinish = null)
        {
            float from = _isAnimating && _currentAnimation == p_animation ? _normalizedTime : 1f;
            StartAnimation(p_animation, from, -1f, p_callbackFinish);
        }

        public void RewindAnimation(CameraAnimations p_animation, float p_normalizedTime)
        {
            StartAnimation(p_animation, p_normalizedTime, -1f, null);
        }

        /// <summary>
        /// The running rewind goes on, but its callback will not run.
        /// </summary>
        public void CancelCallbackFromRewind()
        {
            if (_speed < 0f)
            {
                _callbackAnimationFinish = null;
            }
        }

        /// <summary>
        /// Holds the animation where it is, dropping its callback.
        /// </summary>
        public void ForceAnimationStop()
        {
            _speed = 0f;
            _callbackAnimationFinish = null;
        }

        private void StartAnimation(CameraAnimations p_animation, float p_normalizedTime, float p_speed, Action p_callbackFinish)
        {
            _currentAnimation = p_animation;
            _isAnimating = true;
            _normalizedTime = Mathf.Clamp01(p_normalizedTime);
            _speed = p_speed;
            _callbackAnimationFinish = p_callbackFinish;
        }

        private void Update()
        {
            UpdateBackgroundFade();

            if (!_isAnimating || _speed == 0f)
            {
                return;
            }

            _normalizedTime = Mathf.Clamp01(_normalizedTime + _speed * Time.deltaTime / _animationDuration);
            if ((_speed > 0f && _normalizedTime >= 1f) || (_speed < 0f && _normalizedTime <= 0f))
            {
                _speed = 0f;
                Action callback = _callbackAnimationFinish;
                _callbackAnimationFinish = null;
                callback?.Invoke();
            }
        }

        #endregion

        #region Background

        public void SetBackgroundColorByMode(ModeType p_modeType, bool p_animated = false)
        {
            _backgroundColorTo = BeltatoBackgroundColors.GetBackgroundColorByMode(p_modeType);
            if (p_animated)
            {
                _backgroundColorFrom = _cameraEnvironment.backgroundColor;
                _backgroundFadeElapsed = 0f;
            }
            else
            {
                _backgroundFadeElapsed = -1f;
                _cameraEnvironment.backgroundColor = _backgroundColorTo;
            }
        }

        private void UpdateBackgroundFade()
        {
            if (_backgroundFadeElapsed < 0f)
            {
                return;
            }

            _backgroundFadeElapsed += Time.deltaTime;
            float progress = Mathf.Clamp01(_backgroundFadeElapsed / _backgroundFadeDuration);
            _cameraEnvironment.backgroundColor = Color.Lerp(_backgroundColorFrom, _backgroundColorTo, progress);
            if (progress >= 1f)
            {
                _backgroundFadeElapsed = -1f;
            }
        }

        #endregion

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
