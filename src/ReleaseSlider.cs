/*
 * Extends the UI Slider to report its value to onPress and onRelease after the base pointer
 * handling, and only while the slider is interactable.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ReleaseSlider : Slider {

public Action<float> onRelease;
public Action<float> onPress;

public override void OnPointerUp(PointerEventData p_eventData)
{
    base.OnPointerUp(p_eventData);

    if(IsInteractable() == true)
    {
        if(onRelease != null)
        {
            onRelease(value);
        }
    }
}

public override void OnPointerDown(PointerEventData p_eventData)
{
    base.OnPointerDown(p_eventData);

    if(IsInteractable() == true)
    {
        if(onPress != null)
        {
            onPress(value);
        }
    }
}

}
