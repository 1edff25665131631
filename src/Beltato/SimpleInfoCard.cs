/*
 * Base behaviour for a pop-up card that shows a portfolio's header, a strategy icon and a
 * two-column table (portfolio against benchmark) of cumulative return, gain, periodic return, risk
 * and Sharpe ratio. A subclass calls OpenInfoCard first, which creates the two tween services and
 * builds the five table rows, then fills the card through UpdatePopupInformation and runs
 * StartShowInfoCardAnimationWithSimpleBO; closing runs StartCloseInfoCardAnimationWithSimpleBO.
 * Each animation drives two tweens of equal length: one types or erases the header and table
 * texts, the other moves the card and a list of business objects and reports progress to
 * callbacks. SetAlpha fades every visual part at once, so it can be driven with that progress.
 */
using Beltato.Optimization.Render;
using Beltato.Static;
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;
using Albeza.TweenService;

namespace Beltato
{
	public class SimpleInfoCard : MonoBehaviour
	{
		/// <summary>
		/// Length of both the text tween and the movement tween, so they end together; this is why
		/// only the movement tween's finish callback is used.
		/// </summary>
		protected const float _ConstAnimationDuration = 0.7f;

		public Action onButtonCancel;
		public Action onStartOpenInfoCard;
		public Action onFinishOpenInfoCard;
		public Action onStartCloseInfoCard;
		public Action onFinishCloseInfoCard;
		/// <summary>
		/// Receives the movement tween's progress on every update, rising from 0 to 1 while showing
		/// and falling from 1 to 0 while closing.
		/// </summary>
		public Action<float> onAnimate;

		#region Private Variables
		[Header("Info Card Common Data")]
		[SerializeField] protected SimpleInfoCardType _simpleInfoCardType;
		[SerializeField] protected Renderer _backgroundRenderer;
		[SerializeField] protected InfoCardInformationPanel _informationPanel;

		[SerializeField] protected Renderer _investmentStrategyIcon;
		[SerializeField] protected List<StrategyIcons> _listStrategyIcons;

		[Header("Header Texts")]
		[SerializeField] protected TextMesh _portfolioNameText;
		[SerializeField] protected TextMesh _cashText;

		[Header("Close Button")]
		[SerializeField] protected GameObject _closeButtonParent;
		[SerializeField] protected Renderer _closeButtonIconMaterial;
		[SerializeField] protected Renderer _closeButtonBackgroundMaterial;
		[SerializeField] protected ButtonFingerGesture _closeButton;


		
		/// <summary>
		/// Set by subclasses before UpdatePopupInformation, because UpdateLogo picks the icon
		/// material by this value.
		/// </summary>
		protected StrategyType _strategyType;

		/// <summary>
		/// The business object the card is showing; subclasses assign it on open and clear it on
		/// close.
		/// </summary>
		protected SimpleBusinessObject _analysedSimpleBO;

		protected bool _isOpened = false;

		/// <summary>
		/// Both tween services are created anew on each OpenInfoCard call, so the animation methods
		/// fail on a null service if the card has never been opened.
		/// </summary>
		private ITweenService _showHideInfoCardTextTweenService;
		private ITweenService _showHideInfoCardTweenService;
		#endregion


		#region Public Methods
		public bool GetIsOpened()
		{
			return _isOpened;
		}

		public string GetPortfolioNameText()
		{
			return _portfolioNameText.text;
		}
		#endregion


		#region Protected Methods
		/// <summary>
		/// Resets the card before it is filled and animated. It must run before either animation
		/// method because it creates the tween services they use. The icon and the table text end
		/// up transparent, waiting for the show animation to raise them.
		/// </summary>
		protected virtual void OpenInfoCard()
		{
			_showHideInfoCardTextTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_showHideInfoCardTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			// The three-argument Color constructor leaves alpha at 1; SetAlpha lowers it later
			// while the card fades.
			_backgroundRenderer.material.color = new Color(35.0f/255.0f, 37.0f/255.0f, 43.0f/255.0f);

			if (_closeButton != null)
			{
				// The close button is optional; when it is assigned, its icon and background
				// renderers are expected to be assigned too, since they are recolored here and in
				// SetAlpha without their own null check.
				_closeButton.AInitialize();

				_closeButton.onButtonPress = HandleCancelButtonPressed;
				_closeButton.EnableInputCollider();

				_closeButtonIconMaterial.material.color = new Color32(0xBA, 0xD0, 0xED, 0xFF);
				_closeButtonBackgroundMaterial.material.color = new Color32(0x23, 0x25, 0x2B, 0xFF);
			}

			// The icon starts fully transparent so it stays invisible until SetAlpha raises its
			// alpha during the show tween.
			Color investmentIconMaterialColor = _investmentStrategyIcon.material.color;
			investmentIconMaterialColor.a = 0.0f;
			_investmentStrategyIcon.material.color = investmentIconMaterialColor;

			InitializeInfoCardInformationPanel();
		}

