/*
 * A clear-all button that switches between an enabled look, with full-opacity colours and clicks
 * routed to HandlerClick, and a half-opacity disabled look with no click listeners. A click raises
 * onSelect and then disables the button. SetAlpha fades every graphic for the dropbox's open and
 * close animations.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultipleSelectionDropBoxAllButton : MonoBehaviour
{
    public System.Action onSelect;
    [SerializeField]
    private Text _label;
    [SerializeField]
    private Button _button;
    [SerializeField]
    private Image _backgroundImage;
    [SerializeField]
    private Image _backgroundImageInternal;
    [SerializeField]
    private Image _markImage;
    [SerializeField]
    private Color _primaryColor;
    [SerializeField]
    private Color _secondaryColor;
    [SerializeField]
    private Outlines _outline;
    public Button button { get { return _button; } }
    /// <summary>
    /// Disabling after the callback keeps the button inert until the owner calls Enable again, as
    /// it does whenever the selection becomes non-empty.
    /// </summary>
    public void HandlerClick()
    {
        onSelect?.Invoke();
        Disable();
    }
    public void Enable()
    {
        // The serialized colour fields themselves are changed, so their alpha stays at 1 until
        // Disable sets it back to 0.5.
        _primaryColor.a = 1f;
        _secondaryColor.a = 1f;
        _label.color = _secondaryColor;
        _backgroundImage.color = _primaryColor;
        _button.interactable = true;
        _markImage.color = _secondaryColor;
        // Removing listeners before adding keeps repeated Enable calls from stacking HandlerClick,
        // so one click runs it once.
        _button.onClick.RemoveAllListeners();
        _button.onClick.AddListener(HandlerClick);
    }
    /// <summary>
    /// Keeps each graphic's RGB and replaces only the alpha, overriding the 1 or 0.5 set by Enable
    /// or Disable; outline sides that are null are skipped.
    /// </summary>
    public void SetAlpha(float p_alpha)
    {
        _backgroundImage.color = new Color(_backgroundImage.color.r, _backgroundImage.color.g, _backgroundImage.color.b, p_alpha);
        _backgroundImageInternal.color = new Color(_backgroundImageInternal.color.r, _backgroundImageInternal.color.g, _backgroundImageInternal.color.b, p_alpha);
        _markImage.color = new Color(_markImage.color.r, _markImage.color.g, _markImage.color.b, p_alpha);
        if (_outline.outlineRight != null)
        {
            _outline.outlineRight.color = new Color(_outline.outlineRight.color.r, _outline.outlineRight.color.g, _outline.outlineRight.color.b, p_alpha);
        }
        if (_outline.outlineLeft != null)
        {
            _outline.outlineLeft.color = new Color(_outline.outlineLeft.color.r, _outline.outlineLeft.color.g, _outline.outlineLeft.color.b, p_alpha);
        }
        if (_outline.outlineUp != null)
        {
            _outline.outlineUp.color = new Color(_outline.outlineUp.color.r, _outline.outlineUp.color.g, _outline.outlineUp.color.b, p_alpha);
        }
        if (_outline.outlineDown != null)
        {
            _outline.outlineDown.color = new Color(_outline.outlineDown.color.r, _outline.outlineDown.color.g, _outline.outlineDown.color.b, p_alpha);
        }
        _label.color = new Color(_label.color.r, _label.color.g, _label.color.b, p_alpha);
    }
    public void Disable()
    {
        _primaryColor.a = 0.5f;
        _secondaryColor.a = 0.5f;
        _label.color = _secondaryColor;
        _backgroundImage.color = _primaryColor;
        _markImage.color = _secondaryColor;
        _button.interactable = false;
        // With no listeners left, a click on the button does nothing even if interactable is later
        // set to true elsewhere.
        _button.onClick.RemoveAllListeners();
    }
}
