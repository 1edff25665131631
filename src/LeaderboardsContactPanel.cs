/*
 * Shows a contact email on a leaderboard info card in one of two modes. For the player it uses an
 * editable Contact field with a border. For any other user it uses a read-only Text. Initialize
 * picks the mode, positions and colors the mail icon, fills in either the email or a placeholder,
 * and subscribes to the Contact's events. The panel re-raises the Contact's select and end-edit
 * events to its own subscribers, and a click on the Contact selects its input field.
 */
using Beltato;
using System;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsContactPanel : MonoBehaviour
{
    #region Inspector
    [SerializeField] private Image _mailIcon;
    
    [Header("Other User")]
    [SerializeField] private Text _otherUserContactText;

    [Header("Current User")]
    [SerializeField] private Image _border;
    [SerializeField] private Contact _contact;
    #endregion

    public event EventHandler onSelect;
    /// <summary>
    /// Raised with a null sender. isDone carries the Contact's clickDone.
    /// </summary>
    public event EventHandler<OnEndEditClickEventArgs> onEndEdit;

    private bool _isPlayer;

    /// <summary>
    /// Can be called repeatedly, because the event wiring removes each handler before adding it.
    /// Example: a player with an empty email gets the dimmed placeholder. Another user with "x@y"
    /// gets that text, with the icon in the normal color.
    /// </summary>
    public void Initialize(string p_userEmail, bool p_isPlayer)
    {
        _isPlayer = p_isPlayer;
        
        // Shows exactly one group: the Contact and border for the player, or the Text otherwise.
        SetActive(_isPlayer);
        
        _contact.SetPlayer(_isPlayer);
        
        ListenUserContactEvents();

        if (p_isPlayer)
        {
            // The icon is offset for the player layout and set to the origin for other users.
            _mailIcon.transform.localPosition = new Vector3(10f, 14f, 0f);
            _mailIcon.color = LeaderboardsColors.InfoCard.colorText;

            if (string.IsNullOrEmpty(p_userEmail))
            {
                // The placeholder also becomes the Contact's stored value. Ending an edit without
                // typing therefore reports no change.
                _contact.SetUserContactText("Share your email (optional)", true);
            }
            else
            {
                _contact.SetUserContactText(p_userEmail);
            }
        }
        else
        {
            _mailIcon.transform.localPosition = Vector3.zero;
            
            if (string.IsNullOrEmpty(p_userEmail))
            {
                _otherUserContactText.text = "Contact";
                // The chained assignment gives the icon and the text the same color.
                _mailIcon.color = _otherUserContactText.color = LeaderboardsColors.InfoCard.colorDisabledText;
            }
            else
            {
                _otherUserContactText.text = p_userEmail;
                _mailIcon.color = _otherUserContactText.color = LeaderboardsColors.InfoCard.colorText;
            }
        }
    }

    private void ListenUserContactEvents()
    {
        // The Contact's own field listeners are attached first, so its events fire from the
        // InputField.
        _contact.ListenEvents();

        _contact.onSelect -= UserContact_OnSelect;
        _contact.onSelect += UserContact_OnSelect;

        _contact.onClick -= SelectInputField;
        _contact.onClick += SelectInputField;

        _contact.onEndEdit -= Contact_OnEndEdit;
        _contact.onEndEdit += Contact_OnEndEdit;

        _contact.onValueChange -= Contact_OnValueChange;
        _contact.onValueChange += Contact_OnValueChange;
    }

    private void UserContact_OnSelect(object p_sender, EventArgs p_args)
    {
        onSelect?.Invoke(p_sender, p_args);
    }

    private void Contact_OnEndEdit(object p_sender, Contact.InputFieldEndEditEventArgs p_args)
    {
        // Drops the original sender and maps clickDone to isDone.
        onEndEdit?.Invoke(null, new OnEndEditClickEventArgs(p_args.clickDone, p_args.text));
    }

    /// <summary>
    /// Subscribed in ListenUserContactEvents but has an empty body, so value changes are not
    /// re-raised.
    /// </summary>
    private void Contact_OnValueChange(object p_sender, EventArgs p_args) { }

    public void SetText(string p_text, bool p_isPlaceholder = false)
    {
        _contact.SetUserContactText(p_text, p_isPlaceholder);
    }
    
    /// <summary>
    /// Applies alpha to the elements of both modes, including hidden ones. The color assignments in
    /// Initialize later replace the alpha on the icon and text.
    /// </summary>
    public void SetAlpha(float p_alpha)
    {
        _mailIcon.color = new Color(_mailIcon.color.r, _mailIcon.color.g, _mailIcon.color.b, p_alpha);
        _border.color = new Color(_border.color.r, _border.color.g, _border.color.b, p_alpha);

        _otherUserContactText.color = new Color(_otherUserContactText.color.r, _otherUserContactText.color.g, _otherUserContactText.color.b, p_alpha);

        _contact.SetAlpha(p_alpha);
    }
    
    #region Core
    /// <summary>
    /// The parameter is the player mode. Other-user fields get its negation, so the two groups are
    /// never both shown.
    /// </summary>
    private void SetActive(bool p_isPlayer)
    {
        SetOtherUserFieldsActive(!p_isPlayer);
        SetCurrentUserFieldsActive(p_isPlayer);
    }
    
    private void SetOtherUserFieldsActive(bool p_active)
    {
        _otherUserContactText.gameObject.SetActive(p_active);
    }

    private void SetCurrentUserFieldsActive(bool p_active)
    {
        _contact.SetActive(p_active);
        _border.gameObject.SetActive(p_active);
    }

    /// <summary>
    /// Has the EventHandler signature so it can subscribe directly to the Contact's onClick.
    /// </summary>
    private void SelectInputField(object p_sender, System.EventArgs p_args)
    {
        _contact.Select();
    }
    #endregion

    public class OnEndEditClickEventArgs : EventArgs
    {
        #region Fields
        public bool isDone;
        public string text;
        #endregion

        public OnEndEditClickEventArgs(bool p_isDone, string p_text)
        {
            isDone = p_isDone;
            text = p_text;
        }
    }
}
