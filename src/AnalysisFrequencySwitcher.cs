/*
 * Runs a two-button daily/weekly toggle. AInitialize must run first: it gives both buttons the
 * same flat tint and attaches the click handlers. Every path that changes the selection goes
 * through ChangeAnalysisFrequencyType. It stores the type in _currentAnalysisFrequencyType, locks
 * that type's button and swaps the sprites and text colors. Only user clicks raise
 * onChangeAnalysisFrequencyType, and they raise it after the stored type and the visuals are
 * updated. Enable and Disable show or hide the whole GameObject, and the interactable setters let
 * callers lock or unlock the buttons around the current selection.
 */
using System;
using Beltato;
using UnityEngine;
using UnityEngine.UI;

public class AnalysisFrequencySwitcher : MonoBehaviour
{
    [Header("Buttons")]
    [SerializeField] private Button _dailyButton;
    [SerializeField] private Button _weeklyButton;
    
    [Header("Buttons Images")]
    [SerializeField] private Image _dailyButtonImage;
    [SerializeField] private Image _weeklyButtonImage;
    
    [Header("Buttons Text")]
    [SerializeField] private Text _dailyButtonText;
    [SerializeField] private Text _weeklyButtonText;
    
    [Header("Sprites")]
    [SerializeField] private Sprite _enabledSpriteLeft;
    [SerializeField] private Sprite _enabledSpriteRight;
    [SerializeField] private Sprite _disabledSpriteLeft;
    [SerializeField] private Sprite _disabledSpriteRight;
    
    [Header("Colors")]
    [SerializeField] private Color _lightBlue;
    [SerializeField] private Color _darkBlue;
    
    /// <summary>
    /// Changed only by ChangeAnalysisFrequencyType. It decides which button SetButtonsInteractable
    /// keeps locked.
    /// </summary>
    private AnalysisFrequencyType _currentAnalysisFrequencyType;

    /// <summary>
    /// Raised only from the two click handlers. Enable and direct ChangeAnalysisFrequencyType calls
    /// change the selection without raising it.
    /// </summary>
    public event Action<AnalysisFrequencyType> onChangeAnalysisFrequencyType;

    #region InitializeMethods
    
    /// <summary>
    /// Both steps use the serialized button references, so they must be assigned before this runs.
    /// </summary>
    public void AInitialize()
    {
        InitializeButtons();
        ListenButtonEvents();
    }

    private void InitializeButtons()
    {
        // Every state uses the same light blue, so the Button tint never shows the selection. The
        // selected look comes only from the sprites and text colors set in
        // SetButtonsSpriteByAnalysisFrequencyCurrentType.
        ColorBlock l_colorBlockButton = new ColorBlock {
            normalColor = _lightBlue,
            pressedColor = _lightBlue,
            disabledColor = _lightBlue,
            highlightedColor = _lightBlue,
            colorMultiplier = 1,
            fadeDuration = 0.1f
        };

        _dailyButton.colors = l_colorBlockButton;
        _weeklyButton.colors = l_colorBlockButton;
    }
    #endregion

    #region ButtonEvents
    private void ListenButtonEvents()
    {
        // Clearing the listeners first means calling AInitialize again leaves one handler per
        // button, not one per call.
        _dailyButton.onClick.RemoveAllListeners();
        _dailyButton.onClick.AddListener(HandleDailyButtonClick);
        
        _weeklyButton.onClick.RemoveAllListeners();
        _weeklyButton.onClick.AddListener(HandleWeeklyButtonClick);
    }

    private void HandleDailyButtonClick()
    {
        // The state and visuals are updated before the event fires, so a listener that calls
        // GetCurrentAnalysisFrequencyType already sees the new value.
        ChangeAnalysisFrequencyType(AnalysisFrequencyType.DAILY);
        onChangeAnalysisFrequencyType?.Invoke(AnalysisFrequencyType.DAILY);
    }
    
    private void HandleWeeklyButtonClick()
    {
        ChangeAnalysisFrequencyType(AnalysisFrequencyType.WEEKLY);
        onChangeAnalysisFrequencyType?.Invoke(AnalysisFrequencyType.WEEKLY);
    }
    #endregion
    
