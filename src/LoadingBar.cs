/*
 * Shows a loading bar with a slider and a label whose text depends on the active LoadingBarType.
 * ShowLoadingBar sets the type, fills the label from its arguments and resets the slider to zero;
 * UpdateLoadingBar then tweens the slider toward a new fraction and rewrites the label on each
 * tween step; HideLoadingBar resets to NONE, clearing text and slider, and deactivates the object.
 */
using Albeza.TweenService;
using Beltato.Optimization.Render;
using UnityEngine;
using UnityEngine.UI;
using System;

public class LoadingBar : MonoBehaviour {
    
    #region MEMBERS

    private const float ANIMATION_TIME_DURATION = 2f;

    [SerializeField] private Text _loadingText;
    [SerializeField] private Slider _loadingSlider;

    private LoadingBarType _currentLoadingBarType;
    private string _textFormat = string.Empty;
    private ITweenService _sliderTweenService;

    #endregion

    #region TYPES

    public enum LoadingBarType{
        NONE,
        COMPETE_CALCULATE_RECURSION,
        PORTFOLIO_TO_GRID_CHANGE_LEVEL
    }

    #endregion
    
    public void ShowLoadingBar(LoadingBarType p_loadingBarType, params object[] p_args) {
        _currentLoadingBarType = p_loadingBarType;
        // The type must be set before this call, since InitializeLoadingBarForType switches on it.
        InitializeLoadingBarForType(p_args);
        this.gameObject.SetActive(true);
    }

    public void HideLoadingBar() {
        _currentLoadingBarType = LoadingBarType.NONE;
        InitializeLoadingBarForType();
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the bar only while it shows the given type, so another type's bar stays up.
    /// </summary>
    public void HideLoadingBar(LoadingBarType p_loadingBarType) {
        if (_currentLoadingBarType == p_loadingBarType) {
            HideLoadingBar();
        }
    }

    #region HELPERS

    private void InitializeLoadingBarForType(params object[] p_args) {
        switch (_currentLoadingBarType) {
            case LoadingBarType.COMPETE_CALCULATE_RECURSION:
                // Arguments must be a boxed int then a DateTime, or the unboxing casts throw; an
                // int 1 shows as 100%.
                double percentValue = (int) p_args[0] * 100;
                DateTime compareToDateModded = (DateTime) p_args[1];
                // The label spans from seven days before the given date up to that date.
                compareToDateModded = compareToDateModded.AddDays(-7);
                string compareToDateModdedString = compareToDateModded.ToString("MMM dd, yyyy");
                string compareToDateString = ((DateTime) p_args[1]).ToString("MMM dd, yyyy");
                _textFormat = "{0}% - Loading {1} to {2}"; 
                _loadingText.text = string.Format(_textFormat, percentValue, compareToDateModdedString, compareToDateString);
                break;
            default:
               _textFormat = string.Empty;
               _loadingText.text = string.Empty;
               break;
        }
        
        // Every type, including NONE when hiding, restarts the slider at zero.
        _loadingSlider.value = 0;
    }

    #endregion
    
    public void UpdateLoadingBar(params object[] p_args) {
        // The first argument must be a boxed float in 0..1; a boxed double or int fails the cast,
        // and out-of-range values throw ArgumentException.
        float value = (float) p_args[0];
        if(value > 1 || value < 0) {
            throw new ArgumentException("p_value should be a number between 0 and 1");
        }

        float currentValue = _loadingSlider.value;

        // The tween service is created once and reused for later updates.
        if (_sliderTweenService == null) {
            _sliderTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        }
        
        // Tweens from the slider's current value over two seconds with cubic ease-out; p_progress
        // is written straight to the slider, so for COMPETE_CALCULATE_RECURSION a step value of
        // 0.4 shows 40%.
        _sliderTweenService.StartNewTween(currentValue, value, ANIMATION_TIME_DURATION, EaseType.CUBIC_OUT, 
            (float p_progress) => 
            {
                switch(_currentLoadingBarType) {
                    case LoadingBarType.COMPETE_CALCULATE_RECURSION:
                        // Reuses _textFormat from ShowLoadingBar and expects the same DateTime as
                        // the second argument.
                        double percentValue =  (int) (p_progress * 100);
                        DateTime compareToDateModded = (DateTime) p_args[1];
                        compareToDateModded = compareToDateModded.AddDays(-7);
                        string compareToDateModdedString = compareToDateModded.ToString("MMM dd, yyyy");
                        string compareToDateString = ((DateTime) p_args[1]).ToString("MMM dd, yyyy");
                        _loadingText.text = string.Format(_textFormat, percentValue, compareToDateModdedString, compareToDateString);
                        break;
                }
                 _loadingSlider.value = p_progress;
            },
            null, Albeza.TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE
        );
    }

}
