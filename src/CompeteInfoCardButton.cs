/*
 * Drives a three-state button: ACTIVATED and DEACTIVATED fade the three frame renderers, the
 * optional filler and the text to configured colors over half a second, while HIDDEN drops their
 * alpha to zero at once. AInitialize must run before SetCurrentState or SetAlpha, because it
 * creates the two tween services both paths use, one for the mesh materials and one for the text.
 * SetAlpha cancels any running fade, snaps the renderers to the stored state's colors and then
 * caps their alpha. Only SetCurrentState touches the input collider, turning it on for ACTIVATED
 * and off for the other two states.
 */
#region NameSpacesRegion

using Beltato;
using Beltato.Optimization.Render;
using TMPro;
using UnityEngine;
using Albeza.TweenService;

#endregion

public class CompeteInfoCardButton : ButtonFingerGesture
{
	#region Properties

	// Serializeds
	[ SerializeField ]
	private MeshRenderer _buttonFrameMiddleRenderer = null;
	[ SerializeField ]
	private MeshRenderer _buttonFrameRightRenderer = null;
	[ SerializeField ]
	private MeshRenderer _buttonFrameLeftRenderer = null;
	[ SerializeField ]
	private MeshRenderer _buttonFillerRenderer = null;
	[ SerializeField ]
	private Color _activatedColor;
	[ SerializeField ]
	private Color _deactivatedColor;
	[ SerializeField ]
	private TextMeshPro _textRenderer = null;
	[ SerializeField ]
	private Color _activatedTextColor;
	[ SerializeField ]
	private Color _deactivatedTextColor;

    /// <summary>
    /// Returns the serialized text component itself, so any color a caller sets on it can be
    /// replaced by the next tween, SetCurrentState or SetAlpha.
    /// </summary>
    public TextMeshPro textRenderer
    {
        get { return _textRenderer; }
    }

	/// <summary>
	/// The start value is only stored; no colors or collider state are applied until
	/// SetCurrentState runs, and SetAlpha reads this field to pick its base colors.
	/// </summary>
	private CompeteButtonState _currentState = CompeteButtonState.DEACTIVATED;
	
	/// <summary>
	/// Kept separate from the text service so the frame fade and the text fade can run side by
	/// side, and both can be cancelled together.
	/// </summary>
	private ITweenService _colorTweenService;
	private ITweenService _colorTextTweenService;

	#endregion


	#region MonoBehaviourFuntions

	/// <summary>
	/// The tween services are created before the base initialization is called.
	/// </summary>
	public override void AInitialize()
	{
		_colorTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        _colorTextTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
		
		base.AInitialize();
	}

	#endregion

	#region Methods

	public CompeteButtonState GetCurrentState()
	{
		return _currentState;
	}

	/// <summary>
	/// The state is stored before its look is applied, so a value outside the three enum members
	/// only changes what GetCurrentState and SetAlpha see.
	/// </summary>
	public void SetCurrentState( CompeteButtonState p_state )
	{
		_currentState = p_state;

		switch ( p_state )
		{
			case CompeteButtonState.ACTIVATED:

				// The fade starts from the current colors, so switching states in the middle of a
				// fade continues from wherever the colors are at that moment.
				InterpolateButtonColors( _activatedColor, _activatedTextColor );

				EnableInputCollider();

				break;

			case CompeteButtonState.DEACTIVATED:

				InterpolateButtonColors( _deactivatedColor, _deactivatedTextColor );

				DisableInputCollider();

				break;

			case CompeteButtonState.HIDDEN:

				// HIDDEN keeps each renderer's current RGB and only zeroes alpha, with no tween,
				// after stopping any fade still running on the tween services.
				_colorTweenService.CancelTween();
				_colorTextTweenService.CancelTween();
				_buttonFrameMiddleRenderer.material.color = new Color( _buttonFrameMiddleRenderer.material.color.r, _buttonFrameMiddleRenderer.material.color.g, _buttonFrameMiddleRenderer.material.color.b, 0.0f );
				_buttonFrameRightRenderer.material.color = new Color( _buttonFrameRightRenderer.material.color.r, _buttonFrameRightRenderer.material.color.g, _buttonFrameRightRenderer.material.color.b, 0.0f );
				_buttonFrameLeftRenderer.material.color = new Color( _buttonFrameLeftRenderer.material.color.r, _buttonFrameLeftRenderer.material.color.g, _buttonFrameLeftRenderer.material.color.b, 0.0f );
				// The filler is the only renderer that is null-checked, so it may be left
				// unassigned; the frame pieces and text are used directly.
				if ( _buttonFillerRenderer != null )
					_buttonFillerRenderer.material.color = new Color( _buttonFillerRenderer.material.color.r, _buttonFillerRenderer.material.color.g, _buttonFillerRenderer.material.color.b, 0.0f );


				_textRenderer.color = new Color( _textRenderer.color.r, _textRenderer.color.g, _textRenderer.color.b, 0.0f );
                
				DisableInputCollider();

				break;
		}
	}

