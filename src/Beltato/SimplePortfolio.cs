using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
	/// <summary>
	/// Shape for a portfolio on a card. Which branch of initialization and depth offset applies
	/// depends on portfolioType, which is a public field and must be set before AInitialize and
	/// GetZOffset are used.
	/// </summary>
	public class SimplePortfolio : SimpleBusinessObject
	{
		//Pairs a strategy type with the symbol shown for it.
		[System.Serializable]
		public class PortfolioStrategySymbolStruct
		{
			public StrategyType strategyType;
			public Texture strategySymbol;
		}

		//Various serialized references and components
		[SerializeField]
		private List<PortfolioStrategySymbolStruct> _listPortfolioStrategySymbols;

		[SerializeField]
		private MeshRenderer _portfolioSymbolImage;

		[SerializeField]
		private List<Renderer> _listShapeComponentRenderers;

		[SerializeField]
		private TextMesh _numberText;


		//Private variables.
		private StrategyType _strategyType;
		private int _order;
		private Color _portfolioColor;

		//Public Variables
		public PortfolioType portfolioType;



		//Overrides

		public override void AInitialize(params object[] p_args)
		{
			if (p_args != null)
			{
				// Argument layout: [0] PortfolioType, [1] StrategyType for STRATEGY or the
				// sub-portfolio number for STRATEGY_SUB, [2] order, [3] closed flag read only for
				// STRATEGY_SUB. Any other type still needs at least three arguments, because [2]
				// is always read.
				switch (((PortfolioType)p_args[0]))
				{
				case PortfolioType.STRATEGY:
					InitializeStrategyPortfolio((StrategyType)p_args[1]);
					break;
				case PortfolioType.STRATEGY_SUB:
					InitializeSubStrategyPortfolio((int)p_args[1], (bool)p_args[3]);
					break;
				default:
					break;
				}
				// The order is stored after the switch for every type. It feeds GetZOffset for
				// MASTER and STRATEGY.
				_order = (int)p_args[2];
			}
		}

		public override void AUpdate()
		{
		}

		public override void Clear()
		{
		}

		public override void SetColliderEnabled(bool p_enable)
		{
		}

		//Specific methods for this object.

		private void InitializeStrategyPortfolio(StrategyType p_strategyType)
		{
			_portfolioSymbolImage.enabled = true;
			_strategyType = p_strategyType;

			// The first matching entry wins. If no entry matches, the symbol image stays enabled
			// and keeps whatever texture it already had.
			for (int i = 0; i < _listPortfolioStrategySymbols.Count; i++)
			{
				if (_listPortfolioStrategySymbols[i].strategyType == p_strategyType)
				{
					_portfolioSymbolImage.material.mainTexture = _listPortfolioStrategySymbols[i].strategySymbol;
					break;
				}
			}
		}

		//This method is called when this object is instantiated and initialized. This is its factory methods basically.
		//Use this method to initialize the subportfolio components, like numbers, shape sizes, etc.
		private void InitializeSubStrategyPortfolio(int p_subPortfolioNumber, bool p_isClosed)
		{
			// Each sub-portfolio is pushed toward the viewer by 0.05 per number, so number 3 moves
			// -0.15 on z. The shift is added to the current position, so initializing twice on the
			// same object stacks it.
			transform.localPosition += new Vector3(0, 0, -.05f * p_subPortfolioNumber);

			// GetPortfolioNumber and GetZOffset read this text back, so it must stay a plain
			// integer.
			_numberText.text = p_subPortfolioNumber.ToString();

			//if the subportfolio is closed, set up the graphics as disabled, otherwise as enabled.
			UpdateStateGraphics(p_isClosed);
		}

		public string GetPortfolioNumber()
		{
			return _numberText.text;
		}

		public int GetOrder()
		{
			return _order;
		}

		public StrategyType GetInvestmentStrategy()
		{
			return _strategyType;
		}

		//In this section the Update shape functions are overriden to update more renderers.

		public override void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
		{
			base.UpdateGraphicsRendering(p_cardLocalScale);
		}

		//This is called whenever the card changes in size, updates the portfolio shape renderers.
		public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
		{
			base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);


			// The shape material is written only when the scale differs. The component renderers
			// below are always written.
			if (new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1) != shapeRenderer.material.GetVector("_CardLocalScale"))
			{
				shapeRenderer.material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
			}

			for (int i = 0; i < _listShapeComponentRenderers.Count; i++)
			{
				_listShapeComponentRenderers[i].material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
			}
		}

		//This is called whenever the shape changes in size or position, updates the portfolio shape renderers.
		public override void UpdateGraphicsRenderingTransformLocalPosition()
		{
			base.UpdateGraphicsRenderingTransformLocalPosition();

			// Every piece gets the parent's local position, but each piece gets its own local
			// scale.
			shapeRenderer.material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z, 1));
			shapeRenderer.material.SetVector("_TransformLocalScale", new Vector4(shapeRenderer.transform.localScale.x, shapeRenderer.transform.localScale.y, shapeRenderer.transform.localScale.z, 1));

			for (int i = 0; i < _listShapeComponentRenderers.Count; i++)
			{
				_listShapeComponentRenderers[i].material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z, 1));
				_listShapeComponentRenderers[i].material.SetVector("_TransformLocalScale", new Vector4(_listShapeComponentRenderers[i].transform.localScale.x, _listShapeComponentRenderers[i].transform.localScale.y, _listShapeComponentRenderers[i].transform.localScale.z, 1));
			}
		}

		//This method resets the card so a new one can use this pool object. 
		public override void ResetGraphicsRendering()
		{
			base.ResetGraphicsRendering();

			// 999 is written to every axis as the reset value for a pooled object. It also differs
			// from any real card scale, so the next UpdateGraphicsRenderingCardLocalScale always
			// writes the new scale.
			shapeRenderer.material.SetVector("_CardLocalScale", new Vector4(999, 999, 999, 1));
			for (int i = 0; i < _listShapeComponentRenderers.Count; i++)
			{
				_listShapeComponentRenderers[i].material.SetVector("_CardLocalScale", new Vector4(999, 999, 999, 1));
			}
		}

		//Extra methods for all porfolio
		public override void SetAlpha(float p_alpha)
		{
			base.SetAlpha(p_alpha);

			if (portfolioType == PortfolioType.STRATEGY_SUB)
			{
				// Number text is drawn black, and only its alpha follows the portfolio.
				_numberText.color = new Color(0, 0, 0, p_alpha);
				_numberText.GetComponent<Renderer>().material.color = new Color(0, 0, 0, p_alpha);
			}

			SetShapeRendererAlpha(p_alpha);
		}

		//This method sets colors and renderers upon initialization
		private void InitializePortfolioColorsAndRenderers()
		{
			InitializeShapeMaterial(shapeRenderer, true);
			shapeRenderer.enabled = true;

			if (portfolioType == PortfolioType.MASTER)
			{
				//Shape Components
				//The generic loop for the shape components
				for (int i = 0; i < _listShapeComponentRenderers.Count; i++)
				{
					InitializeShapeMaterial(_listShapeComponentRenderers[i], true);

					//Specific for any components that need a unified color.
					if (_listShapeComponentRenderers[i].gameObject.name == "PortfolioOutline")
					{
						// The outline and center are forced to full alpha, whatever alpha their
						// materials had.
						Color temp = new Color(_listShapeComponentRenderers[i].material.color.r,
											_listShapeComponentRenderers[i].material.color.g,
											_listShapeComponentRenderers[i].material.color.b, 1.0f);

						_listShapeComponentRenderers[i].material.color = temp;
					}
					//Specific for any components that need a unified color.
					else if (_listShapeComponentRenderers[i].gameObject.name == "Center")
					{
						Color temp = new Color(_listShapeComponentRenderers[i].material.color.r,
											_listShapeComponentRenderers[i].material.color.g,
											_listShapeComponentRenderers[i].material.color.b, 1.0f);

						_listShapeComponentRenderers[i].material.color = temp;
					}

					_listShapeComponentRenderers[i].enabled = true;
				}
			}
			else if (portfolioType == PortfolioType.STRATEGY_SUB)
			{
				// STRATEGY_SUB uses only the first component renderer and needs at least one in
				// the list.
				InitializeShapeMaterial(_listShapeComponentRenderers[0], true);

				//Shape
				_listShapeComponentRenderers[0].material.color = new Color(_listShapeComponentRenderers[0].material.color.r,
																			_listShapeComponentRenderers[0].material.color.g,
																			_listShapeComponentRenderers[0].material.color.b, 1.0f);
				_listShapeComponentRenderers[0].enabled = true;

				//Text
				_numberText.color = new Color(0, 0, 0, 1);
				_numberText.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 1);
			}
			else if (portfolioType != PortfolioType.BLANK)
			{
				//The generic loop for the shape components
				for (int i = 0; i < _listShapeComponentRenderers.Count; i++)
				{
					InitializeShapeMaterial(_listShapeComponentRenderers[i], true);

					//Specific for any components that need a unified color.
					if (_listShapeComponentRenderers[i].gameObject.name == "PortfolioOutline" || _listShapeComponentRenderers[i].gameObject.name == "PortfolioShadow")
					{
						Color temp = new Color(_listShapeComponentRenderers[i].material.color.r,
											_listShapeComponentRenderers[i].material.color.g,
											_listShapeComponentRenderers[i].material.color.b, 1.0f);

						_listShapeComponentRenderers[i].material.color = temp;
					}
					//Specific for any components that need a unified color.
					else if (_listShapeComponentRenderers[i].gameObject.name == "PortfolioCenter")
					{
						Color temp = new Color(_listShapeComponentRenderers[i].material.color.r,
											_listShapeComponentRenderers[i].material.color.g,
											_listShapeComponentRenderers[i].material.color.b, 1.0f);

						_listShapeComponentRenderers[i].material.color = temp;
					}

					_listShapeComponentRenderers[i].enabled = true;
				}
			}

		}

		//Update the scale of the portfolios.
		public override void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders)
		{
			shapeRenderer.transform.localScale = p_shapeSize;
		}

		//This is for changing the alpha of the Portfolio shapes plus the rest of the components.
		public override void SetShapeRendererAlpha(float p_alpha)
		{
			base.SetShapeRendererAlpha(p_alpha);

			// A factor of 1 leaves the alpha unchanged. The base alpha is applied twice: first
			// with the raw value and then with the scaled one.
			float factor = 1.0f;
			float alphaToUse = p_alpha * factor;

			//Shapes
			for (int i = 0; i < _listShapeComponentRenderers.Count; i++)
			{
				//Set the material correctly by transparency mode.
				if (p_alpha == 1.0f)
				{
					InitializeShapeMaterial(_listShapeComponentRenderers[i], true);
				}
				else if (p_alpha > 0.0f)
				{
					InitializeShapeMaterial(_listShapeComponentRenderers[i], false);
				}

				Color temp = new Color(_listShapeComponentRenderers[i].material.color.r,
					_listShapeComponentRenderers[i].material.color.g,
					_listShapeComponentRenderers[i].material.color.b, alphaToUse);

				_listShapeComponentRenderers[i].material.color = temp;

				//Disable the renderer if it's not visible
				if (p_alpha > 0.0f)
				{
					_listShapeComponentRenderers[i].enabled = true;
				}
				else
				{
					_listShapeComponentRenderers[i].enabled = false;
				}
			}

			//Set the main shape material correctly by transparency mode.
			if (p_alpha == 1.0f)
			{
				InitializeShapeMaterial(shapeRenderer, true);
			}
			else if (p_alpha > 0.0f)
			{
				InitializeShapeMaterial(shapeRenderer, false);
			}

			base.SetShapeRendererAlpha(alphaToUse);
		}

		private void InitializeShapeMaterial(Renderer p_shapePieceRenderer, bool p_opaqueMaterial)
		{
			Material oldMaterial = p_shapePieceRenderer.GetComponent<Renderer>().material;

			// These named pieces get a fixed colour on every call: dark grey for the shadow and
			// white for the rest. Any alpha they had is wiped out until SetShapeRendererAlpha sets
			// it again.
			if (p_shapePieceRenderer.gameObject.name == "PortfolioOutline" || p_shapePieceRenderer.gameObject.name == "PortfolioShadow" || p_shapePieceRenderer.gameObject.name == "PortfolioWhiteCenter")
			{

				if (p_shapePieceRenderer.gameObject.name == "PortfolioShadow")
					p_shapePieceRenderer.GetComponent<Renderer>().material.color = new Color(64.0f / 255.0f, 64.0f / 255.0f, 64.0f / 255.0f, 1.0f);
				else
					p_shapePieceRenderer.GetComponent<Renderer>().material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			}

			// When the material instance changes, the shader vectors are copied across, so the
			// card clipping and transform data survive the switch.
			if (p_shapePieceRenderer.material != oldMaterial) //Only change material values before unlocking and if the material has changed
			{
				p_shapePieceRenderer.material.SetVector("_CardLocalScale", oldMaterial.GetVector("_CardLocalScale"));
				p_shapePieceRenderer.material.SetVector("_TransformLocalScale", oldMaterial.GetVector("_TransformLocalScale"));
				p_shapePieceRenderer.material.SetVector("_TransformLocalPosition", oldMaterial.GetVector("_TransformLocalPosition"));
			}
		}


		//In this method there's a simple factor 20 used for the zOffset to try and fix problem when
		//Portfolio Strategy types go into the master.
		public override float GetZOffset()
		{
			// Each type starts at a deeper base offset: -0.025 for MASTER, -0.075 for STRATEGY and
			// -0.125 for STRATEGY_SUB. Each order step adds another -0.05, so a STRATEGY at order
			// 2 gets -0.175.
			if (portfolioType == PortfolioType.MASTER)
			{
				return (-.025f - ((float)_order / 20));
			}
			else if (portfolioType == PortfolioType.STRATEGY)
			{
				return (-.075f - ((float)_order / 20));
			}
			else if (portfolioType == PortfolioType.STRATEGY_SUB)
			{
				// The sub-portfolio number is parsed back from the label text. Text that is not a
				// number throws a FormatException.
				float zOffset = (float)(Convert.ToInt32(_numberText.text));
				return (-.125f - ((float)zOffset / 20));
			}

			return 0.0f;
		}

		//Update the state based on closed value
		public void UpdateStateGraphics(bool p_isClosed)
		{
			// The closed branch hides the first component renderer's object and the open branch
			// shows it. Both set the number text to the activated info colour. The shape and
			// symbol colours differ.
			if (p_isClosed)
			{
				_portfolioColor = CompetePortfolioColors.DeactivatedShapeColor;
				if (_numberText != null)
				{
					_numberText.color = CompetePortfolioColors.ActivatedInfoColor;
					_numberText.GetComponent<MeshRenderer>().material.color = CompetePortfolioColors.ActivatedInfoColor;
				}

				if (_portfolioSymbolImage != null)
				{
					_portfolioSymbolImage.material.color = CompetePortfolioColors.DeactivatedInfoColor;
				}

				// Portfolio outline
				if (_listShapeComponentRenderers != null && _listShapeComponentRenderers.Count > 0)
				{
					_listShapeComponentRenderers[0].gameObject.SetActive(false);
				}
			}
			else
			{
				_portfolioColor = CompetePortfolioColors.ActivatedShapeColor;
				if (_numberText != null)
				{
					_numberText.color = CompetePortfolioColors.ActivatedInfoColor;
					_numberText.GetComponent<MeshRenderer>().material.color = CompetePortfolioColors.ActivatedInfoColor;
				}

				if (_portfolioSymbolImage != null)
				{
					_portfolioSymbolImage.material.color = CompetePortfolioColors.ActivatedInfoColor;
				}

				// Portfolio outline
				if (_listShapeComponentRenderers != null && _listShapeComponentRenderers.Count > 0)
				{
					_listShapeComponentRenderers[0].gameObject.SetActive(true);
				}
			}

			// The shape colour is applied after the branch, so it always matches the closed state.
			shapeRenderer.material.color = _portfolioColor;
		}

	}
}
