/*
 * Extends the base connector with two text labels placed beside the line: a sigma-variance value
 * and a reliability value. Which label is visible is driven by a three-way state, and each label
 * fades through its own tween service, so one label's fade does not use the other's tween service
 * or the line's show/hide tween. Label positions come from the first two connected business
 * objects, and the overrides at the end copy the card scale and transform values that the line's
 * material receives to the labels' materials as well.
 */
using UnityEngine;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;

namespace Beltato
{
	public class EquityPairConnector : Connector 
	{
		#region ENUM

		public enum ConnectorState {NONE, RELIABILITY, SIGMA };

		#endregion

		#region Private strings
		private string _sigmaSymbol = "σ";

		private string _reliabilitySymbol = "R";

		#endregion Private strings

		#region Private consts

		private const float DEFAULT_SIGMA_LABEL_OFFSET = 0.0125f;

		#endregion

		[SerializeField]
		private TextMesh _sigmaLabel;

		[SerializeField]
		private TextMesh _reliabilityLabel;

		private ConnectorState _connectorState;

		private ITweenService _showSigmaTweenService;
		private ITweenService _showReliabilityTweenService;

		/// <summary>
		/// Both label tween services are created before anything else because SetConnectorState
		/// below starts tweens on them. The base call runs the overridden SetLineColor, which reads
		/// the sigma label's material, so the serialized label references must already be assigned.
		/// </summary>
		public override void AInitialize(ConnectorSerializedData p_connectorData, params object[] p_dataArgs)
		{
			_showSigmaTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_showReliabilityTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			base.AInitialize(p_connectorData, p_dataArgs);

			// Alphas are zeroed first so the NONE state's hide tweens run from 0 to 0, and their
			// completion callbacks then deactivate both label objects.
			SetSigmaTextAlpha(0f);

			SetReliabilityTextAlpha(0f);

			SetConnectorState(ConnectorState.NONE);
		}

		/// <summary>
		/// Sets the state of the connector. It can be NONE, RELIABILITY or SIGMA
		/// </summary>
		/// <param name="p_connectorState">P_connector state.</param>
		public void SetConnectorState(ConnectorState p_connectorState)
		{
			_connectorState = p_connectorState;

			switch(_connectorState)
			{
				case ConnectorState.NONE:

					HideSigmaText();

					HideReliabilityText();

					break;

				case ConnectorState.RELIABILITY:

					ShowReliabilityText();

					HideSigmaText();

					break;

				case ConnectorState.SIGMA:

					ShowSigmaText();

					HideReliabilityText();

					break;
			}
		}

		/// <summary>
		/// Update the text of the Sigma Variance to the current step
		/// </summary>
		/// <param name="p_currentStep">Current step.</param>
		public void UpdateSigmaVarianceText(float p_currentStep)
		{
			// Without variance data the sigma label is made fully transparent and its text is left
			// unchanged.
			if(GetEquityPairConnectorSerializedData().listSigmaVariance == null)
			{
				SetSigmaTextAlpha(0f);
				return;
			}

			UpdateSigmaVarianceTextPosition();

			// The step is floored and clamped into the list's index range. With three entries,
			// step 3.7 floors to 3 and clamps to index 2, and step -0.5 floors to -1 and clamps to
			// index 0.
			float __sigmaValue = GetEquityPairConnectorSerializedData().listSigmaVariance[Mathf.Clamp(Mathf.FloorToInt(p_currentStep), 0, GetEquityPairConnectorSerializedData().listSigmaVariance.Count - 1)];

			// The value is formatted with two decimals and followed by the sigma symbol, so 0.1234
			// shows as "0.12σ".
			_sigmaLabel.text = __sigmaValue.ToString("0.00") + _sigmaSymbol;
		}

		/// <summary>
		/// Puts the label at the midpoint of the first two objects, pushed 0.15 units along the
		/// line's left-hand normal (-sin, cos). For objects at (0,0) and (2,0) the angle is 0 and
		/// the label lands at (1, 0.15). The z offset of -0.0125 is applied only to this label.
		/// </summary>
		private void UpdateSigmaVarianceTextPosition()
		{
			if(_listConnectedBusinessObjects == null || _listConnectedBusinessObjects.Count < 2)
			{
				SetSigmaTextAlpha(0f);
				return;
			}

			Vector3 __textTargetTransformPos = Vector3.Lerp(_listConnectedBusinessObjects[0].transform.localPosition, _listConnectedBusinessObjects[1].transform.localPosition, 0.5f);

			_sigmaLabel.transform.localPosition = __textTargetTransformPos;

			float __angle = Mathf.Atan2(_listConnectedBusinessObjects[1].transform.localPosition.y - _listConnectedBusinessObjects[0].transform.localPosition.y, _listConnectedBusinessObjects[1].transform.localPosition.x - _listConnectedBusinessObjects[0].transform.localPosition.x);

			_sigmaLabel.transform.localPosition += new Vector3(-Mathf.Sin(__angle) * 0.15f, Mathf.Cos(__angle) * 0.15f, -DEFAULT_SIGMA_LABEL_OFFSET);
		}

