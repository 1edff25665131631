/*
 * Drives an info card for a group of securities. On show, it builds one preview object per member
 * security and places each preview on an embedded simple chart using the current step's axis
 * values. It hides the real members, then tweens the previews and the card into place while the
 * labels type themselves in. On hide, it tweens the previews back to the saved positions and
 * scales, restores the members, despawns the previews and raises the close event. The preview
 * list, the saved position and scale lists, and the attributes' listSecurities are index-aligned,
 * so a show must precede a hide or clean.
 */
namespace Beltato
{
using UnityEngine;
using System.Collections.Generic;
using Albeza;

    public class SecurityGroupInfoCard : SecurityInfoCard
    {
        [Header("Security Group Info Card Texts")]
        [SerializeField] TextMesh _groupNumberText;

        /// <summary>
        /// World positions of the real member securities, captured during show and used as the
        /// close tween's targets; index i matches listSecurities[i].
        /// </summary>
        List<Vector3> _listSecurityOriginalPosition;
        /// <summary>
        /// Rebuilt on every open and filled three frames after the open tween ends with each
        /// preview's settled world position.
        /// </summary>
        List<Vector3> _listSimpleEquityPositionInsideInfoCard;
        /// <summary>
        /// Shape scales of the real members, captured during show so the close tween can shrink or
        /// grow previews back to them.
        /// </summary>
        List<Vector3> _listSecurityOriginalScale;

        /// <summary>
        /// An `as` cast, so this is null whenever the analysed security is not a SecurityGroup.
        /// </summary>
        SecurityGroup _analysedSecurityGroup => this._analysedSecurity as SecurityGroup;

        SecurityGroupInfoCardAttributes _securityGroupAttributes => _securityInfoAttributes as SecurityGroupInfoCardAttributes;

