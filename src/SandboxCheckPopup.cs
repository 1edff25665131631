/*
 * Shows a sandbox hint popup with an OK button and a checkbox whose state is stored under one
 * PlayerPrefs key. ShowPopup skips the popup and runs the OK callback at once when the stored
 * value is 1. Otherwise, and on first run, it stores 1, ticks the checkbox and opens the popup, so
 * the hint reappears only if the user unticks it. OK plays the close animation and then runs the
 * callback; inputs stay disabled while either animation plays.
 */
using System;
using Beltato.Optimization.Render;
using UnityEngine;
using UnityEngine.UI;
using Albeza.TweenService;

public class SandboxCheckPopup : MonoBehaviour
{
	#region Constants
	private const float _ConstAnimationDuration = 0.7f;
	#endregion

	#region Variables
	/// <summary>
	/// Receives the raw tween progress each frame, rising from 0 to 1 on open and falling from 1 to
	/// 0 on close.
	/// </summary>
	public Action<float> animationPercentage;

	[Header("Popup Contents")]
	[SerializeField]
	private Image _background = null;
	[SerializeField]
	private CanvasGroup _popupCanvasGroup = null;
	[SerializeField]
	private AnimationCurve _openAnimation = null;

	[Header("Interactable")]
	[SerializeField]
	private Button _buttonOK = null;
	[SerializeField]
	private Toggle _checkToggle = null;

	private bool _isHidden = false;
	#endregion

	#region Services
	private ITweenService _animationTweenService;
	#endregion

	#region Public Methods
	/// <summary>
	/// When already hidden, only the callback runs. The immediate path hides the popup without
	/// calling p_callbackFinish; the animated path calls it after the close tween.
	/// </summary>
	public void HidePopup(bool p_immediate, Action p_callbackFinish = null)
	{
		if (_isHidden)
		{
			if (p_callbackFinish != null)
			{
				p_callbackFinish();
			}
		}
		else
		{
			if (p_immediate)
			{
				DisablePopup();
			}
			else
			{
				StartClosePopupAnimation(p_callbackFinish);
			}
		}
	}

	public void ShowPopup(Action p_callbackOK)
	{
		// The tween service is created on first show and reused after that.
		if (_animationTweenService == null)
		{
			_animationTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
		}

		Action __showPopup = () =>
		{
			gameObject.SetActive(true);
			_isHidden = false;
			InitializeButtons(p_callbackOK);
			StartOpenPopupAnimation();
		};

		bool __isAlreadyPresent = PlayerPrefs.HasKey("DONT_SHOW_SANDBOX_HINT");
		if (!__isAlreadyPresent)
		{
			PlayerPrefs.SetInt("DONT_SHOW_SANDBOX_HINT", 1);
			_checkToggle.isOn = true;
			__showPopup();
		}
		else
		{
			bool __doNotShowAgain = PlayerPrefs.GetInt("DONT_SHOW_SANDBOX_HINT") == 1;

			if (__doNotShowAgain)
			{
				if (p_callbackOK != null)
				{
					p_callbackOK();
				}
			}
			else
			{
				PlayerPrefs.SetInt("DONT_SHOW_SANDBOX_HINT", 1);
				_checkToggle.isOn = true;
				__showPopup();
			}
		}
	}
	#endregion

	private void InitializeButtons(Action p_callbackOK)
	{
		// The OK handler is replaced on each show so only the latest callback runs.
		_buttonOK.onClick.RemoveAllListeners();
		_buttonOK.onClick.AddListener(() =>
		{
			if (p_callbackOK != null)
			{
				StartClosePopupAnimation(p_callbackOK);
			}
		});

		_checkToggle.onValueChanged.AddListener((bool a) =>
		{
			HandleOnToogleValueChange(_checkToggle.isOn);
		});
	}

	/// <summary>
	/// Over 0.7 s, the black background's alpha rises to p × 0.7 (at most 0.7) and the popup scales
	/// by the curve value. The popup's alpha also ends up as the curve value, since that assignment
	/// comes after the linear one. Inputs come back when the tween completes.
	/// </summary>
	private void StartOpenPopupAnimation()
	{
		EnableInputs(false);
		Color __backgroundColor = Color.black;
		_animationTweenService.StartNewTween(
		0f,
		1f,
		_ConstAnimationDuration,
		EaseType.LINEAR,
		(float p_value) =>
		{
			float _animValue = _openAnimation.Evaluate(p_value);
			__backgroundColor.a = p_value * _ConstAnimationDuration;
			_background.color = __backgroundColor;
			_popupCanvasGroup.alpha = p_value;
			_popupCanvasGroup.gameObject.transform.localScale = new UnityEngine.Vector3(_animValue, _animValue, 1);
			_popupCanvasGroup.alpha = _animValue;
			animationPercentage?.Invoke(p_value);
		},
		() =>
		{
			EnableInputs(true);
		},
		Albeza.TweenLoopType.NONE,
		Albeza.UpdateTimeType.UPDATE);
	}

	/// <summary>
	/// Plays the same mapping backwards over 0.3 s; when finished, the popup is hidden and then
	/// p_callbackFinish runs.
	/// </summary>
	private void StartClosePopupAnimation(Action p_callbackFinish)
	{
		EnableInputs(false);
		Color __backgroundColor = Color.black;
		_animationTweenService.StartNewTween(
		1f,
		0f,
		0.3f,
		EaseType.LINEAR,
		(float p_value) =>
		{
			float _animValue = _openAnimation.Evaluate(p_value);
			__backgroundColor.a = p_value * _ConstAnimationDuration;
			_background.color = __backgroundColor;
			_popupCanvasGroup.alpha = p_value;
			_popupCanvasGroup.gameObject.transform.localScale = new UnityEngine.Vector3(_animValue, _animValue, 1);
			_popupCanvasGroup.alpha = _animValue;
			animationPercentage?.Invoke(p_value);
		},
		() =>
		{
			DisablePopup();
			p_callbackFinish?.Invoke();
		},
		Albeza.TweenLoopType.NONE,
		Albeza.UpdateTimeType.UPDATE);
	}

	private void DisablePopup()
	{
		gameObject.SetActive(false);
		_isHidden = true;
	}

	/// <summary>
	/// Unticking stores 0, so the next ShowPopup opens the hint again.
	/// </summary>
	private void HandleOnToogleValueChange(bool p_value)
	{
		PlayerPrefs.SetInt("DONT_SHOW_SANDBOX_HINT", _checkToggle.isOn ? 1 : 0);
	}

	private void EnableInputs(bool p_value)
	{
		_buttonOK.interactable = p_value;
		_checkToggle.interactable = p_value;
	}
}
