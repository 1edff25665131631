/*
 * Reports a Dropdown's list opening and closing through onEnableDropdownList, and keeps the render
 * frame-rate controller active while the list fades. A pointer-up on the listener counts as
 * opening; the next left-button release anywhere counts as closing. The owner must call AUpdate
 * every frame after Initialize.
 */
using System;
using Beltato.Optimization.Render;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Dropdown))]
public class UnityDropdownFixer : MonoBehaviour
{
	public Action<bool> onEnableDropdownList;

	private bool _enableInputs = false;
	[SerializeField]
	private IPointerEventListener _eventListener;
	private Dropdown _dropdown;
	private bool _isDropdownAnimating = false;
	private Beltato.Optimization.Render.IRenderFrameRateController _renderFrameRateController;

	public void Initialize()
	{
		_renderFrameRateController = RenderFrameRateServiceLocator.instance.renderFrameRateController;
		_dropdown = GetComponent<Dropdown>();
		ListenEvents();
	}

	private void ListenEvents()
	{		
		_eventListener.onPointerUp += () =>
		{
			EnableAnimatingFlag();
			// Waiting a frame keeps the release that opened the list from being read as a close in
			// AUpdate.
			Albeza.Timer.WaitFrames(1, () =>
			{
				_enableInputs = true;
			});
			if (onEnableDropdownList != null) onEnableDropdownList(true);
		};
	}

	public void AUpdate()
	{
		if (_isDropdownAnimating)
		{
			_renderFrameRateController.ActivateForFrames(1);
		}

		if (_enableInputs)
		{
			ListenUserInputs();
		}
	}

	private void ListenUserInputs()
	{
		if (Input.GetMouseButtonUp(0))
		{
			_enableInputs = false;
			EnableAnimatingFlag();
			if (onEnableDropdownList != null) onEnableDropdownList(false);			
		}
	}

	/// <summary>
	/// Treats the dropdown's alphaFadeSpeed as the fade length in seconds and requests frames until
	/// it elapses.
	/// </summary>
	private void EnableAnimatingFlag()
	{
		_isDropdownAnimating = true;
		Albeza.Timer.WaitSeconds(_dropdown.alphaFadeSpeed, () =>
		{
			_isDropdownAnimating = false;
		});
	}
}