        protected override void ShowSecurityInfoCardAnimation(bool p_canDoTransactions, bool p_usePortfolioLeverage)
        {

            // Saved so the hide animation can send the card back to where it opened.
            this._analysedSecurityOriginalPosition = this._analysedSecurity.transform.position;

            Vector3 cacheSecurityPosition = this._analysedSecurity.transform.position;

            // The card starts on the analysed security and tweens outward from there.
            transform.position = cacheSecurityPosition;
            EnableInfoCard(true);

            // currentStep is a float, so flooring turns it into a per-step index; for example, 2.7
            // reads the values stored for step 2.
            int previousStep = Mathf.FloorToInt(_securityGroupAttributes.currentStep);

            List<Security> listSecurities = this._securityGroupAttributes.listSecurities;
            _listSimpleBusinessObject = new List<SimpleBusinessObject>();
            this._listSecurityOriginalPosition = new List<Vector3>();
            this._listSecurityOriginalScale = new List<Vector3>();

            for (int i = 0; i < listSecurities.Count; i++)
            {
                Security currentSecurity = listSecurities[i];
                Security.SecurityType securityType = currentSecurity.GetSecurityType();

                // The factory picks the preview prefab matching the member's security type.
                SimplePredefinedSecurity simplePredefinedSecurity = _simpleCard.simpleSecurityFactory.
                SimpleSecurityFromSecurityType(securityType);
                
                // The hard cast requires each member's data to be
                // PredefinedSecuritySerializedData, otherwise it throws InvalidCastException.
                simplePredefinedSecurity.AInitializePredefined((PredefinedSecuritySerializedData)currentSecurity.GetSecurityData(), 
                                    currentSecurity.GetShapeScale().x, false, 
                                    currentSecurity.GetSecurityColor());
                simplePredefinedSecurity.transform.SetParent(this.transform);

                // The attribute-chosen axis values are written into the preview's RISK and RETURN
                // slots, which are the two axes the simple card is initialised with below, so the
                // chart plots whatever axes the attributes name.
                float valueAxisXForIndex = currentSecurity.GetAxisValueByStep(_securityGroupAttributes.XAxisValueType, previousStep);
                float valueAxisYForIndex = currentSecurity.GetAxisValueByStep(_securityGroupAttributes.YAxisValueType, previousStep);
            
                simplePredefinedSecurity.SetAxisValue(Card.AxisValueType.RISK, valueAxisXForIndex);
                simplePredefinedSecurity.SetAxisValue(Card.AxisValueType.RETURN, valueAxisYForIndex);
                simplePredefinedSecurity.ShowSymbolText();

                // Moves previews onto the overlay layer so they render above the scene;
                // CleanSimpleCard puts them back on Default.
                AUtilities.SetLayerRecursively(simplePredefinedSecurity.gameObject, "3dOverlay");

                //Populate Lists and set SecurityData
                this._listSimpleBusinessObject.Add(simplePredefinedSecurity);
                // Records the real security's position, not the preview's, because the close tween
                // must land previews where the members sit.
                this._listSecurityOriginalPosition.Add(currentSecurity.transform.position);
                _listSecurityOriginalScale.Add(currentSecurity.GetShapeScale());
            }

            //Initialize simple card with correct SimpleBO
            _simpleCard.AInitialize(_listSimpleBusinessObject, false, false, 
            Card.AxisValueType.RISK, Card.AxisValueType.RETURN, 
            _SimpleCardSize, true, true);

            //Turn off renderer
            _simpleCard.EnableDisableCardRenderer(false);

            //Animations
            List<Vector3> cacheSecurityScales = new List<Vector3>();
            List<Vector3> cacheSecurityPositions = new List<Vector3>();

            // Positions and scales for simple equities
            for (int i = 0; i < _listSimpleBusinessObject.Count; i++)
            {
                // The cast holds because every entry was created above as a
                // SimplePredefinedSecurity.
                SimplePredefinedSecurity currentSimpleEquity = (SimplePredefinedSecurity)_listSimpleBusinessObject[i];

                // Hides the real member while its preview stands in; CleanSimpleCard restores
                // alpha 1.
                listSecurities[i].SetAlpha(0f);

                //Positions
                Vector3 positionInsideCard = _simpleCard.GetBusinessObjectPositionInsideCard(currentSimpleEquity);
                // The target is the preview's position inside the chart plus the simple card's
                // local offset within this card.
                cacheSecurityPositions.Add(positionInsideCard + _simpleCard.transform.localPosition);

                //Scales
                cacheSecurityScales.Add(new Vector3(0.5f, 0.5f, 1f));

                //temp: resetting positions as scales are being changed
                currentSimpleEquity.transform.position = _listSecurityOriginalPosition[i];
            }
            // The label typing tween runs alongside the card tween rather than after it.
            ShowSecurityInformationAnimation();

            // Moves the card from the security's position while each preview tweens to its chart
            // slot at half scale.
            StartShowInfoCardAnimationWithSimpleBO(
                cacheSecurityPosition, 
                _listSimpleBusinessObject, 
                cacheSecurityPositions,
                cacheSecurityScales,
                p_callbackFinish: () =>
                {
                    // Recreated on each open so positions from an earlier open never mix in.
                    this._listSimpleEquityPositionInsideInfoCard = new List<Vector3>();
                    // Waits three frames before sampling the previews' positions and only then
                    // signals that opening has finished.
                    Timer.WaitFrames(3, () =>
                        {
                            for (int i = 0; i < _listSimpleBusinessObject.Count; i++)
                            {
                                _listSimpleEquityPositionInsideInfoCard.Add(_listSimpleBusinessObject[i].transform.position);
                            }

                            //The open info card animation is done do whatever is necessary
                            onFinishedOpenInfoCard?.Invoke(_infoCardType);
                        }
                    );
                },
                p_callbackOnTween: (p_value) =>
                {
                    SetAlpha(p_value);
                    // The exit-trigger alpha is the tween value scaled by ANIMATION_DURATION.
                    onRequestSetInfoCardExitTriggerAlpha?.Invoke(p_value * ANIMATION_DURATION);

                    for (int i = 0; i < _listSimpleBusinessObject.Count; i++)
                    {
                        // Each preview gets a region inset by 0.5775 on each axis from the card
                        // size, with an origin shifted by half of that (0.28875); for example, a
                        // 3×2 card gives 2.4225×1.4225.
                        _listSimpleBusinessObject[i].UpdateGraphicsRendering(new Vector3(_securityGroupAttributes.cardSize.x - 0.5775f, _securityGroupAttributes.cardSize.y - 0.5775f, 1f), _listSimpleBusinessObject[i].transform.position + new Vector3(-0.28875f, -0.28875f, 0f));
                    }
                }
            );
        }

