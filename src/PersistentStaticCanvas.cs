/*
 * Runs one loading indicator that lives across scene loads. Callers go through the lazily created
 * singleton. StartLoadingIndicator records the indicator type and shows either the BELTATO spinner
 * or the HANDHELD message, with an optional dark background that fades in. The BELTATO path keeps
 * the render frame rate active, shows the message after a delay with a fade, and can loop a dot
 * animation. StopLoadingIndicator uses the stored type to tear down the matching path, cancels
 * pending timers and tweens, and fades the message and background out. LockLoadingIndicator makes
 * Stop do nothing until a caller unlocks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Beltato.Optimization.Render;
using Albeza;
using Albeza.TweenService;
using Albeza.Utilities;
using Beltato;

public class PersistentStaticCanvas : MonoBehaviour, ILoadingIndicator {

	#region Enums

	public enum ActivityIndicatorType { HANDHELD, BELTATO }

	#endregion

	#region Reference Variables

	private static PersistentStaticCanvas _instance;

	/// <summary>
	/// On first access, instantiates the "HUD/PersistentStaticCanvas" resource, activates it, and
	/// keeps it across scene loads. It takes this component from the prefab's root object.
	/// </summary>
	public static PersistentStaticCanvas instance {
		get {
			if (_instance == null) {
				GameObject gameObject = (GameObject)Instantiate(Resources.Load("HUD/PersistentStaticCanvas"));
				gameObject.SetActive(true);
				_instance = gameObject.GetComponent<PersistentStaticCanvas>();
				DontDestroyOnLoad(gameObject);
			}
			return _instance;
		}
	}

	#endregion

	#region Serialized Variables

	[SerializeField]
	private Image _imageBackground = default;

	[SerializeField]
	private GameObject _beltatoLoadingIndicator = default;
	[SerializeField]
	private Text _textMessage = default;

	public LoadingBar loadingBar;

	#endregion

	#region Variables

	private int _currentSprintIndex;

	//For Dots Tweening
	private int _currentDotAnimationIndex;

	/// <summary>
	/// Kept so StopHandheldIndicator can halt a pending delayed message.
	/// </summary>
	private IEnumerator _coroutineChangeSprite;
	private ActivityIndicatorType _indicatorType;
	private ITweenService _messageAlphaTweenService;
	private ITweenService _backgroundAlphaTweenService;
	/// <summary>
	/// Kept so a later Start or Stop can cancel a message that is still waiting to appear.
	/// </summary>
	private TimerNode _messageDelayNode;
	private TimerNode _dotDelayNode;
	/// <summary>
	/// While true, StopLoadingIndicator returns at once unless it is called with p_unlockLoading.
	/// </summary>
	private bool _isStopLoadingLocked;
	private CoroutineService _coroutineService;

	#endregion

	#region Public Methods

	/// <summary>
	/// _indicatorType is stored because StopLoadingIndicator uses it to decide which indicator to
	/// tear down.
	/// </summary>
	public void StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType p_activityIndicatorType = PersistentStaticCanvas.ActivityIndicatorType.BELTATO, bool p_withDarkBackground = false, float p_delayToShowMessage = 0f, string p_message = "", bool p_dotAnimation = false) {
		_indicatorType = p_activityIndicatorType;

		if (_indicatorType == ActivityIndicatorType.BELTATO)
			ShowBeltatoIndicator(p_delayToShowMessage, p_message, p_dotAnimation);
		else if (_indicatorType == ActivityIndicatorType.HANDHELD)
			ShowHandheldIndicator(p_delayToShowMessage, p_message, p_dotAnimation);

		if (p_withDarkBackground) {
			_imageBackground.enabled = true;
			
			if (_backgroundAlphaTweenService == null)
				_backgroundAlphaTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			
			// Fades the background alpha from 0 to 0.4 over 0.25 seconds. StopLoadingIndicator
			// later fades it from 0.4 back to 0.
			_backgroundAlphaTweenService.StartNewTween(0, 0.4f, 0.25f, EaseType.LINEAR, (value) => {
				_imageBackground.color = new Color(0, 0, 0, value);
			});
		}
		else
			_imageBackground.enabled = false;
		
	}

	#endregion

	#region Private Methods

	#region LoadingIndicator Methods

	private void ShowBeltatoIndicator(float p_delayToShowMessage, string p_message, bool p_dotAnimation) {
		// Keeps rendering active for as long as the spinner is visible; StopBeltatoIndicator
		// clears the flag and stops the coroutine.
		_activate60FPS = true;
		_renderFrameRateCoroutine = RenderFrameRateCoroutine();
		StartCoroutine(_renderFrameRateCoroutine);

		_beltatoLoadingIndicator.SetActive(true);
		// Cancels any earlier pending message so that repeated Starts show only the latest one.
		if (p_message != string.Empty) {
			if (_messageDelayNode != null)
				_messageDelayNode.Cancel();
			_messageDelayNode = Timer.WaitSeconds(p_delayToShowMessage, () => {
				_textMessage.enabled = true;
				RectTransform rectTransformTextMessage = _textMessage.GetComponent<RectTransform>();
				_textMessage.text = p_message;
				_textMessage.color = new Color32(178, 198, 233, 255);
				if (p_dotAnimation) {
					// Adds three dots and left-aligns the text, then shifts it left by half its
					// measured width. For a width of 200, x becomes -100, so the start of the text
					// stays fixed while the dots are retyped.
					p_message += "...";
					_textMessage.text = p_message;
					_textMessage.alignment = TextAnchor.MiddleLeft;
					//AlignTextMessageToTheCenter
					rectTransformTextMessage.anchoredPosition = new Vector2(-_textMessage.CalculateLengthOfMessage() / 2, rectTransformTextMessage.anchoredPosition.y);
				}
				else {
					_textMessage.alignment = TextAnchor.MiddleCenter;
					rectTransformTextMessage.anchoredPosition = Vector2.zero;
				}
				if (_messageAlphaTweenService == null)
					_messageAlphaTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				// Fades only alpha from 0 to 1 over 0.25 seconds and keeps the RGB values set
				// above.
				_messageAlphaTweenService.StartNewTween(0, 1, 0.25f, EaseType.LINEAR, (p_value) => {
					_textMessage.color = new Color(_textMessage.color.r, _textMessage.color.g, _textMessage.color.b, p_value);
				}, () => {
					if (p_dotAnimation) {
						System.Action _dotAnimation = null;

						// The delegate refers to itself. Each pass retypes the text from index
						// p_message.Length - 3, which is where the dots begin, at 0.15 seconds per
						// letter. It then waits 0.25 seconds and runs again, until
						// StopLoadingIndicator cancels _dotDelayNode. The returned index is stored
						// so Stop can end the text tween.
						_dotAnimation = () => {
							_currentDotAnimationIndex = _textMessage.TypeTextByLetterDuration(p_message.Length - 3, 0.15f, () => {
								if (_dotDelayNode != null)
									_dotDelayNode.Cancel();
								_dotDelayNode = Timer.WaitSeconds(0.25f, _dotAnimation);
							});
						};
						_dotAnimation.Invoke();
					}
				});
			});
		}
	}

	private bool _activate60FPS = false;
	private IEnumerator _renderFrameRateCoroutine;
	/// <summary>
	/// Each frame it asks the controller to stay active for two more frames. This keeps the
	/// activation from lapsing between iterations while _activate60FPS is true.
	/// </summary>
	private IEnumerator RenderFrameRateCoroutine() {
		while (_activate60FPS) {
			RenderFrameRateServiceLocator.instance.renderFrameRateController.ActivateForFrames(2);
			yield return 0;
		}
	}

	private void ShowHandheldIndicator(float p_delayToShowMessage, string p_message, bool p_dotAnimation) {

		_coroutineChangeSprite = CoroutineLoadIndicator(p_delayToShowMessage, p_message);
		StartCoroutine(_coroutineChangeSprite);
	}

	/// <summary>
	/// With p_unlockLoading, the lock is cleared and the stop goes ahead. Otherwise a locked
	/// indicator is left untouched.
	/// </summary>
	public void StopLoadingIndicator(bool p_unlockLoading = false) {
		if (p_unlockLoading)
			UnlockLoadingIndicator();
		else if (_isStopLoadingLocked)
			return;

		if (_indicatorType == ActivityIndicatorType.BELTATO)
			StopBeltatoIndicator();
		else if (_indicatorType == ActivityIndicatorType.HANDHELD)
			StopHandheldIndicator();

		if (_messageDelayNode != null)
			_messageDelayNode.Cancel();
		if (_messageAlphaTweenService != null)
			_messageAlphaTweenService.CancelTween();
		if (_dotDelayNode != null)
			_dotDelayNode.Cancel();
		ExtensionMethods.StopTextTweenNodule(_currentDotAnimationIndex);

		if (_imageBackground.enabled) {
			if (_backgroundAlphaTweenService == null)
				_backgroundAlphaTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			// A single 0-to-1 tween drives both fades. Text alpha goes from 1 to 0, and background
			// alpha goes from 0.4 to 0; at 0.5 the background is at 0.2. Both are disabled when
			// the tween completes.
			_backgroundAlphaTweenService.StartNewTween(0, 1, 0.25f, EaseType.LINEAR, (p_value) => {
				_textMessage.color = new Color(1, 1, 1, 1 - p_value);
				_imageBackground.color = new Color(0, 0, 0, 0.4f + (0 - 0.4f) * p_value);
			}, () => {
				_imageBackground.enabled = false;
				_textMessage.enabled = false;
			});
		}
		else {
			// With no dark background there is nothing to fade, so the message is hidden at once.
			_imageBackground.enabled = false;
			_textMessage.enabled = false;
		}

	}

	public void LockLoadingIndicator() {
		_isStopLoadingLocked = true;
	}

	public void UnlockLoadingIndicator() {
		_isStopLoadingLocked = false;
	}

	private void StopBeltatoIndicator() {
		_beltatoLoadingIndicator.SetActive(false);
		_activate60FPS = false;
		StopCoroutine(_renderFrameRateCoroutine);
	}
	private void StopHandheldIndicator() {
		if (_coroutineChangeSprite != null)
			StopCoroutine(_coroutineChangeSprite);
	}

	#endregion

	#region Coroutines
	/// <summary>
	/// After the delay, shows the message at full alpha with no fade. StopHandheldIndicator halts
	/// it if the delay is still running.
	/// </summary>
	IEnumerator CoroutineLoadIndicator(float p_delayToShowMessage, string p_message) {

		yield return new WaitForSeconds(p_delayToShowMessage);

		_textMessage.text = p_message;
		_textMessage.color = new Color(_textMessage.color.r, _textMessage.color.g, _textMessage.color.b, 1);

		_textMessage.enabled = true;

	}

	#endregion

	#endregion
}
