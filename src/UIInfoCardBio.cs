/*
 * Controls a bio text box and its Edit/Done button through three states. NONE hides the button and
 * detaches all bio handlers. EDIT shows "Edit", makes the button select the field and subscribes
 * to the bio's select, click and value events. DONE shows "Done" and subscribes to end edit.
 * Typing or selecting via click or button moves to DONE. End edit moves to EDIT or DONE according
 * to clickDone, then re-raises itself with isDone set to that flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIInfoCardBio : MonoBehaviour
{
    #region Inspector
    [SerializeField] private Bio _bio;
    [SerializeField] private Button _editButton;
    [SerializeField] private Text _editButtonText;
    #endregion

    #region Events
    public event EventHandler onSelect;
    public event EventHandler<OnEndEditClickEventArgs> onEndEdit;
    #endregion

    public enum PlayerBioState
    {
        NONE,
        EDIT,
        DONE
    }

    /// <summary>
    /// Starts as NONE (the enum default) until SetState is called.
    /// </summary>
    private PlayerBioState _currentState;

    private bool _isPlayer;

    public void Initialize(bool p_isPlayer)
    {
        _isPlayer = p_isPlayer;
        _bio.Initialize(_isPlayer);
        // With MultiLineNewline, Enter inserts a new line instead of ending the edit.
        _bio.SetLineType(InputField.LineType.MultiLineNewline);
    }

    /// <summary>
    /// Example: in NONE, Enable(true) still disables both the button and the field.
    /// </summary>
    public void Enable(bool p_isEnabled)
    {
        switch (_currentState)
        {
            case PlayerBioState.DONE:
            case PlayerBioState.EDIT:
                _editButton.interactable    = p_isEnabled;
                _bio.EnableInputField(p_isEnabled);
                break;
            default:
                _editButton.interactable    = false;
                _bio.EnableInputField(false);
                break;
        }
    }

    public void SetState(PlayerBioState p_playerBioState)
    {
        _currentState = p_playerBioState;

        switch (p_playerBioState)
        {
            case PlayerBioState.NONE:
                _editButton.gameObject.SetActive(false);
                StopListenBioEvents();
                break;

            case PlayerBioState.EDIT:
                _editButton.gameObject.SetActive(true);
                _editButtonText.text = "Edit";
                // Clears the earlier lambda, so repeated EDIT transitions don't stack button
                // listeners.
                _editButton.onClick.RemoveAllListeners();
                _editButton.onClick.AddListener(() => SelectInputField(null, null));
                // End edit is not subscribed here. It is added only on entering DONE.
                ListenBioEvents();
                break;

            case PlayerBioState.DONE:
                _editButton.gameObject.SetActive(true);
                _editButtonText.text = "Done";
                // DONE keeps the button listener set in EDIT, so pressing Done also calls
                // SelectInputField.
                _bio.onEndEdit -= Bio_OnEndEdit;
                _bio.onEndEdit += Bio_OnEndEdit;
                break;

            default:
                break;
        }
    }

    public void SetBioText(string p_string, bool p_isPlaceholder = false)
    {
        _bio.SetBioText(p_string, p_isPlaceholder);
    }

    public void SetAlpha(float p_alpha)
    {
        _bio.SetAlpha(p_alpha);
        _editButton.image.color = new Color(_editButton.image.color.r, _editButton.image.color.g, _editButton.image.color.b, p_alpha);
        _editButtonText.color = new Color(_editButtonText.color.r, _editButtonText.color.g, _editButtonText.color.b, p_alpha);
    }

    private void ListenBioEvents()
    {
        _bio.ListenEvents();

        _bio.onSelect -= Bio_OnSelect;
        _bio.onSelect += Bio_OnSelect;

        _bio.onClick -= SelectInputField;
        _bio.onClick += SelectInputField;

        _bio.onValueChange -= Bio_OnValueChange;
        _bio.onValueChange += Bio_OnValueChange;
    }

    private void StopListenBioEvents()
    {
        _bio.Clear();

        _bio.onSelect -= Bio_OnSelect;
        _bio.onClick -= SelectInputField;
        _bio.onValueChange -= Bio_OnValueChange;
        // Also removes the end-edit handler added in DONE.
        _bio.onEndEdit -= Bio_OnEndEdit;
    }

    private void Bio_OnEndEdit(object p_sender, Bio.InputFieldEndEditEventArgs p_args)
    {
        // clickDone true returns to EDIT. False stays in DONE.
        SetState(p_args.clickDone ? PlayerBioState.EDIT : PlayerBioState.DONE);
        onEndEdit?.Invoke(null, new OnEndEditClickEventArgs(p_args.clickDone, p_args.text));
    }

    private void Bio_OnValueChange(object p_sender, EventArgs p_args)
    {
        // Runs on every keystroke. The remove-then-add inside DONE keeps a single end-edit
        // subscription.
        SetState(PlayerBioState.DONE);
    }

    private void Bio_OnSelect(object p_sender, EventArgs p_args)
    {
        onSelect?.Invoke(p_sender, p_args);
    }

    private void SelectInputField(object p_sender, System.EventArgs p_args)
    {
        // DONE is set before selecting, so the end-edit handler is attached before editing starts.
        SetState(PlayerBioState.DONE);
        _bio.Select();
    }

    public class OnEndEditClickEventArgs : EventArgs
    {
        #region Fields
        public bool     isDone;
        public string   text;
        #endregion

        public OnEndEditClickEventArgs(bool p_isDone, string p_text)
        {
            isDone = p_isDone;
            text = p_text;
        }
    }
}
