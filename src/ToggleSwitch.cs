/*
 * Two-state switch that slides a handle between the ends of its own RectTransform and shows the
 * filling image only while off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSwitch : MonoBehaviour, IToggleSwitch
{
    [SerializeField]
    private RectTransform _handle;
    [SerializeField]
    private Image _filling;

    private RectTransform _rectTransformInstance;
    /// <summary>
    /// Fetched on first use and cached.
    /// </summary>
    private RectTransform _rectTransform
    {
        get
        {
            if (_rectTransformInstance == null)
            {
                _rectTransformInstance = GetComponent<RectTransform>();
            }

            return _rectTransformInstance;
        }
    }

    public event System.Action<bool> onToggle;

    /// <summary>
    /// Starts false, but the visuals are not updated until TurnOn, TurnOff or Toggle runs.
    /// </summary>
    private bool _isOn;

    /// <summary>
    /// Flips state, applies the visuals, then raises onToggle with the new value. TurnOn and TurnOff
    /// set the state without raising the event.
    /// </summary>
    public void Toggle()
    {
        _isOn = !_isOn;
        if (_isOn)
        {
            TurnOn();
        }
        else
        {
            TurnOff();
        }

        if (onToggle != null) {
            onToggle(_isOn);
        }
    }

    public void TurnOff()
    {
        _isOn = false;
        _handle.anchoredPosition = Vector2.zero;
        _filling.enabled = true;
    }

    public void TurnOn()
    {
        _isOn = true;
        // Moves the handle to the right edge at switch width minus handle width, e.g. 200 and 80
        // put it at x 120; y is kept.
        _handle.anchoredPosition = new Vector2(_rectTransform.sizeDelta.x - _handle.sizeDelta.x, _handle.anchoredPosition.y);
        _filling.enabled = false;
    }
}
