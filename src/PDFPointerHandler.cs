/*
 * Turns pointer events on its object into three callbacks. A press reports its start position. A
 * drag reports the start and current positions while the pointer is over a raycast object. A
 * release reports a click only when no drag began during that press. Pointer up resets both flags
 * for the next gesture.
 */
using System;
using Beltato;
using UnityEngine;
using UnityEngine.EventSystems;

public class PDFPointerHandler : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IDragHandler, IBeginDragHandler
{

    public Action<Vector2>              onStartDrag;
    public Action<Vector2, Vector2>     onDrag;
    public Action<Vector2>              onClick;

    private bool _dragging;
    private bool _startedClick;
    private Vector2 _startingPos;

    public void OnDrag(PointerEventData eventData)
    {
        var upperPos = eventData.pointerCurrentRaycast.screenPosition;

        // Drag updates are skipped while the pointer is over no raycast target.
        if (eventData.pointerCurrentRaycast.gameObject != null)
        {
            onDrag?.Invoke(_startingPos, upperPos);
        }
    }

    public void ClearEvents()
    {
        // onStartDrag is left subscribed.
        onClick = null;
        onDrag = null;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _dragging = true;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Only the first press before a pointer up records a start position. A second press in the
        // meantime is ignored.
        if (!_startedClick)
        {
            _startingPos = eventData.pointerPressRaycast.screenPosition;
            onStartDrag?.Invoke(eventData.pointerPressRaycast.screenPosition);
            _startedClick = !_startedClick;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!_dragging)
        {
            onClick?.Invoke(eventData.position);
        }

        _dragging = false;
        _startedClick = false;
    }
}
