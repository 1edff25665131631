/*
 * A reusable button that shows a level name and, on click, raises onButtonClick with the portfolio
 * id passed to Activate. Initialize hides it and wires the click handler. Activate fills in the
 * name and id and shows it. Deactivate hides it and drops every onButtonClick subscriber, so
 * listeners must subscribe again after each reactivation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PortfolioSubLevel : MonoBehaviour
{
	#region Editor Variables

	[SerializeField]
	private Text _levelNameText = null;
	[SerializeField]
	private Button _levelButton = null;

	private string _portfolioId = string.Empty;

	#endregion

	#region Callbacks
	public event Action<string> onButtonClick;
	#endregion

	#region Initialization

	public void Initialize()
	{
		gameObject.SetActive(false);
		_levelButton.onClick.AddListener(HandlerButtonClick);
	}

	public void Activate(string p_levelName, string p_portfolioId)
	{
		_levelNameText.text = p_levelName;
		_portfolioId = p_portfolioId;
		gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		onButtonClick = null;

		gameObject.SetActive(false);
	}
	#endregion

	#region Public Methods

	public void SetInteractable(bool p_interactable)
	{
		_levelButton.interactable = p_interactable;
	}

	public string GetLevelName()
	{
		return _levelNameText.text;
	}

	public string GetPortfolioId()
	{
		return _portfolioId;
	}

	#endregion

	#region Events
	private void HandlerButtonClick()
	{
		if (onButtonClick != null) onButtonClick(_portfolioId);
	}
	#endregion
}