		/// <summary>
		/// Builds the table rows in display order. Later updates find each row through GetLine by
		/// its LineType, so a row type added here also needs its own first-column and second-column
		/// setters and a dash in DisableBenchmarkRelatedInformation. The text starts at alpha 0 so
		/// nothing shows before the show animation.
		/// </summary>
		private void InitializeInfoCardInformationPanel()
		{
			string informationPanelFirstColumnHeaderText = "YOUR PORTFOLIO";
			string informationPanelSecondColumnHeaderText = "BENCHMARK";

			List<InfoCardInformationPanel.LineDataStruct> informationPanelLineData = new List<InfoCardInformationPanel.LineDataStruct>();
			InfoCardInformationPanel.LineDataStruct lineDataStruct = new InfoCardInformationPanel.LineDataStruct();

			lineDataStruct.lineType = InfoCardInformationLine.LineType.CUMULATIVE_RETURN;
			lineDataStruct.label = "Cumulative Return";
			informationPanelLineData.Add(lineDataStruct);

			lineDataStruct = new InfoCardInformationPanel.LineDataStruct();
			lineDataStruct.lineType = InfoCardInformationLine.LineType.GAIN;
			lineDataStruct.label = "Gain";
			informationPanelLineData.Add(lineDataStruct);

			lineDataStruct = new InfoCardInformationPanel.LineDataStruct();
			lineDataStruct.lineType = InfoCardInformationLine.LineType.PERIODIC_RETURN;
			lineDataStruct.label = "Periodic Return";
			informationPanelLineData.Add(lineDataStruct);

			lineDataStruct = new InfoCardInformationPanel.LineDataStruct();
			lineDataStruct.lineType = InfoCardInformationLine.LineType.RISK;
			lineDataStruct.label = "Risk";
			informationPanelLineData.Add(lineDataStruct);

			lineDataStruct = new InfoCardInformationPanel.LineDataStruct();
			lineDataStruct.lineType = InfoCardInformationLine.LineType.SHARPE_RATIO;
			lineDataStruct.label = "Sharpe Ratio";
			informationPanelLineData.Add(lineDataStruct);

			_informationPanel.Initialize(informationPanelFirstColumnHeaderText, informationPanelSecondColumnHeaderText, informationPanelLineData, string.Empty, string.Empty, ModeType.COMPETE);

			_informationPanel.SetTextAlpha(0.0f);
		}

		/// <summary>
		/// Ignores the finger event and only forwards the press to onButtonCancel; OpenInfoCard
		/// wires it as the close button's handler.
		/// </summary>
		protected void HandleCancelButtonPressed(FingerUpEvent p_fingerUpEvent)
		{
			if (onButtonCancel != null)
			{
				onButtonCancel();
			}
		}
		#endregion


		#region Public Methods
		public virtual void CloseInfoCard()
		{
		}

		public virtual void SetInteractable(bool p_value)
		{
		}

		/// <summary>
		/// Replaces only the alpha of each part and keeps its RGB, so it can be called on every
		/// frame with a value from 0 (hidden) to 1 (fully shown).
		/// </summary>
		public virtual void SetAlpha(float p_alpha)
		{
			if (_closeButton != null)
			{
				Color tempColor = _closeButtonIconMaterial.material.color;
				tempColor.a = p_alpha;
				_closeButtonIconMaterial.material.color = tempColor;

				tempColor = _closeButtonBackgroundMaterial.material.color;
				tempColor.a = p_alpha;
				_closeButtonBackgroundMaterial.material.color = tempColor;
			}

			_portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_alpha);
			_cashText.color = new Color(_cashText.color.r, _cashText.color.g, _cashText.color.b, p_alpha);
			_investmentStrategyIcon.material.color = new Color(_investmentStrategyIcon.material.color.r, _investmentStrategyIcon.material.color.g, _investmentStrategyIcon.material.color.b, p_alpha);
			
