/*
 * Replaces a finished request's event args with a fabricated failure when simulation is switched
 * on. The panel is a lazily created singleton prefab that is kept across scene loads, and
 * Initialize wires its buttons, shows it and applies an error preset read through
 * EditorDataManager. The error buttons pick one RequestErrorType, the activate button toggles
 * simulation, and three toggles pick which request process types are affected. Callers pass their
 * args by ref to TryModifyRequestEventArgsResponse, which rebuilds them with ModifyFinishEventArgs
 * only when simulation is on, an error is selected and the matching toggle is set.
 */
using Beltato.Backend.Request;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using Beltato.Backend.Connector;
using Beltato.Optimization.Render;
using Albeza;
using Albeza.TweenService;

public class ConnectionTestInterface : MonoBehaviour {

	#region SINGLETON
	private static ConnectionTestInterface _instance;
	public static ConnectionTestInterface Instance {
		get {
			// The first access instantiates the prefab from Resources, keeps it alive across scene
			// loads and deactivates it, so it stays hidden until Initialize calls Show.
			if (_instance == null)
            {
				GameObject go = (GameObject) Instantiate (Resources.Load("HUD/ConnectionTestInterface"));
				DontDestroyOnLoad(go);
				_instance = go.GetComponent<ConnectionTestInterface> ();
				_instance.gameObject.SetActive (false);
				}
			return _instance;
			}
		}
	#endregion
	
	/// <summary>
	/// Initialize converts a value of this enum to RequestErrorType by matching its member name as
	/// text.
	/// </summary>
	public enum ConnectionErrorType
	{
		NONE,
		CONNECTION_TIMED_OUT,	
		TIMED_OUT,
		CONNECTION_REFUSED,
		ERROR,
		INTERNAL_SERVER_ERROR
	}
	#region Variables
	private ITweenService _movementTweenService;
	/// <summary>
	/// True while the panel sits at its hidden position; every click of the show/hide button flips
	/// it.
	/// </summary>
	private bool _isHidden = true;
	/// <summary>
	/// NONE means nothing is simulated, even while activated.
	/// </summary>
	private RequestErrorType _currentSelectedButton;
	/// <summary>
	/// Deactivating keeps the selected error, so activating again resumes the same simulation.
	/// </summary>
	private bool _isActivated;

	[Header("Labels")]
	[SerializeField] private Text	_activateButtonText;
	[SerializeField] private Text	_currentStateText;	

	[Header("BackgroundImage")]
	[SerializeField] private Image	_parentImageBackground;

	[Header("Error Buttons")]
	[SerializeField] private Button	_showHideButton;
	[SerializeField] private Button _activateButton;

	[SerializeField] private Button _connectionTimedOutButton;
	[SerializeField] private Button _connectionRefusedButton;
	[SerializeField] private Button _timedOutButton;
	[SerializeField] private Button _errorButton;
	[SerializeField] private Button _internalServerErrorButton;

	[Header("UserRequestType Toggle")] 
	[SerializeField] private Toggle _userRequestToggle;
	[SerializeField] private Toggle _requiredRequestToggle;
	[SerializeField] private Toggle _parallelRequestToggle;
	
	[Header("Buttons Color Patterns")]
	[SerializeField] private Color _greenButtonColor;
	[SerializeField] private Color _whiteButtonColor;
	[SerializeField] private Color _redButtonColor;

	public RequestErrorType CurrentSelectedButton {
		get { return _currentSelectedButton; }
	}

	public bool IsActivated {
		get { return _isActivated; }
	}
	#endregion

	
	#region Methods

	public void Initialize()
	{
		// This runs before the early return, so calling Initialize again on an active panel still
		// replaces the tween service but leaves all other state as it was.
		_movementTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
		
		// An active panel is taken as already initialized.
		if (this.gameObject.activeSelf)
		{
			return;
		}

        _isHidden = true;
        _isActivated = false;
        _currentSelectedButton = RequestErrorType.NONE;

        // Each listener list is cleared before adding, so repeated initialization does not stack
        // click handlers.
        ListenButtonEvents();

        EnableInputs(true);
        
        Show();

        // If the name does not parse, selectedError holds the enum's default value. All three
        // toggles are switched on, so the preset applies to every request type.
        EditorDataManager.GetField<ConnectionErrorType>("simulateConnectionError", 
	        p_value =>
	        {	System.Enum.TryParse(p_value.ToString(), out RequestErrorType selectedError);
		        
		        _userRequestToggle.isOn = true;
		        _parallelRequestToggle.isOn = true;
		        _requiredRequestToggle.isOn = true;
		        
		        ChangeSelectedError(selectedError);

		        // OnActivateButtonClick toggles the flag, so it is called only when off; an
		        // unconditional call would switch a running simulation off.
		        if (!_isActivated)
		        {
			        OnActivateButtonClick();
		        }
	        });
    }

    public void Show()
    {
        SetActive(true);
    }

    public void Hide()
    {
        SetActive(false);
    }

