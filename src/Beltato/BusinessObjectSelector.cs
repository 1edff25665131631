/*
 * Takes the business objects found under a tapped point on a card and either reports a choice at
 * once or spreads pooled copies of them in rings around a translucent circle so the user can pick
 * one. Show picks the path: an empty list cancels, a single item is selected, a pair that holds a
 * POSITION selects its other member, and any other list is spawned, laid out, kept inside the card
 * and tweened outward. Hovering a spread instance fades in its name text. Tapping an instance, or
 * tapping the gesture blocker behind them, disables input, tweens everything back and then fires
 * onSelectBusinessObject or onCancelSelection with the list Show received before returning the
 * instances to their pools. AInitialize must run first, because it creates both tween services
 * that every animation here uses.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Beltato
{
    public class BusinessObjectSelector : MonoBehaviour
    {
        #region CLASSES/ENUMS
        /// <summary>
        /// One record per spawned instance for the current opening; the layout fills the target
        /// fields and both tweens read them every frame.
        /// </summary>
        public class BusinessObjectSelectionInfo
        {
            /// <summary>
            /// Pooled instance spawned for this entry; it is parented to the selector and returned
            /// to its pool by DespawnBusinessObjectInstances.
            /// </summary>
            public BusinessObject businessObjectInstance;
            /// <summary>
            /// World point the instance starts from and returns to. It is taken from the caller's
            /// position list at the same index, but z is replaced with the selector's local z minus
            /// one, which is -4 after Show has set z to -3.
            /// </summary>
            public Vector3 originalPosition;
            /// <summary>
            /// World point the instance reaches when the circle is fully open; it stays
            /// Vector3.zero for a POSITION whose cusip matches no security in the circle.
            /// </summary>
            public Vector3 inCirclePosition;
            /// <summary>
            /// Offset from originalPosition to inCirclePosition with z forced to 0, so tween value
            /// v moves the instance by v times this offset in x and y only.
            /// </summary>
            public Vector3 distanceToCirclePosition;
            /// <summary>
            /// Label copied into businessObjectNameText while this entry is hovered, for example
            /// "Cash" or "Group 3".
            /// </summary>
            public string displayName;
        }

        /// <summary>
        /// OPEN is set only after Show has spread the objects; CLOSED is set by AInitialize and at
        /// the start of every hide, before the closing tween ends.
        /// </summary>
        public enum SelectorStateType
        {
            OPEN,
            CLOSED
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Fired from Show for the direct single and pair cases, and from the end of HideAnimation
        /// when an instance in the circle was tapped; the list argument is always the full
        /// candidate list, not just the chosen item.
        /// </summary>
        public System.Action<BusinessObject.BusinessObjectType, string, List<BusinessObjectSerializedData>> onSelectBusinessObject; // BusinessObject.BusinessObjectType, BusinessObjectSerializedData.GetUniqueID(), List<BusinessObjectSerializedData>
        /// <summary>
        /// Fired when nothing is chosen: from Show when the list is empty, and from the end of
        /// HideAnimation when the circle was closed through Hide or a tap on the gesture blocker.
        /// </summary>
        public System.Action<List<BusinessObjectSerializedData>> onCancelSelection;

        /// <summary>
        /// Read-only view of _selectorState; callers can check it but cannot set it.
        /// </summary>
        public SelectorStateType selectorState { get { return _selectorState; } }
        #endregion

        #region ATTRIBUTES
        /// <summary>
        /// The circle's size comes only from its transform's localScale, and its fade comes from
        /// the alpha of its material color.
        /// </summary>
        public Renderer rendererSelectorCircle;
        /// <summary>
        /// Shared label for whichever entry is hovered; its alpha is faded by
        /// _showNameTextTweenService.
        /// </summary>
        public TextMesh businessObjectNameText;
        /// <summary>
        /// Its collider is enabled while the circle is open, so taps outside the objects reach
        /// HandleOnGestureBlockerFingerUp. Its transform also arrives through onMouseOver to signal
        /// that the pointer has left the objects.
        /// </summary>
        public FingerGestureListener gestureBlocker;
        
        /// <summary>
        /// Circle diameter computed by the layout; both tweens scale the circle from zero up to
        /// this value, and its z is 0.
        /// </summary>
        private Vector3 _selectorCircleFinalScale;
        /// <summary>
        /// Entries for the current opening. It is replaced in Show's spreading branch and emptied
        /// by DespawnBusinessObjectInstances.
        /// </summary>
        private List<BusinessObjectSelectionInfo> _listBusinessObjectSelectionInfo;
        /// <summary>
        /// The exact list given to Show, handed back unchanged through either callback when the
        /// circle closes.
        /// </summary>
        private List<BusinessObjectSerializedData> _listOriginalBusinessObjects;
        /// <summary>
        /// Entry whose name is showing; null whenever the text has been hidden, so hovering the
        /// same entry again shows its name once more.
        /// </summary>
        private BusinessObjectSelectionInfo _selectedBusinessObject;
        private SelectorStateType _selectorState;

        /// <summary>
        /// Drives the circle and object movement for both opening and closing.
        /// </summary>
        private Albeza.TweenService.ITweenService _moveObjectsTweenService;
        /// <summary>
        /// A second service for the name text fade, kept apart from the movement service so the two
        /// animations run on different services.
        /// </summary>
        private Albeza.TweenService.ITweenService _showNameTextTweenService;
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Creates the two tween services from the render service locator's factory, hides the
        /// circle and the name text by zeroing alpha and disabling their renderers, disables the
        /// blocker collider and marks the selector CLOSED.
        /// </summary>
        public void AInitialize()
        {
            _moveObjectsTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _showNameTextTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            //// Selector Circle
            rendererSelectorCircle.material.color = new Color(rendererSelectorCircle.material.color.r, rendererSelectorCircle.material.color.g, rendererSelectorCircle.material.color.b, 0);
            // Alpha is set to 0 before the renderer is disabled, so ShowAnimation can start its
            // fade from zero.
            rendererSelectorCircle.GetComponent<Renderer>().enabled = false;

            //// Gesture Blocker
            gestureBlocker.GetComponent<Collider>().enabled = false;

            //// BusinessObject Name Text
            businessObjectNameText.color = new Color(businessObjectNameText.color.r, businessObjectNameText.color.g, businessObjectNameText.color.b, 0);
            // The name text starts invisible both by alpha and by renderer;
            // ShowBusinessObjectNameText turns both back on.
            businessObjectNameText.GetComponent<Renderer>().enabled = false;

            //// External considerations
            transform.localPosition = Vector3.back;     // Keep selector in front of all 
            // Starting CLOSED matches the hidden visuals set above.
            _selectorState = SelectorStateType.CLOSED;
        }

        /// <summary>
        /// Passes the per-frame update to every spawned instance. The list is first created in
        /// Show's spreading branch and is emptied after each close.
        /// </summary>
        public void AUpdate()
        {
            // Entries are updated in list order, which after layout puts non-POSITION entries
            // first and POSITION entries last.
            for (int i = 0; i < _listBusinessObjectSelectionInfo.Count; i++) {
                _listBusinessObjectSelectionInfo[i].businessObjectInstance.AUpdate();
            }
        }

        /// <summary>
        /// Shows the selector circle and the Business Objects intersecting the selector's position in a ordered manner.
        /// </summary>
        public void Show(Vector3 p_selectorPosition, Vector2 p_cardSize, List<BusinessObjectSerializedData> p_listBusinessObjectData, List<Vector3> p_listOriginalPosition, float p_currentStep, bool p_isSandboxView = false)
        {
            // Check Composite Index case, as it is always triggered with (CompositeIndex_C + T) && P
            bool validCompositeIndex = false;
            // Finds out whether any entry is a POSITION, which the two-item branch below requires.
            for (int i = 0; i < p_listBusinessObjectData.Count; i++) {
                if (p_listBusinessObjectData[i].businessObjectType == BusinessObject.BusinessObjectType.POSITION) {
                    validCompositeIndex = true;
                    break;
                }
            }

            // With nothing under the tap, the selection is cancelled at once and no circle is
            // drawn.
            if (p_listBusinessObjectData.Count == 0) {
                if (onCancelSelection != null) {
                    onCancelSelection(p_listBusinessObjectData);
                }
            }
            else if (p_listBusinessObjectData.Count == 1) {
                // A single candidate is selected directly with its type and unique id, and no
                // circle is drawn.
                if (onSelectBusinessObject != null) {
                    onSelectBusinessObject(p_listBusinessObjectData[0].businessObjectType, p_listBusinessObjectData[0].GetUniqueID(), p_listBusinessObjectData);
                }
            }
            else if (p_listBusinessObjectData.Count == 2 && validCompositeIndex) {
                // A pair that includes a POSITION fires the callback once for each entry that
                // isn't a POSITION. For example, a composite index plus a position reports only
                // the composite index.
                for (int i = 0; i < p_listBusinessObjectData.Count; i++) {
                    if (p_listBusinessObjectData[i].businessObjectType != BusinessObject.BusinessObjectType.POSITION) {
                        if (onSelectBusinessObject != null) {
                            onSelectBusinessObject(p_listBusinessObjectData[i].businessObjectType, p_listBusinessObjectData[i].GetUniqueID(), p_listBusinessObjectData);
                        }
                    }
                }
            }
            else {
                // Only a reference is stored, so the same list object goes back to the callbacks.
                _listOriginalBusinessObjects = p_listBusinessObjectData;
                _listBusinessObjectSelectionInfo = new List<BusinessObjectSelectionInfo>();

                // Moves the selector to the tap point and sets its local z to -3;
                // CreateBusinessObjects derives each original z from this value, so this line must
                // come first.
                transform.localPosition = new Vector3(p_selectorPosition.x, p_selectorPosition.y, -3);

                //// Define circle and text color based on Game Mode
                if (BeltatoBackend.instance.CurrentMode != ModeType.COMPETE || p_isSandboxView)
                {
                    // In any mode other than COMPETE, and in sandbox view, the circle and text are
                    // black; otherwise they are white. Alpha starts at 0 because the show tweens
                    // fade it in.
                    businessObjectNameText.color = new Color(0f, 0f, 0f, 0f);
                    rendererSelectorCircle.material.color = new Color(0f, 0f, 0f, 0f);
                }
                else
                {
                    businessObjectNameText.color = new Color(1f, 1f, 1f, 0f);
                    rendererSelectorCircle.material.color = new Color(1f, 1f, 1f, 0f);
                }

                // Hides any label left over from an earlier opening until a new hover occurs.
                businessObjectNameText.GetComponent<Renderer>().enabled = false;

                // The order below matters: instances must exist before the layout, the layout
                // fills _selectorCircleFinalScale and the per-entry offsets that ShowAnimation
                // reads, and the blocker is subscribed before the circle opens.
                if (CreateBusinessObjects(_listOriginalBusinessObjects, p_listOriginalPosition, p_currentStep)) {
                    // The blocker collider comes on now, while the object colliders stay off until
                    // ShowAnimation completes.
                    gestureBlocker.GetComponent<Collider>().enabled = true;

                    CalculateFinalPositionsAndCircleSize(p_cardSize);
                    EnableGestureBlockerInputs();
                    _selectorState = SelectorStateType.OPEN;

                    ShowAnimation();
                }
                else {
                    gestureBlocker.GetComponent<Collider>().enabled = false;
                }
            }
        }

        /// <summary>
        /// Closes with the animation and no chosen entry, so the closing tween ends by firing
        /// onCancelSelection.
        /// </summary>
        public void Hide()
        {
            HideAnimated();
        }

        /// <summary>
        /// No Animation, everything is set in initial state.
        /// </summary>
        public void HideImmediate()
        {
            //// Selector
            rendererSelectorCircle.transform.localScale = Vector3.zero;
            // Snaps every visual back to its hidden state with no tween, and fires neither
            // callback.
            rendererSelectorCircle.material.color = new Color(rendererSelectorCircle.material.color.r, rendererSelectorCircle.material.color.g, rendererSelectorCircle.material.color.b, 0);

            // Each instance is put back at its original point and scale with its collider off
            // before it is despawned below.
            for (int i = 0; i < _listBusinessObjectSelectionInfo.Count; i++) {
                BusinessObject businessObject = _listBusinessObjectSelectionInfo[i].businessObjectInstance;
                businessObject.transform.position = _listBusinessObjectSelectionInfo[i].originalPosition;
                businessObject.transform.localScale = Vector3.one; 
                businessObject.SetColliderEnabled(false);
            }

            // Unsubscribes the blocker and clears the label without a fade, matching the animated
            // close except for the tween.
            DisableGestureBlockerInputs();
            HideBusinessObjectNameText(false);
            _selectorState = SelectorStateType.CLOSED;

            //// Disable Renderer and Collider
            gestureBlocker.GetComponent<Collider>().enabled = false;
            rendererSelectorCircle.GetComponent<Renderer>().enabled = false;
            
            // Returns the instances to their pools and empties the entry list.
            DespawnBusinessObjectInstances();
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// For each data item, spawns a pooled instance for its type and builds its label. It then
        /// initialises the instance with the data, shows the body at full alpha, hides the
        /// percentage and ticker texts, and keeps the collider off until the open tween ends.
        /// Finally it parents the instance to the selector and records it with the original
        /// position at the same index. The position list must be at least as long as the data list.
        /// p_currentStep is rounded with Mathf.RoundToInt to index per-step lists, and halves round
        /// to even, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        private bool CreateBusinessObjects(List<BusinessObjectSerializedData> p_listBusinessObjectData, List<Vector3> p_listOriginalPosition, float p_currentStep)
        {
            for (int i = 0; i < p_listBusinessObjectData.Count; i++) {
                // Default label for any case that doesn't set one.
                string displayName = "";
                BusinessObject businessObjectInstance = null;

                // A type missing from this switch, such as NONE, leaves businessObjectInstance
                // null when it reaches AInitialize below.
                switch (p_listBusinessObjectData[i].businessObjectType) {
                    case BusinessObject.BusinessObjectType.SECURITY:
                        // Direct cast: security-typed data of any other class throws
                        // InvalidCastException here.
                        SecuritySerializedData securityData = (SecuritySerializedData)p_listBusinessObjectData[i];

                        // The "as" checks split predefined single securities from groups; data
                        // that is neither leaves the instance null.
                        PredefinedSecuritySerializedData predefinedSecurityData = securityData as PredefinedSecuritySerializedData;

                        // Not a group
                        if (predefinedSecurityData != null) {
                            CreateSecurityFromSerializedData(predefinedSecurityData, out businessObjectInstance, out displayName);
                        }
                        else {
                            SecurityGroupSerializedData securityGroupData = securityData as SecurityGroupSerializedData;

                            if (securityGroupData != null) {
                                CreateSecurityGroupFromSerializedData(securityGroupData, out businessObjectInstance, out displayName);
                            }
                        }
                        break;
                    case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
                        CompositeIndexSerializedData compositeIndexData = (CompositeIndexSerializedData)p_listBusinessObjectData[i];
                        // Spawns from the pool matching the type and fetches the CompositeIndex
                        // component; the game object name carries the index code, which is also
                        // the label.
                        businessObjectInstance = Beltato.Static.PoolManager.Instance.Spawn(Beltato.Static.PoolManager.PoolType.COMPOSITE_INDEX).GetComponent<CompositeIndex>();
                        businessObjectInstance.SetGameObjectName("CompositeIndex_" + compositeIndexData.code);
                        displayName = compositeIndexData.code;
                        break;
                    case BusinessObject.BusinessObjectType.PORTFOLIO:
                        PortfolioSerializedData portfolio = (PortfolioSerializedData)p_listBusinessObjectData[i];
                        businessObjectInstance = Beltato.Static.PoolManager.Instance.Spawn(Beltato.Static.PoolManager.PoolType.PORTFOLIO).GetComponent<Portfolio>();
                        // The game object name joins the portfolio type and id, for example
                        // "Portfolio_MASTER_" plus the id.
                        businessObjectInstance.SetGameObjectName("Portfolio_" + portfolio.portfolioType + "_" + portfolio.id);

                        switch (portfolio.portfolioType) {
                            case PortfolioType.STRATEGY_SUB:
                                // Sub-portfolios look up their number for the rounded step. With
                                // step 1.4 the index is 1, and the label becomes the strategy
                                // name, a new line, then "Sub Portfolio" and that number, which is
                                // also pushed into the instance.
                                displayName = GetStrategyNameFromEnum(portfolio.investmentStrategy) + "\nSub Portfolio " + portfolio.listSubPortfolioNumber[Mathf.RoundToInt(p_currentStep)];
                                ((Portfolio)businessObjectInstance).UpdatePortfolioNumber(portfolio.listSubPortfolioNumber[Mathf.RoundToInt(p_currentStep)]);
                                break;
                            case PortfolioType.STRATEGY:
                                // Strategy portfolios show their strategy label above "Strategy
                                // Portfolio"; an unmapped strategy gives an empty first line.
                                displayName = GetStrategyNameFromEnum(portfolio.investmentStrategy) + "\nStrategy Portfolio";
                                break;
                            case PortfolioType.MASTER:
                                displayName = "Master Portfolio";
                                break;
                            default:
                                // Any other portfolio type falls back to the plain label.
                                displayName = "Portfolio";
                                break;
                        }
                        break;
                    case BusinessObject.BusinessObjectType.POSITION:
                        // Positions are spawned before their data is cast, unlike the other cases.
                        businessObjectInstance = Beltato.Static.PoolManager.Instance.Spawn(Beltato.Static.PoolManager.PoolType.POSITION).GetComponent<Position>();
                        
                        PositionSerializedData position = (PositionSerializedData)p_listBusinessObjectData[i];
                        // The direction is read for the rounded step: LONG shows "Long" and any
                        // other value shows "Short", so the label reads the symbol, a new line,
                        // then "Long Position" or "Short Position".
                        string typeDisplayName = (position.listPositionType[Mathf.RoundToInt(p_currentStep)] == DirectionType.LONG ? "Long" : "Short");
                        displayName = position.symbol + "\n" + typeDisplayName + " Position";
                        break;

                    case BusinessObject.BusinessObjectType.CASH:
                        businessObjectInstance = Beltato.Static.PoolManager.Instance.Spawn(Beltato.Static.PoolManager.PoolType.CASH).GetComponent<Cash>();
                        // Cash needs no data cast; its label is fixed.
                        displayName = "Cash";
                        break;
                }

                // Initialisation runs after the type-specific setup so it gets the matching data
                // object.
                businessObjectInstance.AInitialize(p_listBusinessObjectData[i]);
                businessObjectInstance.ResetGraphicsRendering();
                businessObjectInstance.SetAlpha(1);
                // Only the body stays visible in the circle; the percentage and ticker texts are
                // hidden by alpha.
                businessObjectInstance.SetPercentageTextAlpha(0);
                businessObjectInstance.SetTickerTextAlpha(0);
                // Colliders stay off so the objects can't be hovered or tapped while they are
                // still moving; ShowAnimation's completion turns them on.
                businessObjectInstance.SetColliderEnabled(false);

                if (p_listBusinessObjectData[i].businessObjectType == BusinessObject.BusinessObjectType.SECURITY) {
                    // Equities are switched to the square shape for the current step, and
                    // portfolios have their shape size reset, so pooled instances don't keep an
                    // earlier look.
                    if (((SecuritySerializedData)p_listBusinessObjectData[i]).securityType == Security.SecurityType.EQUITY) {
                        ((Equity)businessObjectInstance).ChangeShapeByStep(p_currentStep, Equity.EquityShapeType.SQUARE);
                    }
                }
                else if (p_listBusinessObjectData[i].businessObjectType == BusinessObject.BusinessObjectType.PORTFOLIO) {
                    ((Portfolio)businessObjectInstance).ResetShapeSize();
                }

                //// Make it child
                businessObjectInstance.transform.parent = this.transform;

                //// Add Listeners, related callbacks and more information to local BusinessObjectSelectionInfo
                BusinessObjectSelectionInfo businessObjectSelectionInfo = new BusinessObjectSelectionInfo();
                // Entry record linking the instance with its start point and label; its target
                // fields are filled later by CalculateFinalPositionsAndCircleSize.
                businessObjectSelectionInfo.businessObjectInstance = businessObjectInstance;
                // The given z is discarded so every object sits one unit in front of the
                // selector's local z.
                businessObjectSelectionInfo.originalPosition = new Vector3(p_listOriginalPosition[i].x, p_listOriginalPosition[i].y, transform.localPosition.z - 1);
                // Kept here so the hover handler can set the label without reading data again.
                businessObjectSelectionInfo.displayName = displayName;

                // Listeners are attached before the entry is stored; they capture this record, so
                // each handler knows which entry fired.
                ListenBusinessObjectSelectionInputs(businessObjectSelectionInfo);
                _listBusinessObjectSelectionInfo.Add(businessObjectSelectionInfo);
            }

            // This is the method's only return, so Show's success branch runs whenever the loop
            // finishes.
            return true;
        }

        /// <summary>
        /// Chooses the pool and component from the security type. EQUITY, ETF and MUTUAL_FUNDS each
        /// get their own pool and a game object name built from symbol and cusip, and all three use
        /// displaySymbol as the label.
        /// </summary>
        private void CreateSecurityFromSerializedData(PredefinedSecuritySerializedData p_securityData, out BusinessObject p_businessObjectInstance, out string p_displayName)
        {
            //// Equity
            if (p_securityData.securityType == Security.SecurityType.EQUITY) {
                p_businessObjectInstance = Beltato.Static.PoolManager.Instance.Spawn(Beltato.Static.PoolManager.PoolType.EQUITY).GetComponent<Equity>();
                p_businessObjectInstance.SetGameObjectName("Equity_" + p_securityData.symbol + "_" + p_securityData.cusip);
                // The label uses displaySymbol, while the object name uses symbol and cusip.
                p_displayName = p_securityData.displaySymbol;
            }
            //// ETF
            else if (p_securityData.securityType == Security.SecurityType.ETF) {
                p_businessObjectInstance = Beltato.Static.PoolManager.Instance.Spawn(Beltato.Static.PoolManager.PoolType.ETF).GetComponent<PredefinedSecurity>();
                p_businessObjectInstance.SetGameObjectName("Predefined_Security_" + p_securityData.symbol + "_" + p_securityData.cusip);
                p_displayName = p_securityData.displaySymbol;
            }
            //// Mutual Fund
            else if (p_securityData.securityType == Security.SecurityType.MUTUAL_FUNDS) {
                p_businessObjectInstance = Beltato.Static.PoolManager.Instance.Spawn(Beltato.Static.PoolManager.PoolType.MUTUAL_FUND).GetComponent<MutualFund>();
                p_businessObjectInstance.SetGameObjectName("MF_" + p_securityData.symbol + "_" + p_securityData.cusip);
                p_displayName = p_securityData.displaySymbol;
            }
            else {
                // Any other security type yields a null instance and an empty label; out
                // parameters must be assigned on every path.
                p_businessObjectInstance = null;
                p_displayName = "";
                return;
            }
        }

        /// <summary>
        /// Spawns a group instance and labels it from its number unless a non-empty override is
        /// set. For example, group number 3 gives "Group 3", while an override of "A" gives "Group
        /// A" and the object name "SecurityGroup_A".
        /// </summary>
        private void CreateSecurityGroupFromSerializedData(SecurityGroupSerializedData p_securityData, out BusinessObject p_businessObjectInstance, out string p_displayName)
        {
            p_businessObjectInstance = Beltato.Static.PoolManager.Instance.Spawn(Beltato.Static.PoolManager.PoolType.SECURITY_GROUP).GetComponent<SecurityGroup>();

            string groupNumberName = p_securityData.groupNumber.ToString();
            // Both a null and an empty override fall back to the number text.
            if (p_securityData.groupNumberNameOverride != null && p_securityData.groupNumberNameOverride != "") {
                groupNumberName = p_securityData.groupNumberNameOverride;
            }

            p_businessObjectInstance.SetGameObjectName("SecurityGroup_" + groupNumberName);
            p_displayName = "Group " + groupNumberName;
        }

        /// <summary>
        /// Wires hover and tap for one entry. onMouseOver is reset to null first, dropping handlers
        /// left from earlier use of the pooled instance, whereas onButtonTap is only added to.
        /// </summary>
        private void ListenBusinessObjectSelectionInputs(BusinessObjectSelectionInfo p_businessObjectSelectionInfo)
        {
            // Assigning null drops every earlier subscriber, including any attached outside this
            // class.
            p_businessObjectSelectionInfo.businessObjectInstance.onMouseOver = null;

            //// Handle MouseOver of BusinessObject
            p_businessObjectSelectionInfo.businessObjectInstance.onMouseOver += (Transform p_objectTransform) =>
            {
                //// Handle MouseOver of BusinessObject
                if (p_objectTransform == p_businessObjectSelectionInfo.businessObjectInstance.transform)
                {
                    // BusinessObjectSelectionInfo doesn't override Equals, so this is a reference
                    // check. Moving across the same entry again doesn't restart the fade, while a
                    // different entry swaps the label and fades it in from zero.
                    if (!p_businessObjectSelectionInfo.Equals(_selectedBusinessObject))
                    {
                        _selectedBusinessObject = p_businessObjectSelectionInfo;
                        // Label text changes before the fade starts, so the new name is what
                        // appears.
                        businessObjectNameText.text = _selectedBusinessObject.displayName;

                        ShowBusinessObjectNameText();
                    }
                }
                else if (p_objectTransform == gestureBlocker.transform)
                {
                    // The blocker's transform reported through this callback means the pointer
                    // left the objects; the text fades only if a name is showing, and the hide
                    // clears _selectedBusinessObject.
                    if (_selectedBusinessObject != null)
                    {
                        HideBusinessObjectNameText();
                    }
                }

            };

            //// Handle BusinessObject Tap Input
            p_businessObjectSelectionInfo.businessObjectInstance.onButtonTap += (BusinessObject p_object, FingerUpEvent p_fingerUpEvent) =>
            {
                // Passing this entry makes the closing tween finish by reporting it through
                // onSelectBusinessObject, not by cancelling.
                HideAnimated(p_businessObjectSelectionInfo);
            };
        }

        private void HandleMouseOverBusinessObject(Transform p_objectTransform)
        {

        }

        /// <summary>
        /// Places non-POSITION entries on rings around the selector, sizes the circle, shifts it to
        /// stay inside the card, derives each entry's offset and puts every POSITION on top of the
        /// security with the same cusip. The first ring holds up to 8, and each later ring may hold
        /// 8 more than the one before, with the last ring taking the remainder. Each ring adds 3.5
        /// to the diameter. With 30 items the rings hold 8, 16 and 6, and the diameter is 10.5.
        /// </summary>
        private void CalculateFinalPositionsAndCircleSize(Vector2 p_cardSize)
        {
            int maxBusinessObjectsPerLayer = 8;
            // Counts only non-POSITION entries, since positions are not placed on a ring of their
            // own.
            int positionsCount = _listBusinessObjectSelectionInfo.Count - _listBusinessObjectSelectionInfo.FindAll(x => x.businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION).Count; //// Only non Position types
            // The first ring holds min(count, 8), so 5 items form one ring of 5.
            int objectsPerLayer = positionsCount > maxBusinessObjectsPerLayer ? maxBusinessObjectsPerLayer : positionsCount;
            int layerOffsetCount = 0;
            float layerScaleFactor = 3.5f;
            // Diameter of the current ring; the last value reached becomes the circle's scale.
            float currentLayerSize = layerScaleFactor;

            // Positions are taken out of the list here and added back at the end, so the ring loop
            // sees only objects with their own slots.
            List<BusinessObjectSelectionInfo> _storedPositions = _listBusinessObjectSelectionInfo.FindAll(x => x.businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION);
            _listBusinessObjectSelectionInfo.RemoveAll(x => x.businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION);

            //// First positions in circles based assuming center of circle is (0, 0).
            for (int i = 0; i < _listBusinessObjectSelectionInfo.Count; i++)
            {
                // Crossing the end of the current ring starts the next one: the offset grows by
                // the old ring size and the capacity by 8. With 20 items, at i = 8 the capacity
                // becomes 16, which exceeds what is left, so it is cut to 12.
                if (i >= objectsPerLayer + layerOffsetCount)
                {
                    layerOffsetCount += objectsPerLayer;
                    objectsPerLayer = objectsPerLayer + maxBusinessObjectsPerLayer;

                    if (objectsPerLayer + layerOffsetCount > _listBusinessObjectSelectionInfo.Count)
                    {
                        objectsPerLayer = _listBusinessObjectSelectionInfo.Count - layerOffsetCount;
                    }

                    // Each new ring widens the circle by one step of 3.5.
                    currentLayerSize = currentLayerSize + layerScaleFactor;
                }

                // Angles start at +x and are evenly spaced in each ring; 8 items sit every 45
                // degrees.
                float worldAngle = ((360.0f / (float)objectsPerLayer) * (i - layerOffsetCount));
                float yCirclePos = Mathf.Sin(worldAngle * Mathf.Deg2Rad);
                float xCirclePos = Mathf.Cos(worldAngle * Mathf.Deg2Rad);

                // Radius is half the ring diameter minus 0.2625 (0.15 of half a step), so on the
                // first ring objects sit at 1.4875 against a circle radius of 1.75.
                float xPosInCircle = xCirclePos * (currentLayerSize * 0.5f) - xCirclePos * (layerScaleFactor * 0.5f) * 0.15f;
                float yPosInCircle = yCirclePos * (currentLayerSize * 0.5f) - yCirclePos * (layerScaleFactor * 0.5f) * 0.15f;

                // Converted from the selector's local space to world space; the local z is the
                // selector's local z minus one.
                _listBusinessObjectSelectionInfo[i].inCirclePosition = transform.TransformPoint(new Vector3(xPosInCircle, yPosInCircle, transform.localPosition.z - 1));
            }

            //// Calcule needed scale to include all positions within circle's perimeter
            _selectorCircleFinalScale = new Vector3(currentLayerSize, currentLayerSize, 0);

            //// Calculate circle's offset for positions
            float xOffset = 0;
            float yOffset = 0;

            //// Translate circle instead of its objects, based on how much it goes out of the card
            float cardBoundLeft = -(p_cardSize.x / 2.0f);
            // Card bounds are taken as centred on the origin of the selector's parent space; the
            // left edge is checked first and the right edge only when the left fits. For example,
            // with card width 10, selector x 4 and diameter 3.5, the right edge is at 5.75, so
            // xOffset is -0.75.
            float newLocalPosX = transform.localPosition.x - _selectorCircleFinalScale.x / 2.0f;

            if (newLocalPosX < cardBoundLeft) {
                xOffset = cardBoundLeft - newLocalPosX;
            }
            else {
                float cardBoundRight = p_cardSize.x / 2.0f;
                float circleBoundRight = transform.localPosition.x + _selectorCircleFinalScale.x / 2.0f;

                if (circleBoundRight > cardBoundRight)
                {
                    xOffset = cardBoundRight - circleBoundRight;
                }
            }

            //// y
            float cardBoundTop = p_cardSize.y / 2.0f;
            float circleBoundTop = transform.localPosition.y + _selectorCircleFinalScale.y / 2.0f;

            // Top is checked before bottom in the same way, giving at most one correction per
            // axis.
            if (circleBoundTop > cardBoundTop) {
                yOffset = cardBoundTop - circleBoundTop;
            }
            else {
                float cardBoundBottom = -(p_cardSize.y / 2.0f);
                float circleBoundBottom = transform.localPosition.y - _selectorCircleFinalScale.y / 2.0f;

                if (circleBoundBottom < cardBoundBottom) {
                    yOffset = cardBoundBottom - circleBoundBottom;
                }
            }

            //// Move circle and positions by local offset
            if (xOffset != 0 || yOffset != 0)
            {
                // The circle moves as a whole, and the same offsets are added to the already
                // computed world targets so the objects move with it.
                transform.localPosition = new Vector3(transform.localPosition.x + xOffset, transform.localPosition.y + yOffset, transform.localPosition.z);

                for (int i = 0; i < _listBusinessObjectSelectionInfo.Count; i++)
                {
                    _listBusinessObjectSelectionInfo[i].inCirclePosition = new Vector3(_listBusinessObjectSelectionInfo[i].inCirclePosition.x + xOffset, _listBusinessObjectSelectionInfo[i].inCirclePosition.y + yOffset, _listBusinessObjectSelectionInfo[i].inCirclePosition.z);
                }
            }

            for (int i = 0; i < _listBusinessObjectSelectionInfo.Count; i++)
            {
                // Offsets are computed after the shift so they end at the corrected targets; z is
                // zeroed so the tween keeps each object's original z.
                _listBusinessObjectSelectionInfo[i].distanceToCirclePosition = _listBusinessObjectSelectionInfo[i].inCirclePosition - _listBusinessObjectSelectionInfo[i].originalPosition;
                _listBusinessObjectSelectionInfo[i].distanceToCirclePosition = new Vector3(_listBusinessObjectSelectionInfo[i].distanceToCirclePosition.x, _listBusinessObjectSelectionInfo[i].distanceToCirclePosition.y, 0);

                // Portfolios and NONE entries have no cusip to match, so they skip the position
                // pairing.
                if (_listBusinessObjectSelectionInfo[i].businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.PORTFOLIO ||
                    _listBusinessObjectSelectionInfo[i].businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.NONE)
                {
                    continue;
                }

                // The security's cusip is the key used to pair each stored position with it.
                string cusip = ((Security)_listBusinessObjectSelectionInfo[i].businessObjectInstance).GetSecurityData().cusip;

                for (int j = 0; j < _storedPositions.Count; j++)
                {
                    // Only the first position with a matching cusip takes this target. Positions
                    // that are never matched keep zero offsets, so they stay where they are.
                    if (((Position)_storedPositions[j].businessObjectInstance).GetPositionData().cusip == cusip)
                    {
                        _storedPositions[j].inCirclePosition = _listBusinessObjectSelectionInfo[i].inCirclePosition;
                        _storedPositions[j].distanceToCirclePosition = _storedPositions[j].inCirclePosition - _storedPositions[j].originalPosition;
                        _storedPositions[j].distanceToCirclePosition = new Vector3(_storedPositions[j].distanceToCirclePosition.x, _storedPositions[j].distanceToCirclePosition.y, 0);
                        break;
                    }
                }
            }

            // Positions go back at the end of the list, so the tweens and despawn still cover
            // them.
            _listBusinessObjectSelectionInfo.AddRange(_storedPositions);
        }

        /// <summary>
        /// Opens the circle: scale and alpha start at 0, and a 0→1 CUBIC_OUT tween grows the circle
        /// to its final scale with alpha up to 0.1, moves each object along its offset and shrinks
        /// it to 0.65. Object colliders come on only when the tween finishes.
        /// </summary>
        private void ShowAnimation()
        {
            float __finalCircleAlpha = 0.1f;
            float __businessObjectScaleReduction = 0.35f;

            rendererSelectorCircle.transform.localScale = new Vector3(0, 0, 1);
            rendererSelectorCircle.material.color = new Color(rendererSelectorCircle.material.color.r, rendererSelectorCircle.material.color.g, rendererSelectorCircle.material.color.b, 0);
            rendererSelectorCircle.GetComponent<Renderer>().enabled = true;

            // Since alpha was just set to 0, the start value is 0 and the time formula below gives
            // 0.3 × (1 − 0) / 1 = 0.3 seconds.
            float p_valueFrom = rendererSelectorCircle.material.color.a / __finalCircleAlpha;
            float p_finalValue = 1;

            float __animationTime = 0.3f * ((p_finalValue - p_valueFrom) / (p_finalValue - 0));

            _moveObjectsTweenService.StartNewTween(p_valueFrom, 
                                                  p_finalValue, 
                                                  __animationTime, 
                                                  EaseType.CUBIC_OUT,
                                                  (float p_value) =>
                                                  {
                                                      rendererSelectorCircle.transform.localScale = _selectorCircleFinalScale * p_value;
                                                      rendererSelectorCircle.material.color = new Color(rendererSelectorCircle.material.color.r, rendererSelectorCircle.material.color.g, rendererSelectorCircle.material.color.b, __finalCircleAlpha * p_value);

                                                      for (int i = 0; i < _listBusinessObjectSelectionInfo.Count; i++)
                                                      {
                                                          Transform t = _listBusinessObjectSelectionInfo[i].businessObjectInstance.transform;
                                                          // At v = 0.5 an object is halfway along its offset,
                                                          // and its scale is 1 − 0.35 × 0.5 = 0.825.
                                                          t.position = _listBusinessObjectSelectionInfo[i].originalPosition + (_listBusinessObjectSelectionInfo[i].distanceToCirclePosition * p_value);

                                                          t.localScale = new Vector3(1 - __businessObjectScaleReduction * p_value, 1 - __businessObjectScaleReduction * p_value, 1);
                                                      }
                                                  },
                                                  () =>
                                                  {
                                                      for (int i = 0; i < _listBusinessObjectSelectionInfo.Count; i++)
                                                      {
                                                          // Only non-POSITION instances become clickable;
                                                          // positions in the circle take part in neither hover
                                                          // nor tap.
                                                          if (_listBusinessObjectSelectionInfo[i].businessObjectInstance.GetBusinessObjectType() != BusinessObject.BusinessObjectType.POSITION) {
                                                              _listBusinessObjectSelectionInfo[i].businessObjectInstance.SetColliderEnabled(true);
                                                          }
                                                      }
                                                  });
        }

        /// <summary>
        /// Starts any close: it disables every object collider so nothing can be hovered or tapped
        /// during the tween, unsubscribes the blocker, drops the label at once, marks the state
        /// CLOSED and then runs the closing tween. A null argument means cancel.
        /// </summary>
        private void HideAnimated(BusinessObjectSelectionInfo p_businessObjectSelectionInfo = null)
        {
            for (int i = 0; i < _listBusinessObjectSelectionInfo.Count; i++)
            {
                _listBusinessObjectSelectionInfo[i].businessObjectInstance.SetColliderEnabled(false);
            }

            DisableGestureBlockerInputs();
            HideBusinessObjectNameText(false);
            _selectorState = SelectorStateType.CLOSED;

            HideAnimation(p_businessObjectSelectionInfo);
        }

        /// <summary>
        /// Reverses the open tween from wherever the circle is now and finishes by reporting the
        /// result and despawning the instances.
        /// </summary>
        private void HideAnimation(BusinessObjectSelectionInfo p_businessObjectSelectionInfo = null)
        {
            float __finalCircleAlpha = 0.1f;
            float __businessObjectScaleReduction = 0.35f;

            // The start value is read from the current alpha, so a close that interrupts an
            // opening starts from that point. An alpha of 0.05 gives 0.5.
            float p_valueFrom = rendererSelectorCircle.material.color.a / __finalCircleAlpha;
            float p_finalValue = 0;

            // Duration scales with how open the circle is: from 1 it takes 0.3 × (0 − 1) / (0 − 1)
            // = 0.3 seconds, and from 0.5 it takes 0.15 seconds.
            float __animationTime = 0.3f * ((p_finalValue - p_valueFrom) / (p_finalValue - 1));

            _moveObjectsTweenService.StartNewTween  (p_valueFrom, 
                                                    p_finalValue,
                                                    __animationTime, 
                                                    EaseType.QUAD_IN, 
                                                    (float p_value) =>
                                                    {
                                                        rendererSelectorCircle.transform.localScale = _selectorCircleFinalScale * p_value;
                                                        rendererSelectorCircle.material.color = new Color(rendererSelectorCircle.material.color.r, rendererSelectorCircle.material.color.g, rendererSelectorCircle.material.color.b, __finalCircleAlpha * p_value);

                                                        for (int i = 0; i < _listBusinessObjectSelectionInfo.Count; i++) {
                                                            Transform t = _listBusinessObjectSelectionInfo[i].businessObjectInstance.transform;
                                                            t.position = _listBusinessObjectSelectionInfo[i].originalPosition + (_listBusinessObjectSelectionInfo[i].distanceToCirclePosition * p_value);

                                                            // Scale returns toward 1 as v falls to 0, and
                                                            // objects slide back to their original points.
                                                            t.localScale = new Vector3(1 - __businessObjectScaleReduction * p_value, 1 - __businessObjectScaleReduction * p_value, 1);
                                                        }
                                                    },
                                                    () =>
                                                    {
                                                        //// Disable Renderer and Collider
                                                        gestureBlocker.GetComponent<Collider>().enabled = false;
                                                        rendererSelectorCircle.GetComponent<Renderer>().enabled = false;

                                                        // A tapped entry reports its own type and unique id
                                                        // together with the original data list; with no
                                                        // entry, the close counts as a cancel.
                                                        if (p_businessObjectSelectionInfo != null)
                                                        {
                                                            if (onSelectBusinessObject != null)
                                                            {
                                                                onSelectBusinessObject(p_businessObjectSelectionInfo.businessObjectInstance.GetBusinessObjectType(), p_businessObjectSelectionInfo.businessObjectInstance.GetUniqueID(),_listOriginalBusinessObjects);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (onCancelSelection != null)
                                                            {
                                                                onCancelSelection(_listOriginalBusinessObjects);
                                                            }
                                                        }

                                                        // The instances go back to the pool and
                                                        // _listBusinessObjectSelectionInfo is emptied.
                                                        DespawnBusinessObjectInstances();
                                                    });

        }

        /// <summary>
        /// Restarts the label fade from zero and turns the renderer on, then tweens alpha 0→1
        /// linearly over 0.15 seconds.
        /// </summary>
        private void ShowBusinessObjectNameText()
        {
            businessObjectNameText.color = new Color(businessObjectNameText.color.r, businessObjectNameText.color.g, businessObjectNameText.color.b, 0);
            businessObjectNameText.GetComponent<Renderer>().enabled = true;

            _showNameTextTweenService.StartNewTween(0, 1, 0.15f, EaseType.LINEAR, (float p_value) =>
            {
                businessObjectNameText.color = new Color(businessObjectNameText.color.r, businessObjectNameText.color.g, businessObjectNameText.color.b, p_value);
            });
        }

        /// <summary>
        /// Clears the hovered entry first so the next hover counts as new. The instant path zeroes
        /// alpha and disables the renderer. The animated path fades from the current alpha to 0
        /// over a fixed 0.15 seconds and disables the renderer only when the fade completes.
        /// </summary>
        private void HideBusinessObjectNameText(bool p_animated = true)
        {
            _selectedBusinessObject = null;

            if (!p_animated) {
                businessObjectNameText.color = new Color(businessObjectNameText.color.r, businessObjectNameText.color.g, businessObjectNameText.color.b, 0);
                businessObjectNameText.GetComponent<Renderer>().enabled = false;
            }
            else {
                // The fade starts from the current alpha, so a half-faded label fades out from
                // where it is, still over the full 0.15 seconds.
                _showNameTextTweenService.StartNewTween(businessObjectNameText.color.a, 0, 0.15f, EaseType.LINEAR, (float p_value) =>
                {
                    businessObjectNameText.color = new Color(businessObjectNameText.color.r, businessObjectNameText.color.g, businessObjectNameText.color.b, p_value);
                },
                () =>
                {
                    businessObjectNameText.GetComponent<Renderer>().enabled = false;
                });
            }
        }

        /// <summary>
        /// Removing before adding keeps at most one subscription even when this runs again, since
        /// removing a handler that isn't subscribed does nothing for a C# event or delegate.
        /// </summary>
        private void EnableGestureBlockerInputs()
        {
            //// Handle Selector Hide Input
            gestureBlocker.onTap -= HandleOnGestureBlockerFingerUp;
            gestureBlocker.onTap += HandleOnGestureBlockerFingerUp;
        }

        /// <summary>
        /// Stops blocker taps from closing the selector again once a close has begun.
        /// </summary>
        private void DisableGestureBlockerInputs()
        {
            //// Handle Selector Hide Input
            gestureBlocker.onTap -= HandleOnGestureBlockerFingerUp;
        }

        /// <summary>
        /// A tap outside the objects closes the circle as a cancel, through the same animated path
        /// as Hide.
        /// </summary>
        private void HandleOnGestureBlockerFingerUp(TapGesture p_tap)
        {
            Hide();
        }

        /// <summary>
        /// Clears each instance's events and turns off its child colliders, then returns it to the
        /// pool matching its type: the security type for securities, the business object type for
        /// the rest. Equities also despawn their current graphic complement first. The list is
        /// emptied at the end.
        /// </summary>
        private void DespawnBusinessObjectInstances()
        {
            for (int i = 0; i < _listBusinessObjectSelectionInfo.Count; i++)
            {
                // Events are cleared first so a pooled instance doesn't carry this selector's
                // handlers into its next use.
                _listBusinessObjectSelectionInfo[i].businessObjectInstance.ClearEvents();

                if (_listBusinessObjectSelectionInfo[i].businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
                {
                    if (((Security)_listBusinessObjectSelectionInfo[i].businessObjectInstance).GetSecurityType() == Security.SecurityType.EQUITY)
                    {
                        ((Equity)_listBusinessObjectSelectionInfo[i].businessObjectInstance).DespawnCurrentGraphicComplement();
                        _listBusinessObjectSelectionInfo[i].businessObjectInstance.SetChildrenColliderEnabled(false);
                        Beltato.Static.PoolManager.Instance.Despawn(Beltato.Static.PoolManager.PoolType.EQUITY, _listBusinessObjectSelectionInfo[i].businessObjectInstance.gameObject);
                    }
                    else if (((Security)_listBusinessObjectSelectionInfo[i].businessObjectInstance).GetSecurityType() == Security.SecurityType.ETF)
                    {
                        _listBusinessObjectSelectionInfo[i].businessObjectInstance.SetChildrenColliderEnabled(false);
                        Beltato.Static.PoolManager.Instance.Despawn(Beltato.Static.PoolManager.PoolType.ETF, _listBusinessObjectSelectionInfo[i].businessObjectInstance.gameObject);
                    }
                    else if (((Security)_listBusinessObjectSelectionInfo[i].businessObjectInstance).GetSecurityType() == Security.SecurityType.MUTUAL_FUNDS)
                    {
                        _listBusinessObjectSelectionInfo[i].businessObjectInstance.SetChildrenColliderEnabled(false);
                        Beltato.Static.PoolManager.Instance.Despawn(Beltato.Static.PoolManager.PoolType.MUTUAL_FUND, _listBusinessObjectSelectionInfo[i].businessObjectInstance.gameObject);
                    }
                    else if (((Security)_listBusinessObjectSelectionInfo[i].businessObjectInstance).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                    {
                        _listBusinessObjectSelectionInfo[i].businessObjectInstance.SetChildrenColliderEnabled(false);
                        Beltato.Static.PoolManager.Instance.Despawn(Beltato.Static.PoolManager.PoolType.SECURITY_GROUP, _listBusinessObjectSelectionInfo[i].businessObjectInstance.gameObject);
                    }
                }
                else if (_listBusinessObjectSelectionInfo[i].businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.PORTFOLIO)
                {
                    _listBusinessObjectSelectionInfo[i].businessObjectInstance.SetChildrenColliderEnabled(false);
                    Beltato.Static.PoolManager.Instance.Despawn(Beltato.Static.PoolManager.PoolType.PORTFOLIO, _listBusinessObjectSelectionInfo[i].businessObjectInstance.gameObject);
                }
                else if (_listBusinessObjectSelectionInfo[i].businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.COMPOSITE_INDEX)
                {
                    _listBusinessObjectSelectionInfo[i].businessObjectInstance.SetChildrenColliderEnabled(false);
                    Beltato.Static.PoolManager.Instance.Despawn(Beltato.Static.PoolManager.PoolType.COMPOSITE_INDEX, _listBusinessObjectSelectionInfo[i].businessObjectInstance.gameObject);
                }
                else if (_listBusinessObjectSelectionInfo[i].businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION)
                {
                    _listBusinessObjectSelectionInfo[i].businessObjectInstance.SetChildrenColliderEnabled(false);
                    Beltato.Static.PoolManager.Instance.Despawn(Beltato.Static.PoolManager.PoolType.POSITION, _listBusinessObjectSelectionInfo[i].businessObjectInstance.gameObject);
                }
                else if (_listBusinessObjectSelectionInfo[i].businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.CASH)
                {
                    _listBusinessObjectSelectionInfo[i].businessObjectInstance.SetChildrenColliderEnabled(false);
                    Beltato.Static.PoolManager.Instance.Despawn(Beltato.Static.PoolManager.PoolType.CASH, _listBusinessObjectSelectionInfo[i].businessObjectInstance.gameObject);
                }
            }

            // Cleared after the loop, so the next Show, or any later AUpdate, sees no stale
            // entries.
            _listBusinessObjectSelectionInfo.Clear();
        }

        /// <summary>
        /// Turns a strategy enum into its display label; AD_HOC is shown as "Freeform", and any
        /// value not listed gives an empty string.
        /// </summary>
        private string GetStrategyNameFromEnum(StrategyType p_strategyType)
        {
            switch (p_strategyType)
            {
                case StrategyType.MOMENTUM:
                    return "Momentum";
                case StrategyType.PAIRS_TRADING:
                    return "Pairs Trading";
                case StrategyType.VALUE_INVESTING:
                    return "Value Investing";
                case StrategyType.ACCRUAL:
                    return "Accrual";
                case StrategyType.AD_HOC:
                    return "Freeform";
                case StrategyType.F_SCORE:
                    return "F-Score";
            }

            return "";
        }
        #endregion
    }
}
