/*
 * Relays Unity EventSystem pointer exit, up and down callbacks and select and deselect callbacks
 * as parameterless C# events, discarding the event data. Subscribers attach to the public events,
 * and ClearEvents detaches only the pointer subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class IPointerEventListener : MonoBehaviour, IPointerExitHandler, IPointerUpHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
{
    public event Action onPointerDown;
    public event Action onPointerExit;
    public event Action onPointerUp;
    public event Action onSelect;
    public event Action onDeselect;

    void IPointerExitHandler.OnPointerExit(PointerEventData p_eventData)
    {
        onPointerExit?.Invoke();
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData p_eventData)
    {
        onPointerUp?.Invoke();
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData p_eventData)
    {
        onPointerDown?.Invoke();
    }

    void ISelectHandler.OnSelect(BaseEventData eventData)
    {
        onSelect?.Invoke();
    }

    void IDeselectHandler.OnDeselect(BaseEventData eventData)
    {
        onDeselect?.Invoke();
    }

    /// <summary>
    /// Nulls only the three pointer events, so any onSelect and onDeselect subscribers stay
    /// attached after this call.
    /// </summary>
    public void ClearEvents()
    {
        onPointerUp = null;
        onPointerExit = null;
        onPointerDown = null;
    }
}
