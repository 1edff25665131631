/*
 * Exposes a ruler's mesh, label and transform, and lets callers place, relabel, recolor and toggle
 * them. Both position setters place objects in local space at the fixed Z offset, and
 * GetRulerPosition returns only x and y.
 */
using UnityEngine;

public class RulerData : MonoBehaviour
{
	#region Constants
	/// <summary>
	/// Z depth applied by both position setters to the ruler and its label.
	/// </summary>
	private const float _ZOffset = -0.0005f;
	#endregion

	#region Properties
	[SerializeField]
	private MeshRenderer _rulerRenderer;
	[SerializeField]
	private TextMesh _rulerText;
	[SerializeField]
	private Transform _rulerTransform;
	#endregion

	#region Variables
	private Renderer _rulerTextRenderer;
	#endregion

	#region Getter/Setter
	public MeshRenderer rulerRenderer { get { return _rulerRenderer; } }
	public TextMesh rulerText { get { return _rulerText; } }
	/// <summary>
	/// Looked up on first access and cached afterwards.
	/// </summary>
	public Renderer rulerTextRenderer
	{
		get
		{
			if (_rulerTextRenderer == null)
			{
				_rulerTextRenderer = _rulerText.GetComponent<Renderer>();
			}
			return _rulerTextRenderer;
		}
	}
	#endregion

	public string GetRulerText()
	{
		return _rulerText.text;
	}

	public void SetRulerText(string p_text)
	{
		_rulerText.text = p_text;
	}

	public void SetRulerTextColor(Color p_color)
	{
		_rulerText.color = p_color;
	}

	public void SetRulerTextPosition(Vector2 p_position)
	{
		_rulerText.transform.localPosition = new Vector3(p_position.x, p_position.y, _ZOffset);
	}

	public void SetRulerPosition(Vector2 p_position)
	{
		_rulerTransform.localPosition = new Vector3(p_position.x, p_position.y, _ZOffset);
	}

	public Vector2 GetRulerPosition()
	{
		return _rulerTransform.localPosition;
	}

	public void EnableRuler()
	{
		_rulerTransform.gameObject.SetActive(true);
		_rulerText.gameObject.SetActive(true);
	}

	public void DisableRuler()
	{
		_rulerTransform.gameObject.SetActive(false);
		_rulerText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides only the label; EnableRuler shows both again.
	/// </summary>
	public void DisableText()
	{
		_rulerText.gameObject.SetActive(false);
	}
}
