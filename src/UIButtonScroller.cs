/*
 * Keeps the selected button visible in a vertical ScrollRect by shifting its content. Initialize
 * gathers the buttons, either from children or from a given array, and must run before
 * EnableScroll or DisableScroll. EnableScroll hooks each button's onSelect. Each selection then
 * moves the content just far enough to bring that button inside the visible area.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Albeza.Utilities;

[RequireComponent(typeof(ScrollRect))]
public class UIButtonScroller : MonoBehaviour, IUIButtonScroller
{
    private ScrollRect _scrollRectComponent;
    private ScrollRect _scrollRect
    {
        get
        {
            if(_scrollRectComponent == null)
            {
                _scrollRectComponent = GetComponent<ScrollRect>();
            }
            return _scrollRectComponent;
        }
    }

    private RectTransform _content
    {
        get
        {
            return _scrollRect.content;
        }
    }

    private IButtonSelectable[] _buttons;

    public void Initialize()
    {
        _buttons = GetComponentsInChildren<IButtonSelectable>();
    }

    public void Initialize(IButtonSelectable[] p_buttons)
    {
        _buttons = p_buttons;
    }

    public void EnableScroll()
    {
        for(int i = 0; i < _buttons.Length; i++)
        {
            // Removing the handler first keeps repeated EnableScroll calls from subscribing it
            // twice.
            _buttons[i].onSelect -= HandleOnButtonSelect;
            _buttons[i].onSelect += HandleOnButtonSelect;
        }
    }

    public void DisableScroll()
    {
        for(int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i].onSelect -= HandleOnButtonSelect;
        }
    }

    private void HandleOnButtonSelect(BaseEventData p_eventData)
    {
        RectTransform buttonRect = p_eventData.selectedObject.GetComponent<RectTransform>();
        if(_scrollRect.vertical)
        {
            UpdateVerticalScroll(buttonRect);
        }
    }

    /// <summary>
    /// Positions assume y grows upward from the content's top, so items sit at negative y and the
    /// content's anchored y is how far it is scrolled down. The ScrollRect's sizeDelta.y serves as
    /// the visible height.
    /// </summary>
    private void UpdateVerticalScroll(RectTransform p_buttonRect)
    {
        VerticalLayoutGroup verticalLayoutGroup = _content.GetComponent<VerticalLayoutGroup>();
        RectTransform scrollRectRectTransform = _scrollRect.GetComponent<RectTransform>();

        //bottom of button
        float buttonLocalPos = p_buttonRect.anchoredPosition.y - p_buttonRect.sizeDelta.y;
        //Add extra space from vertical group
        if (verticalLayoutGroup != null)
        {
            buttonLocalPos -= verticalLayoutGroup.spacing;
        }

        //bottom of scrollview
        float scrollBottom = -_content.anchoredPosition.y - scrollRectRectTransform.sizeDelta.y;

        // Example: content y 0, view height 300, and a button at y -280 with height 40 and spacing
        // 10 give a bottom of -330 against -300, so content y rises to 30.
        if(buttonLocalPos < scrollBottom)
        {
            float bottomDif = buttonLocalPos - scrollBottom;
            _content.anchoredPosition = new Vector2(_content.anchoredPosition.x, _content.anchoredPosition.y + (-bottomDif));
        }
        else
        {
            //top of button
            float buttonTop = p_buttonRect.anchoredPosition.y;
            if (verticalLayoutGroup != null)
            {
                buttonTop += verticalLayoutGroup.spacing;
            }
            //top of scrollview
            float scrollTop = -_content.anchoredPosition.y;

            // Example: content y 100 and a button at y -60 with spacing 10 give a top of -50
            // against -100, so content y drops to 50.
            if (buttonTop > scrollTop)
            {
                float topDif = buttonTop - scrollTop;
                _content.anchoredPosition = new Vector2(_content.anchoredPosition.x, _content.anchoredPosition.y + (-topDif));
            }
        }
    }
}