        /// <summary>
        /// Plays the close animation, which returns every preview to its member's saved position
        /// and scale before cleanup.
        /// </summary>
        protected override void HideSecurityInfoCardAnimation(bool p_isCancel)
        {
            // save simpleBO and equity scales
            List<Vector3> cacheSecurityScales = new List<Vector3>();
            for (int i = 0; i < _listSimpleBusinessObject.Count; i++)
            {
                SimplePredefinedSecurity simpleEquity = (SimplePredefinedSecurity)_listSimpleBusinessObject[i];
                cacheSecurityScales.Add(simpleEquity.GetShapeScale());
            }

            // Stops any open-time label tween still running, so it cannot keep raising alpha
            // during the fade-out.
            _showHideInfoLabelsTweenService.CancelTween();

            // Buttons are deactivated at once so they cannot be clicked during the close.
            _closeButton.gameObject.SetActive(false);
            _confirmButton.gameObject.SetActive(false);

            // The card returns to the position saved at show, and each preview returns to the
            // saved position and scale of the member at the same index.
            StartCloseInfoCardAnimationWithSimpleBO(
                _analysedSecurityOriginalPosition,
                _listSimpleBusinessObject, 
                _listSecurityOriginalPosition,
                _listSecurityOriginalScale,
                () =>
                {
                    // Cleanup order matters: the previews are despawned and members restored
                    // before the card is disabled and the close event fires.
                    _analysedSecurity.ShowSymbolText();
                    CleanSimpleCard();
                    EnableInfoCard(false);
                    
                    // Send event
                    onFinishedCloseInfoCard?.Invoke(_infoCardType, CreateInfoCardLeaveAttributes(p_isCancel));
                }, 
                (value) => 
                {
                    // Each tween step applies one value to the card, the labels, the preview
                    // symbols and the exit trigger, so they all fade together.
                    SetAlpha(value);
                    HideSecurityInformationAnimation(value);
                    onRequestSetInfoCardExitTriggerAlpha?.Invoke(value * ANIMATION_DURATION);
                    for (int i = 0; i < _listSimpleBusinessObject.Count; i++)
                    {
                        (_listSimpleBusinessObject[i] as SimplePredefinedSecurity).SetSymbolTextAlpha(value);
                        // Uses the same inset and offset as the open tween, so the previews keep
                        // the same region while moving.
                        _listSimpleBusinessObject[i].UpdateGraphicsRendering(new Vector3(_securityGroupAttributes.cardSize.x - 0.5775f, _securityGroupAttributes.cardSize.y - 0.5775f, 1f), _listSimpleBusinessObject[i].transform.position + new Vector3(-0.28875f, -0.28875f, 0f));
                    }
                }
            );
        }

        protected override void UpdateInformationForAnalysedSecurity()
        {
            // The base refreshes the shared labels, then the group label is refreshed here.
            base.UpdateInformationForAnalysedSecurity();

            UpdateGroupNumberTextForAnalysedSecurity();
        }