			Color backgroundColor = _backgroundRenderer.material.color;
			backgroundColor.a = p_alpha;
			_backgroundRenderer.material.color = backgroundColor;

			_informationPanel.SetTextAlpha(p_alpha);
			_informationPanel.SetBackgroundAlpha(p_alpha);
		}

		public void EnableInfoCard(bool p_enabled)
		{
			gameObject.SetActive(p_enabled);
		}

		/// <summary>
		/// Fills the header and both table columns. A benchmarkGain of exactly zero is taken as "no
		/// benchmark": every benchmark cell and the alpha/beta text then show dashes, even if other
		/// benchmark fields hold nonzero values.
		/// </summary>
		protected virtual void UpdatePopupInformation(UserPerformanceVO p_userPerformanceVO)
		{
			UpdatePorftolioNameText(p_userPerformanceVO);

			UpdateCashText(p_userPerformanceVO);

			// UpdateLogo reads _strategyType, so a subclass must set it before calling this.
			UpdateLogo();

			//Updating the Yours column values.
			UpdatePortfolioCumulativeReturnText(p_userPerformanceVO.portfolioCumulativeReturn);
			UpdatePortfolioGainText(p_userPerformanceVO.portfolioGain);
			UpdatePortfolioPeriodicReturnText(p_userPerformanceVO.portfolioPeriodicReturn);
			UpdatePortfolioRiskText(p_userPerformanceVO.portfolioRisk);
			UpdatePortfolioSharpeRatioText(p_userPerformanceVO.portfolioSharpeRatio);

			if (p_userPerformanceVO.benchmarkGain != 0)
			{
				//Updating the Benchmark column values.
				UpdateBenchmarkCumulativeReturnText(p_userPerformanceVO.benchmarkCumulativeReturn);
				UpdateBenchmarkGainText(p_userPerformanceVO.benchmarkGain);
				UpdateBenchmarkPeriodicReturnText(p_userPerformanceVO.benchmarkPeriodicReturn);
				UpdateBenchmarkRiskText(p_userPerformanceVO.benchmarkRisk);
				UpdateBenchmarkSharpeRatioText(p_userPerformanceVO.benchmarkSharpeRatio);

				UpdateBeltaToText(p_userPerformanceVO.alpha, p_userPerformanceVO.beta);
			}
			else
			{
				DisableBenchmarkRelatedInformation();
			}
		}