    #region Public Methods

    /// <summary>
    /// Activates the GameObject and then applies the starting type, which locks that button. No
    /// change event is raised.
    /// </summary>
    public void Enable(AnalysisFrequencyType p_startAnalysisFrequencyType)
    {
        ActivateAnalysisFrequencySwitcher(true);
        ChangeAnalysisFrequencyType(p_startAnalysisFrequencyType);
    }

    public void Disable()
    {
        ActivateAnalysisFrequencySwitcher(false);
    }

    /// <summary>
    /// The button of the current type always stays non-interactable, whatever p_value is. Only the
    /// other button follows p_value, for example with WEEKLY current, false locks both buttons and
    /// true unlocks only daily. For any other current type neither button changes.
    /// </summary>
    public void SetButtonsInteractable(bool p_value)
    {
        switch (_currentAnalysisFrequencyType)
        {
            case AnalysisFrequencyType.DAILY:
                _dailyButton.interactable = false;
                _weeklyButton.interactable = p_value;
                break;

            case AnalysisFrequencyType.WEEKLY:
                _dailyButton.interactable = p_value;
                _weeklyButton.interactable = false;
                break;
        }
    }

    /// <summary>
    /// MONTHLY, QUARTERLY and YEARLY throw ArgumentException. Any enum value not listed falls
    /// through and changes nothing.
    /// </summary>
    public void SetAnalysisFrequencyButtonInteractable(bool p_value, AnalysisFrequencyType p_analysysFrequencyButtonType)
    {
        switch(p_analysysFrequencyButtonType)
        {
            case AnalysisFrequencyType.DAILY:
                _dailyButton.interactable = p_value;
                break;
            case AnalysisFrequencyType.WEEKLY:
                _weeklyButton.interactable = p_value;
                break;
            case AnalysisFrequencyType.MONTHLY:
            case AnalysisFrequencyType.QUARTERLY:
            case AnalysisFrequencyType.YEARLY:
                throw new ArgumentException("Button " + p_analysysFrequencyButtonType + " not implemented");
        }
    }
    
    #endregion

    #region Switcher Methods

    private void ActivateAnalysisFrequencySwitcher(bool p_value)
    {
        gameObject.SetActive(p_value);
    }

    /// <summary>
    /// The field is stored before the interactable call. For MONTHLY, QUARTERLY or YEARLY that call
    /// throws, which leaves the new type stored but the sprites unchanged. The button of the
    /// previous type keeps whatever interactable state it had.
    /// </summary>
    public void ChangeAnalysisFrequencyType(AnalysisFrequencyType p_nextAnalysisFrequencyType)
    {
        _currentAnalysisFrequencyType = p_nextAnalysisFrequencyType;
        SetAnalysisFrequencyButtonInteractable(false, _currentAnalysisFrequencyType);
        SetButtonsSpriteByAnalysisFrequencyCurrentType(_currentAnalysisFrequencyType);
    }
    
    private void SetButtonsSpriteByAnalysisFrequencyCurrentType(AnalysisFrequencyType p_analysisFrequencyType)
    {
        // DAILY gets the left sprite enabled and dark blue daily text. Every other value gets the
        // weekly look.
        if (p_analysisFrequencyType == AnalysisFrequencyType.DAILY)
        {
            _dailyButtonImage.sprite = _enabledSpriteLeft;
            _weeklyButtonImage.sprite = _disabledSpriteRight;
            _dailyButtonText.color = _darkBlue;
            _weeklyButtonText.color = _lightBlue;
        }
        else
        {
            _dailyButtonImage.sprite = _disabledSpriteLeft;
            _weeklyButtonImage.sprite = _enabledSpriteRight;
            _dailyButtonText.color = _lightBlue;
            _weeklyButtonText.color = _darkBlue;
        }
    }
    
    #endregion

    #region getSets
    
    public AnalysisFrequencyType GetCurrentAnalysisFrequencyType()
    {
        return _currentAnalysisFrequencyType;
    }
    #endregion
}
