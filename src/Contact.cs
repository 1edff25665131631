/*
 * Wraps one Unity InputField that holds a contact string and re-raises its activity as C# events,
 * each sent with a null sender. ListenEvents attaches handlers to the field's value-change and
 * end-edit events, and Clear detaches them. A value change recolors the text, dimmed when empty.
 * An end edit compares the field against _userContact, the last stored value, and reports whether
 * it differed. Select and click events that the EventSystem delivers to this component are
 * forwarded as onSelect and onClick.
 */
using System;
using Beltato;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Contact : MonoBehaviour, ISelectHandler, IPointerClickHandler
{
    /// <summary>
    /// Assigned in the Inspector. Every method dereferences it without a null check.
    /// </summary>
    [SerializeField] private InputField _userContactInputField;

    /// <summary>
    /// Last committed text, set by SetUserContactText or by an end edit that changed the text. It
    /// is the baseline that UserContactInputField_OnEndEdit compares against.
    /// </summary>
    private string _userContact;
    
    #region Events
    public event EventHandler                                       onClick;
    public event EventHandler<InputFieldEndEditEventArgs>           onEndEdit;
    public event EventHandler                                       onValueChange;
    public event EventHandler                                       onSelect;
    #endregion

    private bool _isPlayer;

    #region Core
    public void ListenEvents()
    {
        // Removing before adding leaves exactly one registration per handler, even when
        // ListenEvents is called again.
        _userContactInputField.onValueChanged.RemoveListener(UserContactInputField_HandleOnValueChange);
        _userContactInputField.onValueChanged.AddListener(UserContactInputField_HandleOnValueChange);
        
        _userContactInputField.onEndEdit.RemoveListener(UserContactInputField_OnEndEdit);
        _userContactInputField.onEndEdit.AddListener(UserContactInputField_OnEndEdit);
    }

    /// <summary>
    /// Detaches only the InputField listeners. Subscribers to this class's own events stay
    /// attached.
    /// </summary>
    public void Clear()
    {
        _userContactInputField.onValueChanged.RemoveListener(UserContactInputField_HandleOnValueChange);
        _userContactInputField.onEndEdit.RemoveListener(UserContactInputField_OnEndEdit);
    }

    #endregion

    private void UserContactInputField_HandleOnValueChange(string p_text)
    {
        // The color depends only on whether the text is empty. For example, deleting the last
        // character switches the text to the disabled color.
        if (string.IsNullOrEmpty(_userContactInputField.text))
        {
            _userContactInputField.textComponent.color = LeaderboardsColors.InfoCard.colorDisabledText;
        }
        else
        {
            _userContactInputField.textComponent.color = LeaderboardsColors.InfoCard.colorText;
        }
        
        onValueChange?.Invoke(null, null);
    }

    /// <summary>
    /// Example: with _userContact set to "a@b", editing to "c@d" stores "c@d" and reports true.
    /// Ending an edit with no change reports false and the unchanged stored value.
    /// </summary>
    private void UserContactInputField_OnEndEdit(string p_text)
    {
        var _clickDone = false;
            
        if (_userContact != _userContactInputField.text)
        {
            _clickDone = true;

            if (_clickDone)
            {
                _userContact = _userContactInputField.text;
            }
        }
            
        onEndEdit?.Invoke(null, new InputFieldEndEditEventArgs(_clickDone, _userContact));
    }
    public void Select()
    {
        if (EventSystem.current.gameObject != _userContactInputField.gameObject)
        {
            _userContactInputField.GetComponent<Selectable>().Select();
        }
        else
        {
            // Select is skipped while the EventSystem is already in the middle of a selection.
            if (!EventSystem.current.alreadySelecting)
            {
                _userContactInputField.GetComponent<Selectable>().Select();
            }
        }
    }
    
    public void SetUserContactText(string p_string, bool p_isPlaceholder = false)
    {
        // The chained assignment also updates the stored baseline, so an end edit without typing
        // reports no change. Setting text can fire onValueChanged, whose recoloring the next line
        // then overrides.
        _userContactInputField.text = _userContact = p_string;
        // Placeholder text is not empty, so the value-change handler would give it the normal
        // color. This line forces the dimmed color instead.
        _userContactInputField.textComponent.color = p_isPlaceholder ? LeaderboardsColors.InfoCard.colorDisabledText : LeaderboardsColors.InfoCard.colorText;
    }

    public void SetActive(bool p_active)
    {
        _userContactInputField.gameObject.SetActive(p_active);
    }

    public void SetInteractable(bool p_enable)
    {
        // Clears the selection before disabling, so a non-interactable field is not left as the
        // current selection.
        if (EventSystem.current.currentSelectedGameObject == _userContactInputField.gameObject)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        _userContactInputField.interactable = p_enable;
    }

    public void SetAlpha(float p_alpha)
    {
        // Keeps RGB and replaces only alpha. Any later recolor assigns a whole color and replaces
        // this alpha.
        _userContactInputField.textComponent.color = new Color(_userContactInputField.textComponent.color.r, _userContactInputField.textComponent.color.g, _userContactInputField.textComponent.color.b, p_alpha);
    }

    public void SetPlayer(bool p_isPlayer)
    {
        _isPlayer = p_isPlayer;
    }

    public string GetText()
    {
        return _userContactInputField.text;
    }

    public void OnSelect(BaseEventData p_eventData)
    {
        onSelect?.Invoke(null, null);
    }

    public void OnPointerClick(PointerEventData p_data)
    {
        onClick?.Invoke(null, null);
    }

    /// <summary>
    /// clickDone is true when the text differed from the stored value. text is the stored value
    /// after the update.
    /// </summary>
    public class InputFieldEndEditEventArgs : EventArgs
    {
        #region Fields
        public bool     clickDone;
        public string   text;
        #endregion

        public InputFieldEndEditEventArgs(bool p_clickDone, string p_text)
        {
            clickDone   = p_clickDone;
            text        = p_text;
        }
    }
}
