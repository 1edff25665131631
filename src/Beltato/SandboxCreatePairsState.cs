/*
 * Runs the sandbox step in which the user builds equity pair connectors on a main card. On
 * activation, candidate connectors are made for pairs of the card's equities in VALUE_OBJECT mode,
 * or from paginated pair records through InitializeEquityPairConnectorsWithPageData, and then
 * faded in. Tapping a connector toggles its selection: selecting colours it by its r² and records
 * its data in _listEquityPairConnectorsToKeep, and deselecting removes it from that list. Tapping
 * an equity hides the unactivated connectors that don't touch it, and a second tap restores them.
 * On leaving, activated pairs get their data initialized, the rest are removed, and a hint event
 * reports whether any pairs were kept.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;

namespace Beltato {

    /// <summary>
    /// Works against _mainCard and _dataContainerType from SandboxState.
    /// _listEquityPairConnectorsToKeep is the one selection set that CheckIfPairIsSelected,
    /// SelectConnector and DeselectConnector share.
    /// </summary>
    public class SandboxCreatePairsState : SandboxState {

        // Events //

        public event Action<SandboxCreatePairsStateHintEventType> onHintEvent;

        // This enum contains the types of hint events that this state can dispatch.
        public enum SandboxCreatePairsStateHintEventType {
            /// <summary>
            /// ACTIVATE_STATE is raised four frames after ActivateState. The other two values are
            /// raised on leaving, by DeactivateState or FinishedBackgroundChangeAnimation,
            /// depending on whether _listEquityPairConnectorsToKeep holds anything.
            /// </summary>
            ACTIVATE_STATE,
            ATTEMPT_TO_LEAVE_SANDBOX,
            ATTEMPT_TO_LEAVE_SANDBOX_CANCEL,
        }

        // Localized Variables //

        private bool _isPairsFiltered;                                                                    // This variable tells whether pairs are filtered by Equity or shows all at once.
        /// <summary>
        /// Rebuilt from scratch on each SelectConnector call. The connector data and both equities'
        /// data are cast from the card objects at that moment.
        /// </summary>
        private EquityPairData _selectedPairData;                                                           // This variable contains the data of the pair (pair connector, predictor equity and predicted equity) currently selected.
        /// <summary>
        /// The one connector shown in the RELIABILITY state. It is reset to NONE before another
        /// connector is selected. DeselectConnector sets it to null only once its fade tween
        /// completes.
        /// </summary>
        private EquityPairConnector _selectedConnector;                                                     // This variable contains a reference to the connector currently selected.
        /// <summary>
        /// Null until the first FilterPairsForEquity call, which creates a new list each time.
        /// RestoreFilteredPairs clears it when its fade-in ends. SetDeactivatedPairConnectorsAlpha
        /// guards against null, and RestoreFilteredPairs runs only while _isPairsFiltered is true,
        /// which is set together with creating this list.
        /// </summary>
        private List<EquityPairConnector> _listHiddenPairConnectors;                                        // This variable contains references to the pair connectors hidden by the filter.

        /// <summary>
        /// Light grey with each channel at 207/255, about 0.81. It is the start colour of the
        /// selection tween and the end colour of the deselection tween. New connectors take its RGB
        /// with alpha 0, so they start invisible.
        /// </summary>
        private Color _inactivePairConnectorColor = new Color(207f / 255f, 207f / 255f, 207f / 255f, 1f);  // This is the color used for pair connectors that are either not activated or not selected.
        /// <summary>
        /// Cleared by each CreateListEquityPairs call. It is then filled with the data of
        /// connectors already on the card that match a new pair, plus every pair chosen through
        /// SelectConnector. DeselectConnector removes entries. A connector counts as selected when
        /// its two endpoint IDs both match one entry.
        /// </summary>
        private List<EquityPairConnectorSerializedData> _listEquityPairConnectorsToKeep = new List<EquityPairConnectorSerializedData>();        // This variable contains a reference to the list of equity pairs that need to be transfered to the Market.

        // Tweens //

        private ITweenService _selectPairTweenService;                                              // This service allows us to create timed changes in a value.
        /// <summary>
        /// Drives the 0.8 s linear alpha fade-in of every unselected connector in ShowConnectors.
        /// </summary>
        private ITweenService _showConnectorsTweenService;                                          // This service allows us to create timed changes in a value.
        /// <summary>
        /// Drives both filter animations: hiding, from alpha 1 to 0 over 0.25 s, and restoring,
        /// from 0 to 1 over 0.4 s.
        /// </summary>
        private ITweenService _filterPairsTweenService;                                             // This service allows us to create timed changes in a value.

        // Class for storing the selected pair and equity data.
        internal class EquityPairData {
            /// <summary>
            /// Filled only by SelectConnector, from the tapped connector and the two equities found
            /// by matching their cusip to the connector's endpoint IDs.
            /// </summary>
            public EquityPairConnectorSerializedData pairConnectorData;
            public EquitySerializedData predictorEquityData;
            public EquitySerializedData predictedEquityData;
        }

        // EXTERNAL FUNCTIONALITY -----------------------------------------------------------------

        public override void AInitialize(params object[] p_args) {

            // The selection service animates both the colour blend of SelectConnector and the fade
            // back to grey of DeselectConnector.
            _selectPairTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _showConnectorsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _filterPairsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            base.AInitialize(p_args);
        }


        public override void ActivateState(Card p_mainCard, BackendBusinessObjectData p_backendBusinessObjectData, TimePeriodType p_timePeriodType, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriodType, params object[] p_args) {

            // The base activation runs before anything here reads _mainCard or _dataContainerType.
            base.ActivateState(p_mainCard, p_backendBusinessObjectData, p_timePeriodType, p_dictTimePeriodType, p_args);

            // Each activation starts unfiltered, whatever state the previous activation ended in.
            _isPairsFiltered = false;

            // Turns on connector and business-object colliders. The filter and restore animations
            // later switch these off and on around their tweens.
            _mainCard.SetConnectorCollidersEnabled(true);
            _mainCard.SetBusinessObjectCollidersEnabled(true);

            // Creates the equity pairs

            if (_dataContainerType == DataContainerType.VALUE_OBJECT) {
                // Only VALUE_OBJECT mode builds pairs here, from the card's equities, and fades
                // them in by passing true. In other modes connectors are added only through
                // InitializeEquityPairConnectorsWithPageData.
                InitializeEquityPairConnectors(true);
            }

            // After 4 frames, the lateral triggers are deactivated and the activation hint event is dispatched

            Timer.WaitFrames(4, () => {

                ActivateLateralTriggers(false);

                if (onHintEvent != null) {
                    onHintEvent(SandboxCreatePairsStateHintEventType.ACTIVATE_STATE);
                }

            }); // End of Timer.WaitFrames().

        } // End of ActivateState().



        public override void DeactivateState(Action<object[]> p_callbackFinish) {

            // At this point, a method is called that converts all the equity pairs into their respective value objects. 
            // These value objects are used in the Market to create cards for the value objects and to create the equity pair connectors themselves.
        
            CreateEquityPairVOs();
        
            // Disables the main card's input before the connectors are cleaned up, so taps don't
            // reach the handlers while connectors are being removed.
            EnableMainCardInputEvents(false, false);

            HintManager.instance.HideAndDestroyAllHints(true);

            // Only the flag is reset here: connectors hidden by a filter are not faded back in
            // before RemoveDeactivatedPairConnectors runs.
            _isPairsFiltered = false;

            // Takes the selected connector out of the RELIABILITY state. _selectedConnector itself
            // is left pointing at it.
            if (_selectedConnector != null) {
                _selectedConnector.SetConnectorState(EquityPairConnector.ConnectorState.NONE);
            }

            // Runs after CreateEquityPairVOs, so that method only sees connectors still marked
            // activated. Afterwards only activated connectors remain on the card.
            RemoveDeactivatedPairConnectors();

            // The list also holds connectors that already existed on the card when pairs were
            // created. A card that had such pairs therefore raises ATTEMPT_TO_LEAVE_SANDBOX even
            // if the user selected nothing.
            if (_listEquityPairConnectorsToKeep.Count > 0) {

                if (onHintEvent != null) {
                    onHintEvent(SandboxCreatePairsStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX);
                }

            } else {
                if (onHintEvent != null) {
                    onHintEvent(SandboxCreatePairsStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX_CANCEL);
                }
            }

            // The base deactivation, which receives the finish callback, runs only after all
            // connector cleanup and the hint event.
            base.DeactivateState(p_callbackFinish);
        } // End of DeactivateState().




        protected override void HandleCircularTransitionToFrontView(float p_value) {

            // As the transition value goes from 0 to 1, unactivated, unhidden connectors fade out.
            // For example, 0.25 gives alpha 0.75.
            SetDeactivatedPairConnectorsAlpha(1f - p_value);

            base.HandleCircularTransitionToFrontView(p_value);
        } // End of HandleCircularTransitionToFrontView().


        public override void HandleTapConnectorOnMainCard(Connector p_connector, FormType p_formType) {

            // A direct cast, so any connector that is not an EquityPairConnector throws
            // InvalidCastException here.
            EquityPairConnector _equityPairConnector = (EquityPairConnector)p_connector;

            // A tap while filtered first starts fading the hidden connectors back in, then still
            // toggles the tapped connector.
            if (_isPairsFiltered) {
                RestoreFilteredPairs();
            }

            // Selection means having a matching entry in _listEquityPairConnectorsToKeep, so a tap
            // toggles between SelectConnector and DeselectConnector.
            if (!CheckIfPairIsSelected(_equityPairConnector)) {
                SelectConnector(_equityPairConnector);

            } else {
                // The alert sound plays only on deselection.
                AudioManager.instance.PlayAlertMessage();
                DeselectConnector(_equityPairConnector);
            }
        } // End of HandleTapConnectorOnMainCard().




        public override void HandleTapOnMainCardBusinessObject(object p_businessObject, FormType p_formType) {

            // An exact type comparison: non-equity securities are ignored, and so are objects of
            // any subclass of Equity.
            if (p_businessObject.GetType() != typeof(Equity))
                return;
            
            // This toggles rather than switching: while filtered, a tap on any equity restores all
            // hidden connectors instead of filtering for the new equity.
            if (!_isPairsFiltered) {
                FilterPairsForEquity((Equity)p_businessObject);
            } else {
                RestoreFilteredPairs();
            }
        } // End of HandleTapOnMainCardBusinessObject().


        /// <summary>
        /// Builds connectors from paginated pair records whose CUSIPs are resolved against the
        /// card. It throws ArgumentException before anything is added if either CUSIP is missing.
        /// Pairs already on the card are not added again but are recorded as kept.
        /// </summary>
        public void InitializeEquityPairConnectorsWithPageData(List<EquityPairPaginationObject> p_listEquityPairPageData, bool p_showConnectors = false) {

            List<EquityPairConnectorSerializedData> _listEquityPairConnectorSerializedData = CreateListEquityPairs(p_listEquityPairPageData);
            AddListEquityPairSerializedDataConnectorToMainCard(_listEquityPairConnectorSerializedData);

            if (p_showConnectors == true) {
                ShowConnectors();
            }

        } // End of InitializeEquityPairConnectorsWithPageData().
        



        /// <summary>
        /// Builds connectors for pairs drawn from the equities that are activated and exist at the
        /// card's current step.
        /// </summary>
        public void InitializeEquityPairConnectors(bool p_showConnectors = false) {

            List<EquityPairConnectorSerializedData> _listEquityPairConnectorSerializedData = CreateListEquityPairs(GetCardValidSecuritiesToCreatePairs());
            AddListEquityPairSerializedDataConnectorToMainCard(_listEquityPairConnectorSerializedData);

            if (p_showConnectors == true) {
                ShowConnectors();
            }
        } // End of InitializeEquityPairConnectors().



        /// <summary>
        /// Adds one connector per serialized entry, in list order. Each entry is passed as the only
        /// element of the argument array.
        /// </summary>
        private void AddListEquityPairSerializedDataConnectorToMainCard(List<EquityPairConnectorSerializedData> p_listEquityPairConnectorSerializedData) {

            for (int i = 0; i < p_listEquityPairConnectorSerializedData.Count; i++) {
                _mainCard.AddConnector(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR, DataContainerType.VALUE_OBJECT, new object[] {p_listEquityPairConnectorSerializedData[i] });
            }
        }




        private List<EquitySerializedData> GetCardValidSecuritiesToCreatePairs() {

            // PAGE_DATA mode reads the step within the page; every other mode reads the step
            // within the period.
            int cardStep = (_dataContainerType == DataContainerType.PAGE_DATA) ? _mainCard.GetCardRoundedCurrentStepInPage() : _mainCard.GetCardRoundedCurrentStepInPeriod();
            // Works on a copy, so the RemoveAt below never changes the card's own list.
            List<Security> _secAux = new List<Security>(_mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));

            List<EquitySerializedData> _listEquitySerializedDataValid = new List<EquitySerializedData>();

            for (int i = 0; i < _secAux.Count; i++) {

                Security _security = _secAux[i];

                // A security passes only if it is an equity, is activated and exists at cardStep.
                // The result keeps the card's order.
                if (_security.GetSecurityType() == Security.SecurityType.EQUITY && _security.IsActivated() && _security.DoesExistInStep(cardStep)) {
                    _listEquitySerializedDataValid.Add(((Equity)_security).GetEquityData());
                } else {
                    _secAux.RemoveAt(i);
                    // Stepping i back after RemoveAt makes the loop visit the element that moved
                    // into slot i. For example, with [equity A, bond B, equity C], B is removed at
                    // i = 1, i returns to 0, and the next pass checks C at index 1.
                    i--;
                }           
            }

            return _listEquitySerializedDataValid;
        }



        private EquityPairConnector GetEquityPairConnectorForBusinessObject(BusinessObject p_predictor, BusinessObject p_predicted) {
            EquityPairConnector _equityPairConnector = null;

            // Null-safe wrapper. CreateListEquityPairs calls it before its own null checks, so a
            // missing security reaches the ArgumentException instead of failing here.
            if (p_predicted != null && p_predictor != null) {
                _equityPairConnector = GetEquityPairConnectorForBusinessObjectData(p_predictor.GetBusinessObjectData(), p_predicted.GetBusinessObjectData());
            }
            return _equityPairConnector;
        }



        private EquityPairConnector GetEquityPairConnectorForBusinessObjectData(BusinessObjectSerializedData p_predictorSerializedData, BusinessObjectSerializedData p_predictedSerializedData) {
            EquityPairConnector _equityPairConnector = null;

            if(p_predictorSerializedData != null && p_predictedSerializedData != null) {

                // A null connector list gives a null result, the same as finding no match.
                List<EquityPairConnector> _listOfPairs = _mainCard.GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);

                if (_listOfPairs != null) {

                    for (int i = 0; i < _listOfPairs.Count; i++) {
                        // Matches the first connector whose two endpoints, entries 0 and 1,
                        // contain both IDs in either order. An existing B–A connector is therefore
                        // found for a new A–B pair. If both IDs are equal, any connector touching
                        // that ID matches.
                        if (p_predictedSerializedData.GetUniqueID() == _listOfPairs[i].GetEquityPairConnectorSerializedData().listConnectedBusinessObjectsInformation[0].businessObjectUniqueID ||
                            p_predictedSerializedData.GetUniqueID() == _listOfPairs[i].GetEquityPairConnectorSerializedData().listConnectedBusinessObjectsInformation[1].businessObjectUniqueID) {

                            if (p_predictorSerializedData.GetUniqueID() == _listOfPairs[i].GetEquityPairConnectorSerializedData().listConnectedBusinessObjectsInformation[0].businessObjectUniqueID ||
                                p_predictorSerializedData.GetUniqueID() == _listOfPairs[i].GetEquityPairConnectorSerializedData().listConnectedBusinessObjectsInformation[1].businessObjectUniqueID) {

                                _equityPairConnector = _listOfPairs[i];
                                break;
                            }
                        }
                    }
                }
            }
            return _equityPairConnector;
        }



        private List<EquityPairConnectorSerializedData> CreateListEquityPairs(List<EquityPairPaginationObject> p_listEquityPairPageData) {

            // Any earlier selection record is discarded. The list is rebuilt only from connectors
            // already on the card that match the incoming pairs.
            _listEquityPairConnectorsToKeep.Clear();

            List<EquityPairConnectorSerializedData> _listEquityPairConnectorSerializedData = new List<EquityPairConnectorSerializedData>();

            var aux = _mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
            List<EquitySerializedData> _listEquitySerializedData = new List<EquitySerializedData>();

            foreach (Security security in aux) {
                if (security.GetSecurityType() == Security.SecurityType.EQUITY) {
                    _listEquitySerializedData.Add(((Equity)security).GetEquityData());
                }
            }

            for (int i = 0; i < p_listEquityPairPageData.Count; i++) {
                // Resolves both CUSIPs to securities on the card by unique ID.
                BusinessObject _predictor = _mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, p_listEquityPairPageData[i].predictorEquityCUSIP);
                BusinessObject _predicted = _mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, p_listEquityPairPageData[i].predictedEquityCUSIP);

                // Looked up before the null checks below; the wrapper returns null when either
                // security is missing.
                EquityPairConnector _equityPairConnector = GetEquityPairConnectorForBusinessObject(_predictor, _predicted);

                if (_predictor == null) {
                    // Throws on the first missing security, with its CUSIP in the message. Earlier
                    // entries are only in the local list, so no connector has yet been added to
                    // the card.
                    throw new ArgumentException(p_listEquityPairPageData[i].predictorEquityCUSIP + " is null");
                }
                else if (_predicted == null) {
                    throw new ArgumentException(p_listEquityPairPageData[i].predictedEquityCUSIP + " is null");
                }
                else if (_equityPairConnector != null) {
                    // An existing connector for this pair is not duplicated. Its data goes into
                    // the keep list, so it counts as already selected.
                    _listEquityPairConnectorsToKeep.Add(_equityPairConnector.GetEquityPairConnectorSerializedData());
                } else {
                    // A new pair stores the predictor as endpoint 0 and the predicted equity as
                    // endpoint 1, keyed by GetUniqueID.
                    EquityPairConnectorSerializedData _equityPairSerializedData = new EquityPairConnectorSerializedData();
                    _equityPairSerializedData.connectorType = Connector.ConnectorType.EQUITY_PAIR_CONNECTOR;

                    ConnectedBusinessObjectInfo _businessObjectInfoPredictor = new ConnectedBusinessObjectInfo();

                    _businessObjectInfoPredictor.businessObjectType = BusinessObject.BusinessObjectType.SECURITY;
                    _businessObjectInfoPredictor.businessObjectUniqueID = _predictor.GetUniqueID();

                    ConnectedBusinessObjectInfo _businessObjectInfoPredicted = new ConnectedBusinessObjectInfo();

                    _businessObjectInfoPredicted.businessObjectType = BusinessObject.BusinessObjectType.SECURITY;
                    _businessObjectInfoPredicted.businessObjectUniqueID = _predicted.GetUniqueID();

                    _equityPairSerializedData.listConnectedBusinessObjectsInformation = new List<ConnectedBusinessObjectInfo>();
                    _equityPairSerializedData.listConnectedBusinessObjectsInformation.Add(_businessObjectInfoPredictor);
                    _equityPairSerializedData.listConnectedBusinessObjectsInformation.Add(_businessObjectInfoPredicted);

                    // Starts unactivated and fully transparent grey, so it shows only once
                    // ShowConnectors or a selection raises its alpha.
                    _equityPairSerializedData.pairActivated = false;
                    _equityPairSerializedData.lineColor = new Color(_inactivePairConnectorColor.r, _inactivePairConnectorColor.g, _inactivePairConnectorColor.b, 0f);
                    _equityPairSerializedData.lineWidth = 0.05f;
                    // The page's reliability is stored here, because SelectConnector outside
                    // VALUE_OBJECT mode reads rSquared instead of computing it.
                    _equityPairSerializedData.rSquared = p_listEquityPairPageData[i].reliability;

                    _listEquityPairConnectorSerializedData.Add(_equityPairSerializedData);
                }
            }
            return _listEquityPairConnectorSerializedData;
        } // End of CreateListEquityPairs().



        private List<EquityPairConnectorSerializedData> CreateListEquityPairs(List<EquitySerializedData> p_listEquitySerializedData) {

            _listEquityPairConnectorsToKeep.Clear();

            List<EquityPairConnectorSerializedData> _listEquityPairConnectorSerializedData = new List<EquityPairConnectorSerializedData>();
            // Each returned pair's i and j pick the predictor and predicted equities from the
            // input list by position.
            List<StatsCalculator.aPair> _pairs = DataManager.instance.makePairs(p_listEquitySerializedData.Count);
            for (int i = 0; i < _pairs.Count; i++) {
                EquitySerializedData _predictor = p_listEquitySerializedData[_pairs[i].i];
                EquitySerializedData _predicted = p_listEquitySerializedData[_pairs[i].j];

                EquityPairConnector _equityPairConnector = GetEquityPairConnectorForBusinessObjectData(_predictor, _predicted);

                if (_equityPairConnector != null) {
                    _listEquityPairConnectorsToKeep.Add(_equityPairConnector.GetEquityPairConnectorSerializedData());
                } else {
                    EquityPairConnectorSerializedData _equityPairSerializedData = new EquityPairConnectorSerializedData();
                    _equityPairSerializedData.connectorType = Connector.ConnectorType.EQUITY_PAIR_CONNECTOR;

                    ConnectedBusinessObjectInfo _businessObjectInfoPredictor = new ConnectedBusinessObjectInfo();

                    _businessObjectInfoPredictor.businessObjectType = BusinessObject.BusinessObjectType.SECURITY;
                    // Endpoints here are keyed by cusip. No rSquared is set, because VALUE_OBJECT
                    // mode computes r² when the pair is selected.
                    _businessObjectInfoPredictor.businessObjectUniqueID = _predictor.cusip;

                    ConnectedBusinessObjectInfo _businessObjectInfoPredicted = new ConnectedBusinessObjectInfo();

                    _businessObjectInfoPredicted.businessObjectType = BusinessObject.BusinessObjectType.SECURITY;
                    _businessObjectInfoPredicted.businessObjectUniqueID = _predicted.cusip;

                    _equityPairSerializedData.listConnectedBusinessObjectsInformation = new List<ConnectedBusinessObjectInfo>();
                    _equityPairSerializedData.listConnectedBusinessObjectsInformation.Add(_businessObjectInfoPredictor);
                    _equityPairSerializedData.listConnectedBusinessObjectsInformation.Add(_businessObjectInfoPredicted);

                    _equityPairSerializedData.pairActivated = false;
                    _equityPairSerializedData.lineColor = new Color(_inactivePairConnectorColor.r, _inactivePairConnectorColor.g, _inactivePairConnectorColor.b, 0f);
                    _equityPairSerializedData.lineWidth = 0.05f;

                    _listEquityPairConnectorSerializedData.Add(_equityPairSerializedData);
                }
            }
            return _listEquityPairConnectorSerializedData;
        }




        private void ShowConnectors() {
            // The connector list is captured once, so the tween only affects connectors present
            // when it starts.
            List<EquityPairConnector> __listMainCardEquityPairConnectors = _mainCard.GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);

            _showConnectorsTweenService.StartNewTween(0f, 1f, 0.8f, EaseType.LINEAR,
                p_value => {

                    for (int i = 0; i < __listMainCardEquityPairConnectors.Count; i++) {

                        // Selected pairs are skipped, so their reliability colour is not
                        // overwritten. Others keep their RGB and take the tween value as alpha;
                        // for example, 0.5 gives half opacity.
                        if (!CheckIfPairIsSelected(__listMainCardEquityPairConnectors[i])) {
                            Color _color = __listMainCardEquityPairConnectors[i].GetConnectorColor();
                            _color.a = p_value;
                            __listMainCardEquityPairConnectors[i].SetLineColor(_color);
                        }
                    }
                }, delegate {

                    // Main card input is enabled only after the fade-in completes.
                    EnableMainCardInputEvents(true);

                });
        } // End of ShowConnectors().




        private void SelectConnector(EquityPairConnector p_equityPairConnector) {

            List<Equity> _pairToAdd = new List<Equity>();

            List<Security> _listOfSecurities = _mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
            List<Equity> _listOfEquities = new List<Equity>();

            foreach (Security security in _listOfSecurities)
            {
                if (security.GetSecurityType() == Security.SecurityType.EQUITY)
                {
                    _listOfEquities.Add((Equity)security);
                }
            }

            // The endpoint IDs are matched against each equity's cusip. Find returns null when
            // nothing matches, and the GetBusinessObjectData calls below then throw, so both
            // endpoints must be equities on the card.
            Equity _predictorEquity = _listOfEquities.Find(x => x.GetSecurityData().cusip == p_equityPairConnector.GetEquityPairConnectorSerializedData().listConnectedBusinessObjectsInformation[0].businessObjectUniqueID);
            _pairToAdd.Add(_predictorEquity);

            Equity _predictedEquity = _listOfEquities.Find(x => x.GetSecurityData().cusip == p_equityPairConnector.GetEquityPairConnectorSerializedData().listConnectedBusinessObjectsInformation[1].businessObjectUniqueID);
            _pairToAdd.Add(_predictedEquity);

            _selectedPairData = new EquityPairData();

            _selectedPairData.pairConnectorData = (EquityPairConnectorSerializedData)p_equityPairConnector.GetConnectorSerializedData();
            _selectedPairData.predictorEquityData = (EquitySerializedData)_predictorEquity.GetBusinessObjectData();
            _selectedPairData.predictedEquityData = (EquitySerializedData)_predictedEquity.GetBusinessObjectData();

            // Only returns for steps where both equities exist are kept, so the two lists line up
            // step by step.
            List<float> _predictorReturnsPageValid = new List<float>();
            // The index must be valid for the predicted list too, so lists of different lengths
            // are compared step by step. Example: predictor existence [T,T,F,T] and predicted
            // existence [T,F,T,T] keep steps 0 and 3 in both lists, giving two aligned returns
            // each.
            for (int i = 0; i < _selectedPairData.predictorEquityData.listExistInStep.Count; i++) {
                if (_selectedPairData.predictorEquityData.listExistInStep[i] == true && i < _selectedPairData.predictedEquityData.listExistInStep.Count && _selectedPairData.predictedEquityData.listExistInStep[i] == true) {
                    _predictorReturnsPageValid.Add(_selectedPairData.predictorEquityData.listReturn[i]);
                }
            }

            List<float> _predictedReturnsPageValid = new List<float>();
            for (int i = 0; i < _selectedPairData.predictedEquityData.listExistInStep.Count; i++) {
                if (_selectedPairData.predictedEquityData.listExistInStep[i] == true && i < _selectedPairData.predictorEquityData.listExistInStep.Count && _selectedPairData.predictorEquityData.listExistInStep[i] == true) {
                    _predictedReturnsPageValid.Add(_selectedPairData.predictedEquityData.listReturn[i]);
                }
            }

            // Marks the pair activated and records it as selected, which CheckIfPairIsSelected
            // then reports.
            _selectedPairData.pairConnectorData.pairActivated = true;
            _listEquityPairConnectorsToKeep.Add(_selectedPairData.pairConnectorData);

            float _rsquared = 0f;
            // VALUE_OBJECT mode fits the predicted returns against the predictor returns. Other
            // modes reuse the reliability stored from page data.
            if (_dataContainerType == DataContainerType.VALUE_OBJECT) {
                _rsquared = CalculatePairReliability(_predictedReturnsPageValid, _predictorReturnsPageValid);
            } else {
                _rsquared = _selectedPairData.pairConnectorData.rSquared;
            }

            Color __finalColor = CalculatePairColor(_rsquared);
            p_equityPairConnector.UpdateReliabilityText(_rsquared, _dataContainerType);

            Vector2 _cardSize = _mainCard.GetCardSize();
            // Each size axis shrinks by 0.5775 and each position axis moves by half that, 0.28875,
            // before the values are passed to UpdateGraphicsRendering.
            _cardSize.x -= 0.5775f;
            _cardSize.y -= 0.5775f;

            Vector3 _cardPosition = _mainCard.GetCardData(true).cardPosition;
            _cardPosition.x -= 0.28875f;
            _cardPosition.y -= 0.28875f;         

            p_equityPairConnector.UpdateGraphicsRendering(_cardPosition, _cardSize);

            // Only one connector shows RELIABILITY at a time. The previous one stays in the keep
            // list and keeps its colour.
            if (_selectedConnector != null) {
                _selectedConnector.SetConnectorState(EquityPairConnector.ConnectorState.NONE);
            }

            p_equityPairConnector.SetConnectorState(EquityPairConnector.ConnectorState.RELIABILITY);
            _selectedConnector = p_equityPairConnector;

            // Blends linearly from grey to the reliability colour over 1.2 s with a cubic
            // ease-out. At a tween value of 0.5 each channel sits halfway between the two colours;
            // alpha stays 1, since both colours have alpha 1.
            _selectPairTweenService.StartNewTween(0f, 1f, 1.2f, EaseType.CUBIC_OUT,
                p_value => {

                    Color _color = _inactivePairConnectorColor * (1f - p_value) + __finalColor * p_value;
                    p_equityPairConnector.SetLineColor(_color);
                });
        } // End of SelectConnector().



        private void DeselectConnector(EquityPairConnector p_equityPairConnector) {

            // Uses the same matching rule as CheckIfPairIsSelected: count the ID matches between
            // an entry's endpoints and this connector's endpoints. A–B against A–B or B–A gives 2,
            // while A–C gives 1.
            List<ConnectedBusinessObjectInfo> _connectedBusinessObjects = p_equityPairConnector.GetConnectorSerializedData().listConnectedBusinessObjectsInformation;
            int _equalCount = 0;

            for (int i = 0; i < _listEquityPairConnectorsToKeep.Count; i++) {
                var _innerPairs = _listEquityPairConnectorsToKeep[i].listConnectedBusinessObjectsInformation;
                _equalCount = 0;
                for (int j = 0; j < _innerPairs.Count; j++) {
                    for (int k = 0; k < _connectedBusinessObjects.Count; k++) {
                        if (_innerPairs[j].businessObjectUniqueID == _connectedBusinessObjects[k].businessObjectUniqueID) {
                            _equalCount += 1;
                        }
                    }
                }  
                // Only the first matching entry is removed and the connector's data is marked
                // unactivated, so a later RemoveDeactivatedPairConnectors drops it.
                if (_equalCount == 2) {
                    ((EquityPairConnectorSerializedData)p_equityPairConnector.GetConnectorSerializedData()).pairActivated = false;
                    _listEquityPairConnectorsToKeep.RemoveAt(i);
                    break;
                }
            }

            // The colour is read once, so the fade runs from the colour the connector had at the
            // tap.
            Color __connectorColor = p_equityPairConnector.GetConnectorColor();

            if (_selectedConnector != null) {
                // Resets whichever connector is currently selected, which may not be the one being
                // deselected.
                _selectedConnector.SetConnectorState(EquityPairConnector.ConnectorState.NONE);
            }

            _selectPairTweenService.StartNewTween(0f, 1f, 0.35f, EaseType.LINEAR,
                p_value => {

                    // Linear 0.35 s fade back to grey; for example, at 0.5 each channel is halfway
                    // between the captured colour and grey.
                    p_equityPairConnector.SetLineColor(__connectorColor + (_inactivePairConnectorColor - __connectorColor) * p_value);

                }, delegate {

                    _selectedConnector = null;
                });
        } // End of DeselectConnector()



        // Calculates the reliability value of a pair according to the R² formula.
        private float CalculatePairReliability(List<float> p_listPredictedEquityReturns, List<float> p_listPredictorEquityReturns) {

            // Ordinary least-squares fit, with predictor returns as x and predicted returns as y,
            // followed by R² = 1 − SSres/SStot. Example: x=[1,2,3] and y=[2,4,6] give Σx=6, Σy=12,
            // Σx²=14, Σxy=28, so the slope is (84−72)/(42−36)=2 and the offset is (12−2·6)/3=0.
            // The fit is exact, SSres is 0 and R² is 1. The count comes from the predicted list,
            // so both lists must be the same length.
            int n = p_listPredictedEquityReturns.Count;
            List<float> listPredictedEquityReturnsLinearRegression = new List<float>();
            float _predictedY = 0f;
            float _predictorX = 0f;
            float _sumX = 0f;
            float _sumY = 0f;
            float _sumXsquared = 0f;
            float _sumSumXmulSumY = 0f;
            float _averagepredictedY = 0f;
            float b1 = 0f;
            float gain = 0f;
            float offset = 0f;
            float _sumpredictedYbar2 = 0f;
            float _diffpredictedYpredictedYbar = 0f;
            float _sumpredictedYpredictedYbar2 = 0f;
            float f = 0f;

            for (int i = 0; i < n; i++) {
                _predictedY = p_listPredictedEquityReturns[i];
                _predictorX = p_listPredictorEquityReturns[i];
                _sumX += _predictorX;
                _sumY += _predictedY;
                _sumXsquared += _predictorX * _predictorX;
                _sumSumXmulSumY += _predictedY * _predictorX;
            }
            _predictedY = 0f;
            _predictorX = 0f;
            _averagepredictedY = _sumY / n;
            // Slope = (nΣxy − ΣxΣy)/(nΣx² − (Σx)²). Float division does not throw: with n = 0 or
            // all x equal, the result is NaN or infinity.
            b1 = ((float)n * _sumSumXmulSumY - _sumX * _sumY) / ((float)n * _sumXsquared - _sumX * _sumX);
            gain = b1;
            // The intercept puts the fitted line through the point (mean x, mean y).
            offset = (float)((_sumY - gain * _sumX) / n);
            for (int i = 0; i < n; i++) {
                _predictedY = p_listPredictedEquityReturns[i];
                _predictorX = p_listPredictorEquityReturns[i];

                // Stores each fitted value so that its residual against the actual y can be taken.
                listPredictedEquityReturnsLinearRegression.Add(_predictorX * gain + offset);
                _sumpredictedYbar2 += (_predictedY - _averagepredictedY) * (_predictedY - _averagepredictedY);
                _diffpredictedYpredictedYbar = _predictedY - listPredictedEquityReturnsLinearRegression[i];
                _sumpredictedYpredictedYbar2 += _diffpredictedYpredictedYbar * _diffpredictedYpredictedYbar;
            }
            _predictedY = 0f;
            _predictorX = 0f;
            // If every y is equal, SStot is 0 and the result is NaN or infinite. A fit worse than
            // the mean gives a value below 0.
            f = 1f - _sumpredictedYpredictedYbar2 / _sumpredictedYbar2;

            return f;
        }


        // Calculates the line color of a pair from its r²: red for low reliability, green for high reliability.
        private Color CalculatePairColor(float p_rSquared) {

            // Red stays at 0.78 up to r² = 0.5, then falls as 0.78/r² − 0.78, reaching 0 at r² =
            // 1. Green rises as r²·1.56 below 0.5, then stays at 0.78. Both get 0.35 added.
            // Examples: r² = 0.25 gives (1.13, 0.74, 0.35); 0.5 gives (1.13, 1.13, 0.35); 1 gives
            // (0.35, 1.13, 0.35). Channels can exceed 1, and a negative r² makes green negative.
            float _redValue = (p_rSquared > 0.5f) ? 0.78f / p_rSquared - 0.78f : 0.78f;
            float _greenValue = (p_rSquared < 0.5f) ? p_rSquared * 0.78f / 0.5f : 0.78f;
            return new Color(_redValue + 0.35f, _greenValue + 0.35f, 0.35f, 1f);
        } // End of CalculatePairColor().



        private bool CheckIfPairIsSelected(EquityPairConnector p_equityPairConnector) {
            // True as soon as one keep entry shares both endpoint IDs, counted as in
            // DeselectConnector. An empty keep list always gives false.
            List<ConnectedBusinessObjectInfo> _connectedBusinessObjects = p_equityPairConnector.GetConnectorSerializedData().listConnectedBusinessObjectsInformation;
            int _equalCount = 0;
            for (int i = 0; i < _listEquityPairConnectorsToKeep.Count; i++) {
                var _innerPairs = _listEquityPairConnectorsToKeep[i].listConnectedBusinessObjectsInformation;
                _equalCount = 0;
                for (int j = 0; j < _innerPairs.Count; j++) {
                    for (int k = 0; k < _connectedBusinessObjects.Count; k++) {
                        if (_innerPairs[j].businessObjectUniqueID == _connectedBusinessObjects[k].businessObjectUniqueID) {
                            _equalCount += 1;
                        }
                    }
                }
                if (_equalCount == 2) {
                    return true;
                }
            }
            return false;
        } // End of CheckIfPairIsSelected().




        private void SetDeactivatedPairConnectorsAlpha(float p_alpha) {
            List<EquityPairConnector> _listOfPairConnectors = _mainCard.GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);
            for (int i = 0; i < _listOfPairConnectors.Count; i++) {
                
                bool _shoudHandle = true;
                // Activated connectors and those hidden by the filter keep their alpha. The rest
                // keep their RGB and take p_alpha.
                if (((EquityPairConnectorSerializedData)_listOfPairConnectors[i].GetConnectorSerializedData()).pairActivated == true) {
                    _shoudHandle = false;
                } else if (_listHiddenPairConnectors != null && _listHiddenPairConnectors.Contains(_listOfPairConnectors[i])) {
                    _shoudHandle = false;
                }

                if (_shoudHandle) {
                    _listOfPairConnectors[i].SetLineColor(new Color(_listOfPairConnectors[i].GetConnectorColor().r, _listOfPairConnectors[i].GetConnectorColor().g, _listOfPairConnectors[i].GetConnectorColor().b, p_alpha));
                }
            }
        } // End of SetDeactivatedPairConnectorsAlpha().



        // Removes the pair connectors that have not been activated by the user (i.e. simulated).
        private void RemoveDeactivatedPairConnectors() {
            List<EquityPairConnector> _listOfPairConnectors = _mainCard.GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);
            for (int i = 0; i < _listOfPairConnectors.Count; i++) {
                // Every connector still marked unactivated is taken off the card, including ones
                // hidden by a filter.
                if (((EquityPairConnectorSerializedData)_listOfPairConnectors[i].GetConnectorSerializedData()).pairActivated == false) {
                    _mainCard.RemoveConnector(_listOfPairConnectors[i]);
                }
            }
        } // End of RemoveDeactivatedPairConnectors().




        private void FilterPairsForEquity(Equity p_equity) {
            _isPairsFiltered = true;
            // A fresh list on each filter, so connectors hidden earlier are not carried over.
            _listHiddenPairConnectors = new List<EquityPairConnector>();

            // Business-object colliders, and every connector's input collider below, stay off
            // until the hide tween finishes. This blocks taps mid-animation.
            _mainCard.SetBusinessObjectCollidersEnabled(false);

            List<EquityPairConnector> _listEquityPairConnectors = _mainCard.GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);
            List<EquityPairConnector> __listConnectorsToShow = new List<EquityPairConnector>();

            for (int i = 0; i < _listEquityPairConnectors.Count; i++) {
                bool _connectorFilteredOut = false;

                _listEquityPairConnectors[i].SetInputListenerColliderEnabled(false);

                // A connector is hidden only if it is unactivated and neither endpoint is this
                // equity's cusip. Activated pairs always stay visible.
                if (!_listEquityPairConnectors[i].GetEquityPairConnectorSerializedData().pairActivated  &&
                    _listEquityPairConnectors[i].GetEquityPairConnectorSerializedData().listConnectedBusinessObjectsInformation[0].businessObjectUniqueID != p_equity.GetEquityData().cusip &&
                    _listEquityPairConnectors[i].GetEquityPairConnectorSerializedData().listConnectedBusinessObjectsInformation[1].businessObjectUniqueID != p_equity.GetEquityData().cusip) {

                    _listHiddenPairConnectors.Add(_listEquityPairConnectors[i]);
                    _connectorFilteredOut = true;
                }
                if (!_connectorFilteredOut) {
                    __listConnectorsToShow.Add(_listEquityPairConnectors[i]);
                }
            }

            // Fades hidden connectors from alpha 1 to 0 over 0.25 s with a quad ease-in.
            _filterPairsTweenService.StartNewTween(1f, 0f, 0.25f, EaseType.QUAD_IN,

                p_value => {

                    for (int i = 0; i < _listHiddenPairConnectors.Count; i++) {
                        Color _color = _listHiddenPairConnectors[i].GetConnectorColor();
                        _listHiddenPairConnectors[i].SetLineColor(new Color(_color.r, _color.g, _color.b, p_value));
                    }
                },
                delegate {

                    for (int i = 0; i < __listConnectorsToShow.Count; i++) {
                        // Only visible connectors get their input collider back, so invisible ones
                        // can't be tapped.
                        __listConnectorsToShow[i].SetInputListenerColliderEnabled(true);
                    }

                    _mainCard.SetBusinessObjectCollidersEnabled(true);
                });
        } // End of FilterPairsForEquity().



        private void RestoreFilteredPairs(System.Action p_finishCallback=null) {
            _isPairsFiltered = false;

            // All colliders stay off while the hidden connectors fade back in over 0.4 s.
            _mainCard.SetBusinessObjectCollidersEnabled(false);
            _mainCard.SetConnectorCollidersEnabled(false);

            _filterPairsTweenService.StartNewTween(0f, 1f, 0.4f, EaseType.QUAD_OUT,
                p_value => {
                    for (int i = 0; i < _listHiddenPairConnectors.Count; i++) {
                        Color _color = _listHiddenPairConnectors[i].GetConnectorColor();
                        _listHiddenPairConnectors[i].SetLineColor(new Color(_color.r, _color.g, _color.b, p_value));
                    }
                }, delegate {

                    _mainCard.SetBusinessObjectCollidersEnabled(true);
                    _mainCard.SetConnectorCollidersEnabled(true);

                    // The list is emptied only when the fade ends. The optional callback runs
                    // after colliders are back on and the list is cleared.
                    _listHiddenPairConnectors.Clear();

                    if (p_finishCallback != null)
                    {
                        p_finishCallback();
                    }
                });
        } // End of RestoreFilteredPairs().




        private void CreateEquityPairVOs() {

            List<EquityPairConnector> _listEquityPairConnectors = _mainCard.GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);
            for (int i = 0; i < _listEquityPairConnectors.Count; i++) {
                // Only activated connectors are converted; every other connector is left
                // unchanged.
                if (_listEquityPairConnectors[i].GetEquityPairConnectorSerializedData().pairActivated) {

                    string _predictedEquityID = _listEquityPairConnectors[i].GetListConnectedBOInfo()[0].businessObjectUniqueID;
                    // Direct casts, so an endpoint that is not an Equity throws here.
                    Equity _predictedEquity = (Equity)_mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, _predictedEquityID);
                    string _predictorEquityID = _listEquityPairConnectors[i].GetListConnectedBOInfo()[1].businessObjectUniqueID;
                    Equity _predictorEquity = (Equity)_mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, _predictorEquityID);

                    // If either equity has been deactivated, the connector is left uninitialized
                    // but stays flagged as activated.
                    if (_predictedEquity.IsActivated() && _predictorEquity.IsActivated()) {

                        // VALUE_OBJECT mode wraps both equities' VOs in an EquityPairVO. Other
                        // modes store the two IDs in a pagination object. Both pass the card's
                        // time period data, the current colour and the current width to
                        // InitializeData.
                        if (_dataContainerType == DataContainerType.VALUE_OBJECT) {
                            EquityPairVO _equityPairVO = new EquityPairVO(_predictedEquity.GetEquityVO(), _predictorEquity.GetEquityVO());

                            _listEquityPairConnectors[i].GetEquityPairConnectorSerializedData().InitializeData(_mainCard.GetTimePeriodData(), global::DataContainerType.VALUE_OBJECT, new object[] { _equityPairVO, _listEquityPairConnectors[i].GetConnectorColor(), _listEquityPairConnectors[i].GetConnectorWidth() });
                        } else {
                            EquityPairPaginationObject _equityPairPageData = new EquityPairPaginationObject();

                            _equityPairPageData.predictorEquityCUSIP =  _predictedEquityID;
                            _equityPairPageData.predictedEquityCUSIP = _predictorEquityID;

                            _listEquityPairConnectors[i].GetEquityPairConnectorSerializedData().InitializeData(_mainCard.GetTimePeriodData(), global::DataContainerType.PAGE_DATA, new object[] { _equityPairPageData, _listEquityPairConnectors[i].GetConnectorColor(), _listEquityPairConnectors[i].GetConnectorWidth() });
                        }

                        // Whatever InitializeData leaves in the flag, the pair ends activated and
                        // so survives RemoveDeactivatedPairConnectors.
                        _listEquityPairConnectors[i].GetEquityPairConnectorSerializedData().pairActivated = true;
                    }
                }
            }
        } // End of CreateEquityPairVOs().



        protected override void FinishedBackgroundChangeAnimation() {

            // Repeats the DeactivateState cleanup without building VOs, disabling input or hiding
            // hints: it resets the filter flag, removes unactivated connectors and raises the
            // leave hint for the current keep count.
            _isPairsFiltered = false;

            RemoveDeactivatedPairConnectors();

            if (_listEquityPairConnectorsToKeep.Count > 0) {
                if (onHintEvent != null) {
                    onHintEvent(SandboxCreatePairsStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX);
                }
            } else {
                if (onHintEvent != null) {
                    onHintEvent(SandboxCreatePairsStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX_CANCEL);
                }
            }

            // The base handler runs last, after connectors are removed and the hint event has
            // fired.
            base.FinishedBackgroundChangeAnimation();
        }
    } // End of class.

} // End of namespace.