		/// <summary>
		/// Sets the alpha of the text component. Texts have a different method for setting alpha because they don't storage color in its object structure
		/// </summary>
		/// <param name="p_alpha">P_alpha.</param>
		private void SetSigmaTextAlpha(float p_alpha)
		{
			if(_sigmaLabel == null)
				return;

			Renderer __textRenderer = _sigmaLabel.GetComponent<Renderer>();

			if(__textRenderer == null)
				return;

			__textRenderer.material.color = new Color(__textRenderer.material.color.r, __textRenderer.material.color.g, __textRenderer.material.color.b, p_alpha);
		}

		/// <summary>
		/// Shows the sigma text progressively
		/// </summary>
		private void ShowSigmaText()
		{
			_sigmaLabel.gameObject.SetActive(true);

			// Starting from the material's current alpha lets a fade that interrupts an earlier
			// one continue from where that one left off.
			float __initialAlpha = _sigmaLabel.GetComponent<Renderer>().material.color.a;

			_showSigmaTweenService.StartNewTween(__initialAlpha, 1f, SHOW_ANIMATION_DURATION, EaseType.LINEAR, SetSigmaTextAlpha);
		}

		/// <summary>
		/// Hides the sigma text progressively
		/// </summary>
		private void HideSigmaText()
		{
			float __initialAlpha = _sigmaLabel.GetComponent<Renderer>().material.color.a;

			// The label object is deactivated only in the completion callback, so it stays active
			// and visible during the fade.
			_showSigmaTweenService.StartNewTween(__initialAlpha, 0f, SHOW_ANIMATION_DURATION, EaseType.LINEAR, SetSigmaTextAlpha, 
                () => { _sigmaLabel.gameObject.SetActive(false); });
		}

		/// <summary>
		/// Updates the text of the reliability
		/// </summary>
		/// <param name="p_reliabilitySquared">Squared reliability value.</param>
		/// <param name="p_dataConteinerType">Data container type.</param>
		public void UpdateReliabilityText(float p_reliabilitySquared, DataContainerType p_dataConteinerType = DataContainerType.VALUE_OBJECT)
		{
			// Position is refreshed before the text, so the label follows the connected objects
			// even if the text value is unchanged.
			UpdateReliabilityTextPosition();

			// For VALUE_OBJECT data the input is treated as a squared value and its square root is
			// shown: 0.81 becomes "R = 0.90". Other container types show the value unchanged. "N2"
			// uses the current culture's separators.
			if(p_dataConteinerType == DataContainerType.VALUE_OBJECT)
				_reliabilityLabel.text = _reliabilitySymbol + " = " + Mathf.Sqrt((p_reliabilitySquared)).ToString("N2");
			else
				_reliabilityLabel.text = _reliabilitySymbol + " = " + (p_reliabilitySquared).ToString("N2");
		}

		/// <summary>
		/// Uses the same midpoint and 0.15 normal offset as the sigma label, but adds no z offset.
		/// It returns without moving the label when fewer than two objects are connected.
		/// </summary>
		public void UpdateReliabilityTextPosition()
		{
			if(_listConnectedBusinessObjects == null)
				return;

			if(_listConnectedBusinessObjects.Count < 2)
				return;

			Vector3 __textTargetTransformPos = Vector3.Lerp(_listConnectedBusinessObjects[0].transform.localPosition, _listConnectedBusinessObjects[1].transform.localPosition, 0.5f);

			_reliabilityLabel.transform.localPosition = __textTargetTransformPos;

			float __angle = Mathf.Atan2(_listConnectedBusinessObjects[1].transform.localPosition.y - _listConnectedBusinessObjects[0].transform.localPosition.y, _listConnectedBusinessObjects[1].transform.localPosition.x - _listConnectedBusinessObjects[0].transform.localPosition.x);

			_reliabilityLabel.transform.localPosition += new Vector3(-Mathf.Sin(__angle) * 0.15f, Mathf.Cos(__angle) * 0.15f, 0f);
		}

		/// <summary>
		/// Sets the alpha of the text component. Texts have a different method for setting alpha because they don't storage color in its object structure
		/// </summary>
		/// <param name="p_alpha">P_alpha.</param>
		private void SetReliabilityTextAlpha(float p_alpha)
		{
			// Unlike the sigma label, this forces the color to black and keeps only the alpha. It
			// also disables the renderer at alpha 0 or below, so a fully faded label is not drawn.
			_reliabilityLabel.GetComponent<Renderer>().material.color = new Color(0f, 0f, 0f, p_alpha);

			if(p_alpha > 0f)
				_reliabilityLabel.GetComponent<Renderer>().enabled = true;
			else
				_reliabilityLabel.GetComponent<Renderer>().enabled = false;
		}

		/// <summary>
		/// Shows the reliability text progressively
		/// </summary>
		private void ShowReliabilityText()
		{
			_reliabilityLabel.gameObject.SetActive(true);

			float __initialAlpha = _reliabilityLabel.GetComponent<Renderer>().material.color.a;

			_showReliabilityTweenService.StartNewTween(__initialAlpha, 1f, SHOW_ANIMATION_DURATION, EaseType.LINEAR, SetReliabilityTextAlpha);
		}

