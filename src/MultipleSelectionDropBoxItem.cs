/*
 * One option row with a label, an optional count and a checkmark that a click toggles. Select sets
 * the state and checkmark, then raises onSelect or onRelease with the row's string. The owner
 * assigns or clears these callbacks, and SetAlpha fades the row's graphics during the owner's
 * animations.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MultipleSelectionDropBoxItem : MonoBehaviour
{
    [SerializeField]
    private Text _label;
    [SerializeField]
    private Text _labelNumber;
    /// <summary>
    /// Selection flag that HandlerClick flips; it is set only through Select.
    /// </summary>
    private bool _selected;
    [SerializeField]
    private Image _checkmarkImage;
    [SerializeField]
    private Outlines _outline;
    [SerializeField]
    private Image _background;
    public Action<string> onSelect;
    public Action<string> onRelease;

    private string _itemString;
    public string itemString { get { return _itemString; } }

    public void SetItem(string p_text, int p_number, bool p_isLast)
    {
        _itemString = p_text;
        _label.text = _itemString;
        // Zero is shown as "0"; any negative number leaves the count blank.
        if (p_number >= 0)
        {
            _labelNumber.text = p_number.ToString();
        }
        else
        {
            _labelNumber.text = "";
        }
        // Resets the row to unselected, so if callbacks are already assigned this raises onRelease
        // with the new string.
        Select(false);
        // The bottom outline is on only for the last row, closing off the list.
        _outline.outlineDown.enabled = p_isLast;
    }
    /// <summary>
    /// Keeps each graphic's RGB and replaces only its alpha; outline sides that are null are
    /// skipped.
    /// </summary>
    public void SetAlpha(float p_alpha)
    {
        _background.color = new Color(_background.color.r, _background.color.g, _background.color.b, p_alpha);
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
        _labelNumber.color = new Color(_labelNumber.color.r, _labelNumber.color.g, _labelNumber.color.b, p_alpha);
        _label.color = new Color(_label.color.r, _label.color.g, _label.color.b, p_alpha);
        _checkmarkImage.color = new Color(_checkmarkImage.color.r, _checkmarkImage.color.g, _checkmarkImage.color.b, p_alpha);
    }
    public void HandlerClick()
    {
        Select(!_selected);
    }
    /// <summary>
    /// There is no check for a change: Select(false) on a row that is already unselected still
    /// raises onRelease.
    /// </summary>
    public void Select(bool p_value)
    {
        _selected = p_value;
        _checkmarkImage.enabled = p_value;
        if (p_value)
        {
            onSelect?.Invoke(_itemString);
        }
        else
        {
            onRelease?.Invoke(_itemString);
        }
    }
    /// <summary>
    /// Called before a row returns to the pool or while input is off, so clicks then toggle only
    /// the checkmark.
    /// </summary>
    public void ClearEvents()
    {
        onSelect = null;
        onRelease = null;
    }
}