        protected override void UpdateReturnTextForAnalysedSecurity()
        {
            // Reads the per-step return at the floored step and formats it as a percentage; for
            // example, 0.0345 becomes "Cumulative Return: 3.45%".
            float equityReturn = _analysedSecurity.GetSecurityData().listReturn[Mathf.FloorToInt(_securityGroupAttributes.currentStep)];

            this._returnText.text = "Cumulative Return: " + (equityReturn * 100f).ToString("0.00") + "%";
        }

        void UpdateGroupNumberTextForAnalysedSecurity()
        {
            string groupNumberText = "Group ";

            // A non-empty override string replaces the numeric group number; otherwise groupNumber
            // 4 yields "Group 4".
            if(!string.IsNullOrEmpty(this._analysedSecurityGroup.GetSecurityGroupData().groupNumberNameOverride))
            {
                groupNumberText += this._analysedSecurityGroup.GetSecurityGroupData().groupNumberNameOverride;
            }
            else
            {
                groupNumberText += this._analysedSecurityGroup.GetSecurityGroupData().groupNumber.ToString();

            }

            this._groupNumberText.text = groupNumberText;
        }

        protected override void UpdateMarketCapTextForAnalysedSecurity()
        {
            float marketCap = _analysedSecurity.GetSecurityData().listMarketCap[Mathf.FloorToInt(_securityGroupAttributes.currentStep)];
            // Divides by one billion and formats with optional digits; for example, 2.5e12 becomes
            // "2,500B", while a value rounding to 0 prints just "B".
            this._marketCapText.text = "Average market cap: " + (marketCap / 1000000000f).ToString("###,###,###,###") + "B";
        }

