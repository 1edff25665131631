/*
 * Drives a vertical slider that picks a whole-number period between 2 and 60. Dragging the handle,
 * or clicking or dragging the fill image, moves the handle to the pointer's height. That height is
 * clamped to ±_boundPosition in local space and turned into a fill fraction, and from there into
 * the period. Awake registers the static instance and starts the slider at 10. SetRangeValue runs
 * the same mapping in reverse, from period to fill and handle position.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PeriodRangeSelector : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so when more than one selector exists the last one to wake is the one exposed.
    /// </summary>
    private static PeriodRangeSelector _instance;
    public static PeriodRangeSelector instance => _instance;
    
    [SerializeField] private EventTrigger _handlerTrigger;
    [SerializeField] private EventTrigger _fillImageTrigger;
    [SerializeField] private Text _currentRangeText;
    /// <summary>
    /// Half the handle's travel in local units. The handle's y runs from −290 to 290.
    /// </summary>
    private float _boundPosition = 290;
    
    private int _periodRange = 10;
    public int periodRange => _periodRange;

    void Awake()
    {
        _instance = this;
        _instance.InitializeEvents();
        _instance.SetRangeValue(10);
    }

    private void InitializeEvents()
    {
        // The triggers are cleared first so only the entries built here respond.
        _handlerTrigger.triggers.Clear();
        _fillImageTrigger.triggers.Clear();
        EventTrigger.Entry l_DragEvent = new EventTrigger.Entry();
        l_DragEvent.eventID = EventTriggerType.Drag;
        l_DragEvent.callback.AddListener((eventData) => { HandleDrag(eventData); });

        EventTrigger.Entry l_PointerDownEvent = new EventTrigger.Entry();
        // A click on the fill jumps the handle to the pointer, using the same handler as a drag.
        l_PointerDownEvent.eventID = EventTriggerType.PointerClick;
        l_PointerDownEvent.callback.AddListener((eventData) => { HandleDrag(eventData); });

        _handlerTrigger.triggers.Add(l_DragEvent);

        _fillImageTrigger.triggers.Add(l_PointerDownEvent);
        _fillImageTrigger.triggers.Add(l_DragEvent);
    }

    private void HandleDrag(BaseEventData p_eventData)
    {
        PointerEventData l_pointerData = (PointerEventData)p_eventData;
        SetHandlerPosition(l_pointerData.position.y);
    }

    private void SetHandlerPosition(float p_yPosition)
    {
        RectTransform l_handlerRectTransform = _handlerTrigger.GetComponent<RectTransform>();
        Vector2 l_HandlerPosition = l_handlerRectTransform.anchoredPosition;

        Vector3 l_touchPosition = Vector3.zero;
        l_touchPosition.y = p_yPosition;
        // The pointer's y is converted into this transform's local space with x and z at zero,
        // then clamped to the bounds.
        l_HandlerPosition.y = Mathf.Clamp(transform.InverseTransformPoint(l_touchPosition).y, -_boundPosition, _boundPosition);
        
        l_handlerRectTransform.anchoredPosition = l_HandlerPosition;
        
        Image l_fillImage = _fillImageTrigger.GetComponent<Image>();
        
        // Maps y in [−290, 290] to a fill in [0, 1]. For example y = 0 gives 290 / 580 = 0.5.
        l_fillImage.fillAmount = (l_HandlerPosition.y + _boundPosition) / (_boundPosition * 2);
        
        // Fill 0..1 becomes 2..60. The fill of 0.5 above gives round(29) + 2 = 31.
        _periodRange = Mathf.RoundToInt(l_fillImage.fillAmount * 58) + 2;
        
        _currentRangeText.text = "Current\n" + _periodRange;
    }

    private void SetRangeValue(int p_value)
    {
        _periodRange = p_value;
        
        Image l_fillImage = _fillImageTrigger.GetComponent<Image>();
        // Reverse mapping, with no clamping of p_value. 10 gives 8 / 58 ≈ 0.138.
        l_fillImage.fillAmount = (_periodRange - 2) / 58f;
        
        RectTransform l_handlerRectTransform = _handlerTrigger.GetComponent<RectTransform>();
        Vector2 l_HandlerPosition = l_handlerRectTransform.anchoredPosition;
        
        // The fill of ≈0.138 places the handle at 580 × 0.138 − 290 ≈ −210.
        l_HandlerPosition.y = ( (_boundPosition * 2) * (l_fillImage.fillAmount) ) - _boundPosition;
        l_handlerRectTransform.anchoredPosition = l_HandlerPosition;
        _currentRangeText.text = "Current\n" + _periodRange;
    }
}
