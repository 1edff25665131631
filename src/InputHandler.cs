/*
 * Routes touch gestures either to listeners on the touched object or to global events. Each
 * handler checks the gesture's Selection: with none it raises the matching onFingerDown,
 * onFingerUp, onDrag, onPinch or onTwist event, otherwise it calls the corresponding method on
 * every FingerGestureListener component of the selected object. Pinch and twist arrive through the
 * recognizers subscribed in Awake, and a pinch also blocks taps and sets the shared
 * currentMovement until 0.2 seconds after it ends. The static swipe helpers classify a horizontal
 * drag as left or right by a threshold of 100.
 */
using System;

using UnityEngine;

/// <summary>
/// Do not add functions in this class please
/// </summary>
public class InputHandler : MonoBehaviour
{
    public event Action onFingerDown;
    public event Action onFingerUp;
    public event Action<DragGesture> onDrag;
    public event Action<PinchGesture> onPinch;
    public event Action<TwistGesture> onTwist;

    public enum Movement
    {
        NOTHING,
        PINCH_CARD,
    }
    
    /// <summary>
    /// Static and shared by all callers; set to PINCH_CARD when a pinch starts and reset to NOTHING
    /// after it ends.
    /// </summary>
    public static Movement currentMovement = Movement.NOTHING;

    private static InputHandler _instance;

    /// <summary>
    /// Finds the scene instance on first use if Awake has not yet stored it.
    /// </summary>
    public static InputHandler instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<InputHandler>();
            }
            return _instance;
        }
    }

    public PinchRecognizer pinchRecognizer;
    public TwistRecognizer twistRecognizer;

    /// <summary>
    /// False from the first pinch update until the delayed reset, so taps during or just after a
    /// pinch are ignored.
    /// </summary>
    private bool _canUseTap;

    /// <summary>
    /// Setting an event to null drops every subscriber at once.
    /// </summary>
    public void ClearFingerDownEvent()
    {
        onFingerDown = null;
    }

    public void ClearPinchEvent()
    {
        onPinch = null;
    }

    public void ClearDragEvent()
    {
        onDrag = null;
    }

    public void ClearTwistEvent()
    {
        onTwist = null;
    }

    private void Awake()
    {
        // The scene instance is stored here even if the getter has not looked it up yet.
        _instance = this;
        _canUseTap = true;
        // Both recognizers must be assigned before Awake runs, or these subscriptions throw.
        pinchRecognizer.OnGesture += gesture => { HandlerOnPinch(gesture); };
        twistRecognizer.OnGesture += gesture => { HandlerTwist(gesture); };
    }

    #region Object Surveyor

    public void OnFingerDown(FingerDownEvent p_fingerDown)
    {
        if (p_fingerDown.Selection == null)
        {
            onFingerDown?.Invoke();
            return;
        }

        // A selected object with no listener gets neither listener calls nor the global event.
        if (p_fingerDown.Selection.GetComponent<FingerGestureListener>() != null)
        {
            foreach (FingerGestureListener l_listener in p_fingerDown.Selection
                         .GetComponents<FingerGestureListener>())
            {
                l_listener.OnFingerDownListener(p_fingerDown);
            }
        }
    }

    public void OnFingerUp(FingerUpEvent p_fingerUp)
    {
        if (p_fingerUp.Selection == null)
        {
            onFingerUp?.Invoke();
            return;
        }

        if (p_fingerUp.Selection.GetComponent<FingerGestureListener>() != null)
        {
            foreach (FingerGestureListener l_listener in p_fingerUp.Selection
                         .GetComponents<FingerGestureListener>())
            {
                l_listener.OnFingerUpListener(p_fingerUp);
            }
        }
    }

    /// <summary>
    /// Taps have no global event, so a tap on empty space is dropped.
    /// </summary>
    public void OnTap(TapGesture p_tap)
    {
        if (!_canUseTap)
        {
            return;
        }
        
        if (p_tap.Selection == null)
        {
            return;
        }

        if (p_tap.Selection.GetComponent<FingerGestureListener>() != null)
        {
            foreach (FingerGestureListener l_listener in p_tap.Selection
                         .GetComponents<FingerGestureListener>())
            {
                l_listener.OnTapListener(p_tap);
            }
        }
    }

    public void OnDrag(DragGesture p_drag)
    {
        if (p_drag.Selection == null)
        {
            onDrag?.Invoke(p_drag);
            return;
        }

        if (p_drag.Selection.GetComponent<FingerGestureListener>() != null)
        {
            foreach (FingerGestureListener l_listener in p_drag.Selection
                         .GetComponents<FingerGestureListener>())
            {
                l_listener.OnDragListener(p_drag);
            }
        }
    }

    public void HandlerTwist(TwistGesture p_twist)
    {
        if (p_twist.Selection == null)
        {
            onTwist?.Invoke(p_twist);
            return;
        }

        if (p_twist.Selection.GetComponent<FingerGestureListener>() != null)
        {
            foreach (FingerGestureListener l_listener in p_twist.Selection.GetComponents<FingerGestureListener>())
            {
                l_listener.OnTwistListener(p_twist);
            }

            return;
        }
    }

    public void HandlerOnPinch(PinchGesture p_pinch)
    {
        // Every phase blocks taps; only the Ended phase schedules their return.
        _canUseTap = false;
        
        if (p_pinch.Phase == ContinuousGesturePhase.Started)
        {
            currentMovement = Movement.PINCH_CARD;
        }
        if (p_pinch.Phase == ContinuousGesturePhase.Ended)
        {
            // Both resets happen 0.2 s after the pinch ends, so a tap in that window is still
            // ignored.
            Albeza.Timer.WaitSeconds(0.2f, () =>
            {
                _canUseTap = true;
                currentMovement = Movement.NOTHING;
            });
        }
        
        if (p_pinch.Selection == null)
        {   
            onPinch?.Invoke(p_pinch);
            return;
        }

        if (p_pinch.Selection.GetComponent<FingerGestureListener>() != null)
        {
            foreach (FingerGestureListener l_listener in p_pinch.Selection
                         .GetComponents<FingerGestureListener>())
            {
                l_listener.OnPinchListener(p_pinch);
            }
        }
    }

    #endregion

    #region Tests For Swipe For Simulator
    
    public static void TestForSwipe(DragGesture p_dragGesture, Action onLeftSwipe, Action onRightSwipe)
    {
        // E.g. a drag of 150 along x within 0.2 s counts as right and -150 as left; drags of 0.3 s
        // or longer never count.
        if (p_dragGesture.ElapsedTime < 0.3f)
        {
            if (p_dragGesture.TotalMove.x > 100)
            {
                onRightSwipe?.Invoke();
                return;
            }

            if (p_dragGesture.TotalMove.x < -100)
            {
                onLeftSwipe?.Invoke();
            }
        }
    }
    
    /// <summary>
    /// Same thresholds on screen movement, with no time limit.
    /// </summary>
    public static void TestForTrackpadSwipe(DragInfo p_drag, Action onLeftSwipe, Action onRightSwipe)
    {
        if (p_drag.screenTotalMovement.x > 100)
        {
            onRightSwipe?.Invoke();
            return;
        }
        
        if (p_drag.screenTotalMovement.x < -100)
        {
            onLeftSwipe?.Invoke();
        }
    }

    #endregion
}