	/// <summary>
	/// Both tweens last 0.5 seconds with cubic ease-out. All frame pieces start from the middle
	/// frame's current color, so side pieces with a different color move to that color on the first
	/// update. p_iconColor is the target for the text.
	/// </summary>
	private void InterpolateButtonColors( Color p_rendererColor, Color p_iconColor )
	{
		var iconcurrentcolor = _buttonFrameMiddleRenderer.material.color;
		
		_colorTweenService.StartNewTween( iconcurrentcolor, p_rendererColor, 0.5f, EaseType.CUBIC_OUT, ( Color p_value ) =>
		                                                                                                                            {
			                                                                                                                            // SetColor on "_Color" writes the same property that
			                                                                                                                            // material.color reads in Unity, so the next fade
			                                                                                                                            // starts from the color this one reached.
			                                                                                                                            _buttonFrameMiddleRenderer.material.SetColor( "_Color", p_value );
			                                                                                                                            
			                                                                                                                            _buttonFrameRightRenderer.material.SetColor( "_Color", p_value );
			                                                                                                                            _buttonFrameLeftRenderer.material.SetColor( "_Color", p_value );
			                                                                                                                            if ( _buttonFillerRenderer != null )
				                                                                                                                            _buttonFillerRenderer.material.SetColor( "_Color", p_value );

		                                                                                                                            } );
		// The text fade starts from the text's own current color, separate from the frame's start
		// color.
		var colortextcurrent = _textRenderer.color;
		_colorTextTweenService.StartNewTween( colortextcurrent, p_iconColor, 0.5f, EaseType.CUBIC_OUT, ( Color p_value ) =>
		                                                                                                            {
			                                                                                                            _textRenderer.color = p_value;
		                                                                                                            } );
	}

	/// <summary>
	/// Cancels both fades, writes the stored state's full colors and then replaces them with the
	/// same colors at the capped alpha. In HIDDEN state no case matches, so the frame takes the
	/// activated color and the text the deactivated text color at the capped alpha.
	/// </summary>
	public void SetAlpha( float p_alpha )
	{
		_colorTweenService.CancelTween();
        _colorTextTweenService.CancelTween();

		// These starting values are what HIDDEN ends up using, since the switch has no case for
		// it.
		var colorinit = _activatedColor;
		var colorinittext = _deactivatedTextColor;
		switch ( _currentState )
		{
			case CompeteButtonState.ACTIVATED:

				_buttonFrameMiddleRenderer.material.color = _activatedColor;
				
				_buttonFrameRightRenderer.material.color = _activatedColor;
				_buttonFrameLeftRenderer.material.color = _activatedColor;
				if ( _buttonFillerRenderer != null )
					_buttonFillerRenderer.material.color = _activatedColor;

				_textRenderer.color = _activatedTextColor;
                
				colorinit = _activatedColor;
				colorinittext = _activatedTextColor;

				break;

			case CompeteButtonState.DEACTIVATED:

				_buttonFrameMiddleRenderer.material.color = _deactivatedColor;
				
				_buttonFrameRightRenderer.material.color = _deactivatedColor;
				_buttonFrameLeftRenderer.material.color = _deactivatedColor;
				if ( _buttonFillerRenderer != null )
					_buttonFillerRenderer.material.color = _deactivatedColor;


				_textRenderer.color = _deactivatedTextColor;
                
				colorinit = _deactivatedColor;
				colorinittext = _deactivatedTextColor;
				break;
		}
		
		// Clamp caps p_alpha to the range from 0 up to the configured alpha. For example, with a
		// configured alpha of 0.8, an input of 1.2 gives 0.8, 0.5 stays 0.5 and -0.1 gives 0.
		colorinit.a = Mathf.Clamp( p_alpha, 0.0f, colorinit.a );
        colorinittext.a = Mathf.Clamp( p_alpha, 0.0f, colorinittext.a );

		_buttonFrameMiddleRenderer.material.color = colorinit;
		
		_buttonFrameRightRenderer.material.color = colorinit;
		_buttonFrameLeftRenderer.material.color = colorinit;
		if ( _buttonFillerRenderer != null )
			_buttonFillerRenderer.material.color = colorinit;

		_textRenderer.color = colorinittext;
	}

	#endregion

	#region Enums

	/// <summary>
	/// ACTIVATED is the only state in which SetCurrentState enables input.
	/// </summary>
	public enum CompeteButtonState
	{
		ACTIVATED = 0,
		DEACTIVATED = 1,
		HIDDEN = 2
	}

	#endregion
}