        /// <summary>
        /// Snapshots the final label strings, then reveals them over ANIMATION_DURATION one prefix
        /// at a time while fading in colours.
        /// </summary>
        void ShowSecurityInformationAnimation()
        {
            // necessary to stop latent tween
            _showHideInfoLabelsTweenService.CancelTween();

            // The snapshots must be taken first because the tween overwrites these texts on every
            // step.
            string __marketCapString = this._marketCapText.text;
            string __returnString = this._returnText.text;
            string __groupNumberString = this._groupNumberText.text;

            List<string> __listSimpleBusinessObjectSymbolString = new List<string>();

            for (int i = 0; i < _listSimpleBusinessObject.Count; i++)
            {
                __listSimpleBusinessObjectSymbolString.Add((_listSimpleBusinessObject[i] as SimplePredefinedSecurity).symbolText.text);
            }

            _closeButton.gameObject.SetActive(true);
            _confirmButton.gameObject.SetActive(true);

            // The return indicator starts transparent and is faded in only when there is a
            // non-zero gain that may be shown.
            _returnIndicatorRenderer.material.color = new Color(_returnIndicatorRenderer.material.color.r, _returnIndicatorRenderer.material.color.g, _returnIndicatorRenderer.material.color.b, 0);

            _showHideInfoLabelsTweenService.StartNewTween(0.0f, 1.0f, ANIMATION_DURATION, EaseType.LINEAR, p_value =>
            {
                // The leverage warning fades in only when credits are checked and exhausted; the
                // leverage tween is cancelled so it does not fight this fade.
                if(_doesCheckCreditsAndLeverage && _isOutOfCredits)
                {
                    _portfolioLeverageTweenService.CancelTween();
                    _leveragedTradeWarningSign.color = new Color(1, 1, 1, p_value);
                    _creditsLeftText.color = new Color(1, 1, 1, p_value);
                    _leveragedTradeHeaderText.color = new Color(1, 1, 1, p_value);
                }

                // Shows the first floor(value × length) characters; for example, 20 characters at
                // 0.5 show 10, and at 1 the full string shows.
                int count = Mathf.FloorToInt(p_value * __marketCapString.Length);
                this._marketCapText.text = count < __marketCapString.Length ? __marketCapString.Remove(count) : __marketCapString;
                this._marketCapText.color = new Color(_marketCapText.color.r, _marketCapText.color.g, _marketCapText.color.b, p_value);

                count = Mathf.FloorToInt(p_value * __returnString.Length);
                this._returnText.text = count < __returnString.Length ? __returnString.Remove(count) : __returnString;
                this._returnText.color = new Color(_returnText.color.r, _returnText.color.g, _returnText.color.b, p_value);

                count = Mathf.FloorToInt(p_value * __groupNumberString.Length);
                this._groupNumberText.text = count < __groupNumberString.Length ? __groupNumberString.Remove(count) : __groupNumberString;
                this._groupNumberText.color = new Color(_groupNumberText.color.r, _groupNumberText.color.g, _groupNumberText.color.b, p_value);

                for (int i = 0; i < _listSimpleBusinessObject.Count; i++)
                {
                    count = Mathf.FloorToInt(p_value * __listSimpleBusinessObjectSymbolString[i].Length);
                    (_listSimpleBusinessObject[i] as SimplePredefinedSecurity).symbolText.text = count < __listSimpleBusinessObjectSymbolString[i].Length ? __listSimpleBusinessObjectSymbolString[i].Remove(count) : __listSimpleBusinessObjectSymbolString[i];
                }

                _openTilesValueText.color = new Color(_openTilesValueText.color.r, _openTilesValueText.color.g, _openTilesValueText.color.b, p_value);

                _unrealizedGainLossText.color = new Color(_unrealizedGainLossText.color.r, _unrealizedGainLossText.color.g, _unrealizedGainLossText.color.b, p_value);
                _longText.color = new Color(_longText.color.r, _longText.color.g, _longText.color.b, p_value);
                _shortText.color = new Color(_shortText.color.r, _shortText.color.g, _shortText.color.b, p_value);

                _shortOpenTilesValueText.color = new Color(_shortOpenTilesValueText.color.r, _shortOpenTilesValueText.color.g, _shortOpenTilesValueText.color.b, p_value);
                _longOpenTilesValueText.color = new Color(_longOpenTilesValueText.color.r, _longOpenTilesValueText.color.g, _longOpenTilesValueText.color.b, p_value);

                _gridLong.SetAlpha(p_value);
                _gridShort.SetAlpha(p_value);
                _closeButton.gameObject.GetComponent<Renderer>().material.SetFloat("_Alpha", p_value);
                _confirmButton.gameObject.GetComponent<Renderer>().material.SetFloat("_Alpha", p_value);

                if(_unrealizedGain != 0 && _canShowGainLoss)
                {
                    _returnIndicatorRenderer.material.color = new Color(_returnIndicatorRenderer.material.color.r, _returnIndicatorRenderer.material.color.g, _returnIndicatorRenderer.material.color.b, p_value);
                }
            }, () =>
            {
                // Buttons become clickable only once the fade-in has completed.
                _closeButton.IsEnabled = true;
                _confirmButton.IsEnabled = true;
            }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        /// <summary>
        /// Mirrors the show fade for the same labels, grids and buttons, but only changes alpha and
        /// never retypes the text; the hide tween calls it on each step.
        /// </summary>
        void HideSecurityInformationAnimation(float p_value)
        {
            this._marketCapText.color = new Color(_marketCapText.color.r, _marketCapText.color.g, _marketCapText.color.b, p_value );
            this._groupNumberText.color = new Color(_groupNumberText.color.r, _groupNumberText.color.g, _groupNumberText.color.b, p_value );
            this._returnText.color = new Color(_returnText.color.r, _returnText.color.g, _returnText.color.b, p_value );

            _longText.color = new Color(_longText.color.r, _longText.color.g, _longText.color.b, p_value );
            _shortText.color = new Color(_shortText.color.r, _shortText.color.g, _shortText.color.b, p_value );

            _openTilesValueText.color = new Color(_openTilesValueText.color.r, _openTilesValueText.color.g, _openTilesValueText.color.b, p_value);

            _unrealizedGainLossText.color = new Color(_unrealizedGainLossText.color.r, _unrealizedGainLossText.color.g, _unrealizedGainLossText.color.b, p_value);

            _shortOpenTilesValueText.color = new Color(_shortOpenTilesValueText.color.r, _shortOpenTilesValueText.color.g, _shortOpenTilesValueText.color.b, p_value);
            _longOpenTilesValueText.color = new Color(_longOpenTilesValueText.color.r, _longOpenTilesValueText.color.g, _longOpenTilesValueText.color.b, p_value);

            _gridLong.SetAlpha(p_value);
            _gridShort.SetAlpha(p_value);
            _closeButton.GetComponent<Renderer>().material.SetFloat("_Alpha", p_value);
            _confirmButton.GetComponent<Renderer>().material.SetFloat("_Alpha", p_value);

            // Uses the same credit and leverage condition as the show tween, so the warning fades
            // out only if it faded in.
            if(_doesCheckCreditsAndLeverage && _isOutOfCredits)
            {
                _portfolioLeverageTweenService.CancelTween();
                _leveragedTradeWarningSign.color = new Color(1, 1, 1, p_value);
                _creditsLeftText.color = new Color(1, 1, 1, p_value);
                _leveragedTradeHeaderText.color = new Color(1, 1, 1, p_value);
            }

            // Uses the same gain condition as the show tween, so the indicator fades out only if
            // it was shown.
            if(_unrealizedGain != 0 && _canShowGainLoss)
            {
                _returnIndicatorRenderer.material.color = new Color(_returnIndicatorRenderer.material.color.r, _returnIndicatorRenderer.material.color.g, _returnIndicatorRenderer.material.color.b, p_value);
            }
        }

        protected override void InitializeInformationRendering()
        {
            base.InitializeInformationRendering();

            // The group label takes the mode-adjusted label colour and starts fully transparent,
            // ready for the show fade.
            Color color = SecurityInfoCardColors.InfoLabelModeAdjustedColor.ColorByMode();
            _groupNumberText.color = new Color(color.r, color.g, color.b, 0f);
        }

        public override void SetAlpha(float p_alpha)
        {
            base.SetAlpha(p_alpha);

            // Extends the base alpha change to the label that only this card has.
            _groupNumberText.color = new Color(_groupNumberText.color.r, _groupNumberText.color.g, _groupNumberText.color.b, p_alpha);
        }

        public override void Clean()
        {
            base.Clean();
        }

        protected override void CleanSimpleCard()
        {
            // The `?.` makes a null list compare as false, so cleaning before any show simply
            // skips the loop.
            for (int i = 0; i < _listSimpleBusinessObject?.Count; i++)
            {
                SimplePredefinedSecurity assignedSimpleBusinessObject = (SimplePredefinedSecurity)_listSimpleBusinessObject[i];
                assignedSimpleBusinessObject.HideSymbolText();
                // Restores the member at the same index, which relies on listSecurities being
                // unchanged since the show.
                _securityGroupAttributes.listSecurities[i].SetAlpha(1.0f);

                // The layer is reset before despawning so a reused preview does not stay on the
                // overlay layer.
                AUtilities.SetLayerRecursively(_listSimpleBusinessObject[i].gameObject, "Default");

                _simpleCard.simpleSecurityFactory.DespawnSimpleSecurity(assignedSimpleBusinessObject);
            }

            // Base cleanup runs only after the group-specific previews have been released.
            base.CleanSimpleCard();
        }
    }

    /// <summary>
    /// Adds the group's member securities, whose order fixes the index alignment used throughout
    /// the card.
    /// </summary>
    public class SecurityGroupInfoCardAttributes : SecurityInfoCardAttributes
    {
        public List<Security> listSecurities;
    }
}
