/*
 * Drives a scrollbar that spans two consecutive periods, analysis on the left and trading on the
 * right, each sized by its share of the total step count. CalculatePeriodSliderBarValues lays out
 * the bar, segment backgrounds, labels and divider from the canvas size. It also stores the
 * boundary fraction in _clampPeriodPercentage, which every value mapping below depends on, so it
 * needs to run before values are set or read. Slider moves go through HandleOnSliderValueChange,
 * which clamps the value, picks the period from the side of the boundary it falls on, refreshes
 * per-period states and colors, and raises events carrying the value local to that period.
 */
using System;
using Beltato;
using UnityEngine;
using UnityEngine.UI;

public class PeriodSlideBar : MonoBehaviour
{
	#region Constants
	/// <summary>
	/// Fixed width, in canvas units, of the divider drawn at the boundary between the two segments.
	/// </summary>
	private const float _constDivisorWidth = 3.7f;
	#endregion

	#region Variables
	[Header("Sliders")]
	[SerializeField]
	private Scrollbar _periodSlider;

	[Header("Images")]
	[SerializeField]
	private Image _divisionIndicator;
	[SerializeField]
	private Image _backgroundObservation;
	[SerializeField]
	private Image _backgroundTrading;
	[SerializeField]
	private Image _handle;
	[SerializeField]
	private Image _handleOutline;

	[Header("Texts")]
	[SerializeField]
	private Text _observationPeriodText;
	[SerializeField]
	private Text _tradingPeriodText;

	[Header("Canvas Group")]
	[SerializeField]
	private CanvasGroup _observationPeriodCanvasGroup;

	/// <summary>
	/// Period the handle currently sits in; the local percentage and step getters read the slider
	/// value relative to this period.
	/// </summary>
	private TimePeriodType _currentTimePeriodType;
	[SerializeField]
	private PeriodData _periodData;
	/// <summary>
	/// Global slider value where analysis ends and trading begins: the analysis share of total
	/// steps, or 0 when no analysis period is given.
	/// </summary>
	private float _clampPeriodPercentage;
	/// <summary>
	/// True between pointer down and pointer up on the slider; gates the dragging value-change
	/// event.
	/// </summary>
	private bool _isDragging;
	#endregion

	#region Callbacks
	/// <summary>
	/// Each event passes the value local to the current period (0 to 1 within it) and that period
	/// type.
	/// </summary>
	public event Action<float, TimePeriodType> onPeriodSliderStartDragging;
	public event Action<float, TimePeriodType> onPeriodSliderValueChangeDragging;
	public event Action<float, TimePeriodType> onPeriodSliderStopDragging;
	public event Action<float, TimePeriodType> onPeriodSliderChange;
	#endregion

	#region Structs
	public struct PeriodColorsStruct
	{
		public Color background;
		public Color text;
	}
	#endregion

	#region Ui Hud Time Period
	/// <summary>
	/// Colors are refreshed before the period change because ChangeCurrentPeriodSliderTimePeriod
	/// returns early, without recoloring, when the target period is already current.
	/// </summary>
	public void ShowTargetPeriodSliderBar(TimePeriodType p_targetTimePeriodType, bool p_activateInputs)
	{
		UpdatePeriodSliderColors();
		gameObject.SetActive(true);
		ChangeCurrentPeriodSliderTimePeriod(p_targetTimePeriodType);
		ListenSliderEvents();
		EnablePeriodSliderInputs(p_activateInputs);
		EnableSliders(true);
	}