     // Mock OnRequestFinishEventArgs simulating connection error
    public void TryModifyRequestEventArgsResponse(RequestProcessType p_requestProcessType, ref OnRequestFinishEventArgs p_eventArgs)
    {
	    if (IsActivated && _currentSelectedButton != RequestErrorType.NONE)
	    {
		    // Process types not listed here pass through unchanged.
		    switch (p_requestProcessType)
		    {
			    case RequestProcessType.USER_GET:
			    case RequestProcessType.USER_SAVE:
				    if (_userRequestToggle.isOn)
				    {
					    p_eventArgs = ModifyFinishEventArgs(p_eventArgs.OriginalRequest);
				    }
				    break;
			    case RequestProcessType.REQUIRED:
				    if (_requiredRequestToggle.isOn)
				    {
					    p_eventArgs = ModifyFinishEventArgs(p_eventArgs.OriginalRequest);
				    }
				    break;
			    case RequestProcessType.PARALLEL:
				    if (_parallelRequestToggle.isOn)
				    {
					    p_eventArgs = ModifyFinishEventArgs(p_eventArgs.OriginalRequest);
				    }
				    break;
		    }
	    }
    }

    /// <summary>
    /// Timeouts and ABORTED carry only the error type and request. CONNECTION_REFUSED adds a
    /// response with code 0 and a fixed message, and ERROR adds only an exception.
    /// INTERNAL_SERVER_ERROR copies the original response's text and bytes, so that request must
    /// already have a Response.
    /// </summary>
    private OnRequestFinishEventArgs ModifyFinishEventArgs(HTTPRequest p_originalRequest)
    {
	    switch (CurrentSelectedButton)
	    {
			    case RequestErrorType.ABORTED:
				    return new OnRequestFinishEventArgs(RequestErrorType.ABORTED, p_originalRequest);
			    case RequestErrorType.CONNECTION_TIMED_OUT:
				    return new OnRequestFinishEventArgs(RequestErrorType.CONNECTION_TIMED_OUT, p_originalRequest);
			    case RequestErrorType.TIMED_OUT:
				    return new OnRequestFinishEventArgs(RequestErrorType.TIMED_OUT, p_originalRequest);
			    case RequestErrorType.CONNECTION_REFUSED:
				    return new OnRequestFinishEventArgs(RequestErrorType.CONNECTION_REFUSED, p_originalRequest, new WebRequestResponse(0, "[ConnectionTestInterface] Connection refused", null), new WebRequestException(string.Empty));
			    case RequestErrorType.ERROR:
				    return new OnRequestFinishEventArgs(RequestErrorType.ERROR, p_originalRequest, null, new WebRequestException(string.Empty));
			    case RequestErrorType.INTERNAL_SERVER_ERROR:
				    return new OnRequestFinishEventArgs(RequestErrorType.INTERNAL_SERVER_ERROR, p_originalRequest, new WebRequestResponse(0, p_originalRequest.Response.DataAsText, p_originalRequest.Response.Data), new WebRequestException(string.Empty));
		    }

		    // Reached for NONE or any unlisted error type; TryModifyRequestEventArgsResponse never
		    // calls this with NONE.
		    return null;
		    
    }
    /// <summary>
    /// Only the show/hide button is affected; the error buttons and toggles stay interactable.
    /// </summary>
    private void EnableInputs(bool p_value)
    {
        _showHideButton.interactable = p_value;
    }

    private void SetActive(bool p_value)
    {
        gameObject.SetActive(p_value);
    }

    private void ListenButtonEvents() {
	    _showHideButton?.onClick.RemoveAllListeners ();
		_showHideButton?.onClick.AddListener (()=> 
	    {
		    // Example: while hidden the click slides the panel to x = -40, and while shown it
		    // slides it back to x = 150.
		    var targetXpos = _isHidden ? -40f : 150f;
		    
		    _movementTweenService.StartNewTween(p_startValue: _parentImageBackground.rectTransform.anchoredPosition.x,
			    p_endValue: targetXpos,
			    p_duration: 1f,
			    p_easeType: EaseType.CUBIC_OUT,
			    p_callbackUpdate: p_value =>
			    {
				    // Only x is tweened; y is read again on every update so it stays where it is.
				    _parentImageBackground.rectTransform.anchoredPosition = new Vector2(p_value, _parentImageBackground.rectTransform.anchoredPosition.y);
			    }, p_callbackFinish: null, p_tweenLoopType: TweenLoopType.NONE,
			    p_updateTimeType: UpdateTimeType.UPDATE);

		    // The flag flips on the click rather than when the tween finishes, so a second click
		    // mid-slide starts from the current x toward the opposite target.
		    _isHidden = !_isHidden;
	    });
	    
	    _activateButton?.onClick.RemoveAllListeners ();
	    _activateButton?.onClick.AddListener (OnActivateButtonClick);
	    
	    
	    _connectionTimedOutButton?.onClick.RemoveAllListeners ();
	    _connectionTimedOutButton?.onClick.AddListener (() => ChangeSelectedError(RequestErrorType.CONNECTION_TIMED_OUT));
	    
	    _timedOutButton?.onClick.RemoveAllListeners ();
	    _timedOutButton?.onClick.AddListener (() => ChangeSelectedError(RequestErrorType.TIMED_OUT));
	    
	    _connectionRefusedButton?.onClick.RemoveAllListeners ();
	    _connectionRefusedButton?.onClick.AddListener (() => ChangeSelectedError(RequestErrorType.CONNECTION_REFUSED));

	    _errorButton?.onClick.RemoveAllListeners ();
	    _errorButton?.onClick.AddListener (() => ChangeSelectedError(RequestErrorType.ERROR));

	    _internalServerErrorButton?.onClick.RemoveAllListeners ();
	    _internalServerErrorButton?.onClick.AddListener (() => ChangeSelectedError(RequestErrorType.INTERNAL_SERVER_ERROR));
    }

