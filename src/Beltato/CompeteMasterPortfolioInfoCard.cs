/*
 * Drives the card that shows a master portfolio. It opens from the portfolio's own world position
 * and reveals the name and cash texts with a typing animation. It fills a preview with pooled
 * objects for the strategy sub-portfolios that have data on the current date, and offers
 * create-strategy buttons that raise onPressedCreatePortfolioButton with the chosen StrategyType.
 * AInitialize and then InitSubscriptionButtonController must run before OpenInfoCard, because
 * opening and closing call the subscription controller directly. _analysedPortfolio and
 * _canCreatePortfolios are set when the card opens and are read when the buttons are activated.
 * The restriction trigger is switched on and off opposite to the buttons through EnableInputs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Albeza;
using Beltato.Static;
using Beltato.Static.Popup;
using Beltato.Hub;
using Albeza.Utilities;

namespace Beltato
{
	/// <summary>
	/// Information Card for viewing the details of Portfolio.
	/// </summary>
	public class CompeteMasterPortfolioInfoCard : CompetePortfolioInfoCard
	{
		//Event Externally Listenable.
		public event Action<StrategyType> onPressedCreatePortfolioButton;
		
		//Card Attributes.
		[SerializeField]
		private TextMeshPro _createPortfolioTittle;
		/// <summary>
		/// Each button reports its own StrategyType through onButtonPressed;
		/// HandleCreatePortfolioButton passes it on to onPressedCreatePortfolioButton.
		/// </summary>
		[SerializeField]
		private List<CreatePortfolioButton> listCreatePortfolioButton;

		//Restriction Trigger.
		[Header("Restriction Trigger")]
		[SerializeField]
		private FingerGestureListener _restrictionTriggerFingerGesture;

		//Hints.
		[Header("Hints References")]
		[SerializeField]
		protected Transform _portfolioPreviewOutline;		//Preview Contents Card.
		[SerializeField]
		protected Transform _createSubportfolioOutline;		//Create Subportfolio Buttons.
		/// <summary>
		/// Outline measured by GetFreeformButtonOutlineDimension and
		/// GetFreeformButtonOutlinePosition, in the same way as the two outlines above.
		/// </summary>
		[SerializeField]
		protected Transform _freeformOutline;

		//Internal Attributes.
		//Others.
		private bool _canCreatePortfolios = true;			//Flag to determine if the user is allowed to try create any portfolios.
		
		//Subscription Button.
		[Header("Subscription")]
		[SerializeField]
		private ButtonFingerGesture _subscriptionButton;
		/// <summary>
		/// Handed to the subscription controller together with _subscriptionButton when
		/// InitSubscriptionButtonController runs.
		/// </summary>
		[SerializeField]
		private GameObjectComponent _subscriptionButtonGO;
		/// <summary>
		/// SetAlpha fades each renderer's material color; reading .material makes Unity give that
		/// renderer its own material instance.
		/// </summary>
		[SerializeField]
		private MeshRenderer[] _subscriptionButtonRenderers;
		[SerializeField]
		private TextMeshPro _subscriptionButtonText;
		/// <summary>
		/// Stays null until InitSubscriptionButtonController runs; OpenInfoCard, CloseInfoCard and
		/// the button helpers call it without a null check.
		/// </summary>
		private ICompeteSubscriptionButtonController _subscriptionButtonController;
		
		#region Properties.
		/// <summary>
		/// A cast with 'as', so it is null when the attributes are of another type; OpenInfoCard
		/// and the update methods then read canEditContents, currentDate and currentStep from it,
		/// which requires CompetePortfolioInfoCardAttributes.
		/// </summary>
		private CompetePortfolioInfoCardAttributes _competePortfolioAttributes { get { return _baseCompetePortfolioAttributes as CompetePortfolioInfoCardAttributes; } }
		#endregion Properties.
		
		//Initialization Function.
		public override void AInitialize()
		{
			//Initialize Base Info stuffs.
			base.AInitialize();
			
			//Initialize Local Attributes.
			InitializeCreatePortfolioButtons();
			// Right after initialization the trigger is hidden and unsubscribed, so taps do
			// nothing until EnableInputs(false) or ActivateRestrictionTriggers turns it on.
			InitializeRestrictionTrigger();
			DeactivateRestrictionTriggers();
		}
		
		//Initializes the subscription button controller.
		public void InitSubscriptionButtonController( CompeteSubscriptionScreenController p_subscriptionScreenController, 
			ISubscriptionPurchaseController p_subscriptionPurchaseController)
		{
			// The gesture button is initialized before the controller is built around it together
			// with the backend purchase manager, products bucket and error popup.
			_subscriptionButton.AInitialize();
			_subscriptionButtonController = new CompeteSubscriptionButtonController( _subscriptionButton, 
																					 _subscriptionButtonGO, 
																					 BeltatoBackend.instance.InAppPurchaseManager,
																					 p_subscriptionScreenController,
																					 p_subscriptionPurchaseController, 
																					 BeltatoBackend.instance.productsBucket, 
																					 ErrorPopup.Instance);
			// Hidden until StartOpenInfoCardAnimation calls Show, so the button is not visible
			// before a portfolio is opened.
			_subscriptionButtonController.Hide();
		}

		//Initialize Create Portfolio Button Attributes.
		private void InitializeCreatePortfolioButtons()
		{
			// Each button starts DEACTIVATED with no handler attached; only
			// ActivateCreatePortfolioButtons subscribes a button and sets it ACTIVATED.
			for( int i = 0; i < listCreatePortfolioButton.Count; i++ )
			{
				listCreatePortfolioButton[i].AInitialize();
				listCreatePortfolioButton[i].onButtonPressed -= HandleCreatePortfolioButton;
				listCreatePortfolioButton[i].SetCurrentState( CreatePortfolioButton.CreatePortfolioButtonState.DEACTIVATED );
			}
		}
		
		//Initializes the Restriction Trigger.
		private void InitializeRestrictionTrigger()
		{
			//Initialize Restriction Trigger.
			_restrictionTriggerFingerGesture.AInitialize();
		}
		
		//Fetch Card Information Based on the Information Card Attributes.
		public override void OpenInfoCard( InfoCardAttributes p_attributes )
		{
			#region PARSING ATTRIBUTES.
			// Set before base.OpenInfoCard so that the rest of opening can use it; businessObject
			// must be a Portfolio, because StartOpenInfoCardAnimation reads p_portfolio.transform.
			_analysedPortfolio = p_attributes.businessObject as Portfolio;
			#endregion PARSING ATTRIBUTES.
			
			//Open Info Card.
			base.OpenInfoCard( p_attributes );

			// Text panel animation reset to 0 and the three texts hidden, so
			// ShowPortfolioInformationAnimation can reveal them from nothing.
			_informationPanel.DoTextAnimation( 0 );
			_portfolioNameText.gameObject.SetActive( false );
			_portfolioCashText.gameObject.SetActive( false );
			_unnalocatedCashValueText.gameObject.SetActive( false );
			
			//Start Open Info Card, relying on Top Bar and Bottom Bar Animations to Fade Background into having Dim Effect.
			EnableInfoCard( true );
			// Exit trigger starts fully transparent; the show tween's update callback raises it
			// step by step.
			onRequestSetInfoCardExitTriggerAlpha?.Invoke( 0f );

			// Must run before StartOpenInfoCardAnimation: it stores _canCreatePortfolios and
			// writes the name and cash texts, and ShowPortfolioInformationAnimation captures those
			// strings when it starts.
			UpdateInformationForAnalysedPortfolio( _competePortfolioAttributes.canEditContents, _competePortfolioAttributes.benchmarkCompositeIndexData );
			
			// canEditContents doubles as the "can create new portfolios" flag here.
			StartOpenInfoCardAnimation( _analysedPortfolio, _competePortfolioAttributes.canEditContents );
			GetPortfolioPreviewData( "Loading Securities.." );
		}
		
		//Intermediary to open info card animation to also handle asynchronous animation for the Create Portfolio Buttons.
		private void StartOpenInfoCardAnimation( Portfolio p_portfolio, bool p_canEditContents )
		{
			//Disable Close Button.
			DisableCloseButton( );

			//Starting Position.
			Vector3 startPosition = p_portfolio.transform.position;
			// The card starts at the portfolio's position and the show animation moves it from
			// there to its open position.
			transform.position = startPosition;				//Set to portfolio position after position before going to the end position.
			
			// Saved so that StartHideInfoCardAnimation can send the card back to the same spot.
			_analysedPortfolioOriginalPosition = p_portfolio.transform.position;

			_subscriptionButtonController.Show();

			//Start Portfolio Showcase Animation.
			ShowPortfolioInformationAnimation();

			// On finish, EnableInputs(true, true) activates the buttons and hides the restriction
			// trigger before onFinishedOpenInfoCard is raised; each update drives the card alpha
			// with the tween value and scales the exit trigger alpha by ANIMATION_DURATION.
			StartShowInfoCardAnimation( startPosition, () =>
			{
				EnableCloseButton();
				EnableInputs( true, true );
				
				//Call On Done Open Info Card Callback.
				onFinishedOpenInfoCard?.Invoke( _infoCardType );
			}, ( p_value ) =>
			{
				//Set Info Card Exit Trigger Alpha.
				onRequestSetInfoCardExitTriggerAlpha?.Invoke( p_value * ANIMATION_DURATION );
				
				//Set Alpha.
				SetAlpha( p_value );
			} );
		}
		
		/// <summary>
		/// Subscription input is turned off first, so the button cannot be pressed while the card
		/// closes.
		/// </summary>
		public override void CloseInfoCard( bool p_isCancel = false )
		{
			//Disable Input
			_subscriptionButtonController.DisableInput();
			
			base.CloseInfoCard( p_isCancel );
		}
		
		/// <summary>
		/// Fades the showcase out and runs the close animation back to
		/// _analysedPortfolioOriginalPosition; card disabling, subscription hiding and the leave
		/// callback all wait for that animation to finish.
		/// </summary>
		protected override void StartHideInfoCardAnimation( bool p_isCancel )
		{
			//Portfolio Showcase Hide Animation.
			HidePortfolioInformationAnimation();
			
			//End Position based on saved original position.
			List<Vector3> originalListPosition = new List<Vector3>();
			List<Vector3> originalListScale = new List<Vector3>();

			originalListPosition.Add( _analysedPortfolioOriginalPosition );
			originalListScale.Add( _analysedPortfolioOriginalScale );

			//Start Close Info Card.
			StartCloseInfoCardAnimation( _analysedPortfolioOriginalPosition, () =>
			{
				//Disable
				EnableInfoCard( false );
				
				//Hide Subscription Button.
				_subscriptionButtonController.Hide();
				// Cleared before onFinishedCloseInfoCard fires, so code run from that callback
				// sees no analysed portfolio.
				_analysedPortfolio = null;
				
				//Call On Finish Callback.
				onFinishedCloseInfoCard?.Invoke( _infoCardType, CreateInfoCardLeaveAttributes( p_isCancel ) );
			}, ( p_value ) =>
			{
				//Set Info Card Exit Trigger Alpha.
				onRequestSetInfoCardExitTriggerAlpha?.Invoke( p_value * ANIMATION_DURATION );
				
				//Set Alpha.
				SetAlpha( p_value );
			} );
		}
		
		/// <summary>
		/// Only page entries of type STRATEGY whose dictDataPerDate holds currentDate become
		/// preview objects; the rest are skipped. The index passed to AInitialize is the entry's
		/// position in the full page list, so a page of [strategy, other, strategy] gives indices 0
		/// and 2.
		/// </summary>
		protected override void InstantiatePortfolioPreviewSimpleObjects( CompetePaginationObject p_requestData )
		{
			for( int i = 0; i < p_requestData.listPortfolioPageData.Count; i++ )
			{
				PortfolioPaginationObject portfolioPageData = p_requestData.listPortfolioPageData[i];
				
				if( portfolioPageData.dictDataPerDate != null && 
				    portfolioPageData.dictDataPerDate.ContainsKey( _competePortfolioAttributes.currentDate ) &&
				    portfolioPageData.portfolioType == PortfolioType.STRATEGY )
				{
					SimpleBusinessObject simpleBusinessObject = null;
					{
						// Each object comes from the SIMPLE_STRATEGY_PORTFOLIO pool and is fetched
						// as a SimpleBusinessObject.
						simpleBusinessObject = PoolManager.Instance.Spawn( PoolManager.PoolType.SIMPLE_STRATEGY_PORTFOLIO, null, false, true ).GetComponent<SimpleBusinessObject>();
						simpleBusinessObject.AInitialize( portfolioPageData.portfolioType,
						                                  portfolioPageData.investmentStrategy,
						                                  i );
						// Return and risk axes both come from the same current-date entry, using
						// its cumulative values.
						simpleBusinessObject.SetAxisValue( Card.AxisValueType.RETURN, portfolioPageData.dictDataPerDate[_competePortfolioAttributes.currentDate].cumulativeReturn );
						simpleBusinessObject.SetAxisValue( Card.AxisValueType.RISK, portfolioPageData.dictDataPerDate[_competePortfolioAttributes.currentDate].cumulativeRisk );
						// Every strategy preview object gets the same fixed half-unit shape size.
						simpleBusinessObject.SetShapeSize( new Vector3( 0.5f, 0.5f, 1f ), false );
					}
					
					//Add To Simple Business Object Group.
					if( !_dictPortfolioPreviewCardBusinessObjects.ContainsKey( SimpleBusinessObject.SimpleBusinessObjectType.STRATEGY_PORTFOLIO ) )
					{
						_dictPortfolioPreviewCardBusinessObjects.Add( SimpleBusinessObject.SimpleBusinessObjectType.STRATEGY_PORTFOLIO, new List<SimpleBusinessObject>() );
					}
					
					// The layer is applied to the whole hierarchy of the spawned object, not just
					// its root.
					AUtilities.SetLayerRecursively( simpleBusinessObject.gameObject, "3dOverlay" );
					
					_dictPortfolioPreviewCardBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.STRATEGY_PORTFOLIO].Add( simpleBusinessObject );
				}
			}
		}

		/// <summary>
		/// Builds the count label from the STRATEGY_PORTFOLIO list: 1 gives "1 Strategy Portfolio",
		/// 3 gives "3 Strategy Portfolios", and an existing but empty list gives "0 Strategy
		/// Portfolios".
		/// </summary>
		protected override void UpdatePortfolioPreviewContentsTextsDetails()
		{
			_numberSecuritiesText.text = "";

			int listSimpleBusinessObjectCount = 0;

			if( _dictPortfolioPreviewCardBusinessObjects.ContainsKey( SimpleBusinessObject.SimpleBusinessObjectType.STRATEGY_PORTFOLIO ) )
			{
				if( _numberSecuritiesText.text != "" )
				{
					_numberSecuritiesText.text += ", ";
				}

				listSimpleBusinessObjectCount = _dictPortfolioPreviewCardBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.STRATEGY_PORTFOLIO].Count;

				if( listSimpleBusinessObjectCount == 1 )
				{
					_numberSecuritiesText.text += listSimpleBusinessObjectCount.ToString() + " Strategy Portfolio";
				}
				else
				{
					_numberSecuritiesText.text += listSimpleBusinessObjectCount.ToString() + " Strategy Portfolios";
				}
			}
			else
			{
				_numberSecuritiesText.text = "No Strategy Portfolios";
			}
		}
		
		/// <summary>
		/// p_args is not passed on to the base call.
		/// </summary>
		protected override void UpdateInformationForAnalysedPortfolio( bool p_canCreateNewPortfolios, CompositeIndexSerializedData p_benchmarkCompositeIndexData, params object[] p_args )
		{
			base.UpdateInformationForAnalysedPortfolio( p_canCreateNewPortfolios, p_benchmarkCompositeIndexData );
			
			// Stored for ActivateCreatePortfolioButtons, which runs later when the show animation
			// finishes or inputs are enabled.
			_canCreatePortfolios = p_canCreateNewPortfolios;
			
			// The step index is floored, so currentStep 3.7 reads element 3; currentStep must fall
			// inside both lists.
			AlbezaDebug.Log( DebugTagType.COMPETE_INFO_CARD, "MasterUnnalocatedCash: " + _analysedPortfolio.GetPortfolioData().listUnallocatedCash[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)] );
			AlbezaDebug.Log( DebugTagType.COMPETE_INFO_CARD, "MasterMarketValue: " + _analysedPortfolio.GetPortfolioData().listMarketValue[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)] );
			
			//Contents.
			UpdatePortfolioNameText();
			
			//Handle Deactivation of Contents if the user is not allowed to edit contents.
			if( !p_canCreateNewPortfolios || _analysedPortfolio.GetPortfolioData().isClosed )
			{
				// When creation is not allowed or the portfolio is closed, the buttons are
				// switched off at once; ActivateCreatePortfolioButtons checks the same two
				// conditions, so they stay off.
				for( int i = 0; i < listCreatePortfolioButton.Count; i++ )
				{
					listCreatePortfolioButton[i].onButtonPressed -= HandleCreatePortfolioButton;
					listCreatePortfolioButton[i].SetCurrentState( CreatePortfolioButton.CreatePortfolioButtonState.DEACTIVATED );
				}
			}
		}
		
		/// <summary>
		/// The name is fixed to "Master Portfolio", and the unallocated cash is read at the floored
		/// current step.
		/// </summary>
		protected override void UpdatePortfolioNameText()
		{
			base.UpdatePortfolioNameText();
			
			//Update Portfolio Name Text.
			_portfolioNameText.text = "Master Portfolio";
			// Zero needs its own branch because the "#" custom format leaves no digits for 0, so
			// the text would show only the currency symbol.
			if (_analysedPortfolio.GetPortfolioData().listUnallocatedCash[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)] == 0)
			{
				_unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + "0";
			}
			else
			{
				// Digits are grouped in threes, so 1234567 becomes the currency symbol followed by
				// "1,234,567" (the separator depends on the current culture).
				_unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + _analysedPortfolio.GetPortfolioData().listUnallocatedCash[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)].ToString( "###,###,###,###" );
			}
			// Called after the value text is set.
			AdjustUnnalocatedCashHeaderTextPosition();
		}
		
		/// <summary>
		/// Typing reveal: the current texts are captured first, and over ANIMATION_DURATION each
		/// update shows the first floor(p_value × length) characters while the alpha rises to
		/// p_value. For "Master Portfolio" (16 characters) at p_value 0.5, that is 8 characters,
		/// "Master P".
		/// </summary>
		public override void ShowPortfolioInformationAnimation()
		{
			_portfolioNameText.gameObject.SetActive( true );
			_portfolioCashText.gameObject.SetActive( true );
			_unnalocatedCashValueText.gameObject.SetActive( true );

			//Contents String.
			string __portfolioNameString = _portfolioNameText.text;
			string __portfolioValueString = _portfolioCashText.text;
			string __unnalocatedCashValueText = _unnalocatedCashValueText.text;
			
			//Show Handheld.
			ShowHandheld( ANIMATION_DURATION );

			//Fade In Portfolio Information.
			_showHideInfoTweenService.StartNewTween( p_startValue:0, 
				                                         p_endValue:1, 
				                                         p_duration:ANIMATION_DURATION, 
				                                         p_easeType:EaseType.LINEAR, 
				                                         p_callbackUpdate:( p_value ) =>
			                                                                  {
				                                                                  int textLength;
				                                                                  
				                                                                  //Portfolio Name Text.
				                                                                  textLength = Mathf.FloorToInt( p_value * __portfolioNameString.Length );
				                                                                  // Below full length the string is cut with Remove;
				                                                                  // at the end of the tween (p_value 1) the else
				                                                                  // branch puts back the whole captured string.
				                                                                  if ( textLength < __portfolioNameString.Length )
				                                                                  {
					                                                                  _portfolioNameText.text = __portfolioNameString.Remove( textLength );
				                                                                  }
				                                                                  else
				                                                                  {
					                                                                  _portfolioNameText.text = __portfolioNameString;
				                                                                  }
				                                                                  _portfolioNameText.color = new Color( _portfolioNameText.color.r,
				                                                                                                        _portfolioNameText.color.g,
				                                                                                                        _portfolioNameText.color.b, 
				                                                                                                        p_value );
				                                                                  
				                                                                  //Portfolio Value Text.
				                                                                  textLength = Mathf.FloorToInt( p_value * __portfolioValueString.Length );
				                                                                  if ( textLength < __portfolioValueString.Length )
				                                                                  {
					                                                                  _portfolioCashText.text = __portfolioValueString.Remove( textLength );
				                                                                  }
				                                                                  else
				                                                                  {
					                                                                  _portfolioCashText.text = __portfolioValueString;
				                                                                  }
				                                                                  _portfolioCashText.color = new Color( _portfolioCashText.color.r,
				                                                                                                        _portfolioCashText.color.g,
				                                                                                                        _portfolioCashText.color.b, 
				                                                                                                        p_value );
				                                                                  
				                                                                  //Informatiom Panel.
				                                                                  _informationPanel.DoTextAnimation( p_value );

			                                                                  }, 
			                                         p_callbackFinish:() =>
			                                                                    {
			                                                                        // The buttons become live only after the reveal has
			                                                                        // finished.
			                                                                        ActivateButtons();
			                                                                    },
			                                         p_tweenLoopType:TweenLoopType.NONE, 
			                                         p_updateTimeType:UpdateTimeType.UPDATE );
		}
		
		/// <summary>
		/// Stored page request callbacks are cleared and the buttons deactivated before anything
		/// fades, so nothing can be pressed during the hide.
		/// </summary>
		protected override void HidePortfolioInformationAnimation()
		{
			//Clear Callbacks.
			_onPageRequestSucess = null;
			_onPageRequestFailed = null;
			
			//Deactivate Buttons.
			DeactivateButtons();
			
			//Cancel Portfolio Preview Card Tween Service.
			_showPreviewContentsTweenService.CancelTween();
			
			//Disable Time Out.
			if( IsTimeOutEnabled() )
			{
				// Time out is disabled only when it is enabled.
				DisableTimeOut( ANIMATION_DURATION );
			}
			
			//Deactivate Handheld.
			HideHandheld( ANIMATION_DURATION );
			
			//Fade Out Control Panel.
			_showHideInfoTweenService.StartNewTween( p_startValue:_portfolioNameText.color.a, 
				                                         p_endValue:0, 
				                                         p_duration:ANIMATION_DURATION, 
				                                         p_easeType:EaseType.CUBIC_IN, 
				                                         p_callbackUpdate:( p_value ) =>
			                                                                  {
				                                                                  // The preview is faded only once its contents have
				                                                                  // loaded.
				                                                                  if( _portfolioPreviewCard.HasLoadedContents() )
				                                                                  {
					                                                                  //Fade Out Preview Contents.
					                                                                  _portfolioPreviewCard.SetAlpha( p_value );
				                                                                  }
				                                                                  
				                                                                  //Portfolio Name Text.
				                                                                  _portfolioNameText.color = new Color( _portfolioNameText.color.r,
				                                                                                                        _portfolioNameText.color.g,
				                                                                                                        _portfolioNameText.color.b, 
				                                                                                                        p_value );
				                                                                  //Portfolio Value Text.
				                                                                  _portfolioCashText.color = new Color( _portfolioCashText.color.r,
				                                                                                                        _portfolioCashText.color.g,
				                                                                                                        _portfolioCashText.color.b, 
				                                                                                                        p_value );
				                                                                  
				                                                                  //Informatiom Panel.
				                                                                  _informationPanel.SetTextAlpha( p_value );
				                                                                  
				                                                                  //Portfolio Amount Text.
				                                                                  _numberSecuritiesText.color = new Color( _numberSecuritiesText.color.r,
				                                                                                                           _numberSecuritiesText.color.g,
				                                                                                                           _numberSecuritiesText.color.b, 
				                                                                                                           p_value );

				                                                                  _unnalocatedCashValueText.color = new Color( _unnalocatedCashValueText.color.r,
																															 _unnalocatedCashValueText.color.g,
																															 _unnalocatedCashValueText.color.b,
																															 p_value );

			                                                                  }, 
			                                         p_callbackFinish:() =>
			                                                                    {
				                                                                  //Clean Portfolio Preview upon Finish.
				                                                                  if( _portfolioPreviewCard.HasLoadedContents() )
				                                                                  {	
					                                                                  // The preview is cleared only at the end of the
					                                                                  // fade, and only when it has loaded contents.
					                                                                  ClearPortfolioPreviewCard();
				                                                                  }
			                                                                    },
			                                         p_tweenLoopType:TweenLoopType.NONE, 
			                                         p_updateTimeType:UpdateTimeType.UPDATE );
		}
		
		/// <summary>
		/// Extends the base fade to the create title, every create button, the subscription text
		/// and every subscription renderer, all using the same alpha.
		/// </summary>
		public override void SetAlpha( float p_alpha )
		{
			base.SetAlpha( p_alpha );
			
			_createPortfolioTittle.color = new Color( _createPortfolioTittle.color.r, _createPortfolioTittle.color.g, _createPortfolioTittle.color.b, p_alpha );
			
			for( int i = 0; i < listCreatePortfolioButton.Count; i++ )
			{
				listCreatePortfolioButton[i].SetAlpha( p_alpha );
			}
			
			_subscriptionButtonText.color = new Color( _subscriptionButtonText.color.r, _subscriptionButtonText.color.g, _subscriptionButtonText.color.b, p_alpha );
			
			for( int i = 0; i < _subscriptionButtonRenderers.Length; i++ )
			{
				_subscriptionButtonRenderers[ i ].material.color = new Color( _subscriptionButtonRenderers[ i ].material.color.r,
				                                                              _subscriptionButtonRenderers[ i ].material.color.g,
				                                                              _subscriptionButtonRenderers[ i ].material.color.b, 
				                                                              p_alpha );			   	
			}
			
		}
		
		/// <summary>
		/// Activation order: subscription input, then the show-content button, then the create
		/// buttons.
		/// </summary>
		private void ActivateButtons()
		{
			ActivateSubscriptionButton();
			
			ActivateShowContentButton();
			
			ActivateCreatePortfolioButtons( );
		}

		private void ActivateSubscriptionButton()
		{
			_subscriptionButtonController.EnableInput();
		}
		
		/// <summary>
		/// Every button loses its handler first. It is then subscribed and ACTIVATED only if
		/// creation is allowed, the portfolio is not closed, and the type is AD_HOC or an enabled
		/// premium feature. Any other button keeps its earlier state, such as the DEACTIVATED state
		/// set during initialization.
		/// </summary>
		private void ActivateCreatePortfolioButtons()
		{
			//ACTIVATING CREATE SUBPORTFOLIO BUTTONS.
			for( int i = 0; i < listCreatePortfolioButton.Count; i++ )
			{
				//Update the Events.
				listCreatePortfolioButton[i].onButtonPressed -= HandleCreatePortfolioButton;
				
				//Activate Create Portfolio Buttons if creating portfolios is allowed.
				if( _canCreatePortfolios && !_analysedPortfolio.GetPortfolioData().isClosed )
				{
					//Only set the non-premium features.
					if( listCreatePortfolioButton[i].GetStrategyType() == StrategyType.AD_HOC || 
					    BeltatoBackend.instance.InAppPurchaseManager.IsPremiumFeatureEnabled( listCreatePortfolioButton[i].GetStrategyType() ) )
					{
						// Removing before adding keeps exactly one subscription when this runs
						// twice in a row, for example from the show tween's finish and from
						// EnableInputs(true).
						listCreatePortfolioButton[i].onButtonPressed -= HandleCreatePortfolioButton;
						listCreatePortfolioButton[i].onButtonPressed += HandleCreatePortfolioButton;
						
						listCreatePortfolioButton[i].SetCurrentState( CreatePortfolioButton.CreatePortfolioButtonState.ACTIVATED );
					}
				}
			}
		}
		
		/// <summary>
		/// Mirrors ActivateButtons for the same three groups.
		/// </summary>
		private void DeactivateButtons()
		{
			DeactivateSubscriptionButton();
			
			//Disable Show Content Button.
			DeactivateShowContentButton();
			
			//Disable Create Portfolio Buttons.
			DeactivateCreatePortfolioButtons( );
		}
		
		private void DeactivateCreatePortfolioButtons()
		{
			//DEACTIVATING CREATE SUBPORTFOLIO BUTTONS.
			for( int i = 0; i < listCreatePortfolioButton.Count; i++ )
			{
				//Update the Events.
				listCreatePortfolioButton[i].onButtonPressed -= HandleCreatePortfolioButton;
				// Every button ends up with no handler and DEACTIVATED, whatever its type.
				listCreatePortfolioButton[i].SetCurrentState( CreatePortfolioButton.CreatePortfolioButtonState.DEACTIVATED );
			}
		}

		private void DeactivateSubscriptionButton()
		{
			_subscriptionButtonController.DisableInput();
		}

		/// <summary>
		/// The finger event is ignored; only the button's strategy type is passed on.
		/// </summary>
		private void HandleCreatePortfolioButton( FingerUpEvent p_fingerUpEvent, StrategyType p_strategyType )
		{
			onPressedCreatePortfolioButton?.Invoke( p_strategyType );
		}
		
		/// <summary>
		/// Raises the onTapRestrictionTrigger event, which is declared outside this class.
		/// </summary>
		private void HandleTapRestrictionTrigger( FingerDownEvent p_fingerDownEvent )
		{
			onTapRestrictionTrigger?.Invoke();
		}

		/// <summary>
		/// Showing the object and subscribing go together; removing before adding avoids a double
		/// subscription when this is called repeatedly.
		/// </summary>
		public void ActivateRestrictionTriggers()
		{
			_restrictionTriggerFingerGesture.gameObject.SetActive( true );
			_restrictionTriggerFingerGesture.onFingerDown -= HandleTapRestrictionTrigger;
			_restrictionTriggerFingerGesture.onFingerDown += HandleTapRestrictionTrigger;
		}
		
		/// <summary>
		/// Hiding the object also drops the handler, so the trigger cannot fire while it is
		/// inactive.
		/// </summary>
		public void DeactivateRestrictionTriggers()
		{
			_restrictionTriggerFingerGesture.gameObject.SetActive( false );
			_restrictionTriggerFingerGesture.onFingerDown -= HandleTapRestrictionTrigger;
		}
		
		/// <summary>
		/// Buttons and restriction trigger are kept exclusive: enabling inputs activates the
		/// buttons and hides the trigger, while disabling them shows the trigger so taps on the
		/// locked card raise onTapRestrictionTrigger; the base result is returned.
		/// </summary>
		public override bool EnableInputs( bool p_value = true, bool p_closeButton = true )
		{
			if( p_value )
			{
				ActivateButtons();
				DeactivateRestrictionTriggers();
			}
			else
			{
				DeactivateButtons();
				ActivateRestrictionTriggers();
			}
			
			return base.EnableInputs( p_value, p_closeButton );
		}
		
		/// <summary>
		/// Screen size of the outline: the corners at position ± half of lossyScale are projected
		/// with Camera.main and subtracted. For an outline at (0,0) with scale (2,1), the corners
		/// (1,0.5) and (−1,−0.5) are projected. The two-argument Vector3 puts both corners at z 0,
		/// not at the transform's depth.
		/// </summary>
		public Vector2 GetPortfolioPreviewOutlineDimension()
		{
			Vector2 startPosition = Camera.main.WorldToScreenPoint( new Vector3( _portfolioPreviewOutline.position.x + ( _portfolioPreviewOutline.lossyScale.x / 2 ),
			                                                                     _portfolioPreviewOutline.position.y + ( _portfolioPreviewOutline.lossyScale.y / 2 ) ) );
			Vector2 endPosition = Camera.main.WorldToScreenPoint( new Vector3( _portfolioPreviewOutline.position.x - ( _portfolioPreviewOutline.lossyScale.x / 2 ),
			                                                                   _portfolioPreviewOutline.position.y - ( _portfolioPreviewOutline.lossyScale.y / 2 ) ) );
			
			float width = startPosition.x - endPosition.x;
			float height = startPosition.y - endPosition.y;
			
			return new Vector2( width, height );
		}
		
		/// <summary>
		/// World position, unlike the screen-space size returned by the dimension methods.
		/// </summary>
		public Vector3 GetPortfolioPreviewPosition()
		{
			return _portfolioPreviewOutline.position;
		}
		
		/// <summary>
		/// Same corner projection as GetPortfolioPreviewOutlineDimension, applied to the
		/// create-subportfolio outline.
		/// </summary>
		public Vector2 GetCreatePortfolioButtonsOutlineDimension()
		{
			Vector2 startPosition = Camera.main.WorldToScreenPoint( new Vector3( _createSubportfolioOutline.position.x + ( _createSubportfolioOutline.lossyScale.x / 2 ),
			                                                                     _createSubportfolioOutline.position.y + ( _createSubportfolioOutline.lossyScale.y / 2 ) ) );
			Vector2 endPosition = Camera.main.WorldToScreenPoint( new Vector3( _createSubportfolioOutline.position.x - ( _createSubportfolioOutline.lossyScale.x / 2 ),
			                                                                   _createSubportfolioOutline.position.y - ( _createSubportfolioOutline.lossyScale.y / 2 ) ) );
			
			float width = startPosition.x - endPosition.x;
			float height = startPosition.y - endPosition.y;
			
			return new Vector2( width, height );
		}
		
		/// <summary>
		/// World position of the create-button outline.
		/// </summary>
		public Vector3 GetCreatePortfolioButtonsOutlinePosition()
		{
			return _createSubportfolioOutline.position;
		}
		
		/// <summary>
		/// Same corner projection again, applied to the freeform outline.
		/// </summary>
		public Vector2 GetFreeformButtonOutlineDimension()
		{
			Vector2 startPosition = Camera.main.WorldToScreenPoint( new Vector3( _freeformOutline.position.x + ( _freeformOutline.lossyScale.x / 2 ),
																				 _freeformOutline.position.y + ( _freeformOutline.lossyScale.y / 2 ) ) );
			Vector2 endPosition = Camera.main.WorldToScreenPoint( new Vector3( _freeformOutline.position.x - ( _freeformOutline.lossyScale.x / 2 ),
																			   _freeformOutline.position.y - ( _freeformOutline.lossyScale.y / 2 ) ) );
			
			float width = startPosition.x - endPosition.x;
			float height = startPosition.y - endPosition.y;
			
			return new Vector2( width, height );
		}
		
		/// <summary>
		/// World position of the freeform outline.
		/// </summary>
		public Vector3 GetFreeformButtonOutlinePosition()
		{
			return _freeformOutline.position;
		}
		
		/// <summary>
		/// Buttons are deactivated and their handlers dropped before the base cleanup runs.
		/// </summary>
		public override void Clean()
		{
			DeactivateButtons();
			
			base.Clean();
		}
		
		protected override void CleanEvents()
		{
			base.CleanEvents();
			
			// Drops external listeners after the base events have been cleaned.
			onPressedCreatePortfolioButton = null;
		}
		
		protected override void CleanConnectionEvents()
		{
			base.CleanConnectionEvents();
		}
		
		protected override void CleanCacheRequests()
		{
			base.CleanCacheRequests();
		}
	}
}