	public void Hide()
	{
		EnableSliders(false);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Listeners are removed before the value is reset to 0, so the reset raises no period change
	/// or slider events.
	/// </summary>
	public void Deactivate()
	{
		ClearSliderEvents();
		_periodSlider.GetComponent<IPointerEventListener>().ClearEvents();
		EnableSliders(false);
		gameObject.SetActive(false);
		_periodSlider.value = 0;
	}

	public void Activate()
	{
		EnableSliders(true);
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Returns the previous interactable state so a caller can restore it later.
	/// </summary>
	public bool EnablePeriodSliderInputs(bool p_value)
	{
		bool _interactable = _periodSlider.interactable;
		_periodSlider.interactable = p_value;

		return _interactable;
	}
	#endregion

	#region Public Methods
	public RectTransform GetHandle()
	{
		return _handleOutline.rectTransform;
	}

	/// <summary>
	/// Maps a percentage local to the current period onto the whole bar. With a boundary of 0.4,
	/// analysis at 0.5 gives 0.2, and trading at 0.5 gives about 0.4 + 0.5 × 0.6 = 0.7. The tiny
	/// offset keeps trading's 0 strictly above the boundary, where HandleOnSliderValueChange would
	/// otherwise classify it as analysis.
	/// </summary>
	public void SetSliderValue(float p_sliderPercentage)
	{
		if (_currentTimePeriodType == TimePeriodType.ANALYSIS)
		{
			_periodSlider.value = p_sliderPercentage * _clampPeriodPercentage;
		}
		else
		{
			_periodSlider.value = _clampPeriodPercentage + 0.0000001f + p_sliderPercentage * (1 - (_clampPeriodPercentage + 0.0000001f));
		}
		// Runs the same clamp, period selection and events as a user drag.
		HandleOnSliderValueChange();
	}

	public void ResetSliderData()
	{
		_periodData.ResetSliderData();
	}

	/// <summary>
	/// Uses 10% of the canvas width as a margin on each side and 10% of its height as a bottom
	/// band, so a 1000×500 canvas gets an 800-wide bar at y = -225 and a 10-high divider band. With
	/// 30 analysis and 70 trading steps, the shares are 0.3 and 0.7 and the boundary is 0.3. The
	/// analysis segment is then centered at x = -280, trading at x = 120 and the divider at x =
	/// -160, all as anchored positions.
	/// </summary>
	public void CalculatePeriodSliderBarValues(System.Collections.Generic.Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriod, RectTransform p_canvasRectTransform)
	{
		Vector2 __canvasRectTransformDimensions = new Vector2(p_canvasRectTransform.sizeDelta.x, p_canvasRectTransform.sizeDelta.y);

		float _canvasHorizontalOffset = __canvasRectTransformDimensions.x * 0.1f;
		float _canvasVerticalOffset = __canvasRectTransformDimensions.y * 0.1f;
		float _divisorHeight = _canvasVerticalOffset * 0.2f;
		float _targetWidth = __canvasRectTransformDimensions.x - (_canvasHorizontalOffset * 2f);
		float _targetVerticalPosition = -(__canvasRectTransformDimensions.y / 2f) + _canvasVerticalOffset / 2;
		float _observationStepDuration = 0;
		// A missing dictionary entry leaves that period's duration at 0, which hides its segment
		// and marks it DEACTIVATED below.
		if (p_dictTimePeriod.ContainsKey(TimePeriodType.ANALYSIS))
		{
			_periodData.analysisPeriod.startStep = p_dictTimePeriod[TimePeriodType.ANALYSIS].currentPeriod.startStep;
			_periodData.analysisPeriod.endStep = p_dictTimePeriod[TimePeriodType.ANALYSIS].currentPeriod.endStep;
			_observationStepDuration = _periodData.analysisPeriod.endStep - _periodData.analysisPeriod.startStep;
		}
		float _tradeStepDuration = 0;
		if (p_dictTimePeriod.ContainsKey(TimePeriodType.TRADING))
		{
			_periodData.tradingPeriod.startStep = p_dictTimePeriod[TimePeriodType.TRADING].currentPeriod.startStep;
			_periodData.tradingPeriod.endStep = p_dictTimePeriod[TimePeriodType.TRADING].currentPeriod.endStep;
			_tradeStepDuration = p_dictTimePeriod[TimePeriodType.TRADING].currentPeriod.endStep - p_dictTimePeriod[TimePeriodType.TRADING].currentPeriod.startStep;
		}
		float _totalStepDuration = (_observationStepDuration + _tradeStepDuration);
		float _observationPeriodPercentage = _observationStepDuration / _totalStepDuration;
		float _tradePeriodPercentage = _tradeStepDuration / _totalStepDuration;
		_periodData.totalSteps = (int)_totalStepDuration;
		_clampPeriodPercentage = p_dictTimePeriod.ContainsKey(TimePeriodType.ANALYSIS) ? _observationPeriodPercentage : 0;

		float _observationHorizontalPosition = -(__canvasRectTransformDimensions.x / 2f) + _canvasHorizontalOffset + _targetWidth * _observationPeriodPercentage / 2f;
		float _tradeHorizontalPosition = __canvasRectTransformDimensions.x / 2f - _canvasHorizontalOffset - _targetWidth * _tradePeriodPercentage / 2f;

		_periodSlider.GetComponent<RectTransform>().sizeDelta = new Vector2(_targetWidth, 50);
		_periodSlider.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, _targetVerticalPosition);

		if (_observationStepDuration != 0 && _tradeStepDuration != 0)
		{
			_divisionIndicator.gameObject.SetActive(true);
			_divisionIndicator.GetComponent<RectTransform>().sizeDelta = new Vector2(PeriodSlideBar._constDivisorWidth, _divisorHeight - 4f);
			_divisionIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(-(__canvasRectTransformDimensions.x / 2f) + _canvasHorizontalOffset + _targetWidth * _observationPeriodPercentage, _targetVerticalPosition);
		}
		else
		{
			_divisionIndicator.gameObject.SetActive(false);
		}

		if (_observationStepDuration != 0)
		{
			_observationPeriodText.gameObject.SetActive(true);
			_backgroundObservation.gameObject.SetActive(true);
			_observationPeriodText.GetComponent<RectTransform>().anchoredPosition = new Vector2(_observationHorizontalPosition, _targetVerticalPosition - _divisorHeight);
			_backgroundObservation.GetComponent<RectTransform>().sizeDelta = new Vector2(_targetWidth * _observationPeriodPercentage, _divisorHeight / 10f);
			_backgroundObservation.GetComponent<RectTransform>().anchoredPosition = new Vector2(_observationHorizontalPosition, _targetVerticalPosition);
		}
		else
		{
			_observationPeriodText.gameObject.SetActive(false);
			_backgroundObservation.gameObject.SetActive(false);
			_periodData.analysisPeriod.state = PeriodData.PeriodStateType.DEACTIVATED;
		}

		// The trading label is shown only alongside the analysis label, so a lone trading period
		// shows its background without a label.
		if (_tradeStepDuration != 0)
		{
			if (!_observationPeriodText.gameObject.activeSelf)
			{
				_tradingPeriodText.gameObject.SetActive(false);
			}
			else
			{
				_tradingPeriodText.gameObject.SetActive(true);
			}

			_backgroundTrading.gameObject.SetActive(true);
			_tradingPeriodText.GetComponent<RectTransform>().anchoredPosition = new Vector2(_tradeHorizontalPosition, _targetVerticalPosition - _divisorHeight);
			_backgroundTrading.GetComponent<RectTransform>().sizeDelta = new Vector2(_targetWidth * _tradePeriodPercentage, _divisorHeight / 10f);
			_backgroundTrading.GetComponent<RectTransform>().anchoredPosition = new Vector2(_tradeHorizontalPosition, _targetVerticalPosition);
		}
		else
		{
			_tradingPeriodText.gameObject.SetActive(false);
			_backgroundTrading.gameObject.SetActive(false);
			_periodData.tradingPeriod.state = PeriodData.PeriodStateType.DEACTIVATED;
		}
	}

	/// <summary>
	/// Does nothing when the period is unchanged. Otherwise the new period becomes SELECTED, and
	/// the other is demoted to ACTIVATED unless it is DEACTIVATED, which it keeps.
	/// </summary>
	public void ChangeCurrentPeriodSliderTimePeriod(TimePeriodType p_timePeriodType)
	{
		if (_currentTimePeriodType == p_timePeriodType)
		{
			return;
		}
		_currentTimePeriodType = p_timePeriodType;

		switch (_currentTimePeriodType)
		{
			case TimePeriodType.ANALYSIS:
				_periodData.analysisPeriod.state = PeriodData.PeriodStateType.SELECTED;
				if (_periodData.tradingPeriod.state != PeriodData.PeriodStateType.DEACTIVATED)
				{
					_periodData.tradingPeriod.state = PeriodData.PeriodStateType.ACTIVATED;
				}
				break;
			case TimePeriodType.TRADING:
				_periodData.tradingPeriod.state = PeriodData.PeriodStateType.SELECTED;
				if (_periodData.analysisPeriod.state != PeriodData.PeriodStateType.DEACTIVATED)
				{
					_periodData.analysisPeriod.state = PeriodData.PeriodStateType.ACTIVATED;
				}
				break;
		}
		UpdatePeriodSliderColors();
		CheckAndSetIfSlidersAreEnabled();
	}

	/// <summary>
	/// Any period type other than analysis or trading hides the slider.
	/// </summary>
	private void CheckAndSetIfSlidersAreEnabled()
	{
		switch (_currentTimePeriodType)
		{
			case TimePeriodType.ANALYSIS:
			case TimePeriodType.TRADING:
				EnableSliders(true);
				break;
			default:
				EnableSliders(false);
				break;
		}
	}

	/// <summary>
	/// The handle outline follows the application's current mode; each segment's background and
	/// label follow that period's state.
	/// </summary>
	private void UpdatePeriodSliderColors()
	{
		_handleOutline.color = BeltatoBackgroundColors.GetBackgroundColorByMode(BeltatoBackend.instance.CurrentMode);

		PeriodColorsStruct __periodColorStructObserving = PeriodSlideBarColors.GetPeriodColor(_periodData.analysisPeriod.state);
		PeriodColorsStruct __periodColorStructTrading = PeriodSlideBarColors.GetPeriodColor(_periodData.tradingPeriod.state);
		_backgroundObservation.color = __periodColorStructObserving.background;
		_observationPeriodText.color = __periodColorStructObserving.text;
		_backgroundTrading.color = __periodColorStructTrading.background;
		_tradingPeriodText.color = __periodColorStructTrading.text;
	}

	/// <summary>
	/// If this leaves both periods DEACTIVATED, the other one is switched to ACTIVATED. A call here
	/// therefore never leaves both deactivated, a state HandleOnSliderValueChange rejects with an
	/// exception.
	/// </summary>
	public void SetPeriodState(TimePeriodType p_timePeriodType, PeriodData.PeriodStateType p_periodState)
	{
		switch (p_timePeriodType)
		{
			case TimePeriodType.ANALYSIS:
				_periodData.analysisPeriod.state = p_periodState;
				if (p_periodState == PeriodData.PeriodStateType.DEACTIVATED && _periodData.tradingPeriod.state == PeriodData.PeriodStateType.DEACTIVATED)
				{
					_periodData.tradingPeriod.state = PeriodData.PeriodStateType.ACTIVATED;
				}
				break;
			case TimePeriodType.TRADING:
				_periodData.tradingPeriod.state = p_periodState;
				if (p_periodState == PeriodData.PeriodStateType.DEACTIVATED && _periodData.analysisPeriod.state == PeriodData.PeriodStateType.DEACTIVATED)
				{
					_periodData.analysisPeriod.state = PeriodData.PeriodStateType.ACTIVATED;
				}
				break;
		}
		UpdatePeriodSliderColors();
	}
	#endregion

	#region Events
	/// <summary>
	/// Existing listeners are removed first so repeated calls from ShowTargetPeriodSliderBar don't
	/// stack handlers and raise events more than once.
	/// </summary>
	private void ListenSliderEvents()
	{
		_periodSlider.onValueChanged.RemoveAllListeners();
		_periodSlider.onValueChanged.AddListener(
			(float p_value) =>
			{
				HandleOnSliderValueChange();
			});

		_periodSlider.GetComponent<IPointerEventListener>().ClearEvents();
		_periodSlider.GetComponent<IPointerEventListener>().onPointerDown += () =>
		{
			_isDragging = true;
			if (onPeriodSliderStartDragging != null)
			{
				onPeriodSliderStartDragging(GetLocalCurrentPeriodSliderPercentage(), _currentTimePeriodType);
			}
		};
		_periodSlider.GetComponent<IPointerEventListener>().onPointerUp += () =>
		{
			_isDragging = false;
			if (onPeriodSliderStopDragging != null)
			{
				onPeriodSliderStopDragging(GetLocalCurrentPeriodSliderPercentage(), _currentTimePeriodType);
			}
		};
	}

	/// <summary>
	/// Clamps first, so the value lies in the only available segment when one period is
	/// deactivated. It then chooses the period: the non-deactivated one if only one remains,
	/// otherwise by the boundary, where a value equal to it counts as analysis (with a boundary of
	/// 0.3, 0.3 is analysis and 0.31 is trading).
	/// </summary>
	private void HandleOnSliderValueChange()
	{
		CheckIfSliderNeedsToBeClampedAndUpdate();
		TimePeriodType _timePeriodType;

		if (_periodData.analysisPeriod.state == PeriodData.PeriodStateType.DEACTIVATED || _periodData.tradingPeriod.state == PeriodData.PeriodStateType.DEACTIVATED)
		{
			if (_periodData.analysisPeriod.state != PeriodData.PeriodStateType.DEACTIVATED)
			{
				_timePeriodType = TimePeriodType.ANALYSIS;
			}
			else if (_periodData.tradingPeriod.state != PeriodData.PeriodStateType.DEACTIVATED)
			{
				_timePeriodType = TimePeriodType.TRADING;
			}
			else
			{
				// With both periods deactivated there is no segment for the value to belong to.
				throw new ArgumentException("All period slider periods are deactivated.");
			}
		}
		else
		{
			if (_periodSlider.value <= _clampPeriodPercentage)
			{
				_timePeriodType = TimePeriodType.ANALYSIS;
			}
			else
			{
				_timePeriodType = TimePeriodType.TRADING;
			}
		}

		ChangeCurrentPeriodSliderTimePeriod(_timePeriodType);

		// The dragging event fires only while the pointer is held; onPeriodSliderChange fires for
		// every change, including SetSliderValue calls.
		if (_isDragging)
		{
			onPeriodSliderValueChangeDragging?.Invoke(GetLocalCurrentPeriodSliderPercentage(), _currentTimePeriodType);
		}

		onPeriodSliderChange?.Invoke(GetLocalCurrentPeriodSliderPercentage(), _currentTimePeriodType);
	}

	private void ClearSliderEvents()
	{
		_periodSlider.onValueChanged.RemoveAllListeners();
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// The divider follows the slider only when both labels are active, which after
	/// CalculatePeriodSliderBarValues means both periods have steps; otherwise it keeps the state
	/// that method gave it.
	/// </summary>
	private void EnableSliders(bool p_value)
	{
		_periodSlider.gameObject.SetActive(p_value);
		if (_observationPeriodText.gameObject.activeSelf && _tradingPeriodText.gameObject.activeSelf)
		{
			_divisionIndicator.gameObject.SetActive(p_value);
		}
	}

	/// <summary>
	/// Keeps the handle inside the current period's segment when the other period is DEACTIVATED:
	/// [0, boundary] for analysis, and from just above the boundary up to 1 for trading. With both
	/// periods active, the value is left free to cross the boundary.
	/// </summary>
	private void CheckIfSliderNeedsToBeClampedAndUpdate()
	{
		if (_currentTimePeriodType == TimePeriodType.ANALYSIS)
		{
			if (_periodData.tradingPeriod.state == PeriodData.PeriodStateType.DEACTIVATED)
			{
				_periodSlider.value = Mathf.Clamp(_periodSlider.value, 0f, _clampPeriodPercentage);
			}
		}
		else if (_currentTimePeriodType == TimePeriodType.TRADING)
		{
			if (_periodData.analysisPeriod.state == PeriodData.PeriodStateType.DEACTIVATED)
			{

				_periodSlider.value = Mathf.Clamp(_periodSlider.value, (_clampPeriodPercentage + 0.0000001f), 1f);
			}
		}
	}
	#endregion

	#region Getters
	/// <summary>
	/// Inverse of SetSliderValue: analysis gives value / boundary, and trading gives (value -
	/// boundary) / (1 - boundary). With a boundary of 0.4, a value of 0.2 gives 0.5 in analysis and
	/// 0.7 gives 0.5 in trading. A zero boundary yields 0 for analysis instead of dividing by zero.
	/// </summary>
	public float GetLocalCurrentPeriodSliderPercentage()
	{
		float _percentage = 0;
		if (_currentTimePeriodType == TimePeriodType.ANALYSIS)
		{
			if (_clampPeriodPercentage > 0)
			{
				_percentage = _periodSlider.value / _clampPeriodPercentage;
			}
			else
			{
				_percentage = 0;
			}
		}
		else if (_currentTimePeriodType == TimePeriodType.TRADING)
		{
			_percentage = (_periodSlider.value - _clampPeriodPercentage) / (1 - _clampPeriodPercentage);
		}

		return _percentage;
	}

	public float GetGlobalCurrentPeriodSliderPercentage()
	{
		return _periodSlider.value;
	}

	/// <summary>
	/// Scales the same local fraction by the current period's step length, so the result counts
	/// steps from that period's start: halfway through a 30-step analysis period gives 15.
	/// </summary>
	public float GetLocalCurrentPeriodSliderStep()
	{
		float _currentStep = 0;
		if (_currentTimePeriodType == TimePeriodType.ANALYSIS)
		{
			_currentStep = _periodSlider.value / _clampPeriodPercentage * (_periodData.analysisPeriod.endStep - _periodData.analysisPeriod.startStep);
		}
		else if (_currentTimePeriodType == TimePeriodType.TRADING)
		{
			_currentStep = (_periodSlider.value - _clampPeriodPercentage) / (1 - _clampPeriodPercentage) * (_periodData.tradingPeriod.endStep - _periodData.tradingPeriod.startStep);
		}

		return _currentStep;
	}

	/// <summary>
	/// Position across both periods in steps; for example, 100 total steps at value 0.3 gives 30.
	/// </summary>
	public float GetGlobalCurrentPeriodSliderStep()
	{
		return _periodData.totalSteps * _periodSlider.value;
	}

	public TimePeriodType GetCurrentPeriodSliderTimePeriod()
	{
		return _currentTimePeriodType;
	}
	#endregion
}
