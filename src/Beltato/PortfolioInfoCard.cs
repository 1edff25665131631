/*
 * Builds and animates an information card for one portfolio. On open it reads the portfolio and an
 * optional benchmark at the floored current step, fills the header texts and a two-column
 * information panel, hides the real securities the portfolio holds and puts lightweight copies of
 * them on an embedded risk/return chart. It then tweens those copies into the card while the text
 * types and fades in. Closing moves everything back to the stored original positions and scales,
 * reactivates the hidden securities and connectors, and returns the pooled copies. The fields set
 * during open are read by the close and update methods, so OpenInfoCard must run before them, and
 * AInitialize must run before either.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;
using Beltato.Static;

namespace Beltato
{
    /// <summary>
    /// Portfolio variant of InfoCard. Its attributes are read through _portfolioInfoAttributes, an
    /// `as` cast, so attributes of any other type make that property null and every method that
    /// reads it fails.
    /// </summary>
    public class PortfolioInfoCard : InfoCard
    {
        /// <summary>
        /// Header name text. It is filled by UpdatePortfolioNameText and typed out character by
        /// character during the opening tweens.
        /// </summary>
        [Header("Header Texts"), SerializeField] protected TextMesh _portfolioNameText;
        /// <summary>
        /// Market value text. Its colour compares the current value with the initial cash, and its
        /// alpha is kept separately so fades and colour changes don't overwrite each other.
        /// </summary>
        [SerializeField] protected TextMesh _cashText;

        /// <summary>
        /// Holds the group and security counts that UpdateSecurityNumberText builds from the simple
        /// copies on the card.
        /// </summary>
        [Header("Info Card Content"), SerializeField] protected TextMesh _numberOfSecuritiesText;

        // Information Panel
        [SerializeField] protected InfoCardInformationPanel _informationPanel;

        // Simple Card
        [Header("Simple Card"), SerializeField] protected Renderer _contentsLeftBackgroundRenderer;
        /// <summary>
        /// AInitialize tints these two backgrounds by mode with zero alpha. SetAlpha then raises
        /// only their alpha during the open and close tweens.
        /// </summary>
        [SerializeField] protected Renderer _contentsRightBackgroundRenderer;
        /// <summary>
        /// Passed unchanged to _simpleCard.AInitialize on every open, so each opening uses the same
        /// chart size.
        /// </summary>
        protected Vector2 _simpleCardSize = new Vector2(4.6992f, 3.934896f); // half of 9.3984 x 7.869792

        // Portfolio Information
        protected Portfolio _analysedPortfolio;
        /// <summary>
        /// World position of the portfolio when the card opened. The close animation sends the card
        /// back here, even if the portfolio has moved since.
        /// </summary>
        protected Vector3 _analysedPortfolioOriginalPosition;

        // Business Object Information
        protected List<Vector3> _listBusinessObjectOriginalPosition;
        /// <summary>
        /// Rebuilt by CreateListSimpleBusinessObject in step with _listSimpleBusinessObject. Entry
        /// i holds the world position and shape scale of the source object that copy i stands for,
        /// and the close animation returns copy i to those values.
        /// </summary>
        protected List<Vector3> _listBusinessObjectOriginalScale;
        protected List<Vector3> _listSimpleBOPositionInsideInfoCard;

        // Simple Connectors
        protected List<SimpleConnector> _listSimpleConnectors;

        // Support Services
        ITweenService _tweenService;

        // Utils
        protected PortfolioInfoCardAttributes _portfolioInfoAttributes { get { return _infoAttributes as PortfolioInfoCardAttributes; } }

        #region Initialize
        /// <summary>
        /// Resets the text alphas and builds the panel rows, colours the backgrounds by mode, and
        /// only then calls the base initialisation. A mode not listed in the switch leaves the two
        /// content backgrounds at their existing colours.
        /// </summary>
        public override void AInitialize()
        {
            // A tween created here and kept for this card. It drives the typing effect in
            // ShowInfoCardAnimation, while ShowPortfolioInformationAnimation uses the inherited
            // _showHideTweenService instead.
            _tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            InitializeInformationRendering();

            _backgroundRenderer.material.color = InfoCardColors.GetBackgroundColorByMode();
            switch (BeltatoBackend.instance.CurrentMode)
            {
                case ModeType.COMPETE:
                    // Channels are written as 0–255 values over 255 to fit Unity's 0–1 range, for
                    // example 43/255 ≈ 0.169. Alpha starts at zero so the panel stays invisible
                    // until SetAlpha raises it.
                    _contentsLeftBackgroundRenderer.material.color = new Color(43.0f / 255.0f, 51.0f / 255.0f, 62.0f / 255.0f, 0.0f);
                    _contentsRightBackgroundRenderer.material.color = new Color(43.0f / 255.0f, 51.0f / 255.0f, 62.0f / 255.0f, 0.0f);
                    break;
                case ModeType.SIMULATE:
                    _contentsLeftBackgroundRenderer.material.color = new Color(137.0f / 255.0f, 177.0f / 255.0f, 191.0f / 255.0f, 0.0f);
                    _contentsRightBackgroundRenderer.material.color = new Color(144.0f / 255.0f, 180.0f / 255.0f, 192.0f / 255.0f, 0.0f);
                    break;
                case ModeType.LEARN:
                    _contentsLeftBackgroundRenderer.material.color = new Color(210.0f / 255.0f, 229.0f / 255.0f, 239.0f / 255.0f, 0.0f);
                    _contentsRightBackgroundRenderer.material.color = new Color(221.0f / 255.0f, 235.0f / 255.0f, 243.0f / 255.0f, 0.0f);
                    break;
            }

            // The base call comes after this class has set its own renderer colours.
            base.AInitialize();
        }

        /// <summary>
        /// Makes the name and cash texts transparent while keeping their RGB, so the card opens
        /// with an invisible header. The security count text takes the mode's line text colour.
        /// </summary>
        protected void InitializeInformationRendering()
        {
            _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, 0.0f);
            _cashText.color = new Color(_cashText.color.r, _cashText.color.g, _cashText.color.b, 0.0f);
            _numberOfSecuritiesText.color = InformationPanelColors.GetLineColorsByMode().colorText;

            InitializeInfoCardInformationPanel();
        }

        /// <summary>
        /// Declares the five panel rows in display order. The update methods later look rows up by
        /// line type through GetLine, so every type they write to must be registered here.
        /// </summary>
        protected void InitializeInfoCardInformationPanel()
        {
            string firstColumnTitle = "YOUR PORTFOLIO";
            string secondColumnTitle = "BENCHMARK";
            List<InfoCardInformationPanel.LineDataStruct> listLineDataVO = new List<InfoCardInformationPanel.LineDataStruct>();

            // LineDataStruct for Cumulative Return
            InfoCardInformationPanel.LineDataStruct lineDataGain = new InfoCardInformationPanel.LineDataStruct();
            // Each row is defined by the lineType and label set on it. The variable names play no
            // part in which row is which.
            lineDataGain.lineType = InfoCardInformationLine.LineType.CUMULATIVE_RETURN;
            lineDataGain.label = "Cumulative Return";
            listLineDataVO.Add(lineDataGain);

            // LineDataStruct for Gain
            InfoCardInformationPanel.LineDataStruct lineDataCumulativeReturn = new InfoCardInformationPanel.LineDataStruct();
            lineDataCumulativeReturn.lineType = InfoCardInformationLine.LineType.GAIN;
            lineDataCumulativeReturn.label = "Gain";
            listLineDataVO.Add(lineDataCumulativeReturn);

            // LineDataStruct for Periodic Return
            InfoCardInformationPanel.LineDataStruct lineDataPeriodicReturn = new InfoCardInformationPanel.LineDataStruct();
            lineDataPeriodicReturn.lineType = InfoCardInformationLine.LineType.PERIODIC_RETURN;
            lineDataPeriodicReturn.label = "Periodic Return";
            listLineDataVO.Add(lineDataPeriodicReturn);

            // LineDataStruct for Risk
            InfoCardInformationPanel.LineDataStruct lineDataRisk = new InfoCardInformationPanel.LineDataStruct();
            lineDataRisk.lineType = InfoCardInformationLine.LineType.RISK;
            lineDataRisk.label = "Risk";
            listLineDataVO.Add(lineDataRisk);

            // LineDataStruct for Sharpe Ratio
            InfoCardInformationPanel.LineDataStruct lineDataSharpeRatio = new InfoCardInformationPanel.LineDataStruct();
            lineDataSharpeRatio.lineType = InfoCardInformationLine.LineType.SHARPE_RATIO;
            lineDataSharpeRatio.label = "Sharpe Ratio";
            listLineDataVO.Add(lineDataSharpeRatio);

            // The panel gets the two column titles, the rows, three empty strings and the current
            // mode. Its text alpha is then zeroed so the opening fade starts from nothing.
            _informationPanel.Initialize(firstColumnTitle, secondColumnTitle, listLineDataVO, string.Empty, string.Empty, string.Empty, BeltatoBackend.instance.CurrentMode);
            _informationPanel.SetTextAlpha(0.0f);
        }
        #endregion

        #region InfoCard Flow
        /// <summary>
        /// base.OpenInfoCard runs first, and only afterwards is the portfolio read from the
        /// attributes. _analysedPortfolio must be set before UpdateInformationForAnalysedPortfolio
        /// and ShowInfoCardAnimation, because both read it.
        /// </summary>
        public override void OpenInfoCard(InfoCardAttributes p_attributes)
        {
            base.OpenInfoCard(p_attributes);
            _analysedPortfolio = (Portfolio)_portfolioInfoAttributes.businessObject;

            // Puts the panel's text animation and the exit trigger at zero so the tweens started
            // below grow them from an empty state.
            _informationPanel.DoTextAnimation(0.0f);
            onRequestSetInfoCardExitTriggerAlpha?.Invoke(0.0f);

            // Only the first composite index entry is used as the benchmark. A null or empty list
            // leaves this null, which makes every benchmark cell and the intercept, slope and
            // third value show "-".
            CompositeIndexSerializedData compositeIndexData = null;
            if (_portfolioInfoAttributes.listCompositeIndexData != null && _portfolioInfoAttributes.listCompositeIndexData.Count > 0)
            {
                compositeIndexData = _portfolioInfoAttributes.listCompositeIndexData[0];
            }
            UpdateInformationForAnalysedPortfolio(compositeIndexData);

            ShowInfoCardAnimation();
        }

        /// <summary>
        /// Puts the card on the portfolio, builds the simple copies and their target positions and
        /// scales, and starts two tweens. One types out the header texts; the other moves the
        /// copies into the card while the per-frame callback fades everything in.
        /// </summary>
        protected void ShowInfoCardAnimation()
        {
            // Saved before anything moves so HideInfoCardAnimation can return the card here.
            _analysedPortfolioOriginalPosition = _analysedPortfolio.transform.position;
            transform.position = _analysedPortfolio.transform.position;
            EnableInfoCard(true);

            // Read right after the card is placed on the portfolio, so the goal equals the card's
            // starting position.
            Vector3 finalGoalPosition = _analysedPortfolio.transform.position;

            // Simple Card
            _listSimpleBusinessObject = CreateListSimpleBusinessObject();
            _simpleCard.AInitialize(_listSimpleBusinessObject, false, false, Card.AxisValueType.RISK, Card.AxisValueType.RETURN, _simpleCardSize);

            // Simple business object
            List<Vector3> listBusinessObjectPositionInsideCard = new List<Vector3>();
            List<Vector3> listBusinessObjectScaleInsideCard = new List<Vector3>();
            // For each copy, the target is its chart position plus the simple card's local offset.
            // Equity copies are halved in scale unless the form type is SPATIAL_POINT, so a shape
            // scale of (1,1,1) becomes (0.5,0.5,0.5), and other types keep their scale. The copy
            // is then put on its source's world position so the movement starts there.
            for (int i = 0; i < _listSimpleBusinessObject.Count; ++i)
            {
                Vector3 businessObjectPositionInsideCard = _simpleCard.GetBusinessObjectPositionInsideCard(_listSimpleBusinessObject[i]);
                listBusinessObjectPositionInsideCard.Add(businessObjectPositionInsideCard + _simpleCard.transform.localPosition);
                if (_listSimpleBusinessObject[i].GetBusinessObjectType() == SimpleBusinessObject.SimpleBusinessObjectType.EQUITY)
                {
                    if (_portfolioInfoAttributes.formType == FormType.SPATIAL_POINT)
                    {
                        listBusinessObjectScaleInsideCard.Add(_listSimpleBusinessObject[i].GetShapeScale());
                    }
                    else
                    {
                        listBusinessObjectScaleInsideCard.Add(_listSimpleBusinessObject[i].GetShapeScale() / 2.0f);
                    }
                }
                else
                {
                    listBusinessObjectScaleInsideCard.Add(_listSimpleBusinessObject[i].GetShapeScale());
                }

                // Index i works here only because CreateListSimpleBusinessObject fills the
                // position list in the same order as the copies.
                _listSimpleBusinessObject[i].transform.position = _listBusinessObjectOriginalPosition[i];
            }
            
            // Simple Connectors
            _listSimpleConnectors = CreateListSimpleConnector();

            // Header alphas go to zero before the count text is rewritten, so nothing flashes at
            // full opacity before the fade begins.
            _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, 0.0f);
            _cashText.color = new Color(_cashText.color.r, _cashText.color.g, _cashText.color.b, 0.0f);
            _numberOfSecuritiesText.color = new Color(_numberOfSecuritiesText.color.r, _numberOfSecuritiesText.color.g, _numberOfSecuritiesText.color.b, 0.0f);
            UpdateSecurityNumberText();

            // Full strings captured before the tween starts. Each frame overwrites .text with a
            // prefix of these, so reading the text fields mid-tween would return a truncated
            // value.
            string __portfolioNameString = _portfolioNameText.text;
            string __portfolioValueString = _cashText.text;
            string __portfolioSecurityNumberString = _numberOfSecuritiesText.text;

            // The close button stays disabled for the whole opening and is re-enabled only in the
            // completion callback, so a close cannot start mid-animation.
            if (_closeButton != null)
            {
                _closeButton.IsEnabled = false;
                _closeButtonIconMaterial.enabled = true;
            }

            // At progress p each text shows its first floor(p × length) characters, because
            // Remove(index) keeps only what is before index. For example, "Master Portfolio" (16
            // characters) at p = 0.5 gives index 8, "Master P". At p = 1 the index equals the
            // length, so the whole string is shown. An empty string stays empty, since 0 is not
            // less than 0.
            _tweenService.StartNewTween(0.0f, 1.0f, ANIMATION_DURATION, EaseType.LINEAR, (p_value) =>
            {
                int currentWordIndex = Mathf.FloorToInt(p_value * __portfolioNameString.Length);
                _portfolioNameText.text = currentWordIndex < __portfolioNameString.Length ? __portfolioNameString.Remove(currentWordIndex) : __portfolioNameString;

                currentWordIndex = Mathf.FloorToInt(p_value * __portfolioValueString.Length);
                _cashText.text = currentWordIndex < __portfolioValueString.Length ? __portfolioValueString.Remove(currentWordIndex) : __portfolioValueString;

                currentWordIndex = Mathf.FloorToInt(p_value * __portfolioSecurityNumberString.Length);
                _numberOfSecuritiesText.text = currentWordIndex < __portfolioSecurityNumberString.Length ? __portfolioSecurityNumberString.Remove(currentWordIndex) : __portfolioSecurityNumberString;

                _informationPanel.DoTextAnimation(p_value);
            });

            // Moves the card and copies toward their targets. When it finishes, the close button
            // is re-enabled and onFinishedOpenInfoCard reports this card's type.
            StartShowInfoCardAnimationWithSimpleBO(finalGoalPosition, _listSimpleBusinessObject, listBusinessObjectPositionInsideCard, listBusinessObjectScaleInsideCard,
                delegate
                {
                    if (_closeButton != null)
                    {
                        _closeButton.IsEnabled = true;
                    }
                    onFinishedOpenInfoCard?.Invoke(_infoCardType);
                },
                delegate (float p_value)
                {
                    SetAlpha(p_value);
                    // The exit trigger receives the progress multiplied by ANIMATION_DURATION, not
                    // the raw progress given to SetAlpha.
                    onRequestSetInfoCardExitTriggerAlpha?.Invoke(p_value * ANIMATION_DURATION);
                    _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_value);
                    _cashText.color = new Color(_cashText.color.r, _cashText.color.g, _cashText.color.b, p_value);
                    _numberOfSecuritiesText.color = new Color(_numberOfSecuritiesText.color.r, _numberOfSecuritiesText.color.g, _numberOfSecuritiesText.color.b, p_value);

                    // Each frame the connectors recompute their endpoints from the moving copies.
                    // They get a rectangle 0.5775 smaller than the card on both axes, whose origin
                    // is shifted by half that amount (0.28875). For a card of (10, 8) the size
                    // passed is (9.4225, 7.4225).
                    for (int i = 0; i < _listSimpleConnectors.Count; ++i)
                    {
                        _listSimpleConnectors[i].UpdateConnectorPosition();
                        _listSimpleConnectors[i].UpdateGraphicsRendering(new Vector3(_portfolioInfoAttributes.cardSize.x - 0.5775f, _portfolioInfoAttributes.cardSize.y - 0.5775f, 1.0f),
                                                                         this.transform.localPosition + _simpleCard.transform.localPosition + new Vector3(-0.28875f, -0.28875f, 0.0f));
                    }

                    // Copies get the same reduced size, but their position argument is their own
                    // world position with the same half-amount shift.
                    for (int i = 0; i < _listSimpleBusinessObject.Count; ++i)
                    {
                        _listSimpleBusinessObject[i].UpdateGraphicsRendering(new Vector3(_portfolioInfoAttributes.cardSize.x - 0.5775f, _portfolioInfoAttributes.cardSize.y - 0.5775f, 1.0f),
                                                                             _listSimpleBusinessObject[i].transform.position + new Vector3(-0.28875f, -0.28875f, 0.0f));
                    }
                });
        }

        #region Create/Destroy SimpleBO
        /// <summary>
        /// Walks every business object on the card and keeps securities that are activated, exist
        /// at the floored step and whose cusip is in the portfolio's invested list. A plain
        /// security yields one copy, and a security group yields a group copy followed by one copy
        /// per member. The source objects are deactivated, and the two original-value lists are
        /// appended in the same order as the returned list.
        /// </summary>
        protected List<SimpleBusinessObject> CreateListSimpleBusinessObject()
        {
            List<SimpleBusinessObject> listSimpleBusinessObject = new List<SimpleBusinessObject>();
            _listBusinessObjectOriginalPosition = new List<Vector3>();
            _listBusinessObjectOriginalScale = new List<Vector3>();
            // The fractional step is floored for every lookup, so a step of 3.7 reads axis values
            // for step 3.
            int currentStepFloor = Mathf.FloorToInt(_portfolioInfoAttributes.currentStep);

            int numberOfEquities = 0;
            bool hasSecurityGroup = false;
            // First pass: if any security group exists among all the card's objects, not only the
            // portfolio's, individual security copies hide their symbol text.
            for (int i = 0; i < _portfolioInfoAttributes.listAllCardBusinessObject.Count; ++i)
            {
                if (_portfolioInfoAttributes.listAllCardBusinessObject[i].GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY && ((Security)_portfolioInfoAttributes.listAllCardBusinessObject[i]).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                {
                    hasSecurityGroup = true;
                    break;
                }   
            }

            for (int i = 0; i < _portfolioInfoAttributes.listAllCardBusinessObject.Count; ++i)
            {
                BusinessObject businessObject = _portfolioInfoAttributes.listAllCardBusinessObject[i];
                if (businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
                {
                    Security security = (Security)businessObject;

                    // List.Find on strings returns null when nothing matches, so this condition
                    // drops securities that are not in the analysed portfolio.
                    if (_portfolioInfoAttributes.listAllCardBusinessObject[i].IsActivated() && _portfolioInfoAttributes.listAllCardBusinessObject[i].DoesExistInStep(currentStepFloor) 
                        && _analysedPortfolio.GetPortfolioData().GetListInvestedSecuritiesCusip().Find(x => x == security.GetSecurityData().cusip) != null)
                    {
                        if (security.GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
                        {
                            numberOfEquities += 1;

                            // The source is hidden while the card is open. HideInfoCardAnimation
                            // reactivates it on close.
                            PredefinedSecurity predefinedSecurity = (PredefinedSecurity)security;
                            predefinedSecurity.gameObject.SetActive(false);
                            
                            // Plain copies come from the simple card's factory and are parented to
                            // this card. CleanSimpleCard returns EQUITY and ETF copies through
                            // that same factory.
                            SimplePredefinedSecurity simpleBO = _simpleCard.simpleSecurityFactory.SimpleSecurityFromSecurityType(predefinedSecurity.GetSecurityType());
                            simpleBO.AInitializePredefined((PredefinedSecuritySerializedData)predefinedSecurity.GetSecurityData(), predefinedSecurity.GetShapeScale().x, false, predefinedSecurity.GetSecurityColor());
                            simpleBO.transform.SetParent(this.transform);
                            simpleBO.SetShapeSize(predefinedSecurity.GetShapeScale());
                            simpleBO.name = predefinedSecurity.symbolText.text;
                            if (hasSecurityGroup)
                            {
                                simpleBO.HideSymbolText();
                            }
                            else
                            {
                                simpleBO.ShowSymbolText();
                            }
                            
                            // The card's configured X and Y value types are read from the source
                            // but stored on the copy as RISK and RETURN, the two axes the simple
                            // card is initialised with. The chart therefore plots these values
                            // under those axes whatever types the attributes name.
                            float axisXValue = predefinedSecurity.GetAxisValueByStep(_portfolioInfoAttributes.XAxisValueType, currentStepFloor);
                            float axisYValue = predefinedSecurity.GetAxisValueByStep(_portfolioInfoAttributes.YAxisValueType, currentStepFloor);
                            simpleBO.SetAxisValue(Card.AxisValueType.RISK, axisXValue);
                            simpleBO.SetAxisValue(Card.AxisValueType.RETURN, axisYValue);

                            listSimpleBusinessObject.Add(simpleBO);
                            _listBusinessObjectOriginalPosition.Add(predefinedSecurity.transform.position);
                            _listBusinessObjectOriginalScale.Add(predefinedSecurity.GetShapeScale());
                        }
                        else
                        {
                            SecurityGroup securityGroup = (SecurityGroup)security;
                            security.gameObject.SetActive(false);
                            // Group copies come from the SIMPLE_SECURITY_GROUP pool, which matches
                            // the SECURITY_GROUP case that despawns them in CleanSimpleCard.
                            SimpleSecurityGroup simpleSecurityGroup = PoolManager.Instance.Spawn(PoolManager.PoolType.SIMPLE_SECURITY_GROUP, null, false).GetComponent<SimpleSecurityGroup>();
                            // The group copy is initialised from the group's number text, a zero
                            // float and the list of member ids.
                            simpleSecurityGroup.AInitialize(new object[] { securityGroup.groupNumberText.text, 0.0f, securityGroup.GetSecurityGroupData().listSecurityIDs });
                            simpleSecurityGroup.SetBusinessObjectType(SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP);
                            simpleSecurityGroup.transform.SetParent(this.transform);
                            // The group copy is drawn at 75% of the source's width and height with
                            // depth fixed at 1, so a scale of (2, 2, z) becomes (1.5, 1.5, 1).
                            simpleSecurityGroup.SetShapeSize(new Vector3(securityGroup.GetShapeScale().x * 0.75f, securityGroup.GetShapeScale().y * 0.75f, 1.0f));

                            float axisXValue = security.GetAxisValueByStep(_portfolioInfoAttributes.XAxisValueType, currentStepFloor);
                            float axisYValue = security.GetAxisValueByStep(_portfolioInfoAttributes.YAxisValueType, currentStepFloor);
                            simpleSecurityGroup.SetAxisValue(Card.AxisValueType.RISK, axisXValue);
                            simpleSecurityGroup.SetAxisValue(Card.AxisValueType.RETURN, axisYValue);

                            listSimpleBusinessObject.Add(simpleSecurityGroup);
                            _listBusinessObjectOriginalPosition.Add(securityGroup.transform.position);
                            _listBusinessObjectOriginalScale.Add(securityGroup.GetShapeScale());

                            // Each member id is matched against the unique ids of all card
                            // objects. Member copies follow their group copy in every list, so the
                            // order is group, member, member, and so on.
                            List<string> listSecurityGroupEquityCusips = securityGroup.GetSecurityGroupData().listSecurityIDs;
                            for (int j = 0; j < listSecurityGroupEquityCusips.Count; ++j)
                            {
                                PredefinedSecurity equity = _portfolioInfoAttributes.listAllCardBusinessObject.Find(x => x.GetUniqueID() == listSecurityGroupEquityCusips[j]) as PredefinedSecurity;
                                equity.gameObject.SetActive(false);

                                SimplePredefinedSecurity simpleEquity = PoolManager.Instance.Spawn(PoolManager.PoolType.SIMPLE_EQUITY, null, false).GetComponent<SimplePredefinedSecurity>();
                                // Member copies are initialised with true, unlike plain copies,
                                // and always hide their symbol text.
                                simpleEquity.AInitializePredefined((PredefinedSecuritySerializedData)equity.GetSecurityData(), equity.GetShapeScale().x, true, equity.GetSecurityColor());
                                simpleEquity.transform.SetParent(this.transform);

                                float equityAxisXValue = equity.GetAxisValueByStep(_portfolioInfoAttributes.XAxisValueType, currentStepFloor);
                                float equityAxisYValue = equity.GetAxisValueByStep(_portfolioInfoAttributes.YAxisValueType, currentStepFloor);
                                simpleEquity.SetAxisValue(Card.AxisValueType.RISK, equityAxisXValue);
                                simpleEquity.SetAxisValue(Card.AxisValueType.RETURN, equityAxisYValue);
                                simpleEquity.HideSymbolText();

                                listSimpleBusinessObject.Add(simpleEquity);
                                _listBusinessObjectOriginalPosition.Add(equity.transform.position);
                                _listBusinessObjectOriginalScale.Add(equity.GetShapeScale());
                            }
                        }
                    }
                }
            }

            return listSimpleBusinessObject;
        }

        /// <summary>
        /// Returns an empty list when there are no copies. Otherwise it hides every connector on
        /// the card, and only under the pairs trading strategy does it build simple connectors
        /// between equity copies.
        /// </summary>
        protected List<SimpleConnector> CreateListSimpleConnector()
        {
            List<SimpleConnector> listSimpleConnector = new List<SimpleConnector>();

            if (_listSimpleBusinessObject != null && _listSimpleBusinessObject.Count > 0)
            {
                Dictionary<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>> dictionarySimpleBusinessObjectAndType = new Dictionary<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>>();
                // Only EQUITY copies are gathered, so connector endpoints can match equities but
                // never group copies.
                List<SimpleBusinessObject> listEquity = new List<SimpleBusinessObject>();
                for (int i = 0; i < _listSimpleBusinessObject.Count; ++i)
                {
                    if (_listSimpleBusinessObject[i].GetBusinessObjectType() == SimpleBusinessObject.SimpleBusinessObjectType.EQUITY)
                    {
                        listEquity.Add(_listSimpleBusinessObject[i]);
                    }
                }

                // Every card connector is hidden, even ones that get no simple replacement.
                // HideInfoCardAnimation turns them all back on.
                for (int i = 0; i < _portfolioInfoAttributes.listAllCardConnectors.Count; ++i)
                {
                    _portfolioInfoAttributes.listAllCardConnectors[i].gameObject.SetActive(false);
                }

                dictionarySimpleBusinessObjectAndType.Add(SimpleBusinessObject.SimpleBusinessObjectType.EQUITY, listEquity);
                

                if (BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy == StrategyType.PAIRS_TRADING &&
                    dictionarySimpleBusinessObjectAndType.ContainsKey(SimpleBusinessObject.SimpleBusinessObjectType.EQUITY))
                {
                    for (int i = 0; i < _portfolioInfoAttributes.listAllCardConnectors.Count; ++i)
                    {
                        // Transaction connectors are skipped. For the others, the first two
                        // connected entries are taken as the two endpoints.
                        if (_portfolioInfoAttributes.listAllCardConnectors[i].GetConnectorType() != Connector.ConnectorType.TRANSACTION_CONNECTOR)
                        {
                            string businessObject1UniqueID = _portfolioInfoAttributes.listAllCardConnectors[i].GetListConnectedBOInfo()[0].businessObjectUniqueID;
                            string businessObject2UniqueID = _portfolioInfoAttributes.listAllCardConnectors[i].GetListConnectedBOInfo()[1].businessObjectUniqueID;

                            // Matches an endpoint's unique id against each equity copy's cusip.
                            // Find returns null when no copy matches.
                            SimpleBusinessObject businessObject1 = dictionarySimpleBusinessObjectAndType[SimpleBusinessObject.SimpleBusinessObjectType.EQUITY].Find(x => ((SimplePredefinedSecurity)x).GetCusip() == businessObject1UniqueID);
                            SimpleBusinessObject businessObject2 = dictionarySimpleBusinessObjectAndType[SimpleBusinessObject.SimpleBusinessObjectType.EQUITY].Find(x => ((SimplePredefinedSecurity)x).GetCusip() == businessObject2UniqueID);
                            // A connector is rebuilt only when both ends are on the card. A pair
                            // whose second leg is outside this portfolio gets no line.
                            if (businessObject1 != null && businessObject2 != null)
                            {
                                List<SimpleBusinessObject> listBusinessObject = new List<SimpleBusinessObject>();
                                listBusinessObject.Add(businessObject1);
                                listBusinessObject.Add(businessObject2);

                                SimpleConnector simpleConnector = PoolManager.Instance.Spawn(PoolManager.PoolType.SIMPLE_CONNECTOR, null, false).GetComponent<SimpleConnector>();
                                // The pooled connector takes this card's layer, sits at the simple
                                // card's origin and copies the source connector's colour.
                                simpleConnector.gameObject.layer = this.gameObject.layer;
                                simpleConnector.transform.SetParent(_simpleCard.transform);
                                simpleConnector.transform.localPosition = Vector3.zero;
                                simpleConnector.AInitialize(listBusinessObject, _portfolioInfoAttributes.listAllCardConnectors[i].GetConnectorColor());
                                listSimpleConnector.Add(simpleConnector);
                            }
                        }
                    }
                }
            }

            return listSimpleConnector;
        }
        #endregion

        /// <summary>
        /// The base always receives false. p_isCancel reaches only the hide animation, which uses
        /// it to build the leave attributes.
        /// </summary>
        public override void CloseInfoCard(bool p_isCancel = false)
        {
            base.CloseInfoCard(false);
            HideInfoCardAnimation(p_isCancel);
        }

        /// <summary>
        /// Disables closing and hides equity symbols, then animates the card and copies back to
        /// where they were taken from. Cleanup and the finished event wait for that animation to
        /// complete.
        /// </summary>
        protected void HideInfoCardAnimation(bool p_isCancel)
        {
            if (_closeButton != null)
            {
                _closeButton.IsEnabled = false;
            }

            for (int i = 0; i < _listSimpleBusinessObject.Count; ++i)
            {
                if (_listSimpleBusinessObject[i].GetBusinessObjectType() == SimpleBusinessObject.SimpleBusinessObjectType.EQUITY)
                {
                    ((SimplePredefinedSecurity)_listSimpleBusinessObject[i]).HideSymbolText();
                }
            }
            
            // The targets are the stored portfolio position and the per-copy original positions
            // and scales. These must still be in step with _listSimpleBusinessObject from the last
            // open.
            StartCloseInfoCardAnimationWithSimpleBO(_analysedPortfolioOriginalPosition, _listSimpleBusinessObject, _listBusinessObjectOriginalPosition, _listBusinessObjectOriginalScale,
                delegate
                {
                    // After the card is disabled and the portfolio reference cleared, securities
                    // are reactivated by the activated and step checks alone. This covers every
                    // security that passes them, not only those this card hid.
                    EnableInfoCard(false);
                    _analysedPortfolio = null;

                    for (int i = 0; i < _portfolioInfoAttributes.listAllCardBusinessObject.Count; ++i)
                    {
                        BusinessObject businessObject = _portfolioInfoAttributes.listAllCardBusinessObject[i];
                        if (businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
                        {
                            Security security = (Security)businessObject;

                            if (_portfolioInfoAttributes.listAllCardBusinessObject[i].IsActivated() && _portfolioInfoAttributes.listAllCardBusinessObject[i].DoesExistInStep(Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)))
                            {
                                security.gameObject.SetActive(true);
                            }
                        }
                    }

                    for (int i = 0; i < _portfolioInfoAttributes.listAllCardConnectors.Count; ++i)
                    {
                        _portfolioInfoAttributes.listAllCardConnectors[i].gameObject.SetActive(true);
                    }

                    // Copies and connectors are returned to their pools before the finished event
                    // fires, so listeners see the card already emptied.
                    CleanSimpleCard();
                    onFinishedCloseInfoCard?.Invoke(_infoCardType, CreateInfoCardLeaveAttributes(p_isCancel));
                },
                delegate (float p_value)
                {
                    SetAlpha(p_value);
                    // Each frame fades the card, header texts and panel text together, and redraws
                    // connectors and copies with the same inset rectangle used on open.
                    HidePortfolioInformationInterpolation(p_value);
                    onRequestSetInfoCardExitTriggerAlpha?.Invoke(p_value * ANIMATION_DURATION);
                    for (int i = 0; i < _listSimpleConnectors.Count; ++i)
                    {
                        _listSimpleConnectors[i].UpdateConnectorPosition();
                        _listSimpleConnectors[i].UpdateGraphicsRendering(new Vector3(_portfolioInfoAttributes.cardSize.x - 0.5775f, _portfolioInfoAttributes.cardSize.y - 0.5775f, 1.0f),
                                                                         this.transform.localPosition + _simpleCard.transform.localPosition + new Vector3(-0.28875f, -0.28875f, 0.0f));
                    }

                    for (int i = 0; i < _listSimpleBusinessObject.Count; ++i)
                    {
                        _listSimpleBusinessObject[i].UpdateGraphicsRendering(new Vector3(_portfolioInfoAttributes.cardSize.x - 0.5775f, _portfolioInfoAttributes.cardSize.y - 0.5775f, 1.0f),
                                                                             _listSimpleBusinessObject[i].transform.position + new Vector3(-0.28875f, -0.28875f, 0.0f));
                    }
                });
        }

        /// <summary>
        /// Changes only the alpha and keeps each colour's RGB, so the mode tints and the cash
        /// colour survive fades. The security count text is faded separately by the open and close
        /// callbacks, not here.
        /// </summary>
        public override void SetAlpha(float p_alpha)
        {
            base.SetAlpha(p_alpha);
            _informationPanel.SetTextAlpha(p_alpha);
            _informationPanel.SetBackgroundAlpha(p_alpha);
            _backgroundRenderer.material.color = new Color(_backgroundRenderer.material.color.r, _backgroundRenderer.material.color.g, _backgroundRenderer.material.color.b, p_alpha);
            _contentsLeftBackgroundRenderer.material.color = new Color(_contentsLeftBackgroundRenderer.material.color.r, _contentsLeftBackgroundRenderer.material.color.g, _contentsLeftBackgroundRenderer.material.color.b, p_alpha);
            _contentsRightBackgroundRenderer.material.color = new Color(_contentsRightBackgroundRenderer.material.color.r, _contentsRightBackgroundRenderer.material.color.g, _contentsRightBackgroundRenderer.material.color.b, p_alpha);
            _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_alpha);
            _cashText.color = new Color(_cashText.color.r, _cashText.color.g, _cashText.color.b, p_alpha);
        }

        /// <summary>
        /// Fades the three header texts and the panel text. Backgrounds are left to SetAlpha.
        /// </summary>
        protected void HidePortfolioInformationInterpolation(float p_value)
        {
            _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_value);
            _cashText.color = new Color(_cashText.color.r, _cashText.color.g, _cashText.color.b, p_value);
            _numberOfSecuritiesText.color = new Color(_numberOfSecuritiesText.color.r, _numberOfSecuritiesText.color.g, _numberOfSecuritiesText.color.b, p_value);

            _informationPanel.SetTextAlpha(p_value);
        }

        /// <summary>
        /// Fills the portfolio column first, then the benchmark column and the intercept/slope
        /// line. Every value is read at the floored current step, and a null benchmark shows "-" in
        /// its cells.
        /// </summary>
        public void UpdateInformationForAnalysedPortfolio(CompositeIndexSerializedData p_compositeIndexData)
        {
            UpdatePortfolioNameText();
            UpdateCashText();
            UpdatePortfolioCumulativeReturnText();
            UpdatePortfolioGainText();
            UpdatePortfolioAveragePeriodicReturnText();
            UpdatePortfolioRiskText();
            UpdatePortfolioSharpeRatioText();
            UpdateBenchmarkCumulativeReturnText(p_compositeIndexData);
            UpdateBenchmarkGainText(p_compositeIndexData);
            UpdateBenchmarkAveragePeriodicReturnText(p_compositeIndexData);
            UpdateBenchmarkRiskText(p_compositeIndexData);
            UpdateBenchmarkSharpeRatioText(p_compositeIndexData);
            UpdateAlphaAndBetaText(p_compositeIndexData);
        }

        #region Information Update
        /// <summary>
        /// Copies of type SECURITY_GROUP count as groups and every other copy, group members
        /// included, counts as a security. One group with three members gives "1 groups, 3
        /// securities", two plain equities give "2 securities", and a null or empty list gives an
        /// empty string.
        /// </summary>
        protected void UpdateSecurityNumberText()
        {
            string numberOfSecuritiesText = string.Empty;

            if (_listSimpleBusinessObject != null)
            {
                if (_listSimpleBusinessObject.Count > 0)
                {
                    int numberOfGroups = 0;
                    int numberOfEquities = 0;

                    for (int i = 0; i < _listSimpleBusinessObject.Count; ++i)
                    {
                        if (_listSimpleBusinessObject[i].GetBusinessObjectType() == SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP)
                        {
                            numberOfGroups += 1;
                        }
                        else
                        {
                            numberOfEquities += 1;
                        }
                    }

                    if (numberOfGroups > 0)
                    {
                        numberOfSecuritiesText = numberOfGroups + " groups";

                        if (numberOfEquities > 0)
                        {
                            numberOfSecuritiesText += ", ";
                        }
                    }

                    if (numberOfEquities > 0)
                    {
                        numberOfSecuritiesText += (numberOfEquities + " securities");
                    }

                    _numberOfSecuritiesText.text = numberOfSecuritiesText;
                }
                else
                {
                    _numberOfSecuritiesText.text = "";
                }
            }
            else
            {
                _numberOfSecuritiesText.text = "";
            }
        }

        /// <summary>
        /// The custom "###,###,###,###" format prints nothing for zero, which is why zero keeps the
        /// "0" default. A value of 1234567.8 prints as "1,234,568". The colour is the long-position
        /// colour above the initial cash at this step, the short-position colour below it and the
        /// neutral label colour when equal. Alpha is preserved.
        /// </summary>
        protected void UpdateCashText()
        {
            int currentStepFloor = Mathf.FloorToInt(_portfolioInfoAttributes.currentStep);
            float currentValue = _analysedPortfolio.GetPortfolioData().listMarketValue[currentStepFloor];
            string cashText = "0";
            if (currentValue != 0.0f)
            {
                cashText = currentValue.ToString("###,###,###,###");
            }

            _cashText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + cashText;

            Color cashColor;
            if (currentValue > _analysedPortfolio.GetPortfolioData().listInitialCash[Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)])
            {
                cashColor = GridColors.LongPositionColor;
            }
            else if (currentValue < _analysedPortfolio.GetPortfolioData().listInitialCash[Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)])
            {
                cashColor = GridColors.ShortPositionColor;
            }
            else
            {
                cashColor = SecurityInfoCardColors.InfoLabelModeAdjustedColor.ColorByMode();
            }
            _cashText.color = new Color(cashColor.r, cashColor.g, cashColor.b, _cashText.color.a);
        }
        

        /// <summary>
        /// Sub-portfolios add the sub-portfolio number at the current step, for example "Momentum
        /// Sub Portfolio 2". Master portfolios get a fixed name, and every other type gets the
        /// strategy name plus " Portfolio".
        /// </summary>
        protected void UpdatePortfolioNameText()
        {
            string portfolioName = "";
            switch (_analysedPortfolio.GetPortfolioData().portfolioType)
            {
                case PortfolioType.STRATEGY_SUB:
                    portfolioName = GetStrategyNameString(_analysedPortfolio.GetPortfolioData().investmentStrategy) + " Sub Portfolio " + _analysedPortfolio.GetPortfolioData().listSubPortfolioNumber[Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)];
                    break;
                case PortfolioType.MASTER:
                    portfolioName = "Master Portfolio";
                    break;
                default:
                    portfolioName = GetStrategyNameString(_analysedPortfolio.GetPortfolioData().investmentStrategy) + " Portfolio";
                    break;
            }

            _portfolioNameText.text = portfolioName;
            // Resets the name to the neutral label colour at full alpha, which is why callers zero
            // its alpha afterwards when a fade follows.
            _portfolioNameText.color = SecurityInfoCardColors.InfoLabelModeAdjustedColor.ColorByMode();
        }

        protected void UpdatePortfolioCumulativeReturnText()
        {
            float cumulativeReturn = _analysedPortfolio.GetPortfolioData().listReturn[Mathf.FloorToInt(Mathf.FloorToInt(_portfolioInfoAttributes.currentStep))];
            // Stored as a fraction and shown as a percentage with two decimals, so 0.1234 becomes
            // "12.34%".
            _informationPanel.GetLine(InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetFirstColumnValue((cumulativeReturn * 100.0f).ToString("0.00") + "%");
        }

        protected void UpdatePortfolioGainText()
        {
            // A zero gain keeps the plain "0" from ToString because the grouped format would print
            // nothing. Otherwise it is grouped like the cash text and prefixed with the user's
            // currency symbol.
            float currentGain = _analysedPortfolio.GetPortfolioData().listPeriodicTotalGains[Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)];
            string gainText = currentGain.ToString();
            if (currentGain != 0.0f)
            {
                gainText = currentGain.ToString("###,###,###,###");
            }

            _informationPanel.GetLine(InfoCardInformationLine.LineType.GAIN).SetFirstColumnValue(BeltatoBackend.instance.UserManager.GetCurrencySymbol() + gainText);
        }

        protected void UpdatePortfolioRiskText()
        {
            // Shown as a two-decimal percentage, so 0.2 becomes "20.00%".
            float risk = _analysedPortfolio.GetPortfolioData().listRisk[Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)] * 100.0f;
            _informationPanel.GetLine(InfoCardInformationLine.LineType.RISK).SetFirstColumnValue(risk.ToString("0.00") + "%");
        }

        protected void UpdatePortfolioAveragePeriodicReturnText()
        {
            // A zero value shows as "0%". Otherwise it is multiplied by 100 and given two
            // decimals, so 0.015 becomes "1.50%".
            float portfolioAveragePeriodReturn = _analysedPortfolio.GetPortfolioData().listAveragePeriodicReturns[Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)];
            string portfolioAveragePeriodReturnText = portfolioAveragePeriodReturn.ToString();

            if (portfolioAveragePeriodReturn != 0.0f)
            {
                portfolioAveragePeriodReturnText = (portfolioAveragePeriodReturn * 100.0f).ToString("0.00");
            }
            _informationPanel.GetLine(InfoCardInformationLine.LineType.PERIODIC_RETURN).SetFirstColumnValue(portfolioAveragePeriodReturnText + "%");
        }

        protected void UpdateBenchmarkCumulativeReturnText(CompositeIndexSerializedData p_compositeIndexData)
        {
            if (p_compositeIndexData != null)
            {
                // Same percentage formatting as the portfolio column, read from the benchmark's
                // cumulative returns.
                float cumulativeReturn = p_compositeIndexData.listReturn[Mathf.FloorToInt(Mathf.FloorToInt(_portfolioInfoAttributes.currentStep))];
                _informationPanel.GetLine(InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetSecondColumnValue((cumulativeReturn * 100.0f).ToString("0.00") + "%");
            }
            else
            {
                _informationPanel.GetLine(InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetSecondColumnValue("-");
            }
        }

        protected void UpdateBenchmarkGainText(CompositeIndexSerializedData p_compositeIndexData)
        {
            if (p_compositeIndexData != null)
            {
                // Shows what the portfolio's first market value would have earned at the
                // benchmark's cumulative return: value0 × (1 + r) − value0, which is value0 × r.
                // With 100000 and r = 0.05 it gives 5000, shown as "5,000".
                float cumulativeReturn = p_compositeIndexData.listReturn[Mathf.FloorToInt(Mathf.FloorToInt(_portfolioInfoAttributes.currentStep))];
                float currentGain = (_analysedPortfolio.GetPortfolioData().listMarketValue[0] * (1.0f + cumulativeReturn)) - _analysedPortfolio.GetPortfolioData().listMarketValue[0];
                string gainText = currentGain.ToString();

                if (currentGain != 0.0f)
                {
                    gainText = currentGain.ToString("###,###,###,###");
                }

                _informationPanel.GetLine(InfoCardInformationLine.LineType.GAIN).SetSecondColumnValue(BeltatoBackend.instance.UserManager.GetCurrencySymbol() + gainText);
            }
            else
            {
                _informationPanel.GetLine(InfoCardInformationLine.LineType.GAIN).SetSecondColumnValue("-");
            }
        }

        protected void UpdateBenchmarkAveragePeriodicReturnText(CompositeIndexSerializedData p_compositeIndexData)
        {
            if (p_compositeIndexData != null)
            {
                // Formatted the same way as the portfolio column, with zero shown as "0%".
                float benchmarkAveragePeriodReturn = p_compositeIndexData.listAveragePeriodicReturn[Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)];
                string benchmarkAveragePeriodReturnText = benchmarkAveragePeriodReturn.ToString();

                if (benchmarkAveragePeriodReturn != 0.0f)
                {
                    benchmarkAveragePeriodReturnText = (benchmarkAveragePeriodReturn * 100.0f).ToString("0.00");
                }

                _informationPanel.GetLine(InfoCardInformationLine.LineType.PERIODIC_RETURN).SetSecondColumnValue(benchmarkAveragePeriodReturnText + "%");
            }
            else
            {
                _informationPanel.GetLine(InfoCardInformationLine.LineType.PERIODIC_RETURN).SetSecondColumnValue("-");
            }
        }

        protected void UpdateBenchmarkRiskText(CompositeIndexSerializedData p_compositeIndexData)
        {
            if (p_compositeIndexData != null)
            {
                // The benchmark's risk at the step, shown as a two-decimal percentage.
                float risk = p_compositeIndexData.listRisk[Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)] * 100.0f;
                _informationPanel.GetLine(InfoCardInformationLine.LineType.RISK).SetSecondColumnValue(risk.ToString("0.00") + "%");
            }
            else
            {
                _informationPanel.GetLine(InfoCardInformationLine.LineType.RISK).SetSecondColumnValue("-");
            }
        }

        protected void UpdateBenchmarkSharpeRatioText(CompositeIndexSerializedData p_compositeIndexData)
        {
            if (p_compositeIndexData != null)
            {
                // The benchmark's Sharpe ratio at the step, printed to two decimals without a
                // percent sign.
                _informationPanel.GetLine(InfoCardInformationLine.LineType.SHARPE_RATIO).SetSecondColumnValue(p_compositeIndexData.listSharpeRatio[Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)].ToString("0.00"));
            }
            else
            {
                _informationPanel.GetLine(InfoCardInformationLine.LineType.SHARPE_RATIO).SetSecondColumnValue("-");
            }
        }

        /// <summary>
        /// Fits the portfolio's period returns against the benchmark's and shows the intercept as a
        /// percentage, the slope, and a third value from GetMRAPPercentageAsText. A missing fit or
        /// a NaN intercept shows zero placeholders, and a missing benchmark shows "-" in all three.
        /// </summary>
        protected void UpdateAlphaAndBetaText(CompositeIndexSerializedData p_compositeIndexData)
        {
            if (p_compositeIndexData != null)
            {
                int currentStepFloor = Mathf.FloorToInt(_portfolioInfoAttributes.currentStep);

                // Both lists are copied so the trimming below never changes the underlying data.
                List<float> benchmarkReturns = new List<float>(p_compositeIndexData.listPeriodReturn);
                List<float> portfolioReturns = new List<float>(_analysedPortfolio.GetPortfolioData().listPeriodReturn);

                // Before the current period's end step, only entries 0 through the floored step
                // are kept. For step 4 with 10 entries, RemoveRange(5, 5) leaves 5 entries. At or
                // past the end step the full lists are fitted.
                if (currentStepFloor < _portfolioInfoAttributes.timePeriodVO.currentPeriod.endStep)
                {
                    benchmarkReturns.RemoveRange((currentStepFloor + 1), benchmarkReturns.Count - (currentStepFloor + 1));
                    portfolioReturns.RemoveRange(currentStepFloor + 1, portfolioReturns.Count - (currentStepFloor + 1));
                }

                StatsCalculator.BestFit bestFit = DataManager.instance.getBestFitforReturn(portfolioReturns, benchmarkReturns);

                if (bestFit != null)
                {
                    if (float.IsNaN(bestFit.intercept))
                    {
                        _informationPanel.UpdateBeltaToMRAPText("0.00%", "0.00", "0.00");
                    }
                    else
                    {
                        string interceptString = (bestFit.intercept * 100).ToString("0.00") + "%";
                        string interceptSlope = bestFit.slope.ToString("0.00");
                        // The third value combines the portfolio's Sharpe ratio, the benchmark's
                        // Sharpe ratio and the benchmark's risk at the same step.
                        string mrapAsText = StatsCalculator.GetMRAPPercentageAsText(_analysedPortfolio.GetPortfolioData().listSharpeRatio[currentStepFloor], p_compositeIndexData.listSharpeRatio[currentStepFloor], p_compositeIndexData.listRisk[currentStepFloor]) + "%";

                        _informationPanel.UpdateBeltaToMRAPText(interceptString, interceptSlope, mrapAsText);
                    }
                }
                else
                {
                    _informationPanel.UpdateBeltaToMRAPText("0.00%", "0.00", "0.00");
                }
            }
            else
            {
                _informationPanel.UpdateBeltaToMRAPText("-", "-", "-");
            }
        }

        protected void UpdatePortfolioSharpeRatioText()
        {
            // The portfolio's Sharpe ratio at the floored step, with two decimals.
            _informationPanel.GetLine(InfoCardInformationLine.LineType.SHARPE_RATIO).SetFirstColumnValue(_analysedPortfolio.GetPortfolioData().listSharpeRatio[Mathf.FloorToInt(_portfolioInfoAttributes.currentStep)].ToString("0.00"));
        }
        #endregion

        /// <summary>
        /// Half-second reveal of only the name and cash texts, typed and faded as in
        /// ShowInfoCardAnimation. It also fades the close icon through the "_Alpha" shader float,
        /// and enables the close button when done. The security count text is left unchanged.
        /// </summary>
        public void ShowPortfolioInformationAnimation()
        {
            string __portfolioNameString = _portfolioNameText.text;
            string __portfolioValueString = _cashText.text;

            if (_closeButton != null)
            {
                _closeButtonIconMaterial.enabled = true;
            }

            // Runs on _showHideTweenService, with no looping and per-frame updates.
            _showHideTweenService.StartNewTween(0.0f, 1.0f, 0.5f, EaseType.LINEAR, delegate (float p_value)
            {
                int currentWordIndex = Mathf.FloorToInt(p_value * __portfolioNameString.Length);
                _portfolioNameText.text = currentWordIndex < __portfolioNameString.Length ? __portfolioNameString.Remove(currentWordIndex) : __portfolioNameString;
                _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_value);

                currentWordIndex = Mathf.FloorToInt(p_value * __portfolioValueString.Length);
                _cashText.text = currentWordIndex < __portfolioValueString.Length ? __portfolioValueString.Remove(currentWordIndex) : __portfolioValueString;
                _cashText.color = new Color(_cashText.color.r, _cashText.color.g, _cashText.color.b, p_value);

                _informationPanel.DoTextAnimation(p_value);

                if (_closeButton != null)
                {
                    _closeButtonIconMaterial.material.SetFloat("_Alpha", p_value);
                }
            },
            delegate
            {
                if (_closeButton != null)
                {
                    _closeButton.IsEnabled = true;
                }
            }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        /// <summary>
        /// Null before the first open and again after a close completes.
        /// </summary>
        public Portfolio GetAnalysedPortfolio()
        {
            return _analysedPortfolio;
        }

        /// <summary>
        /// Strategies not listed return an empty string, so the portfolio name then starts with a
        /// space, as in " Portfolio".
        /// </summary>
        protected string GetStrategyNameString(StrategyType p_strategyType)
        {
            switch (p_strategyType)
            {
                case StrategyType.AD_HOC:
                    return "Freeform";
                case StrategyType.MOMENTUM:
                    return "Momentum";
                case StrategyType.PAIRS_TRADING:
                    return "Pairs Trading";
                case StrategyType.VALUE_INVESTING:
                    return "Value Investing";
                case StrategyType.ACCRUAL:
                    return "Accrual";
                case StrategyType.F_SCORE:
                    return "F-Score";
            }

            return "";
        }

        /// <summary>
        /// Returns each copy to where it came from: groups to their pool, and EQUITY or ETF copies
        /// through the simple card's factory. Other types are left untouched. Connectors are
        /// despawned and their list cleared, and the base cleanup runs last. The null-conditional
        /// counts make a null list loop zero times.
        /// </summary>
        protected override void CleanSimpleCard()
        {
            for (int i = 0; i < (_listSimpleBusinessObject?.Count ?? 0); ++i)
            {
                switch (_listSimpleBusinessObject[i].GetBusinessObjectType())
                {
                    case SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP:
                        PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_SECURITY_GROUP, _listSimpleBusinessObject[i].gameObject);
                        break;
                    case SimpleBusinessObject.SimpleBusinessObjectType.EQUITY:
                    case SimpleBusinessObject.SimpleBusinessObjectType.ETF:
                        _simpleCard.simpleSecurityFactory.DespawnSimpleSecurity((SimpleSecurity)_listSimpleBusinessObject[i]);
                        break;
                }
            }

            for (int i = 0; i < (_listSimpleConnectors?.Count ?? 0); ++i)
            {
                PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_CONNECTOR, _listSimpleConnectors[i].gameObject);
            }
            _listSimpleConnectors?.Clear();

            base.CleanSimpleCard();
        }
        #endregion
    }
}