		/// <summary>
		/// Hides the reliability text progressively
		/// </summary>
		private void HideReliabilityText()
		{
			float __initialAlpha = _reliabilityLabel.GetComponent<Renderer>().material.color.a;

			_showReliabilityTweenService.StartNewTween(__initialAlpha, 0f, SHOW_ANIMATION_DURATION, EaseType.LINEAR, SetReliabilityTextAlpha,
            () => { _reliabilityLabel.gameObject.SetActive(false);  });
		}

		public EquityPairVO GetEquityPairVO()
		{
			// The cast throws if the connector was initialized with serialized data of another
			// type.
			return ((EquityPairConnectorSerializedData)_connectorData).equityPairVO;
		}

		#region Overrides

		/// <summary>
		/// Override the parent method because we want the Sigma Variance text color to change too
		/// </summary>
		/// <param name="p_color">P_color.</param>
		public override void SetLineColor(Color p_color)
		{	
			// The sigma label does not take p_color. It takes the mode-adjusted text color, while
			// its current alpha is kept so an ongoing fade or hidden state is not undone. The
			// reliability label's color is not touched here.
			base.SetLineColor(p_color);

			Color __color = EquityColors.EquityTextModeAdjustedColor.ColorByMode();

			__color.a = _sigmaLabel.GetComponent<Renderer>().material.color.a;

			_sigmaLabel.GetComponent<Renderer>().material.color = __color;
		}

		public override void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
		{
			UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
			UpdateGraphicsRenderingTransformLocalPosition();
		}

		public override void UpdateGraphicsRendering(Vector3 p_localPosition, Vector3 p_cardLocalScale)
		{
			UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
			UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);
		}

		/// <summary>
		/// Updates the Card's LocalScale for downsizing. This method should be called when the Card's scale changes, NOT in every Update()
		/// </summary>
		/// <param name="p_cardLocalScale">P_card local scale.</param>
		public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
		{
			// The comparison is against the line's own material. When that value already matches,
			// the labels are not updated either, so all three materials change only together.
			if(new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1f) != this.GetComponent<Renderer>().material.GetVector("_CardLocalScale"))
			{
				base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);

				_sigmaLabel.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1f));

				_reliabilityLabel.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1f));
			}
		}

		public override void UpdateGraphicsRenderingTransformLocalPosition()
		{
			base.UpdateGraphicsRenderingTransformLocalPosition();

			// The label's shader position is the connector's local position plus the label's x and
			// y offsets. z is the connector's alone. The scale is the label's own scale, not the
			// connector's.
			_sigmaLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + _sigmaLabel.transform.localPosition.x, transform.localPosition.y + _sigmaLabel.transform.localPosition.y, transform.localPosition.z, 1f));
			_sigmaLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(_sigmaLabel.transform.localScale.x, _sigmaLabel.transform.localScale.y, _sigmaLabel.transform.localScale.z, 1f));


			_reliabilityLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + _reliabilityLabel.transform.localPosition.x, transform.localPosition.y + _reliabilityLabel.transform.localPosition.y, transform.localPosition.z, 1f));
			_reliabilityLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(_reliabilityLabel.transform.localScale.x, _reliabilityLabel.transform.localScale.y, _reliabilityLabel.transform.localScale.z, 1f));
		}

		public override void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
		{
			base.UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);

			// Same as the overload above, with p_localPosition added to all three axes of the
			// position. For example, connector x 1, label x 0.5 and extra x 2 give 3.5.
			_sigmaLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + _sigmaLabel.transform.localPosition.x + p_localPosition.x, transform.localPosition.y + _sigmaLabel.transform.localPosition.y + p_localPosition.y, transform.localPosition.z + p_localPosition.z, 1f));
			_sigmaLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(_sigmaLabel.transform.localScale.x, _sigmaLabel.transform.localScale.y, _sigmaLabel.transform.localScale.z, 1f));


			_reliabilityLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + _reliabilityLabel.transform.localPosition.x + p_localPosition.x, transform.localPosition.y + _reliabilityLabel.transform.localPosition.y + p_localPosition.y, transform.localPosition.z + p_localPosition.z, 1f));
			_reliabilityLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(_reliabilityLabel.transform.localScale.x, _reliabilityLabel.transform.localScale.y, _reliabilityLabel.transform.localScale.z, 1f));
		}

		/// <summary>
		/// Sets the graphics stencil to the maximum value so the business object can be entirely seen. This method is mainly called when the finger
		/// touches the screen and pulls a card backwards or forward for queue adding.
		/// </summary>
		public override void ResetGraphicsRendering()
		{
			// The 999 scale is set on the line and the sigma label only. The reliability label's
			// material keeps its last card scale.
			GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(999f, 999f, 999f, 1f));

			_sigmaLabel.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(999f, 999f, 999f, 1f));
		}

		#endregion

		public EquityPairConnectorSerializedData GetEquityPairConnectorSerializedData()
		{
			// Same cast as GetEquityPairVO: it throws for serialized data of another connector
			// type.
			return (EquityPairConnectorSerializedData)_connectorData;
		}
	}
}
