/*
 * Controls a date/time label and a time-range picker made of a label, a clock icon and an outline.
 * AInitialize creates the tween service and hides everything, so it must run before Activate,
 * whose color update tweens through that service. SetTimePickerHUD toggles the picker parts
 * without touching the date/time label.
 */
using System;
using Beltato;
using UnityEngine;
using UnityEngine.UI;
using Albeza.TweenService;

public class TimePeriodHUD : MonoBehaviour
{
	#region Variables
	[SerializeField]
	private Text _dateTimeText = null;
	[SerializeField]
	private Text _timeRangeText = null;
	[SerializeField]
	private Image _clockImage = null;
	[SerializeField]
	private Image _outlineImage = null;
	#endregion

	#region Services
	private ITweenService _changeColorTweenService;

	#endregion

	#region Public Methods
	public void AInitialize()
	{
		_changeColorTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
		SetAllHUDVisibility(false);
	}

	public void Activate()
	{
		UpdateTimePeriodColorsForBeltatoMode();
		SetAllHUDVisibility(true);
	}

	public void Deactivate()
	{
		SetAllHUDVisibility(false);
	}

	public void SetTimePickerHUD(bool p_value)
	{
		_timeRangeText.gameObject.SetActive(p_value);
		_clockImage.gameObject.SetActive(p_value);
		_outlineImage.gameObject.SetActive(p_value);
	}
	#endregion

	#region Private Methods

	private void SetAllHUDVisibility(bool p_value)
	{
		SetDateTimeTextVisibility(p_value);
		SetTimePickerHUD(p_value);
	}

	/// <summary>
	/// The target color comes from the current mode. The animated path, which Activate uses, tweens
	/// from the date/time label's present color over 0.5 s and applies each step to all four
	/// elements, so the other three follow that label's color from the first step.
	/// </summary>
	private void UpdateTimePeriodColorsForBeltatoMode(bool p_imediatly = false, Action p_callbackFinish = null)
	{
		Color __hudElementsColor = FrontViewColors.TopPanelElementAdjustedColor.ColorByMode();
		if (p_imediatly)
		{
			_dateTimeText.color = __hudElementsColor;
			_timeRangeText.color = __hudElementsColor;
			_clockImage.color = __hudElementsColor;
			_outlineImage.color = __hudElementsColor;
		}
		else
		{
			Color __currentColor = _dateTimeText.color;
			Action<Color> __onChangeColor = (Color p_targetColor) =>
			{
				_dateTimeText.color = p_targetColor;
				_timeRangeText.color = p_targetColor;
				_clockImage.color = p_targetColor;
				_outlineImage.color = p_targetColor;
			};

			_changeColorTweenService.StartNewTween(__currentColor, __hudElementsColor, 0.5f, EaseType.LINEAR, __onChangeColor, p_callbackFinish);
		}
	}
	#endregion

	#region Getters
	public void SetDateTimeTextVisibility(bool p_value)
	{
		_dateTimeText.gameObject.SetActive(p_value);
	}

	public void UpdateDateTimeText(string p_value)
	{
		_dateTimeText.text = p_value;
	}

	public void UpdateTimeRangeText(string p_value)
	{
		_timeRangeText.text = p_value;
	}

	#endregion
}
