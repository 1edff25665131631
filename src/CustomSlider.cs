/*
 * Drives a horizontal slider drawn with renderers, either as a continuous value between a minimum
 * and a maximum or as a track that snaps to one of N numbered stops. One of the two AInitialize
 * overloads must run first: it creates the color tween service and computes the left and right
 * limits for the knob's center. Drag input flows only after SetCurrentState(ACTIVATED) subscribes
 * HandleOnDrag, which clamps the pointer, moves the knob through UpdateSliderMovement and
 * schedules FinishedSliding a frame later. State changes tween the track and knob colors, and
 * SetAlpha cancels that tween before it writes colors directly.
 */
using System;
using Beltato.Optimization.Render;
using UnityEngine;
using UnityEngine.UI;
using Albeza;

public class CustomSlider : MonoBehaviour {

// Events
public Action onFinishedSliding;
/// <summary>
/// Raised with the new value only when a drag changes it in DYNAMIC mode; setting the value through
/// the setters does not raise it.
/// </summary>
public Action<float> onChangedValue;
/// <summary>
/// Raised with the 1-based stop number when a drag moves the knob into a different stop in FIXED
/// mode.
/// </summary>
public Action<int> onChangedDivision;
// Components
[SerializeField][Header("Components")] private Renderer _sliderBodyImage;
[SerializeField] private Renderer _sliderCornerLeftImage;
[SerializeField] private Renderer _sliderCornerRightImage;
[SerializeField] private Renderer _circleImage;
[SerializeField] private Renderer _circleShadowImage;
[SerializeField] private ButtonFingerGesture _circleButton;
// Colors
[SerializeField][Header("Colors")] private Color _activatedColor;
[SerializeField] private Color _deactivatedColor;
// Private values
private Albeza.TweenService.ITweenService _colorChangeTweenService = null;
/// <summary>
/// Starts as DEACTIVATED, but no input subscription or color is applied until SetCurrentState is
/// called.
/// </summary>
private CustomSliderState _sliderState = CustomSliderState.DEACTIVATED;
private CustomSliderType _sliderType;
/// <summary>
/// x holds the minimum and y the maximum; only DYNAMIC mode reads them.
/// </summary>
private Vector2 _maxValues = new Vector2(0, 100);
/// <summary>
/// Local x limits for the knob's center, set by AInitialize; every position and stop is computed
/// between them.
/// </summary>
private float _maxLeftPosition;
private float _maxRightPosition;
/// <summary>
/// DYNAMIC value measured from the minimum: a drag stores 0 at the left limit and max minus min at
/// the right limit.
/// </summary>
private float _currentSlidedValue;
/// <summary>
/// Stop count for FIXED mode; stops are numbered 1 through this value.
/// </summary>
private int _fixedDivisions = 1;
private int _currentDivision;
/// <summary>
/// Pending FinishedSliding callback, cancelled and replaced on each drag event.
/// </summary>
private TimerNode _dragNodule = null;

// Define type of slider we are using
public enum CustomSliderType
{
    DYNAMIC,
    FIXED
}

// Slider states
public enum CustomSliderState
{
    ACTIVATED,
    DEACTIVATED,
    HIDDEN
}

// Setup slider from percentage
public void AInitialize(float p_startPercent, float p_minValue, float p_maxValue)
{
    _colorChangeTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
    _sliderType = CustomSliderType.DYNAMIC;

    _circleButton.AInitialize();

    _currentSlidedValue = p_startPercent;

    _maxValues.x = p_minValue;
    _maxValues.y = p_maxValue;

    // Knob center at the left limit: the left corner's center minus half its width plus half the
    // knob width. Example: a corner at -2 with width 0.4 and a knob width of 0.6 gives -2 - 0.2 +
    // 0.3 = -1.9.
    _maxLeftPosition = _sliderCornerLeftImage.transform.localPosition.x - _sliderCornerLeftImage.bounds.size.x / 2 + _circleImage.bounds.size.x / 2;

    // Mirror of the left limit on the right corner; with the same sizes and the corner at +2 it
    // gives 1.9.
    _maxRightPosition = _sliderCornerRightImage.transform.localPosition.x + _sliderCornerRightImage.bounds.size.x / 2 - _circleImage.bounds.size.x / 2;
    
    // Places the knob from the start value without raising onChangedValue.
    UpdateSliderPercentage(p_startPercent);
}

// Setup slider from divisions
public void AInitialize(int p_startDivision, int p_numberOfDivisions)
{
    _colorChangeTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
    _sliderType = CustomSliderType.FIXED;

    _circleButton.AInitialize();

    _fixedDivisions = p_numberOfDivisions;
    _currentDivision = p_startDivision;

    _maxLeftPosition = _sliderCornerLeftImage.transform.localPosition.x - _sliderCornerLeftImage.bounds.size.x / 2 + _circleImage.bounds.size.x / 2;

    _maxRightPosition = _sliderCornerRightImage.transform.localPosition.x + _sliderCornerRightImage.bounds.size.x / 2 - _circleImage.bounds.size.x / 2;
    
    // Snaps the knob to the start stop; this raises onFinishedSliding, so any handler already
    // attached is called during initialization.
    ForceFixedSliderMovement();
}

// Handle drag gesture
private void HandleOnDrag(DragGesture p_drag)
{
    // The pointer's screen position becomes world x through the main camera, then this object's
    // local x, so it can be compared with the limits.
    float position = Camera.main.ScreenToWorldPoint(p_drag.Position).x;
    position = transform.InverseTransformPoint(new Vector3(position, 0, 0)).x;

    // Clamp values
    position = Mathf.Clamp(position, _maxLeftPosition, _maxRightPosition);

    UpdateSliderMovement(position);

    // Cancelling the pending callback before scheduling a new one leaves at most one
    // FinishedSliding waiting at a time.
    if(_dragNodule != null)
    {
        _dragNodule.Cancel();
    }

    _dragNodule = Timer.WaitFrames(1, () => {
        FinishedSliding();
    });
}

// Update slider internal value
private void UpdateSliderMovement(float p_value)
{
    // Set correct position
    Vector3 position = _circleButton.transform.localPosition;
    position.x = p_value;

    switch(_sliderType)
    {
        case CustomSliderType.DYNAMIC:
        {
            // In DYNAMIC mode only the knob image and shadow follow the pointer; the button object
            // stays where it was last placed.
            _circleImage.transform.localPosition = position;
            _circleShadowImage.transform.localPosition = new Vector3(position.x, 0, -0.005f);

            // Calculate sliding
            float slide = (_maxRightPosition - _maxLeftPosition) / (p_value - _maxLeftPosition);

            float percentage = (_maxValues.y - _maxValues.x) / slide;

            // onChangedValue fires only when the value actually differs.
            if(_currentSlidedValue != percentage)
            {
                _currentSlidedValue = percentage;

                if(onChangedValue != null)
                {
                    onChangedValue(_currentSlidedValue);
                }
            }
        break;
        }

        case CustomSliderType.FIXED:
        {
            // Nothing moves until the pointer enters a different stop's zone, so the button keeps
            // the last pointer position at which the stop changed; FinishedSliding later reads
            // that position.
            if(_currentDivision != ReturnCurrentDivision(p_value))
            {
                _currentDivision = ReturnCurrentDivision(p_value);

                // Set button position
                _circleButton.transform.localPosition = position;

                // Spacing between the N stops, with stop 1 at the left limit and stop N at the
                // right. Example: limits -1.9 and 1.9 with 5 stops give 0.95, so stop 3 sits at
                // -1.9 + 0.95 * 2 = 0.
                float slide = (_maxRightPosition - _maxLeftPosition) / (_fixedDivisions - 1);

                // Set circle position
                if(_currentDivision == 1)
                {
                    position.x = _maxLeftPosition;
                }
                else if(_currentDivision == _fixedDivisions)
                {
                    position.x = _maxRightPosition;
                }
                else
                {
                    position.x = _maxLeftPosition + slide * (_currentDivision - 1);
                }

                _circleImage.transform.localPosition = position;
                _circleShadowImage.transform.localPosition = new Vector3(position.x, 0, -0.005f);

                if(onChangedDivision != null)
                {
                    onChangedDivision(_currentDivision);
                }
            }
        break;
        }
    }
}

// Compute actions for ending slider
private void FinishedSliding()
{
    // DYNAMIC leaves the knob where it is; FIXED snaps the knob image to the stop under the
    // button; both then raise onFinishedSliding.
    switch(_sliderType)
    {
        case CustomSliderType.DYNAMIC:
        {
            break;
        }

        case CustomSliderType.FIXED:
        {
            // Force division
            Vector3 position = _circleButton.transform.localPosition;

            // The stop is recomputed from the button, which FIXED drags leave at the pointer
            // position where the stop last changed.
            _currentDivision = ReturnCurrentDivision(position.x);

            float slide = (_maxRightPosition - _maxLeftPosition) / (_fixedDivisions - 1);

            // Set button position
            if(_currentDivision == 1)
            {
                position.x = _maxLeftPosition;
            }
            else if(_currentDivision == _fixedDivisions)
            {
                position.x = _maxRightPosition;
            }
            else
            {
                position.x = _maxLeftPosition + slide * (_currentDivision - 1);
            }

            _circleImage.transform.localPosition = position;
            _circleShadowImage.transform.localPosition = new Vector3(position.x, 0, -0.005f);
        break;
        }
    }

    if(onFinishedSliding != null)
    {
        onFinishedSliding();
    }
}

// Determinate which divition the slider is in
private int ReturnCurrentDivision(float p_position)
{
    // Zones split the track into N equal parts, unlike the N - 1 gaps between snap points.
    // Example: a track of 3.8 with 5 stops gives zones 0.76 wide, so a position 1.0 right of the
    // left limit lands in stop 2.
    float slide = (_maxRightPosition - _maxLeftPosition) / (_fixedDivisions);
    int division = 1;

    // A position on a shared zone edge matches both zones and the later, higher stop wins; a
    // position outside every zone, or a stop count of zero, returns 1.
    for(int i = 0; i < _fixedDivisions; ++i)
    {
        if(p_position >= _maxLeftPosition + slide * i && p_position <= _maxLeftPosition + slide * (i + 1))
        {
            division = i + 1;
        }
    }

    return division;
}

// Set slider to a determinate position
public void SetCurrentDivision(int p_division)
{
    // The stop is taken as given and 1-based; values outside 1 to N go through the same spacing
    // formula and land beyond the limits.
    _currentDivision = p_division;

    ForceFixedSliderMovement();
}

// Get number of total divisions
public int GetNumbersOfDivision()
{
    return _fixedDivisions;
}

// Get current selected division
public int GetCurrentSelectedDivision()
{
    return _currentDivision;
}

// Force sliders movement
private void ForceFixedSliderMovement()
{
    // Force division
    Vector3 position = _circleButton.transform.localPosition;

    float slide = (_maxRightPosition - _maxLeftPosition) / (_fixedDivisions - 1);

    // Set button position
    if(_currentDivision == 1)
    {
        position.x = _maxLeftPosition;
    }
    else if(_currentDivision == _fixedDivisions)
    {
        position.x = _maxRightPosition;
    }
    else
    {
        position.x = _maxLeftPosition + slide * (_currentDivision - 1);
    }

    // Only this path aligns y with the left corner; the other paths keep whatever y the button or
    // image already had.
    position.y = _sliderCornerLeftImage.transform.localPosition.y;

    _circleButton.transform.localPosition = position;
    _circleImage.transform.localPosition = position;
    // The shadow takes only the x; its y is fixed at 0 and its z at -0.005.
    _circleShadowImage.transform.localPosition = new Vector3(position.x, 0, -0.005f);

    // Only onFinishedSliding is raised here, not onChangedDivision.
    if(onFinishedSliding != null)
    {
        onFinishedSliding();
    }
}

// Set slider value
private void UpdateSliderPercentage(float p_percentage)
{
    // The value is stored unclamped even when the position below is clamped.
    _currentSlidedValue = p_percentage;

    // Calculate correct position
    float positionDiff = (_maxRightPosition - _maxLeftPosition) / (_maxValues.y - _maxValues.x);
    float desiredPosition = p_percentage * positionDiff;

    // Force new position
    Vector3 position = _circleImage.transform.localPosition;
    position.x = desiredPosition + _maxLeftPosition;

    // Clamp values
    position.x = Mathf.Clamp(position.x, _maxLeftPosition, _maxRightPosition);

    _circleButton.transform.localPosition = position;
    _circleImage.transform.localPosition = position;
    _circleShadowImage.transform.localPosition = new Vector3(position.x, 0, -0.005f);
}

// Get current slider percentage [INT]
public int GetCurrentPercentInt()
{
    // Mathf.RoundToInt rounds halves to the even integer, so 2.5 gives 2.
    return Mathf.RoundToInt(_currentSlidedValue);
}

// Get current slider percentage [FLOAT]
public float GetCurrentPercentFloat()
{
    return _currentSlidedValue;
}

// Methods for setting slider values
public void SetSliderToMinValue() {UpdateSliderPercentage(0);}
/// <summary>
/// Passes 100 directly rather than the stored maximum.
/// </summary>
public void SetSliderToMaxValue() {UpdateSliderPercentage(100);}
public void SetSliderValue(float p_value) {UpdateSliderPercentage(p_value);}

// Get current slider state
public CustomSliderState GetCurrentState()
{
    return _sliderState;
}

// Handles current states
public void SetCurrentState(CustomSliderState p_state)
{
    _sliderState = p_state;

    switch(p_state)
    {
        case CustomSliderState.ACTIVATED:
        {
            // Set activated color
            InterpolateButtonColors(_activatedColor);

            // Enable input colider
            _circleButton.EnableInputCollider();

            // Listen to touch updates
            _circleButton.onDrag -= HandleOnDrag;
            // Removing before adding keeps repeated activation from subscribing the handler twice.
            _circleButton.onDrag += HandleOnDrag;
        break;
        }

        case CustomSliderState.DEACTIVATED:
        {
            // Set deactivated color
            InterpolateButtonColors(_deactivatedColor);

            // Disable input colider
            _circleButton.DisableInputCollider();

            // Stop listen to touch updates
            _circleButton.onDrag -= HandleOnDrag;
        break;
        }

        // HIDDEN only cuts input; colors stay as they are, and SetAlpha neither resets them nor
        // clamps alpha in this state.
        case CustomSliderState.HIDDEN:
        {
            // Disable input colider
            _circleButton.DisableInputCollider();

            // Stop listen to touch updates
            _circleButton.onDrag -= HandleOnDrag;
        break;
        }
    }
}

// Change button color by smooth transition
private void InterpolateButtonColors(Color p_color)
{
    Color from = _sliderBodyImage.material.color;

    // Tweens from the body's current color over 0.5 seconds with cubic ease-out, writing each step
    // to the body, both corners and the knob image; the shadow is not recolored.
    _colorChangeTweenService.StartNewTween(from, p_color, 0.5f, EaseType.CUBIC_OUT, (value) => {
        _sliderBodyImage.material.color = value;
        _sliderCornerLeftImage.material.color = value;
        _sliderCornerRightImage.material.color = value;
        _circleImage.material.color = value;
    }, null);
}

// Set alpha on slider
public void SetAlpha(float p_alpha)
{
    // Set slider color
    _colorChangeTweenService.CancelTween();
    // The tween is cancelled first so it cannot overwrite the colors set here; then the base
    // colors for the state are restored.
    switch(_sliderState)
    {
        case CustomSliderState.ACTIVATED:
        {
            _sliderBodyImage.material.color = _activatedColor;
            _sliderCornerLeftImage.material.color = _activatedColor;
            _sliderCornerRightImage.material.color = _activatedColor;
            _circleImage.material.color = _activatedColor;
        break;
        }

        case CustomSliderState.DEACTIVATED:
        {
            _sliderBodyImage.material.color = _deactivatedColor;
            _sliderCornerLeftImage.material.color = _deactivatedColor;
            _sliderCornerRightImage.material.color = _deactivatedColor;
            _circleImage.material.color = _deactivatedColor;
        break;
        }
    }

    // Both states cap alpha at the activated color's alpha.
    switch(_sliderState)
    {
        case CustomSliderState.ACTIVATED:
        {
            p_alpha = Mathf.Clamp(p_alpha, 0, _activatedColor.a);
        break;
        }

        case CustomSliderState.DEACTIVATED:
        {
            p_alpha = Mathf.Clamp(p_alpha, 0, _activatedColor.a);
        break;
        }
    }

    // Both corners receive the body's color with the new alpha, while the knob and shadow keep
    // their own colors and change only alpha.
    Color color = _sliderBodyImage.material.color;
    color.a = p_alpha;
    _sliderBodyImage.material.color = color;

    color.a = p_alpha;
    _sliderCornerLeftImage.material.color = color;

    color.a = p_alpha;
    _sliderCornerRightImage.material.color = color;

    color = _circleImage.material.color;
    color.a = p_alpha;
    _circleImage.material.color = color;

    color = _circleShadowImage.material.color;
    color.a = p_alpha;
    _circleShadowImage.material.color = color;
}
}
