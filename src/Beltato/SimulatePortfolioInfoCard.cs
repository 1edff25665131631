/*
 * Portfolio info card for simulations, with an added Next button. The button fades with the card's
 * alpha, gets its label from the analysed portfolio's investment strategy each time the card
 * opens, and forwards taps to onButtonNextTap. Clean unsubscribes the tap handler, and CleanEvents
 * drops outside listeners.
 */
using System;
using UnityEngine;

namespace Beltato
{
	public class SimulatePortfolioInfoCard : PortfolioInfoCard
	{
		[Header("Button Next")]
		[SerializeField] FingerGestureListener _buttonNext;
		[SerializeField] TextMesh _buttonNextTextMesh;
		[SerializeField] MeshRenderer _buttonNextFrameMiddleMesh;
		[SerializeField] MeshRenderer _buttonNextFrameRightMesh;
		[SerializeField] MeshRenderer _buttonNextFrameLeftMesh;
		[SerializeField] MeshRenderer _buttonNextFillerMesh;

		/// <summary>
		/// Raised on each Next tap without the tap gesture; CleanEvents sets it to null.
		/// </summary>
		public Action onButtonNextTap;

		public override void AInitialize()
		{
			base.AInitialize();
			_buttonNext.gameObject.SetActive(true);
			_buttonNext.AInitialize();
			// Unsubscribing before subscribing keeps the handler attached once even when
			// AInitialize runs again.
			StopListenToButtonsEvents();
			ListenToButtonsEvents();
			// The text and frame parts start as transparent white, while the filler gets an opaque
			// colour from RGB 2, 196, 61 out of 255 until SetAlpha changes its alpha.
			_buttonNextTextMesh.color = new Color(Color.white.r, Color.white.g, Color.white.b, 0.0f);
			_buttonNextFrameMiddleMesh.material.color = new Color(Color.white.r, Color.white.g, Color.white.b, 0.0f);
			_buttonNextFrameRightMesh.material.color = new Color(Color.white.r, Color.white.g, Color.white.b, 0.0f);
			_buttonNextFrameLeftMesh.material.color = new Color(Color.white.r, Color.white.g, Color.white.b, 0.0f);
			_buttonNextFillerMesh.material.color = new Color(2.0f / 255.0f, 196.0f / 255.0f, 61.0f / 255.0f);
		}

		public void ListenToButtonsEvents()
		{
			_buttonNext.onTap += HandleOnButtonNextTap;
		}

		public void StopListenToButtonsEvents()
		{
			_buttonNext.onTap -= HandleOnButtonNextTap;
		}

		private void HandleOnButtonNextTap(TapGesture p_tapGesture)
		{
			if (onButtonNextTap != null)
			{
				onButtonNextTap();
			}
		}

		public override void OpenInfoCard(InfoCardAttributes p_attributes)
		{
			base.OpenInfoCard(p_attributes);
			InitializeButtonNext();
		}

		/// <summary>
		/// After the base card's alpha, each Next button part keeps its colour and takes only the
		/// new alpha.
		/// </summary>
		public override void SetAlpha(float p_alpha)
		{
			base.SetAlpha(p_alpha);
			_buttonNextFrameMiddleMesh.material.color = new Color(_buttonNextFrameMiddleMesh.material.color.r, _buttonNextFrameMiddleMesh.material.color.g, _buttonNextFrameMiddleMesh.material.color.b, p_alpha);
			_buttonNextFrameRightMesh.material.color = new Color(_buttonNextFrameRightMesh.material.color.r, _buttonNextFrameRightMesh.material.color.g, _buttonNextFrameRightMesh.material.color.b, p_alpha);
			_buttonNextFrameLeftMesh.material.color = new Color(_buttonNextFrameLeftMesh.material.color.r, _buttonNextFrameLeftMesh.material.color.g, _buttonNextFrameLeftMesh.material.color.b, p_alpha);
			_buttonNextFillerMesh.material.color = new Color(_buttonNextFillerMesh.material.color.r, _buttonNextFillerMesh.material.color.g, _buttonNextFillerMesh.material.color.b, p_alpha);
			_buttonNextTextMesh.color = new Color(_buttonNextTextMesh.color.r, _buttonNextTextMesh.color.g, _buttonNextTextMesh.color.b, p_alpha);
		}

		private void InitializeButtonNext()
		{
			// The label is rebuilt on every open from the portfolio's investment strategy as "New
			// " + strategy name + " Simulation".
			_buttonNextTextMesh.text = "New " + GetStrategyNameString(_analysedPortfolio.GetPortfolioData().investmentStrategy) + " Simulation";
			_buttonNext.gameObject.SetActive(true);
		}

		public override void Clean()
		{
			// Unsubscribes after the base cleanup; AInitialize subscribes again.
			base.Clean();
			StopListenToButtonsEvents();
		}

		protected override void CleanEvents()
		{
			base.CleanEvents();
			onButtonNextTap = null;
		}
	}
}
