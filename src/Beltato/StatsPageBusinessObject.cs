/*
 * Shows one past play session as a card. AInitialize takes a UserPerformanceVO as its first
 * argument, writes the play date into the info text, and stores the portfolio risk and cumulative
 * return. GetAxisValue reports those two values multiplied by 100. The scale, position and alpha
 * overrides first let the base class act, then apply the same change to the info text's material
 * or color. Axis values are zero until AInitialize has run with an argument.
 */
using UnityEngine;

namespace Beltato
{
	public class StatsPageBusinessObject : SimpleBusinessObject 
	{
		[SerializeField]
		private TextMesh _infoTextMesh;

		private string _infoText;
		private float _risk;
		private float _return;

		public float _Risk
		{
			get{ return _risk; }
		}

		public float _Return
		{
			get{ return _return; }
		}

		public override void AInitialize (params object[] p_args)
		{
			// With no arguments the base initialization is skipped and only an error is logged, so
			// risk and return stay zero and the text is left unchanged.
			if(p_args.Length > 0)
			{
				base.AInitialize (p_args);

				_userPerformanceVO = (UserPerformanceVO)p_args[0];
				_simpleBusinessObjectType = SimpleBusinessObjectType.STATS;

				_infoText = _userPerformanceVO.datePlayed.ToShortDateString();
				_risk = _userPerformanceVO.portfolioRisk;
				_return = _userPerformanceVO.portfolioCumulativeReturn;
				ShowInfoText(true);
				SetupData ();
			}
			else
			{
				Debug.LogError("StatsPageBusinessObject: No arguments recieved in AInitialize");
			}
		}

		public void ShowInfoText(bool p_show)
		{
			_infoTextMesh.gameObject.SetActive(p_show);
		}

		public override float GetAxisValue (Card.AxisValueType p_axisValueType)
		{
			switch(p_axisValueType)
			{
				case Card.AxisValueType.RISK:
					// Turns the stored fractions into percent, e.g. a risk of 0.12 becomes 12.
					return _risk * 100;
				case Card.AxisValueType.RETURN:
					return _return * 100;
				default:
					Debug.LogError("AxisValueType not implemented in GetAxisValue");
					return 0;
			}
		}

		public override void UpdateGraphicsRenderingCardLocalScale (Vector3 p_cardLocalScale)
		{
			base.UpdateGraphicsRenderingCardLocalScale (p_cardLocalScale);

			_infoTextMesh.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
		}

		public override void UpdateGraphicsRenderingTransformPosition (Vector3 p_position)
		{
			base.UpdateGraphicsRenderingTransformPosition (p_position);

			// The text's world position is the card position plus the text's own local x/y offset;
			// z comes from the card alone.
			_infoTextMesh.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(p_position.x + _infoTextMesh.transform.localPosition.x, p_position.y + _infoTextMesh.transform.localPosition.y, p_position.z, 1));
			_infoTextMesh.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(_infoTextMesh.transform.localScale.x, _infoTextMesh.transform.localScale.y, _infoTextMesh.transform.localScale.z, 1));
		}

		public override float GetZOffset ()
		{
			return 0.04f;
		}

		public override void SetAlpha (float p_alpha)
		{
			base.SetAlpha (p_alpha);

			// Keeps the text's RGB and replaces only alpha, so the text fades together with the
			// card.
			_infoTextMesh.color = new Color(_infoTextMesh.color.r, _infoTextMesh.color.g, _infoTextMesh.color.b, p_alpha);
		}

		private void SetupData()
		{
			// Called last in AInitialize, after _infoText holds the short date string.
			_infoTextMesh.text = _infoText;
		}
	}
}