		/// <summary>
		/// Puts a dash in the second column of all five rows and in both alpha/beta fields.
		/// </summary>
		protected void DisableBenchmarkRelatedInformation()
		{
			_informationPanel.GetLine(InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetSecondColumnValue("-");
			_informationPanel.GetLine(InfoCardInformationLine.LineType.GAIN).SetSecondColumnValue("-");
			_informationPanel.GetLine(InfoCardInformationLine.LineType.PERIODIC_RETURN).SetSecondColumnValue("-");
			_informationPanel.GetLine(InfoCardInformationLine.LineType.RISK).SetSecondColumnValue("-");
			_informationPanel.GetLine(InfoCardInformationLine.LineType.SHARPE_RATIO).SetSecondColumnValue("-");

			_informationPanel.UpdateBeltaToText("-", "-");
		}

		protected virtual void UpdatePorftolioNameText(UserPerformanceVO p_userPerformanceVO)
		{
		}

		protected virtual void UpdateCashText(UserPerformanceVO p_userPerformanceVO)
		{
			// A format made only of '#' digits prints nothing for zero, hence the explicit "0".
			// For example, 1234567.8 becomes "1,234,568", shown after the currency symbol.
			string cashText = p_userPerformanceVO.portfolioMarketValue != 0.0f ? p_userPerformanceVO.portfolioMarketValue.ToString("###,###,###,###") : "0";
			_cashText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + cashText;
		}

		private void UpdateLogo()
		{
			// List.Find returns a default StrategyIcons when no entry matches, and its material is
			// null, so an unlisted strategy hides the icon instead of throwing.
			StrategyIcons logoMaterial = _listStrategyIcons.Find(x => x.strategyType == _strategyType);
			_investmentStrategyIcon.material = logoMaterial.strategyMaterial;
			_investmentStrategyIcon.enabled = logoMaterial.strategyMaterial != null;
		}

		private void UpdatePortfolioCumulativeReturnText(float p_value)
		{
			// The fraction is shown as a percentage with two decimals, for example 0.0523 becomes
			// "5.23%".
			_informationPanel.GetLine(InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetFirstColumnValue((p_value * 100).ToString("0.00") + "%");
		}

		private void UpdatePortfolioGainText(float p_value)
		{
			// Zero keeps the plain "0", because the all-'#' format would print an empty string;
			// 2500 becomes "2,500".
			string portfolioGain = p_value.ToString();
			if (p_value != 0.0f)
			{
				portfolioGain = p_value.ToString("###,###,###,###");
			}
			_informationPanel.GetLine(InfoCardInformationLine.LineType.GAIN).SetFirstColumnValue(BeltatoBackend.instance.UserManager.GetCurrencySymbol() + portfolioGain);
		}

		private void UpdatePortfolioPeriodicReturnText(float p_value)
		{
			// Zero shows as "0%", and any other value as a percentage with two decimals, for
			// example 0.015 gives "1.50%".
			string portfolioPeriodicReturn = p_value.ToString();
			if (p_value != 0.0f)
			{
				portfolioPeriodicReturn = (p_value * 100).ToString("0.00");
			}
			_informationPanel.GetLine(InfoCardInformationLine.LineType.PERIODIC_RETURN).SetFirstColumnValue(portfolioPeriodicReturn + "%");
		}

		private void UpdatePortfolioRiskText(float p_value)
		{
			float portfolioRisk = p_value;
			// Risk is shown as a percentage with no zero special case, so zero gives "0.00%".
			_informationPanel.GetLine(InfoCardInformationLine.LineType.RISK).SetFirstColumnValue((portfolioRisk * 100).ToString("0.00") + "%");
		}

		private void UpdatePortfolioSharpeRatioText(float p_value)
		{
			// The Sharpe ratio is shown as a plain number with two decimals, for example 1.234
			// gives "1.23".
			_informationPanel.GetLine(InfoCardInformationLine.LineType.SHARPE_RATIO).SetFirstColumnValue(p_value.ToString("0.00"));
		}

		/// <summary>
		/// The benchmark setters below use the same formats as the portfolio setters above, but
		/// write to the second column.
		/// </summary>
		private void UpdateBenchmarkCumulativeReturnText(float p_value)
		{
			_informationPanel.GetLine(InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetSecondColumnValue((p_value * 100).ToString("0.00") + "%");
		}

		private void UpdateBenchmarkGainText(float p_value)
		{
			string benchmarkGain = p_value.ToString();
			if (p_value != 0.0f)
			{
				benchmarkGain = p_value.ToString("###,###,###,###");
			}
			_informationPanel.GetLine(InfoCardInformationLine.LineType.GAIN).SetSecondColumnValue(BeltatoBackend.instance.UserManager.GetCurrencySymbol() + benchmarkGain);
		}

		private void UpdateBenchmarkPeriodicReturnText(float p_value)
		{
			string benchmarkPeriodicReturn = p_value.ToString();
			if (p_value != 0.0f)
			{
				benchmarkPeriodicReturn = (p_value * 100).ToString("0.00");
			}
			_informationPanel.GetLine(InfoCardInformationLine.LineType.PERIODIC_RETURN).SetSecondColumnValue(benchmarkPeriodicReturn + "%");
		}

		private void UpdateBenchmarkRiskText(float p_benchmarkRisk)
		{
			float benchmarkRisk = p_benchmarkRisk;
			_informationPanel.GetLine(InfoCardInformationLine.LineType.RISK).SetSecondColumnValue((benchmarkRisk * 100.0f).ToString("0.00") + "%");
		}

		private void UpdateBenchmarkSharpeRatioText(float p_portfolioSharpeRatio)
		{
			_informationPanel.GetLine(InfoCardInformationLine.LineType.SHARPE_RATIO).SetSecondColumnValue(p_portfolioSharpeRatio.ToString("0.00"));
		}

		private void UpdateBeltaToText(float p_alpha, float p_beta)
		{
			// Alpha and beta are formatted by InfoCardUtils, then handed to the panel together.
			string alpha = InfoCardUtils.ResolvePercentage(p_alpha);
			string beta = InfoCardUtils.ResolveValue(p_beta, "0.00");
			_informationPanel.UpdateBeltaToText(alpha, beta);
		}
		#endregion


		#region Open Close Animations
		/// <summary>
		/// Show animation. It records each business object's start world position and shape scale,
		/// moves the objects to the "3dOverlay" layer, then runs both tweens from 0 to 1.
		/// p_listSimpleBOFinalScale needs one entry per business object. OpenInfoCard must have run
		/// first.
		/// </summary>
		protected void StartShowInfoCardAnimationWithSimpleBO(Vector3 p_infoCardStartPosition, List<SimpleBusinessObject> p_listSimpleBO, List<Vector3> p_listSimpleBOFinalScale, Action p_callbackFinish = null, Action<float> p_callbackOnTween = null)
		{
			List<Vector3> __listSimpleBOStartPosition = new List<Vector3>();
			List<Vector3> __listSimpleBOStartScale = new List<Vector3>();
			
			for (int i = 0; i < p_listSimpleBO.Count; i++)
			{
				__listSimpleBOStartPosition.Add(p_listSimpleBO[i].transform.position);
				__listSimpleBOStartScale.Add(p_listSimpleBO[i].GetShapeScale());

				p_listSimpleBO[i].gameObject.SetLayerRecursively("3dOverlay");
			}

			string __portfolioNameString = _portfolioNameText.text;
			string __portfolioCashString = _cashText.text;

			int __currentTextIndex = 0;
			

			// The header texts become transparent before the tween starts, and nothing here raises
			// them again, so they stay hidden until a caller, such as a SetAlpha call from
			// p_callbackOnTween, restores their alpha.
			_portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, 0.0f);
			_cashText.color = new Color(_cashText.color.r, _cashText.color.g, _cashText.color.b, 0.0f);

			_informationPanel.DoTextAnimation(0.0f);
			
			_showHideInfoCardTextTweenService.StartNewTween(0.0f, 1.0f, _ConstAnimationDuration, EaseType.LINEAR,
				__Value =>
				{
					// Typewriter effect: the first floor(v × length) characters are shown. For
					// example, a 10-character name at v = 0.45 shows 4 characters; at v = 1 the
					// index equals the length, so the full string is restored.
					__currentTextIndex = Mathf.FloorToInt(__Value * __portfolioNameString.Length);
					_portfolioNameText.text = (__currentTextIndex < __portfolioNameString.Length) ? __portfolioNameString.Remove(__currentTextIndex) : __portfolioNameString;

					__currentTextIndex = Mathf.FloorToInt(__Value * __portfolioCashString.Length);
					_cashText.text = (__currentTextIndex < __portfolioCashString.Length) ? __portfolioCashString.Remove(__currentTextIndex) : __portfolioCashString;

					_informationPanel.DoTextAnimation(__Value);
				});

			_showHideInfoCardTweenService.StartNewTween(0.0f, 1.0f, _ConstAnimationDuration, EaseType.CUBIC_OUT,
				__Value =>
				{
					// The card slides from p_infoCardStartPosition to the local origin, halfway
					// there at v = 0.5, with z fixed at -5.
					Vector3 __newInfoCardPosition = p_infoCardStartPosition * (1.0f - __Value);
					transform.localPosition = new Vector3(__newInfoCardPosition.x, __newInfoCardPosition.y, -5);

					for (int i = 0; i < p_listSimpleBO.Count; i++)
					{
						// Each object is blended linearly from its recorded start toward the
						// strategy icon's current world position, and its shape scale from its
						// start toward its final scale, with z forced to 1.
						Vector3 __newSimpleBOPosition = (__listSimpleBOStartPosition[i] * (1.0f - __Value)) + (_investmentStrategyIcon.transform.position * (__Value));
						p_listSimpleBO[i].transform.position = __newSimpleBOPosition;

						Vector3 __newShapeScale = (__listSimpleBOStartScale[i] * (1.0f - __Value)) + (p_listSimpleBOFinalScale[i] * __Value);
						p_listSimpleBO[i].SetShapeSize(new Vector3(__newShapeScale.x, __newShapeScale.y, 1.0f));
					}

					if (p_callbackOnTween != null)
					{
						p_callbackOnTween(__Value);
					}

					if (onAnimate != null)
					{
						onAnimate(__Value);
					}
				},
				() =>
				{
					if (p_callbackFinish != null)
					{
						p_callbackFinish();
					}
				});
		}


		/// <summary>
		/// Reverse animation: both tweens run from 1 to 0. The card moves from its current local
		/// position to p_infoCardFinalPosition, and the business objects return to the "Default"
		/// layer. They blend toward their entries in p_listSimpleBOFinalPosition and
		/// p_listSimpleBOFinalScale, which need one entry per object.
		/// </summary>
		protected void StartCloseInfoCardAnimationWithSimpleBO(Vector3 p_infoCardFinalPosition, List<SimpleBusinessObject> p_listSimpleBO, List<Vector3> p_listSimpleBOFinalPosition, List<Vector3> p_listSimpleBOFinalScale, Action p_callbackFinish = null, Action<float> p_callbackOnTween = null)
		{
			Vector3 __startInfoCardPosition = transform.localPosition;
			// The start and the offset are captured once, so the card's motion does not depend on
			// its position while the tween runs.
			Vector3 __distanceToFinalInfoCardPosition = p_infoCardFinalPosition - __startInfoCardPosition;

			List<Vector3> __listSimpleBOStartPosition = new List<Vector3>();
			List<Vector3> __listSimpleBOStartScale = new List<Vector3>();

			for (int i = 0; i < p_listSimpleBO.Count; i++)
			{
				__listSimpleBOStartPosition.Add(p_listSimpleBO[i].transform.position);
				__listSimpleBOStartScale.Add(p_listSimpleBO[i].GetShapeScale());

				p_listSimpleBO[i].gameObject.SetLayerRecursively("Default");
			}

			string __portfolioNameString = _portfolioNameText.text;
			string __portfolioCashString = _cashText.text;

			int __currentTextIndex = 0;

			_showHideInfoCardTextTweenService.StartNewTween(1.0f, 0.0f, _ConstAnimationDuration, EaseType.LINEAR,
				__Value =>
				{
					// Same truncation as in the show animation, but with falling progress, so the
					// texts are erased from the end; at v = 1 the full string stays.
					__currentTextIndex = Mathf.FloorToInt(__Value * __portfolioNameString.Length);
					_portfolioNameText.text = (__currentTextIndex < __portfolioNameString.Length) ? __portfolioNameString.Remove(__currentTextIndex) : __portfolioNameString;

					__currentTextIndex = Mathf.FloorToInt(__Value * __portfolioCashString.Length);
					_cashText.text = (__currentTextIndex < __portfolioCashString.Length) ? __portfolioCashString.Remove(__currentTextIndex) : __portfolioCashString;

					_informationPanel.DoTextAnimation(__Value);
				});

			_showHideInfoCardTweenService.StartNewTween(1.0f, 0.0f, _ConstAnimationDuration, EaseType.CUBIC_OUT,
				__Value =>
				{
					// At v = 1 the card stays at its start, and at v = 0 it sits at start +
					// distance, the final position; z is fixed at -1.
					Vector3 __newInfoCardPosition = __startInfoCardPosition + (__distanceToFinalInfoCardPosition * (1.0f - __Value));
					transform.localPosition = new Vector3(__newInfoCardPosition.x, __newInfoCardPosition.y, -1);

					for (int i = 0; i < p_listSimpleBO.Count; i++)
					{
						// For progress between 0 and 1, |v − 1| equals 1 − v, so this is a linear
						// blend from the recorded start (v = 1) to the final value (v = 0); the
						// scale line below works the same way.
						Vector3 __newSimpleBOPosition = (__listSimpleBOStartPosition[i] * (__Value)) + (p_listSimpleBOFinalPosition[i] * Mathf.Abs(__Value - 1.0f));
						p_listSimpleBO[i].transform.position = __newSimpleBOPosition;

						Vector3 __newShapeScale = (__listSimpleBOStartScale[i] * (__Value)) + (p_listSimpleBOFinalScale[i] * Mathf.Abs(__Value - 1.0f));
						p_listSimpleBO[i].SetShapeSize(new Vector2(__newShapeScale.x, __newShapeScale.y));
					}

					if (p_callbackOnTween != null)
					{
						p_callbackOnTween(__Value);
					}

					if (onAnimate != null)
					{
						onAnimate(__Value);
					}
				},
				() =>
				{
					if (p_callbackFinish != null)
					{
						p_callbackFinish();
					}
				});
		}
		#endregion


		public SimpleInfoCardType GetInfoCardType()
		{
			return _simpleInfoCardType;
		}


		/// <summary>
		/// Inspector-editable pairing of a strategy type with the material UpdateLogo shows for it.
		/// </summary>
		[Serializable]
		public struct StrategyIcons
		{
			public StrategyType strategyType;
			public Material strategyMaterial;
		}
	}
}
