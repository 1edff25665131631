/*
 * Wraps a UI InputField that shows a user bio, tinting its text by whether it is empty or a
 * placeholder, and re-raises the field's edit, selection and click callbacks as C# events.
 * SetBioText sets the text and records it as the last known value. After ListenEvents hooks the
 * field, ending an edit compares the field against that value and reports whether it changed.
 * Clear unhooks the field again.
 */
using System;
using Beltato;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Bio : MonoBehaviour, ISelectHandler, IPointerClickHandler {
    
    [SerializeField] private InputField _userBioInputField;
    [SerializeField] private Text _placeholder;
    /// <summary>
    /// Every event here is raised with a null sender, and the click, value and select events also
    /// pass null arguments.
    /// </summary>
    public event System.EventHandler onClick;
    public event System.EventHandler<InputFieldEndEditEventArgs> onEndEdit;
    public event System.EventHandler onValueChange;
    public event System.EventHandler onSelect;
    string _userBioText;
    /// <summary>
    /// With p_isPlayer false the placeholder is hidden and the field is disabled; with true both
    /// are shown and enabled.
    /// </summary>
    public void Initialize(bool p_isPlayer) {
        _placeholder.gameObject.SetActive(p_isPlayer);
        EnableInputField(p_isPlayer);
    }
    
    public void ListenEvents() {
        // Removing before adding keeps a single subscription even when ListenEvents runs more than
        // once.
        _userBioInputField.onValueChanged.RemoveListener(InfoBioInputField_OnValueChange);
        _userBioInputField.onValueChanged.AddListener(InfoBioInputField_OnValueChange);

       _userBioInputField.onEndEdit.RemoveListener(InfoBioInputField_OnEndEdit);
       _userBioInputField.onEndEdit.AddListener(InfoBioInputField_OnEndEdit);
    }

    public void Clear() {
        _userBioInputField.onValueChanged.RemoveListener(InfoBioInputField_OnValueChange);
        _userBioInputField.onEndEdit.RemoveListener(InfoBioInputField_OnEndEdit);
    }

    public void SetAlpha(float p_alpha) {
        _userBioInputField.textComponent.color = new Color(_userBioInputField.textComponent.color.r,
                                                     _userBioInputField.textComponent.color.g,
                                                     _userBioInputField.textComponent.color.b,
                                                     p_alpha);
    }

    public void Select() {
        // When the EventSystem object is not the field's object, selection is requested straight
        // away; otherwise it is skipped while the EventSystem is already in the middle of a
        // selection.
        if (EventSystem.current.gameObject != _userBioInputField.gameObject) {
            _userBioInputField.GetComponent<Selectable>().Select();
        }
        else {
            if (!EventSystem.current.alreadySelecting) {
                _userBioInputField.GetComponent<Selectable>().Select();
            }
        }
    }

    public void SetLineType(InputField.LineType p_lineType) {
        _userBioInputField.lineType = p_lineType;
    }

    public void EnableInputField(bool p_enable) {
        _userBioInputField.enabled = p_enable;
    }

    public void SetBioText(string p_string, bool p_isPlaceholder = false) {
        // Storing into _userBioText as well makes this the baseline that the end-edit handler
        // compares against.
        _userBioInputField.text = _userBioText = p_string;
        _userBioInputField.textComponent.color = p_isPlaceholder ? LeaderboardsColors.InfoCard.colorDisabledText : LeaderboardsColors.InfoCard.colorText;
    }

    public string GetText() {
        return _userBioInputField.text;
    }
        
    void InfoBioInputField_OnEndEdit(string p_text) {
        bool hasTextChanged = false;

        // Example: with baseline "hi" and field "hello", the event carries true and "hello" and
        // the baseline moves; an unchanged field gives false with the baseline text.
        if (_userBioText != _userBioInputField.text) {
            hasTextChanged = true;
            if (hasTextChanged) {
                _userBioText = _userBioInputField.text;
            }
        }

        onEndEdit?.Invoke(null, new InputFieldEndEditEventArgs(hasTextChanged, _userBioText));
    }

    public class InputFieldEndEditEventArgs : EventArgs {
        /// <summary>
        /// Carries whether the bio text changed during the edit.
        /// </summary>
        public bool clickDone;
        public string text;

        public InputFieldEndEditEventArgs(bool p_clickDone, string p_text) {
            clickDone = p_clickDone;
            text = p_text;
        }
    }

    void InfoBioInputField_OnValueChange(string p_text) {
        // Empty text gets the disabled colour, the same colour SetBioText uses for a placeholder.
        if (string.IsNullOrEmpty(_userBioInputField.text)) {
            _userBioInputField.textComponent.color = LeaderboardsColors.InfoCard.colorDisabledText;
        }
        else {
            _userBioInputField.textComponent.color = LeaderboardsColors.InfoCard.colorText;
        }
        
        onValueChange?.Invoke(null, null);
    }

    public void OnSelect(BaseEventData p_eventData) {
        onSelect?.Invoke(null, null);
    }

    public void OnPointerClick(PointerEventData p_data) {
        onClick?.Invoke(null, null);
    }
}