    private void ChangeSelectedError(RequestErrorType p_newSelectedButton)
    {
	    // Choosing the already selected error changes neither the colours nor the label.
	    if (_currentSelectedButton == p_newSelectedButton)
	    {
		    return;
	    }
        // The previous button turns white before the new one turns green, so only one error button
        // stays highlighted.
        DeactivateCurrentButton();
        
		switch (p_newSelectedButton)
	    {
			    case RequestErrorType.NONE:
				    _currentStateText.text = "Deactivated";
				    break;
			    case RequestErrorType.CONNECTION_TIMED_OUT:
				    _connectionTimedOutButton.image.color = _greenButtonColor;
				    _currentStateText.text = "CONNECTION_TIMED_OUT";
				    break;
			    case RequestErrorType.TIMED_OUT:
				    _timedOutButton.image.color = _greenButtonColor;
				    _currentStateText.text = "TIMED_OUT";
				    break;
			    case RequestErrorType.CONNECTION_REFUSED:
				    _connectionRefusedButton.image.color = _greenButtonColor;
				    _currentStateText.text = "CONNECTION_REFUSED";
				    break;
			    case RequestErrorType.ERROR:
				    _errorButton.image.color = _greenButtonColor;
				    _currentStateText.text = "ERROR";
				    break;
			    case RequestErrorType.INTERNAL_SERVER_ERROR:
				    _internalServerErrorButton.image.color = _greenButtonColor;
				    _currentStateText.text = "INTERNAL_SERVER_ERROR";
				    break;
			    // For ABORTED or any other unlisted value this throws after the previous button
			    // was already turned white, while the selection itself stays unchanged because it
			    // is assigned only below.
			    default:
				    throw new System.ArgumentOutOfRangeException(nameof(p_newSelectedButton), p_newSelectedButton, null);
	    }
	    _currentSelectedButton = p_newSelectedButton;
    }

    /// <summary>
    /// NONE and ABORTED have no button, so nothing is recoloured for them.
    /// </summary>
    private void DeactivateCurrentButton()
    {
	    switch (_currentSelectedButton)
	    {
			    case RequestErrorType.CONNECTION_TIMED_OUT:
				    _connectionTimedOutButton.image.color = _whiteButtonColor;
				    break;
			    case RequestErrorType.TIMED_OUT:
				    _timedOutButton.image.color = _whiteButtonColor;
				    break;
			    case RequestErrorType.CONNECTION_REFUSED:
				    _connectionRefusedButton.image.color = _whiteButtonColor;
				    break;
			    case RequestErrorType.ERROR:
				    _errorButton.image.color = _whiteButtonColor;
				    break;
			    case RequestErrorType.INTERNAL_SERVER_ERROR:
				    _internalServerErrorButton.image.color = _whiteButtonColor;
				    break;
	    }
    }

    private void OnActivateButtonClick()
    {
		_isActivated = !_isActivated;
		// Green and "Activated" mean on, red and "Deactivated" mean off.
		_activateButton.image.color = _isActivated ? _greenButtonColor : _redButtonColor;
		_activateButtonText.text    = _isActivated ? "Activated" : "Deactivated";

		// Turning simulation off leaves the state label showing the current selection.
		if (_isActivated && _currentSelectedButton == RequestErrorType.NONE)
		{
			_currentStateText.text = "Select an Error above";
		}
	    
    }

    /// <summary>
    /// Every error button turns white and the activate button red, and the selection goes back to
    /// NONE, but _isActivated and both labels keep their values.
    /// </summary>
    private void ClearAllButtonsSelection()
    {
	    _connectionTimedOutButton.image.color = _whiteButtonColor;
	    _timedOutButton.image.color = _whiteButtonColor;
	    _connectionRefusedButton.image.color = _whiteButtonColor;
	    _errorButton.image.color = _whiteButtonColor;
	    _internalServerErrorButton.image.color = _whiteButtonColor;
	    _activateButton.image.color = _redButtonColor;
	    
	    _currentSelectedButton = RequestErrorType.NONE;
    }

    #endregion
}
