/*
 * A drop-down filter that lets the user pick any subset of string options, each shown with an
 * optional count, and reports the choice through onSelect. Initialize spawns pooled item rows plus
 * a clear-all button and wires each row's select and release callbacks; these change
 * _listSelectedItems, recompute the selection state, refresh the label and raise onSelect. Open
 * and Close run one shared tween that slides the rows out or back and fades them, tracking
 * progress so a reversed tween starts where the last one stopped. Initialize must run before Open,
 * Close, Clear or SetInteractable, since they use the tween service, clear button and starting
 * text colour it sets up.
 */
using Beltato.Optimization.Render;
using Beltato.Static;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultipleSelectionDropBox : MonoBehaviour
{
    /// <summary>
    /// Receives the selected strings and a flag that is true only when an item is picked while
    /// nothing was selected; releases always pass false. With nothing selected the list holds every
    /// item's string, otherwise it is the live _listSelectedItems list itself.
    /// </summary>
    public Action<List<string>, bool> onSelect;
    /**
  * Triggered when the box option list starts to open. 
  */
    public event Action onStartOpenDropdown;
    /**
  * Triggered when the box option list is finished opening. 
  */
    public event Action onFinishOpenDropdown;
    /**
  * Triggered when the box option list starts to close.
  */
    public event Action onStartCloseDropdown;
    [SerializeField]
    private Text _selectedLabel;
    [SerializeField]
    private Text _typeLabel;
    [SerializeField]
    private List<string> _listSelectedItems;
    [SerializeField]
    private Outlines _outlineDown;
    [SerializeField]
    private Transform _parent;
    /// <summary>
    /// Pooled button spawned in Initialize; Open subscribes Clear to its onSelect and Close
    /// unsubscribes it.
    /// </summary>
    private MultipleSelectionDropBoxAllButton _clearFilterButton;
    private List<MultipleSelectionDropBoxItem> _listItems = new List<MultipleSelectionDropBoxItem>();
    /// <summary>
    /// Tween value last applied: 0 is fully closed and 1 fully open. Initialize resets it to 0.
    /// </summary>
    private float _currentOpeningProgress;
    /// <summary>
    /// Key of the running label typing animation, -1 before any has started; UpdateLabelText stops
    /// it before changing the text.
    /// </summary>
    private int _labelAnimationKey = -1;
    private bool _isOpen;
    private SelectionType _currentSelectionState;
    /// <summary>
    /// Captured only on the first Initialize, so SetInteractable always dims from the original
    /// colour and never from an already halved one.
    /// </summary>
    private Color? _startingTextColor;
    private Albeza.TweenService.ITweenService _openCloseTweenService;
    public bool isOpen { get { return _isOpen; } }
    private enum SelectionType
    {
        NONE,
        ONE,
        MULTIPLE,
        ALL
    }
    /// <summary>
    /// Item callbacks are cleared before each row goes back to the pool, so a reused row cannot
    /// call back into this dropbox.
    /// </summary>
    private void DespawnButtons()
    {
        for (int i = 0; i < _listItems.Count; i++)
        {
            _listItems[i].ClearEvents();
            PoolManager.Instance.Despawn(PoolManager.PoolType.DROPBOX_ITEM, _listItems[i].gameObject);
        }
        _clearFilterButton.onSelect = null;
        PoolManager.Instance.Despawn(PoolManager.PoolType.DROPBOX_SELECT_ALL_BUTTON, _clearFilterButton.gameObject);
    }
    /**
  * Initializes an instance of the dropbox, creating its buttons based on the dictionary passed. 
  */
    public void Initialize(string p_dropboxName, Dictionary<string, int> p_dictDropboxOptions)
    {
        // A new tween service is created on every Initialize.
        _openCloseTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        _typeLabel.text = p_dropboxName + ":";
        // On re-initialization the previous rows and clear button are returned to the pool before
        // the lists are replaced.
        if (_listItems.Count > 0)
        {
            DespawnButtons();
        }
        _listItems = new List<MultipleSelectionDropBoxItem>();
        _listSelectedItems = new List<string>();
        if (_startingTextColor == null)
        {
            _startingTextColor = _selectedLabel.color;
        }
        _clearFilterButton = PoolManager.Instance.Spawn(PoolManager.PoolType.DROPBOX_SELECT_ALL_BUTTON).GetComponent<MultipleSelectionDropBoxAllButton>();
        _clearFilterButton.transform.SetParent(_parent.parent);
        _clearFilterButton.transform.localScale = Vector3.one;
        // Each button starts one dropbox height below the parent; the open animation then sets its
        // final anchored position.
        _clearFilterButton.transform.position = new Vector3(_parent.position.x, _parent.position.y - GetComponent<RectTransform>().sizeDelta.y,
          _parent.position.z);
        // SetAsFirstSibling draws it behind its siblings under _parent.parent; each row does the
        // same in turn, so the last spawned row ends up drawn first.
        _clearFilterButton.transform.SetAsFirstSibling();
        int counter = 0;
        foreach (var item in p_dictDropboxOptions.Keys)
        {
            var obj = PoolManager.Instance.Spawn(PoolManager.PoolType.DROPBOX_ITEM);
            obj.transform.SetParent(_parent.parent);
            obj.transform.localScale = Vector3.one;
            obj.transform.position = new Vector3(_parent.position.x, _parent.position.y - GetComponent<RectTransform>().sizeDelta.y, _parent.position.z);
            obj.transform.SetAsFirstSibling();
            var button = obj.GetComponent<MultipleSelectionDropBoxItem>();
            EnableDropdownButtonInput(button, true);
            int number = -1;
            // A value of 7 shows "7" on the row; a negative value leaves the count label empty.
            p_dictDropboxOptions.TryGetValue(item, out number);
            // Only the last key gets true, which turns on the bottom outline of that row alone.
            button.SetItem(item, number, counter == p_dictDropboxOptions.Count - 1);
            _listItems.Add(button);
            counter++;
        }
        // Rows stay hidden until Open activates them.
        ActivateButtons(false);
        UpdateCurrentSelectionState();
        UpdateLabelText();
        _currentOpeningProgress = 0;
    }
    /// <summary>
    /// Replaces the clear button's onSelect with a handler that deselects each row; every
    /// Select(false) raises that row's onRelease, removing its string and reporting the new
    /// selection.
    /// </summary>
    private void SetupAllButton()
    {
        UpdateCurrentSelectionState();
        _clearFilterButton.onSelect = () =>
        {
            Debug.Log("TEst");
            for (int i = 0; i < _listItems.Count; i++)
            {
                _listItems[i].Select(false);
            }
            UpdateCurrentSelectionState();
            UpdateLabelText();
        };
    }
    /// <summary>
    /// Turning input off also clears every row's callbacks, so clicks then only toggle the
    /// checkmark and report nothing; turning it on assigns the callbacks again.
    /// </summary>
    private void EnableButtons(bool p_value)
    {
        _clearFilterButton.button.interactable = p_value;
        for (int i = 0; i < _listItems.Count; i++)
        {
            EnableDropdownButtonInput(_listItems[i], p_value);
        }
    }
    private void ActivateButtons(bool p_value)
    {
        _clearFilterButton.gameObject.SetActive(p_value);
        for (int i = 0; i < _listItems.Count; i++)
        {
            _listItems[i].gameObject.SetActive(p_value);
        }
    }
    /// <summary>
    /// Enabling assigns, rather than adds, both callbacks, so repeated calls leave a single handler
    /// on each row.
    /// </summary>
    private void EnableDropdownButtonInput(MultipleSelectionDropBoxItem p_button, bool p_isEnabled)
    {
        if (p_isEnabled)
        {
            p_button.onSelect = (string p_string) =>
            {
                // Read before the add: picking "A" with nothing selected gives true, then picking
                // "B" gives false.
                bool hasChangedInput = _currentSelectionState == SelectionType.NONE;
                _listSelectedItems.Add(p_string);
                UpdateCurrentSelectionState();
                UpdateLabelText();
                if (_currentSelectionState == SelectionType.NONE)
                {
                    List<string> listStrings = new List<string>();
                    for (int i = 0; i < _listItems.Count; i++)
                    {
                        listStrings.Add(_listItems[i].itemString);
                    }
                    onSelect?.Invoke(listStrings, hasChangedInput);
                }
                else
                {
                    onSelect?.Invoke(_listSelectedItems, hasChangedInput);
                }
            };
            p_button.onRelease = (string p_string) =>
            {
                // Remove drops the first matching string and does nothing if none is present.
                _listSelectedItems.Remove(p_string);
                UpdateCurrentSelectionState();
                UpdateLabelText();
                // When the last selection is released, every item's string is reported, meaning no
                // filter.
                if (_currentSelectionState == SelectionType.NONE)
                {
                    List<string> listStrings = new List<string>();
                    for (int i = 0; i < _listItems.Count; i++)
                    {
                        listStrings.Add(_listItems[i].itemString);
                    }
                    onSelect?.Invoke(listStrings, false);
                }
                else
                {
                    onSelect?.Invoke(_listSelectedItems, false);
                }
            };
        }
        else
        {
            p_button.ClearEvents();
        }
    }
    /// <summary>
    /// Cancelling first leaves the open tween as the only driver of positions. Rows are shown at
    /// once but take no input, and report nothing, until the animation finishes.
    /// </summary>
    public void Open()
    {
        _openCloseTweenService.CancelTween();
        onStartOpenDropdown?.Invoke();
        _isOpen = true;
        _clearFilterButton.onSelect += Clear;
        EnableButtons(false);
        ActivateButtons(true);
        StartDropdownOpenAnimation(() =>
        {
            EnableButtons(true);
            UpdateCurrentSelectionState();
            onFinishOpenDropdown?.Invoke();
        });
    }
    /// <summary>
    /// Tweens from the current progress to 1 over 0.5 with cubic-out easing. For value p the clear
    /// button sits clearHeight*p below the parent, and row i sits (parentHeight + i*rowHeight)*p
    /// below the clear button. Example: parent y 0, parent height 40, clear and row heights 30, p 1
    /// gives clear -30, row 0 -70 and row 1 -100.
    /// </summary>
    private void StartDropdownOpenAnimation(Action p_callbackFinish)
    {
        // Starting from stored progress means an open that interrupts a close at 0.4 continues
        // from 0.4 instead of jumping to 0.
        var baseAmount = _currentOpeningProgress;
        RectTransform __parentRectTransform = _parent.GetComponent<RectTransform>();
        RectTransform __clearFilterRectTransform = _clearFilterButton.GetComponent<RectTransform>();
        _openCloseTweenService.StartNewTween(baseAmount, 1f, 0.5f, EaseType.CUBIC_OUT, (float p_value) =>
        {
            var position = __parentRectTransform.anchoredPosition;
            position.y -= __clearFilterRectTransform.sizeDelta.y * p_value;
            __clearFilterRectTransform.anchoredPosition = position;
            var newPosition = new Vector2();
            // The selection state is read on every tween step; with nothing selected the clear
            // button fades in only to half opacity.
            if (_currentSelectionState == SelectionType.NONE)
            {
                _clearFilterButton.SetAlpha(p_value * 0.5f);
            }
            else
            {
                _clearFilterButton.SetAlpha(p_value * 0.95f);
            }
            for (int i = 0; i < _listItems.Count; i++)
            {
                newPosition = __parentRectTransform.anchoredPosition;
                newPosition.y = position.y + (-__parentRectTransform.sizeDelta.y - (i * _listItems[i].GetComponent<RectTransform>().sizeDelta.y)) * p_value;
                _listItems[i].transform.GetComponent<RectTransform>().anchoredPosition = newPosition;
                _listItems[i].SetAlpha(p_value * 0.95f);
            }
            _currentOpeningProgress = p_value;
        },
        p_callbackFinish);
    }
    /// <summary>
    /// Input is turned off and the label refreshed right away; the rows are deactivated only in the
    /// tween's finish callback.
    /// </summary>
    public void Close()
    {
        _openCloseTweenService.CancelTween();
        onStartCloseDropdown?.Invoke();
        _isOpen = false;
        EnableButtons(false);
        UpdateCurrentSelectionState();
        UpdateLabelText();
        StartDropdownCloseAnimation(() =>
        {
            ActivateButtons(false);
        });
        _clearFilterButton.onSelect -= Clear;
    }
    private void StartDropdownCloseAnimation(Action p_callbackFinish)
    {
        var baseAmount = _currentOpeningProgress;
        RectTransform __parentRectTransform = _parent.GetComponent<RectTransform>();
        RectTransform __clearFilterRectTransform = _clearFilterButton.GetComponent<RectTransform>();
        _openCloseTweenService.StartNewTween(baseAmount, 0f, 0.5f, EaseType.CUBIC_OUT, (float p_value) =>
        {
            var position = __parentRectTransform.anchoredPosition;
            position.y -= __clearFilterRectTransform.sizeDelta.y * p_value;
            __clearFilterRectTransform.anchoredPosition = position;
            var newPosition = new Vector2();
            // Closing uses 0.95 for the clear button whatever the selection state.
            _clearFilterButton.SetAlpha(p_value * 0.95f);
            for (int i = 0; i < _listItems.Count; i++)
            {
                newPosition = __parentRectTransform.anchoredPosition;
                newPosition.y = position.y + (-__parentRectTransform.sizeDelta.y - (i * _listItems[i].GetComponent<RectTransform>().sizeDelta.y)) * p_value;
                _listItems[i].transform.GetComponent<RectTransform>().anchoredPosition = newPosition;
                _listItems[i].SetAlpha(p_value * 0.95f);
            }
            _currentOpeningProgress = p_value;
        },
        p_callbackFinish);
    }
    /// <summary>
    /// Disabling also clears the selection. Color divided by a float divides all four channels, so
    /// alpha is restored afterwards: (0.8, 0.6, 0.4, 1) becomes (0.4, 0.3, 0.2, 1). Needs
    /// Initialize first, since reading Value on a null Color? throws.
    /// </summary>
    public void SetInteractable(bool p_interactable)
    {
        if (!p_interactable)
        {
            Clear();
        }
        GetComponent<Button>().interactable = p_interactable;
        float divisor = (p_interactable) ? 1f : 2f;
        var newColor = _startingTextColor.Value / divisor;
        newColor.a = _startingTextColor.Value.a;
        _typeLabel.color = newColor;
        _selectedLabel.color = newColor;
    }
    /**
  * Clears all selected items. 
  */
    public void Clear()
    {
        // The list is emptied first, so the onRelease each Select(false) raises finds nothing to
        // remove. When row callbacks are wired, onSelect then fires once per row with every item's
        // string and false.
        _listSelectedItems.Clear();
        UpdateCurrentSelectionState();
        for (int i = 0; i < _listItems.Count; i++)
        {
            _listItems[i].Select(false);
        }
        UpdateLabelText();
    }
    /**
  * Updates the dropbox label, based off what items are currently selected. 
  */
    public void UpdateLabelText()
    {
        _labelAnimationKey.StopTextTweenNodule();
        string newSelectionLabel = "";
        switch (_currentSelectionState)
        {
            case SelectionType.NONE:
            case SelectionType.ALL:
                newSelectionLabel = " All";
                break;
            case SelectionType.ONE:
                newSelectionLabel = " " + _listSelectedItems[0];
                break;
            case SelectionType.MULTIPLE:
                newSelectionLabel = " " + _listSelectedItems.Count.ToString() + " Selected";
                break;
        }
        // The typing animation restarts only when the text actually changes, and its key is kept
        // so the next call can stop it.
        if (_selectedLabel.text.Equals(newSelectionLabel) == false)
        {
            _selectedLabel.text = newSelectionLabel;
            _labelAnimationKey = _selectedLabel.TypeTextByTotalDuration(0, 0.2f);
        }
    }
    public void UpdateCurrentSelectionState()
    {
        // ALL is checked before ONE, so a dropbox with one row that is selected counts as ALL and
        // shows " All".
        if (_listSelectedItems.Count == 0)
        {
            _currentSelectionState = SelectionType.NONE;
        }
        else if (_listSelectedItems.Count == _listItems.Count)
        {
            _currentSelectionState = SelectionType.ALL;
        }
        else if (_listSelectedItems.Count == 1)
        {
            _currentSelectionState = SelectionType.ONE;
        }
        else
        {
            _currentSelectionState = SelectionType.MULTIPLE;
        }
        // The clear button is clickable whenever anything is selected.
        if (_currentSelectionState == SelectionType.NONE)
        {
            _clearFilterButton.Disable();
        }
        else
        {
            _clearFilterButton.Enable();
        }
    }
}
