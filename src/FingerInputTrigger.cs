/*
 * Relays the base listener's tap and finger-down gestures to its own onTapInput and
 * onFingerDownInput events, so outside code can subscribe here; AInitialize wires the relay at
 * startup.
 */
using UnityEngine;

public class FingerInputTrigger : FingerGestureListener {

    //tap
    public event System.Action<TapGesture> onTapInput;

    //finger down
    public event System.Action<FingerDownEvent> onFingerDownInput;

    public override void AInitialize() {
        base.AInitialize();
        EnableInputs();
    }

    #region ENABLE/DISABLE

    public void EnableInputs() {
        //tap
        this.onTap += delegate(TapGesture p_tapEvent) {
            if (onTapInput != null)
                onTapInput(p_tapEvent);
        };

        //finger down
        this.onFingerDown += delegate(FingerDownEvent p_fingerDownEvent) {
            if (onFingerDownInput != null)
                onFingerDownInput(p_fingerDownEvent);
        };
    }

    public void DisableInputs() {
        //tap
        ClearListenerTapEvent();

        //finger down
        ClearListenerFingerDownEvent();
    }

    /// <summary>
    /// Drops outside subscribers only; the relay handlers stay attached and their null checks make
    /// them do nothing.
    /// </summary>
    public void ClearEvents() {
        //tap
        onTapInput = null;

        //finger down
        onFingerDownInput = null;
    }

    #endregion

}
