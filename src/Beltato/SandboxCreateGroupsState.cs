/*
 * Lets the user split a card's plotted securities into preview groups by dragging a horizontal
 * handle along y and a vertical handle along x. Activation places, sizes and fades in the handles
 * and wires touch events for the enabled mode, and trackpad gestures reach the same handlers. The
 * first drag picks the primary axis and builds sorted points and thresholds. Later drag updates
 * turn handle positions into group counts for UpdateQuantile, which rebuilds SecurityGroups and
 * connectors from StatsCalculator clusters. Deactivation with page data replaces the previews with
 * backend groups and repoints their connectors.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Beltato.Backend.VO;
using Beltato.Optimization.Render;
using Albeza;
using Albeza.TweenService;

namespace Beltato
{
    /// <summary>
    /// The fields below hold the drag state. The axis dragged first is primary, and a drag on the
    /// other handle makes its axis secondary. The two quantiles and their sort orders then decide
    /// how UpdateQuantile clusters and labels the groups.
    /// </summary>
    public class SandboxCreateGroupsState : SandboxState
    {
        /// <summary>
        /// UpdateQuantile invokes this with the number of preview groups it has just created, or
        /// with 0 when the primary quantile is NONE. ClearEvents sets it to null, so listeners must
        /// subscribe again after a deactivation.
        /// </summary>
        public Action<int> onGroupCreation;
        /// <summary>
        /// Raised with ACTIVATE_STATE at the end of ActivateState. UpdateQuantile also raises it
        /// when a primary quantile crosses the QUARTILE boundary or a secondary quantile crosses
        /// the MEDIAN boundary.
        /// </summary>
        public event Action<SandboxCreateGroupsStateHintEventType> onHintEvent;
        /// <summary>
        /// ActivateState invokes this with false; nothing in this class invokes it with true.
        /// </summary>
        public override event Action<bool> onActivateDeactivateLateralTriggers;

        [SerializeField] private GameObject _securityGroupPrefab      = null;
        [SerializeField] private GameObject _groupConnectorPrefab     = null;
        /// <summary>
        /// Line dragged along y. Its position picks the group count when y is the axis being
        /// searched, and it is placed again from _horizontalHandlerAxisValue whenever the card
        /// scale changes.
        /// </summary>
        [SerializeField] private GroupHandler _horizontalGroupHandler = null;
        /// <summary>
        /// Line dragged along x, driven the same way from _verticalHandlerAxisValue.
        /// </summary>
        [SerializeField] private GroupHandler _verticalGroupHandler   = null;

        /// <summary>
        /// Markers drawn at the threshold heights. When six thresholds exist they are indexed like
        /// QuantileSizeArray; otherwise the index is shifted so the last threshold lines up with
        /// the last marker. A marker's GroupEnabled flag and quantile decide whether the primary
        /// search may select it.
        /// </summary>
        [SerializeField] private List<GroupMarker> _listHorizontalGroupMarkers = null;
        /// <summary>
        /// Vertical counterpart of the horizontal markers, placed at threshold x positions and
        /// indexed the same way.
        /// </summary>
        [SerializeField] private List<GroupMarker> _listVerticalGroupMarkers = null;

        /// <summary>
        /// Candidate group counts, from most groups to fewest. Index i in the threshold list, the
        /// marker lists and the secondary break points means splitting into QuantileSizeArray[i]
        /// groups, and these entries are cast straight to Quantile.
        /// </summary>
        private static readonly int[] QuantileSizeArray = new int[] {10, 5, 4, 3, 2, 1};

        /// <summary>
        /// Which handles accept input. GroupCreationEnable writes it, and ShowGroupHandlers applies
        /// it again when its fade-in finishes.
        /// </summary>
        private SandboxViewRules.EnabledGroupHandlers _groupHandlersActiveType = SandboxViewRules.EnabledGroupHandlers.NONE;
        /// <summary>
        /// Set when a drag starts on that handle and cleared on finger up.
        /// CreateListsPointsCurrentData reads _draggingVertical to choose the sort axis, and
        /// UpdateQuantile reads both flags to choose the axis used for group numbering.
        /// </summary>
        private bool _draggingHorizontal = false;
        private bool _draggingVertical = false;

        /// <summary>
        /// Handle positions expressed in the card's scaling range rather than in world units. This
        /// lets UpdateGroupHandlersPositionOnCardScaleChanged put a handle back at the same data
        /// value after a rescale.
        /// </summary>
        private float _verticalHandlerAxisValue;
        private float _horizontalHandlerAxisValue;

        // ReSharper disable once InconsistentNaming
        private Quantile _primaryQuantile   = Quantile.NONE;
        /// <summary>
        /// The selected group counts. The primary count applies along the first axis dragged, and
        /// the secondary count subdivides each primary group along the other axis; NONE means no
        /// selection.
        /// </summary>
        private Quantile _secondaryQuantile = Quantile.NONE;

        /// <summary>
        /// The axis whose handle was dragged first: YAXIS for the horizontal handle, XAXIS for the
        /// vertical one. Drags on the other handle then run the secondary search against break
        /// points instead of thresholds.
        /// </summary>
        private QuantileAxis _primaryAxis   = QuantileAxis.NONE;
        private QuantileAxis _secondaryAxis = QuantileAxis.NONE;

        /// <summary>
        /// Sort orders last passed to UpdateQuantile. When _sortOrder is Y the horizontal handle
        /// text shows the primary count; otherwise the vertical handle text shows it.
        /// </summary>
        private GroupSortOrder _sortOrder;
        private GroupSortOrder _secondarySortOrder;

        /// <summary>
        /// Points for the active securities at the current step. SortsPointList sorts them in
        /// place, and UpdateQuantile clusters them.
        /// </summary>
        private List<StatsCalculator.sPoint> _sPointListCurrentData;

        /// <summary>
        /// Parallel lists of the non-group, activated securities present at the current step,
        /// rebuilt when a first drag starts. UpdateQuantile uses them to map cluster point IDs back
        /// to data and to find the members for connectors.
        /// </summary>
        private List<SecuritySerializedData> listSecurityData;
        private List<Security> listSecurities;

        /// <summary>
        /// Plain axis tags; the values are only ever compared for equality, never combined as
        /// flags.
        /// </summary>
        private enum QuantileAxis
        {
            NONE   = 0x0000,

            XAXIS  = 0x0001,
            YAXIS  = 0x0002,
        }
        
        /// <summary>
        /// Threshold transforms, one per group count the data supports, in QuantileSizeArray order
        /// from the first supported count. Each entry is taken from the points in ascending sorted
        /// order. The primary search compares the handle position against these entries.
        /// </summary>
        private List<KeyValuePair<Quantile, Transform>> _listSecurityObjectsThatMatchQuantileThreshold;
        /// <summary>
        /// Final clusters from the last UpdateQuantile call, flattened so that the sub-clusters of
        /// one primary cluster sit next to each other.
        /// </summary>
        private List<List<StatsCalculator.sPoint>> _listClusters;

        /// <summary>
        /// Drives the handle alpha for the show, hide and deactivate fades. It is separate from the
        /// group fade-in service, which UpdateQuantile cancels on its own.
        /// </summary>
        private ITweenService _showHideGroupHandlersTweenService = null;
        /// <summary>
        /// Fades in newly built preview groups. UpdateQuantile cancels any running fade on it
        /// before starting a new one.
        /// </summary>
        private ITweenService _showSecurityGroupsTweenService    = null;

        /// <summary>
        /// Evenly spaced positions across the card, built by SetGroupMarkersPositions with as many
        /// steps as there are thresholds, at most six. The secondary search compares the handle
        /// with these instead of with security positions.
        /// </summary>
        private List<Vector2> _listSecondarySearchBreakPoints = null;

        // ReSharper disable once InconsistentNaming
        private Quantile _maxSecondaryQuantile = global::Beltato.Quantile.NONE;

        /// <summary>
        /// Exposes the selected counts as integers, the same values UpdateQuantile writes into the
        /// handle texts.
        /// </summary>
        public int primaryQuantile { get { return (int) _primaryQuantile; } }
        public int secondaryQuantile { get { return (int) _secondaryQuantile; } }

        // ReSharper disable once InconsistentNaming
        public event Action<int, int> onReleaseHandles = null;

        /// <summary>
        /// The 4 and 2 in these names match the QUARTILE and MEDIAN comparisons in UpdateQuantile.
        /// </summary>
        public enum SandboxCreateGroupsStateHintEventType
        {
            ACTIVATE_STATE,

            DRAG_PRIMARY_HORIZONTAL_BELOW_4,
            DRAG_PRIMARY_HORIZONTAL_ABOVE_4,
            DRAG_SECONDARY_VERTICAL_BELOW_2,
            DRAG_SECONDARY_VERTICAL_ABOVE_2,

            DRAG_PRIMARY_VERTICAL_BELOW_4,
            DRAG_PRIMARY_VERTICAL_ABOVE_4,
            DRAG_SECONDARY_HORIZONTAL_BELOW_2,
            DRAG_SECONDARY_HORIZONTAL_ABOVE_2,

            ATTEMPT_TO_LEAVE_SANDBOX
        }

        /// <summary>
        /// Creates the tween services before the base initialization and the handlers' own
        /// initialization. ShowGroupHandlers, HideGroupHandlers and UpdateQuantile use these
        /// services, so AInitialize has to run before ActivateState. The arguments are not passed
        /// on to the base.
        /// </summary>
        public override void AInitialize(params object[] p_args)
        {
            _showHideGroupHandlersTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _showSecurityGroupsTweenService    = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            base.AInitialize();

            _horizontalGroupHandler.AInitialize();
            _verticalGroupHandler.AInitialize();
        }

        /// <summary>
        /// The handles fade out as the transition progresses: p_value 0 gives alpha 1, 0.25 gives
        /// 0.75, and 1 hides them. The base transition runs afterwards.
        /// </summary>
        protected override void HandleCircularTransitionToFrontView(float p_value)
        {
            _horizontalGroupHandler.SetAlpha(1.0f - p_value);
            _verticalGroupHandler.SetAlpha(1.0f - p_value);

            base.HandleCircularTransitionToFrontView(p_value);
        }

        /// <summary>
        /// Only moves the handles; selections and groups stay as they are.
        /// </summary>
        public override void HandleCardScaleChanged(Vector2 p_minScale, Vector2 p_maxScale)
        {
            UpdateGroupHandlersPositionOnCardScaleChanged(p_minScale, p_maxScale);
        }

        /// <summary>
        /// Switches the main card to SPATIAL_TILE, sets up handles and markers for the mode given
        /// in p_args, prepares the threshold list and announces the activation.
        /// </summary>
        public override void ActivateState(Card p_mainCard, BackendBusinessObjectData p_backendBusinessObjectData, TimePeriodType p_timePeriodType, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriodType, params object[] p_args)
        {
            AlbezaDebug.Log(DebugTagType.SANDBOX, "Activate: " + sandboxStateType);

            base.ActivateState(p_mainCard, p_backendBusinessObjectData, p_timePeriodType, p_dictTimePeriodType, p_args);

            // The capacity matches the six candidate group counts; SetGroupMarkersPositions later
            // replaces this list.
            _listSecondarySearchBreakPoints = new List<Vector2>(QuantileSizeArray.Length);

            // A local helper, so the form-change callback and the direct path make the same call.
            void __onEnableInputs(bool p_enable)
            {
                EnableMainCardInputEvents(p_enable);
            }

            // Card input stays off while the form animation runs and is turned back on by its
            // completion callback.
            if (_mainCard.GetCurrentForm() != FormType.SPATIAL_TILE)
            {
                __onEnableInputs(false);
                _mainCard.ChangeForm(FormType.SPATIAL_TILE, () =>
                {
                    __onEnableInputs(true);
                });
            }
            else
            {
                __onEnableInputs(true);
            }

            // The handle mode sits at index 0 with one argument, index 3 with four arguments, and
            // index 4 otherwise. Any other argument count therefore needs at least five entries,
            // or the indexer throws IndexOutOfRangeException.
            if (p_args.Length == 1)
            {
                InitializeGroupHandlers((SandboxViewRules.EnabledGroupHandlers) p_args[0]);
            }
            else if (p_args.Length == 4)
            {
                InitializeGroupHandlers((SandboxViewRules.EnabledGroupHandlers) p_args[3]);
            }
            else
            {
                InitializeGroupHandlers((SandboxViewRules.EnabledGroupHandlers) p_args[4]);
            }


            // Markers are stretched across the card and made fully transparent until a drag shows
            // them.
            InitializeGroupMarkers();
            EnableMainCardInputEvents(true);

            // Recreated so that thresholds from an earlier activation are not used before the
            // first drag builds new ones.
            _listSecurityObjectsThatMatchQuantileThreshold = new List<KeyValuePair<Quantile, Transform>>(6);

            onHintEvent?.Invoke(SandboxCreateGroupsStateHintEventType.ACTIVATE_STATE);

            onActivateDeactivateLateralTriggers?.Invoke(false);
        }
        
        
        #region TrackPad

        /// <summary>
        /// Trackpad gestures reach the same logic as touch. For a matching, enabled handle the
        /// update handler runs before the begin handler for the same event, and the gesture then
        /// goes on to the base class in every case.
        /// </summary>
        public override void HandleTrackpadDragGesture(DragInfo p_drag)
        {
            if (p_drag.target.transform == null) return;
            
            if (p_drag.target.transform == _horizontalGroupHandler.transform)
            {
                if (_groupHandlersActiveType == SandboxViewRules.EnabledGroupHandlers.HORIZONTAL 
                    || _groupHandlersActiveType == SandboxViewRules.EnabledGroupHandlers.COMBINED)
                {
                    // On ONFINGERDOWN with no primary axis yet, the update handler skips its
                    // marker refresh because _primaryAxis is still NONE. The begin handler then
                    // picks the axis and refreshes the markers itself.
                    HandleTrackpadDragOnHorizontalGroupHandler(p_drag);
                    HandleTrackpadDragBeginOnHorizontalGroupHandler(p_drag);
                }
            }

            if (p_drag.target.transform == _verticalGroupHandler.transform)
            {
                if (_groupHandlersActiveType == SandboxViewRules.EnabledGroupHandlers.VERTICAL
                    || _groupHandlersActiveType == SandboxViewRules.EnabledGroupHandlers.COMBINED)
                {
                    HandleTrackpadDragOnVerticalGroupHandler(p_drag);
                    HandleTrackpadDragBeginOnVerticalGroupHandler(p_drag);
                }
            }

            base.HandleTrackpadDragGesture(p_drag);
        }

        #endregion

        /// <summary>
        /// Clears the axis choice and listeners, hides the handles and zeroes their texts, and
        /// disables card input. It then converts preview groups for page data and finishes the base
        /// deactivation, either after a fade or straight away.
        /// </summary>
        public override void DeactivateState(Action<object[]> p_callbackFinish)
        {
            // Resetting both axes makes the first drag after a reactivation start a fresh primary
            // search.
            _primaryAxis   = QuantileAxis.NONE;
            _secondaryAxis = QuantileAxis.NONE;

            ClearEvents();

            SetGroupHandlersAlpha(0.0f);

            _horizontalGroupHandler.groupQuantileText.text = "0";
            _verticalGroupHandler.groupQuantileText.text = "0";

            EnableMainCardInputEvents(false);

            // The conversion is skipped for other data containers and when the card is in
            // STACKED_TILE form. It is started before the fade.
            if (_dataContainerType == DataContainerType.PAGE_DATA
                && _mainCard.GetCurrentForm() != FormType.STACKED_TILE)
            {
                CreateSecurityGroupVOs();
            }

            // With a callback, the base deactivation waits for the handle fade; without one it
            // runs at once.
            if (p_callbackFinish != null)
            {
                PlayDeactivateAnimation(() =>
                                        {
                                            SetGroupHandlersAlpha(0.0f);
                                            base.DeactivateState(p_callbackFinish);
                                        });
            }
            else
            {
                SetGroupHandlersAlpha(0.0f);
                base.DeactivateState(null);
            }
        }

        /// <summary>
        /// The fade lasts half the current alpha: a fully visible handle fades in 0.5 and one at
        /// alpha 0.4 in 0.2, so the fade rate stays the same. The texts are zeroed again when the
        /// fade ends.
        /// </summary>
        private void PlayDeactivateAnimation(Action p_attemptToDeactivateFinishCallback)
        {
            var time = (_horizontalGroupHandler.alpha) * 0.5f;

            _showHideGroupHandlersTweenService.StartNewTween(_horizontalGroupHandler.alpha, 0.0f, time, EaseType.CUBIC_OUT, (p_value) =>
                                                             {
                                                                 SetGroupHandlersAlpha(p_value);
                                                             }, () =>
                                                                {
                                                                    _horizontalGroupHandler.groupQuantileText.text = "0";
                                                                    _verticalGroupHandler.groupQuantileText.text   = "0";

                                                                    if (p_attemptToDeactivateFinishCallback != null)
                                                                    {
                                                                        p_attemptToDeactivateFinishCallback();
                                                                    }
                                                                }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        /// <summary>
        /// Replaces each preview SecurityGroup on the card with a group created through DataManager
        /// from its members' value objects, then points the group connectors at the new IDs. The
        /// preview IDs are the 1-based strings UpdateQuantile assigned.
        /// </summary>
        private void CreateSecurityGroupVOs()
        {
            var __createdSecurityGroupVOs = _backendBusinessObjectData.GetListBusinessObjectVOByType<SecurityVO>(BusinessObject.BusinessObjectType.SECURITY);
            
            __createdSecurityGroupVOs.RemoveAll(x => x.businessObjectType == BusinessObjectType.SECURITY_GROUP);

            // Splits the card's securities into preview groups and plain members.
            var __list = _mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);

            var __listGroups    = new List<SecurityGroup>();
            var __listSecurity  = new List<Security>();

            for (int i = 0; i < __list.Count; i++)
            {
                if (__list[i].GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                {
                    // The cast goes through object, so it compiles whatever the static relation
                    // between the types is and is only checked at run time.
                    __listGroups.Add((SecurityGroup) (object) __list[i]);
                }
                else
                {
                    __listSecurity.Add(__list[i]);
                }
            }

            __list = null;

            // Maps a preview group's ID to the ID of the group that replaces it. The recalculation
            // callbacks fill it, and the connector loop at the end reads it.
            var __dictNewGroupCUSIPs = new Dictionary<string, string>();

            for (int i = 0; i < __listGroups.Count; i++)
            {
                var __listSecurityVO = new List<SecurityVO>();

                var __group = __listGroups[i];

                var __groupNumber              = __group.GetSecurityGroupData().groupNumber;
                var __baseAverageMarketCap     = __group.GetSecurityGroupData().baseAverageMarketCap;
                var __groupNameOverride        = __group.GetSecurityGroupData().groupNumberNameOverride;
                // The preview ID, a 1-based index string set by UpdateQuantile, kept so that its
                // connectors can be repointed later.
                var __fakeGroupCUSIP           = __group.GetUniqueID();

                // Each ID in the group's list is expected to belong to a plain security on the
                // card. If one does not, Find returns null and the following GetSecurityVO call
                // throws NullReferenceException.
                foreach (var __securityCusip in __group.GetSecurityGroupData().listSecurityIDs)
                {
                    var __securityFound = __listSecurity.Find(x => x.GetUniqueID() == __securityCusip);
                    __listSecurityVO.Add(__securityFound.GetSecurityVO());
                }

                // A portfolio ID that does not parse as an integer falls back to 1.
                var __portfolioIDInt = 0;
                
                if (!int.TryParse(((Portfolio)_mainCard.GetActivePortfolioObject()).GetUniqueID(), out __portfolioIDInt))
                {
                    __portfolioIDInt = 1;
                }

                // Built from the members' value objects, the portfolio number and the card date.
                var __newSecurityGroupVO = DataManager.instance.createSecurityGroup(__listSecurityVO, __portfolioIDInt, _mainCard.GetCardDate());

                // The preview leaves the card before the recalculation. Its replacement is added
                // in the callback below, which copies over the preview's average market cap and
                // number label.
                _mainCard.RemoveBusinessObject(__group);

                // The callback registers the new value object with the backend data, adds it to
                // the card as a SecurityGroup, restores the saved label and records the ID
                // mapping.
                _backendBusinessObjectData.RecalculateIndividualBusinessObjectVO(BusinessObject.BusinessObjectType.SECURITY, __newSecurityGroupVO, _currentTimePeriod, _dictTimePeriods, _mainCard.GetListDataRequest(),
                                                                                 () =>
                                                                                 {
                                                                                     _backendBusinessObjectData.AddBusinessObjectVO(BusinessObject.BusinessObjectType.SECURITY, __newSecurityGroupVO);
                                                                                     var __createdSecurityGroup = (SecurityGroup) _mainCard.AddBusinessObject(BusinessObject.BusinessObjectType.SECURITY, DataContainerType.VALUE_OBJECT, __newSecurityGroupVO);

                                                                                     __createdSecurityGroup.SetBaseAverageMarketCap(__baseAverageMarketCap);
                                                                                     __createdSecurityGroup.SetGroupNumberText(__groupNumber, __groupNameOverride);

                                                                                     __dictNewGroupCUSIPs.Add(__fakeGroupCUSIP, __createdSecurityGroup.GetUniqueID());
                                                                                 });
            }

            // A group connector's first connected entry is its group, because UpdateQuantile adds
            // the group before the member, so only index 0 is rewritten.
            var __list1 = _mainCard.GetConnectorListByType<GroupConnector>(Connector.ConnectorType.GROUP_CONNECTOR);

            for (int i = 0; i < __list1.Count; i++)
            {
                string __fakeCusip = __list1[i].GetListConnectedBOInfo()[0].businessObjectUniqueID;
                // The dictionary indexer throws KeyNotFoundException for a missing key, so this
                // loop relies on every recalculation callback above having run by now.
                __list1[i].GetListConnectedBOInfo()[0].businessObjectUniqueID = __dictNewGroupCUSIPs[__fakeCusip];
            }
        }

        /// <summary>
        /// The order matters. Positions are set before sizes, and alpha is zeroed so the fade
        /// starts from invisible. GroupCreationEnable stores the mode before the fade-in completion
        /// applies _groupHandlersActiveType again.
        /// </summary>
        private void InitializeGroupHandlers(SandboxViewRules.EnabledGroupHandlers p_enableGroupHandlers)
        {
            SetGroupHandlersToStartingPosition();
            CalculateGroupHandlersSize();
            SetGroupHandlersAlpha(0.0f);
            ShowGroupHandlers();

            GroupCreationEnable(p_enableGroupHandlers);

            // Seeds the handle texts from the labels of groups already on the card.
            UpdateHorizontalAndVerticalGroupHandlerTextWithCurrentSecurities();
        }

        /// <summary>
        /// Converts the stored axis values to fractions of the scaling range and maps them onto the
        /// card background, then clamps the result to the handle's limit positions. For example,
        /// axis value 0.3 with scaling 0..1 and background x from -5 to 5 gives x = -2. Equal min
        /// and max scaling make the float divisor zero, which produces infinity or NaN rather than
        /// an exception.
        /// </summary>
        private void UpdateGroupHandlersPositionOnCardScaleChanged(Vector2 p_minScale, Vector2 p_maxScale)
        {
            float percentX = (_verticalHandlerAxisValue - p_minScale.x) / (p_maxScale.x - p_minScale.x);
            float percentY = (_horizontalHandlerAxisValue - p_minScale.y) / (p_maxScale.y - p_minScale.y);

            Vector3 finalVerticalPos = _verticalGroupHandler.transform.localPosition;

            finalVerticalPos.x = (percentX * (_mainCard.GetBackgroundMinXAndMaxX().y - _mainCard.GetBackgroundMinXAndMaxX().x)) + _mainCard.GetBackgroundMinXAndMaxX().x;

            Vector3 finalHorizontalPos = _horizontalGroupHandler.transform.localPosition;

            finalHorizontalPos.y = (percentY * (_mainCard.GetBackgroundMinYAndMaxY().y - _mainCard.GetBackgroundMinYAndMaxY().x)) + _mainCard.GetBackgroundMinYAndMaxY().x;
            
            _verticalGroupHandler.SetLocalPosition(finalVerticalPos);
            _horizontalGroupHandler.SetLocalPosition(finalHorizontalPos);

            // Only out-of-range positions are clamped; a position equal to the maximum is clamped
            // to that same value.
            if (_verticalGroupHandler.transform.localPosition.x >= _verticalGroupHandler.maxPosition.x ||
                _verticalGroupHandler.transform.localPosition.x < _verticalGroupHandler.minPosition.x)
            {
                var __finalPosition = _verticalGroupHandler.transform.localPosition;
                
                __finalPosition.x = Mathf.Clamp(__finalPosition.x, _verticalGroupHandler.minPosition.x, _verticalGroupHandler.maxPosition.x);
                _verticalGroupHandler.SetLocalPosition(__finalPosition);
            }

            if (_horizontalGroupHandler.transform.localPosition.y >= _horizontalGroupHandler.maxPosition.y ||
                _horizontalGroupHandler.transform.localPosition.y < _horizontalGroupHandler.minPosition.y)
            {
                var __finalPosition = _horizontalGroupHandler.transform.localPosition;
                __finalPosition.y = Mathf.Clamp(__finalPosition.y, _horizontalGroupHandler.minPosition.y, _horizontalGroupHandler.maxPosition.y);
                _horizontalGroupHandler.SetLocalPosition(__finalPosition);
            }
        }

        /// <summary>
        /// Inverse of the mapping above: background x -2 in a range of -5..5 is 30 percent, which
        /// with scaling 1..3 stores 1.6.
        /// </summary>
        private void UpdateVerticalGroupHandlerAxisValue(float p_posX)
        {
            var percent = (p_posX - _mainCard.GetBackgroundMinXAndMaxX().x) / (_mainCard.GetBackgroundMinXAndMaxX().y - _mainCard.GetBackgroundMinXAndMaxX().x);
            _verticalHandlerAxisValue = (percent * (_mainCard.GetMaxScaling().x - _mainCard.GetMinScaling().x)) + _mainCard.GetMinScaling().x;
        }

        /// <summary>
        /// The same mapping for y, against the background y range and the y scaling range.
        /// </summary>
        private void UpdateHorizontalGroupHandlerAxisValue(float p_posY)
        {
            var percent = (p_posY - _mainCard.GetBackgroundMinYAndMaxY().x) / (_mainCard.GetBackgroundMinYAndMaxY().y - _mainCard.GetBackgroundMinYAndMaxY().x);
            _horizontalHandlerAxisValue = (percent * (_mainCard.GetMaxScaling().y - _mainCard.GetMinScaling().y)) + _mainCard.GetMinScaling().y;
        }

        /// <summary>
        /// Lays out both handles. The lines are 0.025 thick and span the card, the quantile tags
        /// sit at the low ruler edge, and the texts are offset 0.05 in z from the tags. The
        /// colliders are 0.7 thick, so touches near the thin line still hit them.
        /// </summary>
        private void CalculateGroupHandlersSize()
        {
            var __startLinescale = 0.025f;

            var __zPos                 = _verticalGroupHandler.transform.position.z;
            var __rulerXAxisStartValue = _mainCard.GetBackgroundMinXAndMaxX().x + _rulersLenght;
            var __rulerYAxisStartValue = _mainCard.GetBackgroundMinYAndMaxY().x + _rulersLenght;

            var __lineVerticalHandlerlocalPosition    = new Vector3(__rulerXAxisStartValue, _mainCard.GetCardData(true).cardPosition.y, __zPos);
            var __lineVerticalHandlerlocalScale       = new Vector3(__startLinescale, _mainCard.GetCardSize().y, 1.0f);
            var __quantileTagVerticalHandlerPosition  = new Vector3(__rulerXAxisStartValue, _mainCard.GetBackgroundMinYAndMaxY().x + _rulersLenght - _verticalGroupHandler.groupQuantileTagTransform.GetComponent<Renderer>().bounds.size.y, __zPos);
            var __quantileTextVerticalHandlerLocalPosition = new Vector3(__rulerXAxisStartValue, _mainCard.GetBackgroundMinYAndMaxY().x + _rulersLenght - _verticalGroupHandler.groupQuantileTagTransform.GetComponent<Renderer>().bounds.size.y / 2.0f, __zPos - 0.05f);

            // The vertical collider is lengthened by half a tag height and its center moved down
            // by half a tag height, so it also covers the tag below the card.
            var __verticalHandlerSizeIncrease   = new Vector3(0.7f, _mainCard.GetCardSize().y + _verticalGroupHandler.groupQuantileTagTransform.GetComponent<Renderer>().bounds.size.y / 2.0f, 0.0f);
            var __verticalHandlerCenterIncrease = new Vector3(0.0f, -_verticalGroupHandler.groupQuantileTagTransform.GetComponent<Renderer>().bounds.size.y / 2.0f, 0.0f);

            var __lineHorizontalHandlerlocalPosition   = new Vector3(_mainCard.GetCardData(true).cardPosition.x, __rulerYAxisStartValue, __zPos);
            var __lineHorizontalHandlerlocalScale      = new Vector3(_mainCard.GetCardSize().x, __startLinescale, 1.0f);
            var __quantileTagHorizontalHandlerPosition = _mainCard.GetCardData(true).originalCardPosition.x + _mainCard.GetCardSize().x / 2.0f;
            var __pos1                                 = new Vector3(__quantileTagHorizontalHandlerPosition, __rulerYAxisStartValue, __zPos);
            var __pos2                                 = new Vector3(__quantileTagHorizontalHandlerPosition - _horizontalGroupHandler.groupQuantileTagTransform.GetComponent<Renderer>().bounds.size.x / 2.0f, __rulerYAxisStartValue, __zPos - 0.05f);

            var __horizontalHandlerSizeIncrease = new Vector3(_mainCard.GetCardSize().x, 0.7f, 0.0f);

            _verticalGroupHandler.lineTransform.position         = __lineVerticalHandlerlocalPosition;
            _verticalGroupHandler.lineTransform.localScale       = __lineVerticalHandlerlocalScale;
            // Finger-up and drag-end restore this starting scale after the line has been thickened
            // 2.5 times.
            _verticalGroupHandler.SetStartingLineScale(_verticalGroupHandler.lineTransform.localScale);

            _verticalGroupHandler.groupQuantileTagTransform.position  = __quantileTagVerticalHandlerPosition;
            _verticalGroupHandler.groupQuantileText.transform.position = __quantileTextVerticalHandlerLocalPosition;
            _verticalGroupHandler.GetComponent<BoxCollider>().size     = __verticalHandlerSizeIncrease;
            _verticalGroupHandler.GetComponent<BoxCollider>().center   = __verticalHandlerCenterIncrease;

            _horizontalGroupHandler.lineTransform.position = __lineHorizontalHandlerlocalPosition;
            _horizontalGroupHandler.lineTransform.localScale = __lineHorizontalHandlerlocalScale;
            _horizontalGroupHandler.SetStartingLineScale(_horizontalGroupHandler.lineTransform.localScale);

            _horizontalGroupHandler.groupQuantileTagTransform.position  = __pos1;
            _horizontalGroupHandler.groupQuantileText.transform.position = __pos2;
            _horizontalGroupHandler.GetComponent<BoxCollider>().size     = __horizontalHandlerSizeIncrease;
        }

        /// <summary>
        /// Puts the vertical handle at the left edge plus the ruler length and the horizontal
        /// handle at the bottom edge plus the ruler length, each at the card's position on the
        /// other axis. The vertical handle may move as far as the right edge minus the ruler
        /// length, and the horizontal one up to the top edge.
        /// </summary>
        private void SetGroupHandlersToStartingPosition()
        {
            var __xStartVerticalHandler    = _mainCard.GetBackgroundMinXAndMaxX().x + _rulersLenght;
            var __yStartVerticalHandler    = _mainCard.transform.localPosition.y;
            var __yStartHorizontalHandler  = _mainCard.transform.localPosition.x;
            var __xStartHorizontalHandler  = _mainCard.GetBackgroundMinYAndMaxY().x + _rulersLenght;
            
            Vector2 limitPosition1Vertical   = new Vector2(_mainCard.GetBackgroundMinXAndMaxX().x + _rulersLenght, _mainCard.transform.localPosition.y);
            Vector2 limitPosition2Vertical   = new Vector2(_mainCard.GetBackgroundMinXAndMaxX().y - _rulersLenght, _mainCard.transform.localPosition.y);
            Vector2 limitPosition1Horizontal = new Vector2(_mainCard.transform.localPosition.x, _mainCard.GetBackgroundMinYAndMaxY().x + _rulersLenght);
            Vector2 limitPosition2Horizontal = new Vector2(_mainCard.transform.localPosition.x, _mainCard.GetBackgroundMinYAndMaxY().y);
            
            // Update Axis Value
            UpdateVerticalGroupHandlerAxisValue(__xStartVerticalHandler);
            // The axis values are stored before positioning, so a later rescale brings the handles
            // back to these start positions.
            UpdateHorizontalGroupHandlerAxisValue(__xStartHorizontalHandler);
            
            // Set Limit Positions
            _verticalGroupHandler.SetLimitPositions(limitPosition1Vertical, limitPosition2Vertical);
            _horizontalGroupHandler.SetLimitPositions(limitPosition1Horizontal, limitPosition2Horizontal);

            // Set Starting Positions
            _verticalGroupHandler.SetStartingPosition(new Vector2(__xStartVerticalHandler, __yStartVerticalHandler));
            // For the horizontal handle, the starting point takes the card's x and uses the bottom
            // edge plus the ruler length as y.
            _horizontalGroupHandler.SetStartingPosition(new Vector2(__yStartHorizontalHandler, __xStartHorizontalHandler));

            // Set To Starting Positions
            _horizontalGroupHandler.SendToStartPosition();
            _verticalGroupHandler.SendToStartPosition();
        }

        /// <summary>
        /// Clears the selection only; preview groups, connectors and handle texts stay until the
        /// next UpdateQuantile.
        /// </summary>
        public void ResetQuantiles()
        {
            _primaryQuantile   = Quantile.NONE;
            _secondaryQuantile = Quantile.NONE;
        }

        /// <summary>
        /// The fade-in lasts in proportion to the missing alpha: from 0 it takes 0.75, from 0.6 it
        /// takes 0.3. Its completion applies the current mode again, rewiring events and colliders.
        /// </summary>
        public void ShowGroupHandlers()
        {
            var __time = (1.0f - _horizontalGroupHandler.alpha) * 0.75f;

            _showHideGroupHandlersTweenService.StartNewTween(_horizontalGroupHandler.alpha, 1.0f, __time, EaseType.LINEAR, SetGroupHandlersAlpha, () =>
            {
                GroupCreationEnable(_groupHandlersActiveType);
            }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        public void HideGroupHandlers()
        {
            // GroupCreationEnable returns the previous mode. After this line the handles are
            // unwired and their colliders off, but the field still holds the earlier mode, which a
            // later ShowGroupHandlers applies again.
            _groupHandlersActiveType = GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.NONE);

            // The fade-out lasts as long as the current alpha, for example 0.8 for alpha 0.8.
            var __time = (_horizontalGroupHandler.alpha) * 1f;

            _showHideGroupHandlersTweenService.StartNewTween(_horizontalGroupHandler.alpha, 0.0f, __time, EaseType.LINEAR, SetGroupHandlersAlpha, null, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        private void SetGroupHandlersAlpha(float p_alpha)
        {
            _horizontalGroupHandler.SetAlpha(p_alpha);
            _verticalGroupHandler.SetAlpha(p_alpha);
        }

        #region Group Handlers getters and setters

        /// <summary>
        /// Unsubscribes every handler first, so repeated calls do not stack subscriptions. It then
        /// adds the chosen mode's handlers, toggles the colliders, and returns the mode that was
        /// active before the call.
        /// </summary>
        public SandboxViewRules.EnabledGroupHandlers GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers p_whichHandlers)
        {
            var __originalvalue = _groupHandlersActiveType;
            _groupHandlersActiveType = p_whichHandlers;

            _horizontalGroupHandler.onDrag -= HandleDragOnHorizontalGroupHandler;
            _horizontalGroupHandler.onDrag -= HandleDragBeginOnHorizontalGroupHandler;
            _horizontalGroupHandler.onFingerDown -= HandleOnFingerDownHorizontalHandler;
            _horizontalGroupHandler.onFingerUp -= HandleFingerUpOnHorizontalGroupHandler;

            _horizontalGroupHandler.onDrag -= OnDragReleaseShrinkHorizontal;
            _horizontalGroupHandler.onFingerUp -= HandleOnFingerUpHorizontalHandler;

            _verticalGroupHandler.onDrag -= HandleDragOnVerticalGroupHandler;
            _verticalGroupHandler.onDrag -= HandleDragBeginOnVerticalGroupHandler;
            _verticalGroupHandler.onFingerDown -= HandleOnFingerDownVerticalHandler;
            _verticalGroupHandler.onFingerUp -= HandleFingerUpOnVerticalGroupHandler;
            
            _verticalGroupHandler.onDrag -= OnDragReleaseShrinkVertical;
            _verticalGroupHandler.onFingerUp -= HandleOnFingerUpVerticalHandler;

            switch (p_whichHandlers)
            {
                case SandboxViewRules.EnabledGroupHandlers.HORIZONTAL:
                {
                    // The begin handler is added before the drag handler. With delegates invoked
                    // in subscription order, the primary axis is therefore chosen before the drag
                    // handler sees the Started phase.
                    _horizontalGroupHandler.onDrag += HandleDragBeginOnHorizontalGroupHandler;
                    _horizontalGroupHandler.onDrag += HandleDragOnHorizontalGroupHandler;
                    _horizontalGroupHandler.onFingerDown += HandleOnFingerDownHorizontalHandler;
                    _horizontalGroupHandler.onFingerUp += HandleFingerUpOnHorizontalGroupHandler;

                    _horizontalGroupHandler.onDrag += OnDragReleaseShrinkHorizontal;
                    _horizontalGroupHandler.onFingerUp += HandleOnFingerUpHorizontalHandler;

                    _horizontalGroupHandler.EnableDisableCollider(true);
                    _verticalGroupHandler.EnableDisableCollider(false);

                    break;
                }

                case SandboxViewRules.EnabledGroupHandlers.VERTICAL:
                {
                    _verticalGroupHandler.onDrag += HandleDragBeginOnVerticalGroupHandler;
                    _verticalGroupHandler.onDrag += HandleDragOnVerticalGroupHandler;
                    _verticalGroupHandler.onFingerDown += HandleOnFingerDownVerticalHandler;
                    _verticalGroupHandler.onFingerUp += HandleFingerUpOnVerticalGroupHandler;

                    _verticalGroupHandler.onDrag += OnDragReleaseShrinkVertical;
                    _verticalGroupHandler.onFingerUp += HandleOnFingerUpVerticalHandler;

                    _verticalGroupHandler.EnableDisableCollider(true);
                    _horizontalGroupHandler.EnableDisableCollider(false);

                    break;
                }

                // Both handles get their full handler sets and active colliders; whichever is
                // dragged first becomes primary.
                case SandboxViewRules.EnabledGroupHandlers.COMBINED:
                {
                    _horizontalGroupHandler.onFingerDown += HandleOnFingerDownHorizontalHandler;
                    _horizontalGroupHandler.onFingerUp += HandleFingerUpOnHorizontalGroupHandler;
                    _horizontalGroupHandler.onDrag += OnDragReleaseShrinkHorizontal;
                    
                    _horizontalGroupHandler.onDrag += HandleDragBeginOnHorizontalGroupHandler;
                    _horizontalGroupHandler.onDrag += HandleDragOnHorizontalGroupHandler;
                    _horizontalGroupHandler.onFingerUp += HandleOnFingerUpHorizontalHandler;
                    
                    _verticalGroupHandler.onFingerDown += HandleOnFingerDownVerticalHandler;
                    _verticalGroupHandler.onFingerUp += HandleFingerUpOnVerticalGroupHandler;
                    _verticalGroupHandler.onDrag += OnDragReleaseShrinkVertical;
                    
                    _verticalGroupHandler.onDrag += HandleDragBeginOnVerticalGroupHandler;
                    _verticalGroupHandler.onDrag += HandleDragOnVerticalGroupHandler;
                    _verticalGroupHandler.onFingerUp += HandleOnFingerUpVerticalHandler;

                    _horizontalGroupHandler.EnableDisableCollider(true);
                    _verticalGroupHandler.EnableDisableCollider(true);

                    break;
                }

                // The handlers were already removed above, so only the colliders need turning off.
                case SandboxViewRules.EnabledGroupHandlers.NONE:
                {
                    _horizontalGroupHandler.EnableDisableCollider(false);
                    _verticalGroupHandler.EnableDisableCollider(false);
                    break;
                }
            }
            
            return __originalvalue;
        }

        #endregion

        #region Handle GroupHandler events

        // Horizontal GroupHandler
        private void HandleOnFingerDownHorizontalHandler(FingerDownEvent p_fingerDown)
        {
            // Card input is turned off at once. The line is thickened 2.5 times in y only six
            // frames later, and only if fewer than two touches are down, so a multi-touch gesture
            // that starts on the handle leaves it thin.
            EnableMainCardInputEvents(false, true);

            Timer.WaitFrames(6, () =>
            {
                if (FingerGestures.Touches.Count < 2)
                {
                    _horizontalGroupHandler.lineTransform.localScale = new Vector3(_horizontalGroupHandler.startingLineScale.x, _horizontalGroupHandler.startingLineScale.y * 2.5f, _horizontalGroupHandler.startingLineScale.z);
                }
            });
        }
            
        /// <summary>
        /// Restores card input and the original line thickness.
        /// </summary>
        private void HandleOnFingerUpHorizontalHandler(FingerUpEvent p_fingerUp)
        {
            EnableMainCardInputEvents(true);
            _horizontalGroupHandler.lineTransform.localScale = _horizontalGroupHandler.startingLineScale;
        }

        private void OnDragReleaseShrinkHorizontal(DragGesture p_dragGesture)
        {
            if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
            {
                _horizontalGroupHandler.lineTransform.localScale = _horizontalGroupHandler.startingLineScale;
            }
        }

        // Vertical GroupHandler
        private void HandleOnFingerDownVerticalHandler(FingerDownEvent p_fingerDown)
        {
            // Unlike on the horizontal handle, the line is thickened (2.5 times in x) straight
            // away, with no touch-count check.
            EnableMainCardInputEvents(false, true);
            _verticalGroupHandler.lineTransform.localScale = new Vector3(_verticalGroupHandler.startingLineScale.x * 2.5f, _verticalGroupHandler.startingLineScale.y, _verticalGroupHandler.startingLineScale.z);
        }

        private void HandleOnFingerUpVerticalHandler(FingerUpEvent p_fingerUp)
        {
            EnableMainCardInputEvents(true);
            _verticalGroupHandler.lineTransform.localScale = _verticalGroupHandler.startingLineScale;
        }

        private void OnDragReleaseShrinkVertical(DragGesture p_dragGesture)
        {
            if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
            {
                _verticalGroupHandler.lineTransform.localScale = _verticalGroupHandler.startingLineScale;
            }
        }

        #region Drag GroupHandlers

        /// <summary>
        /// Started turns card input off and Ended turns it back on. Updated moves the handle and
        /// searches for a group count. Ended then runs the finger-up logic, and Started on a y axis
        /// that is already primary refreshes the markers.
        /// </summary>
        private void HandleDragOnHorizontalGroupHandler(DragGesture p_dragGesture)
        {
            if (p_dragGesture.Phase == ContinuousGesturePhase.Started)
            {
                EnableMainCardInputEvents(false);
            }

            if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
            {
                EnableMainCardInputEvents(true);
            }

            if (p_dragGesture.Phase == ContinuousGesturePhase.Updated)
            {
                // The touch position is converted to world y and stored as an axis value. The
                // card-scale routine then applies it with clamping, so the handle follows the
                // finger within its limits.
                UpdateHorizontalGroupHandlerAxisValue(Camera.main.ScreenToWorldPoint(p_dragGesture.Position).y);
                UpdateGroupHandlersPositionOnCardScaleChanged(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling());

                // Runs the primary search when the horizontal handle was dragged first; otherwise
                // this handle refines the existing primary selection along y.
                if (_primaryAxis == QuantileAxis.YAXIS)
                {
                    // Walks the thresholds from the highest down and stops at the first one the
                    // handle has reached. For example, 20 securities sorted by y give thresholds
                    // at sorted positions 1, 3, 4, 5, 9 and 19. A handle between the points at
                    // positions 5 and 9 stops at index 3, so marker 3 decides the selection.
                    for (var __counter = _listSecurityObjectsThatMatchQuantileThreshold.Count - 1; __counter > -1; __counter--)
                    {
                        if (_horizontalGroupHandler.transform.position.y >= _listSecurityObjectsThatMatchQuantileThreshold[__counter].Value.position.y)
                        {
                            var __index = 0;

                            if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
                            {
                                __index = __counter;
                            }
                            else
                            {
                                __index = __counter + (_listHorizontalGroupMarkers.Count - _listSecurityObjectsThatMatchQuantileThreshold.Count);
                            }

                            // The count is already selected, so the search stops here.
                            // UpdateQuantile rebuilds every preview group and would otherwise run
                            // on each drag frame.
                            if (_primaryQuantile == _listHorizontalGroupMarkers[__index].quantile)
                            {
                                break;
                            }

                            // A disabled marker, one asking for more groups than there are plain
                            // securities, clears the selection instead of selecting.
                            if (_listHorizontalGroupMarkers[__index].GroupEnabled)
                            {
                                UpdateQuantile(_listHorizontalGroupMarkers[__index].quantile);
                                
                                UpdateHorizontalMarkersVisibility();
                            }
                            else if (_primaryQuantile != Quantile.NONE)
                            {
                                UpdateQuantile(Quantile.NONE);
                                
                                UpdateHorizontalMarkersVisibility();
                            }
                            
                            // After a change or a clear of the primary count, the vertical handle
                            // returns to its start position.
                            _verticalGroupHandler.SendToStartPosition();
                            break;
                        }

                        // Reaching index 0 without a hit means the handle is below every
                        // threshold, which clears the primary selection if one exists.
                        if (__counter == 0)
                        {
                            if (_primaryQuantile == Quantile.NONE)
                            {
                                break;
                            }

                            UpdateQuantile(Quantile.NONE);
                            UpdateHorizontalMarkersVisibility();
                            _verticalGroupHandler.SendToStartPosition();

                            break;
                        }
                    }
                }
                else
                {
                    // Secondary search along y, scanning the break points from the top. A size
                    // above _maxSecondaryQuantile is skipped by moving on to the next lower break
                    // point, and reaching the current size stops the scan with no change.
                    var __wasPrimaryQuantileFound = false;
                    var __uQuantile = Quantile.NONE;

                    for (int i = _listSecondarySearchBreakPoints.Count - 1; i >= 0; i--)
                    {
                        if (_horizontalGroupHandler.transform.position.y >= _listSecondarySearchBreakPoints[i].y)
                        {
                            int __index = 0;

                            if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
                            {
                                __index = i;
                            }
                            else
                            {
                                __index = i + (_listHorizontalGroupMarkers.Count - _listSecurityObjectsThatMatchQuantileThreshold.Count);
                            }

                            if (QuantileSizeArray[__index] > (int) _maxSecondaryQuantile)
                            {
                                continue;
                            }

                            if (QuantileSizeArray[__index] == (int) _secondaryQuantile)
                            {
                                break;
                            }

                            __uQuantile = (Quantile) QuantileSizeArray[__index];
                            __wasPrimaryQuantileFound = true;

                            break;
                        }

                        // If the scan falls below break point 0 while a secondary count is set,
                        // the flag is raised with __uQuantile still NONE, so the call below clears
                        // the secondary count. A skip by continue at index 0 never reaches this
                        // check.
                        if (i == 0 && _secondaryQuantile != Quantile.NONE)
                        {
                            __wasPrimaryQuantileFound = true;
                        }
                    }
                    
                    if (__wasPrimaryQuantileFound)
                    {
                        // Keeps the primary count, sorted along x because the vertical handle owns
                        // the primary selection here, and passes the new secondary count sorted
                        // along y.
                        UpdateQuantile(_primaryQuantile, GroupSortOrder.X, __uQuantile, GroupSortOrder.Y);
                    }
                }

                // The connector lines are redrawn on every update step.
                _mainCard.UpdateConnectorsRepresentation();

                return;
            }

            // Input was already turned back on above for Ended; here the finger-up axis
            // bookkeeping is applied as well.
            if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
            {
                HandleFingerUpOnHorizontalGroupHandler();
                return;
            }

            if (p_dragGesture.Phase == ContinuousGesturePhase.Started)
            {
                if (_primaryAxis == QuantileAxis.YAXIS)
                {
                    UpdateHorizontalMarkersVisibility();
                    return;
                }
            }
        }

        /// <summary>
        /// Trackpad mirror of HandleDragOnHorizontalGroupHandler, with ONFINGERDOWN, UPDATE and
        /// FINISH in place of Started, Updated and Ended.
        /// </summary>
        private void HandleTrackpadDragOnHorizontalGroupHandler(DragInfo p_drag)
        {
            if (p_drag.phase == GesturePhaseType.ONFINGERDOWN)
            {
                EnableMainCardInputEvents(false);
            }

            if (p_drag.phase == GesturePhaseType.FINISH)
            {
                EnableMainCardInputEvents(true);
            }

            if (p_drag.phase == GesturePhaseType.UPDATE)
            {
                // The screen point is the current mouse position, with z dropped by the Vector2
                // cast, offset by the drag's total screen movement.
                var __worldPos = (Vector2) Input.mousePosition;
                var __currentMovement = p_drag.screenTotalMovement;

                UpdateHorizontalGroupHandlerAxisValue(Camera.main.ScreenToWorldPoint(__worldPos + __currentMovement).y);
                UpdateGroupHandlersPositionOnCardScaleChanged(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling());

                if (_primaryAxis == QuantileAxis.YAXIS)
                {
                    for (var __counter = _listSecurityObjectsThatMatchQuantileThreshold.Count - 1; __counter > -1; __counter--)
                    {
                        if (_horizontalGroupHandler.transform.position.y >= _listSecurityObjectsThatMatchQuantileThreshold[__counter].Value.position.y)
                        {
                            var __index = 0;

                            if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
                            {
                                __index = __counter;
                            }
                            else
                            {
                                __index = __counter + (_listHorizontalGroupMarkers.Count - _listSecurityObjectsThatMatchQuantileThreshold.Count);
                            }

                            if (_primaryQuantile == _listHorizontalGroupMarkers[__index].quantile)
                            {
                                break;
                            }

                            if (_listHorizontalGroupMarkers[__index].GroupEnabled)
                            {
                                UpdateQuantile(_listHorizontalGroupMarkers[__index].quantile);
                                
                                UpdateHorizontalMarkersVisibility();
                            }
                            else if (_primaryQuantile != Quantile.NONE)
                            {
                                UpdateQuantile(Quantile.NONE);
                                
                                UpdateHorizontalMarkersVisibility();
                            }
                            
                            _verticalGroupHandler.SendToStartPosition();
                            break;
                        }

                        if (__counter == 0)
                        {
                            if (_primaryQuantile == Quantile.NONE)
                            {
                                break;
                            }

                            UpdateQuantile(Quantile.NONE);
                            UpdateHorizontalMarkersVisibility();
                            _verticalGroupHandler.SendToStartPosition();

                            break;
                        }
                    }
                }
                else
                {
                    var __wasPrimaryQuantileFound = false;
                    var __uQuantile = Quantile.NONE;

                    for (int i = _listSecondarySearchBreakPoints.Count - 1; i >= 0; i--)
                    {
                        if (_horizontalGroupHandler.transform.position.y >= _listSecondarySearchBreakPoints[i].y)
                        {
                            int __index = 0;

                            if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
                            {
                                __index = i;
                            }
                            else
                            {
                                __index = i + (_listHorizontalGroupMarkers.Count - _listSecurityObjectsThatMatchQuantileThreshold.Count);
                            }

                            if (QuantileSizeArray[__index] > (int) _maxSecondaryQuantile)
                            {
                                continue;
                            }

                            if (QuantileSizeArray[__index] == (int) _secondaryQuantile)
                            {
                                break;
                            }

                            __uQuantile = (Quantile) QuantileSizeArray[__index];
                            __wasPrimaryQuantileFound = true;

                            break;
                        }

                        if (i == 0 && _secondaryQuantile != Quantile.NONE)
                        {
                            __wasPrimaryQuantileFound = true;
                        }
                    }
                    
                    if (__wasPrimaryQuantileFound)
                    {
                        UpdateQuantile(_primaryQuantile, GroupSortOrder.X, __uQuantile, GroupSortOrder.Y);
                    }
                }
                
                _mainCard.UpdateConnectorsRepresentation();

                return;
            }

            if (p_drag.phase == GesturePhaseType.FINISH)
            {
                HandleFingerUpOnHorizontalGroupHandler();
                return;
            }

            if (p_drag.phase == GesturePhaseType.ONFINGERDOWN)
            {
                if (_primaryAxis == QuantileAxis.YAXIS)
                {
                    UpdateHorizontalMarkersVisibility();
                    return;
                }
            }
        }

        /// <summary>
        /// Same flow as the horizontal handle, along x. The primary search passes GroupSortOrder.X,
        /// and a handle at or to the right of a threshold counts as having reached it.
        /// </summary>
        private void HandleDragOnVerticalGroupHandler(DragGesture p_dragGesture)
        {
            if (p_dragGesture.Phase == ContinuousGesturePhase.Started)
            {
                EnableMainCardInputEvents(false);
            }

            if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
            {
                EnableMainCardInputEvents(true);
            }

            if (p_dragGesture.Phase == ContinuousGesturePhase.Updated)
            {
                UpdateVerticalGroupHandlerAxisValue(Camera.main.ScreenToWorldPoint(p_dragGesture.Position).x);
                UpdateGroupHandlersPositionOnCardScaleChanged(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling());

                if (_primaryAxis == QuantileAxis.XAXIS)
                {
                    for (var __counter = _listSecurityObjectsThatMatchQuantileThreshold.Count - 1; __counter >= 0; __counter--)
                    {
                        if (_verticalGroupHandler.transform.position.x >= _listSecurityObjectsThatMatchQuantileThreshold[__counter].Value.position.x)
                        {
                            var __index = -1;

                            if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
                            {
                                __index = __counter;
                            }
                            else
                            {
                                __index = __counter + (_listVerticalGroupMarkers.Count - _listSecurityObjectsThatMatchQuantileThreshold.Count);
                            }

                            if (_primaryQuantile == _listVerticalGroupMarkers[__index].quantile)
                            {
                                break;
                            }

                            if (_listVerticalGroupMarkers[__index].GroupEnabled)
                            {
                                UpdateQuantile(_listVerticalGroupMarkers[__index].quantile, GroupSortOrder.X);
                                
                                UpdateVerticalMarkersVisibility();
                            }
                            else if (_primaryQuantile != Quantile.NONE)
                            {
                                UpdateQuantile(Quantile.NONE, GroupSortOrder.X);
                                
                                UpdateVerticalMarkersVisibility();
                            }
                            
                            _horizontalGroupHandler.SendToStartPosition();
                            break;
                        }

                        if (__counter == 0)
                        {

                            if (_primaryQuantile == Quantile.NONE)
                            {
                                break;
                            }

                            UpdateQuantile(Quantile.NONE);
                            UpdateVerticalMarkersVisibility();
                            
                            _horizontalGroupHandler.SendToStartPosition();

                            break;
                        }
                    }
                }
                else
                {
                    var __wasPrimaryQuantileFound = false;
                    var __uQuantile = Quantile.NONE;

                    for (int i = _listSecondarySearchBreakPoints.Count - 1; i >= 0; i--)
                    {
                        if (_verticalGroupHandler.transform.position.x >= _listSecondarySearchBreakPoints[i].x)
                        {
                            int __index = 0;

                            if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
                            {
                                __index = i;
                            }
                            else
                            {
                                __index = i + (_listHorizontalGroupMarkers.Count - _listSecurityObjectsThatMatchQuantileThreshold.Count);
                            }

                            if (QuantileSizeArray[__index] > (int) _maxSecondaryQuantile)
                            {
                                continue;
                            }

                            if (QuantileSizeArray[__index] == (int) _secondaryQuantile)
                            {
                                break;
                            }

                            __uQuantile = (Quantile) QuantileSizeArray[__index];
                            __wasPrimaryQuantileFound = true;

                            break;
                        }

                        if (i == 0 && _secondaryQuantile != Quantile.NONE)
                        {
                            __wasPrimaryQuantileFound = true;
                        }
                    }
                    
                    if (__wasPrimaryQuantileFound)
                    {
                        // The primary count stays sorted along y, owned by the horizontal handle,
                        // and the new secondary count is sorted along x.
                        UpdateQuantile(_primaryQuantile, GroupSortOrder.Y, __uQuantile, GroupSortOrder.X);
                    }
                }

                _mainCard.UpdateConnectorsRepresentation();

                return;
            }

            if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
            {
                HandleFingerUpOnVerticalGroupHandler();
                return;
            }

            if (p_dragGesture.Phase == ContinuousGesturePhase.Started)
            {
                if (_primaryAxis == QuantileAxis.XAXIS)
                {
                    UpdateVerticalMarkersVisibility();
                    
                    return;
                }
            }
        }

        /// <summary>
        /// Trackpad mirror of HandleDragOnVerticalGroupHandler, using the mouse position plus the
        /// total movement as the screen point.
        /// </summary>
        private void HandleTrackpadDragOnVerticalGroupHandler(DragInfo p_drag)
        {
            if (p_drag.phase == GesturePhaseType.ONFINGERDOWN)
            {
                EnableMainCardInputEvents(false);
            }

            if (p_drag.phase == GesturePhaseType.FINISH)
            {
                EnableMainCardInputEvents(true);
            }

            if (p_drag.phase == GesturePhaseType.UPDATE)
            {
                var __worldPos = (Vector2) Input.mousePosition;
                var __currentMovement = p_drag.screenTotalMovement;

                UpdateVerticalGroupHandlerAxisValue(Camera.main.ScreenToWorldPoint(__worldPos + __currentMovement).x);
                UpdateGroupHandlersPositionOnCardScaleChanged(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling());

                if (_primaryAxis == QuantileAxis.XAXIS)
                {
                    for (var __counter = _listSecurityObjectsThatMatchQuantileThreshold.Count - 1; __counter >= 0; __counter--)
                    {
                        if (_verticalGroupHandler.transform.position.x >= _listSecurityObjectsThatMatchQuantileThreshold[__counter].Value.position.x)
                        {
                            var __index = -1;

                            if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
                            {
                                __index = __counter;
                            }
                            else
                            {
                                __index = __counter + (_listVerticalGroupMarkers.Count - _listSecurityObjectsThatMatchQuantileThreshold.Count);
                            }

                            if (_primaryQuantile == _listVerticalGroupMarkers[__index].quantile)
                            {
                                break;
                            }

                            if (_listVerticalGroupMarkers[__index].GroupEnabled)
                            {
                                UpdateQuantile(_listVerticalGroupMarkers[__index].quantile, GroupSortOrder.X);
                                
                                UpdateVerticalMarkersVisibility();
                            }
                            else if (_primaryQuantile !=Quantile.NONE)
                            {
                                UpdateQuantile(Quantile.NONE, GroupSortOrder.X);
                                
                                UpdateVerticalMarkersVisibility();
                            }

                            _horizontalGroupHandler.SendToStartPosition();
                            break;
                        }

                        if (__counter == 0)
                        {

                            if (_primaryQuantile == Quantile.NONE)
                            {
                                break;
                            }

                            UpdateQuantile(Quantile.NONE);
                            UpdateVerticalMarkersVisibility();
                            
                            _horizontalGroupHandler.SendToStartPosition();

                            break;
                        }

                    }
                }
                else
                {
                    var __wasPrimaryQuantileFound = false;
                    var __uQuantile = Quantile.NONE;

                    for (int i = _listSecondarySearchBreakPoints.Count - 1; i >= 0; i--)
                    {
                        if (_verticalGroupHandler.transform.position.x >= _listSecondarySearchBreakPoints[i].x)
                        {
                            int __index = -1;

                            if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
                            {
                                __index = i;
                            }
                            else
                            {
                                __index = i + (_listVerticalGroupMarkers.Count - _listSecurityObjectsThatMatchQuantileThreshold.Count);
                            }

                            if (QuantileSizeArray[__index] > (int) _maxSecondaryQuantile)
                            {
                                continue;
                            }

                            if (QuantileSizeArray[__index] == (int) _secondaryQuantile)
                            {
                                break;
                            }

                            __uQuantile = (Quantile) QuantileSizeArray[__index];
                            __wasPrimaryQuantileFound = true;

                            break;
                        }

                        if (i == 0 && _secondaryQuantile != Quantile.NONE)
                        {
                            __wasPrimaryQuantileFound = true;
                        }
                    }
                    
                    if (__wasPrimaryQuantileFound)
                    {
                        UpdateQuantile(_primaryQuantile, GroupSortOrder.Y, __uQuantile, GroupSortOrder.X);
                    }
                }
                
                _mainCard.UpdateConnectorsRepresentation();

                return;
            }

            if (p_drag.phase == GesturePhaseType.FINISH)
            {
                HandleFingerUpOnVerticalGroupHandler();
                return;
            }

            if (p_drag.phase == GesturePhaseType.ONFINGERDOWN)
            {
                if (_primaryAxis == QuantileAxis.XAXIS)
                {
                    UpdateVerticalMarkersVisibility();
                    
                    return;
                }
            }
        }

        #endregion

        /// <summary>
        /// Also called with no argument when a drag ends. If the primary count was cleared, the
        /// secondary axis takes over as primary: primary YAXIS cleared with secondary XAXIS leaves
        /// primary XAXIS and no secondary. An empty secondary count releases the secondary axis,
        /// and onReleaseHandles listeners then receive both counts as integers.
        /// </summary>
        private void HandleFingerUpOnHorizontalGroupHandler(FingerUpEvent p_fingerUpEvent = null)
        {
            _draggingHorizontal = false;
            
            if (_primaryQuantile == Quantile.NONE)
            {
                _primaryAxis = QuantileAxis.NONE;

                if (_secondaryAxis != QuantileAxis.NONE)
                {
                    _primaryAxis = _secondaryAxis;
                    _secondaryAxis = QuantileAxis.NONE;
                }
            }

            if (_secondaryQuantile == Quantile.NONE)
            {
                _secondaryAxis = QuantileAxis.NONE;
            }

            onReleaseHandles?.Invoke((int)_primaryQuantile, (int) _secondaryQuantile);
        }

        /// <summary>
        /// The same bookkeeping for the vertical handle.
        /// </summary>
        private void HandleFingerUpOnVerticalGroupHandler(FingerUpEvent p_fingerUpEvent = null)
        {
            _draggingVertical = false;
            
            if (_primaryQuantile == Quantile.NONE)
            {
                _primaryAxis = QuantileAxis.NONE;

                if (_secondaryAxis != QuantileAxis.NONE)
                {
                    _primaryAxis = _secondaryAxis;
                    _secondaryAxis = QuantileAxis.NONE;
                }
            }

            if (_secondaryQuantile == Quantile.NONE)
            {
                _secondaryAxis = QuantileAxis.NONE;
            }

            onReleaseHandles?.Invoke((int)_primaryQuantile, (int) _secondaryQuantile);
        }

        /// <summary>
        /// On Started, the first handle dragged while no axis is chosen makes y primary. It sends
        /// the other handle home, builds points and thresholds, lays out break points and shows
        /// markers. If x is primary, y becomes the secondary axis. Dragging an axis that is already
        /// chosen rebuilds nothing, so the thresholds stay those of the first drag.
        /// </summary>
        private void HandleDragBeginOnHorizontalGroupHandler(DragGesture p_dragEvent)
        {
            if (p_dragEvent.Phase == ContinuousGesturePhase.Started)
            {
                _draggingHorizontal = true;
                
                if (_primaryAxis == QuantileAxis.NONE)
                {
                    // StartHorizontalSearch

                    _primaryAxis = QuantileAxis.YAXIS;

                    _verticalGroupHandler.SendToStartPosition();

                    CreateListsPointsCurrentData();

                    // SetGroupMarkersPositions needs the new threshold count, so it runs after the
                    // points are built.
                    SetGroupMarkersPositions();

                    UpdateHorizontalMarkersVisibility();
                }
                else if(_primaryAxis != QuantileAxis.YAXIS && _secondaryAxis != QuantileAxis.YAXIS)
                {
                    _secondaryAxis = QuantileAxis.YAXIS;
                }
            }
        }
        /// <summary>
        /// Trackpad counterpart, triggered on ONFINGERDOWN.
        /// </summary>
        private void HandleTrackpadDragBeginOnHorizontalGroupHandler(DragInfo p_drag)
        {
            if (p_drag.phase == GesturePhaseType.ONFINGERDOWN)
            {
                _draggingHorizontal = true;
                
                if (_primaryAxis == QuantileAxis.NONE)
                {
                    // StartHorizontalSearch

                    _primaryAxis = QuantileAxis.YAXIS;

                    _verticalGroupHandler.SendToStartPosition();

                    CreateListsPointsCurrentData();

                    SetGroupMarkersPositions();

                    UpdateHorizontalMarkersVisibility();
                }
                else if(_primaryAxis != QuantileAxis.YAXIS && _secondaryAxis != QuantileAxis.YAXIS)
                {
                    _secondaryAxis = QuantileAxis.YAXIS;
                }
            }
        }

        /// <summary>
        /// Vertical counterpart: the first drag makes x primary, and otherwise x becomes secondary
        /// when y is primary.
        /// </summary>
        private void HandleDragBeginOnVerticalGroupHandler(DragGesture p_dragEvent)
        {
            if (p_dragEvent.Phase == ContinuousGesturePhase.Started)
            {
                _draggingVertical = true;
                
                if (_primaryAxis == QuantileAxis.NONE)
                {
                    // StartVerticalSearch

                    _primaryAxis = QuantileAxis.XAXIS;

                    _horizontalGroupHandler.SendToStartPosition();

                    // _draggingVertical was set just above, so CreateListsPointsCurrentData sorts
                    // the points along x.
                    CreateListsPointsCurrentData();

                    SetGroupMarkersPositions();

                    UpdateVerticalMarkersVisibility();
                }
                else if(_primaryAxis != QuantileAxis.XAXIS && _secondaryAxis != QuantileAxis.XAXIS)
                {
                    _secondaryAxis = QuantileAxis.XAXIS;
                }
            }
        }
        /// <summary>
        /// Trackpad counterpart for the vertical handle.
        /// </summary>
        private void HandleTrackpadDragBeginOnVerticalGroupHandler(DragInfo p_drag)
        {
            if (p_drag.phase == GesturePhaseType.ONFINGERDOWN)
            {
                _draggingVertical = true;
                
                if (_primaryAxis == QuantileAxis.NONE)
                {
                    // StartVerticalSearch

                    _primaryAxis = QuantileAxis.XAXIS;

                    _horizontalGroupHandler.SendToStartPosition();

                    CreateListsPointsCurrentData();

                    SetGroupMarkersPositions();

                    UpdateVerticalMarkersVisibility();
                }
                else if(_primaryAxis != QuantileAxis.XAXIS && _secondaryAxis != QuantileAxis.XAXIS)
                {
                    _secondaryAxis = QuantileAxis.XAXIS;
                }
            }
        }

        #endregion

        #region Group Marker

        /// <summary>
        /// Stretches the markers to the card size and makes them transparent; their positions are
        /// set later from the thresholds.
        /// </summary>
        private void InitializeGroupMarkers()
        {
            SetHorizontalGroupMarkersInitialSize();

            for (int i = 0; i < _listHorizontalGroupMarkers.Count; i++)
            {
                _listHorizontalGroupMarkers[i].SetAlpha(0.0f);
            }

            SetVerticalGroupMarkersInitialSize();

            for (int i = 0; i < _listVerticalGroupMarkers.Count; i++)
            {
                _listVerticalGroupMarkers[i].SetAlpha(0.0f);
            }
        }

        /// <summary>
        /// Builds the secondary break points by dividing the card into as many equal steps as there
        /// are thresholds, at most six. A 6 by 3 card with six steps gives x at -2.975, -1.975 up
        /// to 2.025 and y at -1.475, -0.975 up to 1.025. Offsets start from minus half the card
        /// size, so they lie around the world origin and are compared with handle world positions.
        /// </summary>
        private void SetGroupMarkersPositions()
        {
            var __y = 0.0f;
            var __x = 0.0f;
            var __amountOfItems = 0;

            if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
            {
                __y = _mainCard.GetCardSize().y / QuantileSizeArray.Length;
                __x = _mainCard.GetCardSize().x / QuantileSizeArray.Length;
                __amountOfItems = QuantileSizeArray.Length;
            }
            else
            {
                // With no thresholds the float division gives infinity, but __amountOfItems is 0,
                // so the loop adds no break points.
                __y = _mainCard.GetCardSize().y / _listSecurityObjectsThatMatchQuantileThreshold.Count;
                __x = _mainCard.GetCardSize().x / _listSecurityObjectsThatMatchQuantileThreshold.Count;
                __amountOfItems = _listSecurityObjectsThatMatchQuantileThreshold.Count;
            }

            // A scene object named testMarkers holds one empty GameObject per break point; it is
            // found by name or created.
            var __container = GameObject.Find("testMarkers");

            if (__container == null)
            {
                var __containerCreation = new GameObject("testMarkers");
                __container = __containerCreation;
            }
            else
            {
                // Unity defers Destroy to the end of the frame, so childCount does not shrink
                // during this loop and each old child gets removed.
                for (var __counter = 0; __counter < __container.transform.childCount; __counter++)
                {
                    Destroy(__container.transform.GetChild(__counter).gameObject);
                }
            }

            var __listBreakPoints = new List<Vector2>();

            for (var __counter = 0; __counter < __amountOfItems; __counter++)
            {
                var __verticalPosition = (-_mainCard.GetCardSize().y / 2.0f) + (__y * __counter) + 0.025f;
                var __horizontalPosition = (-_mainCard.GetCardSize().x / 2.0f) + (__x * __counter) + 0.025f;

                var __marker = new GameObject("Secondary Marker " + __counter);

                __marker.transform.SetParent(__container.transform);

                __marker.transform.position = new Vector3(__horizontalPosition, __verticalPosition, 1.0f);

                __listBreakPoints.Add(new Vector2(__horizontalPosition, __verticalPosition));
            }

            _listSecondarySearchBreakPoints = __listBreakPoints;
        }

        /// <summary>
        /// The horizontal markers take the card's width as their x scale.
        /// </summary>
        private void SetHorizontalGroupMarkersInitialSize()
        {
            var __size = _mainCard.GetCardSize().x;

            for (int i = 0; i < _listHorizontalGroupMarkers.Count; i++)
            {
                _listHorizontalGroupMarkers[i].transform.localScale = new Vector3(__size, _listHorizontalGroupMarkers[i].transform.localScale.y, _listHorizontalGroupMarkers[i].transform.localScale.z);
            }
        }

        /// <summary>
        /// Markers with a threshold take its y, and the rest are moved to y -100, off the card. For
        /// example, with six markers and three thresholds, counters 0 to 2 place markers 3 to 5,
        /// and counters 3 to 5 move markers 2, 1 and 0 away.
        /// </summary>
        private void SetHorizontalGroupMarkersPositions()
        {
            for (var __counter = 0; __counter < _listHorizontalGroupMarkers.Count; __counter++)
            {
                if (__counter < _listSecurityObjectsThatMatchQuantileThreshold.Count)
                {
                    if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
                    {
                        var __pos = new Vector3(_listHorizontalGroupMarkers[__counter].transform.position.x, _listSecurityObjectsThatMatchQuantileThreshold[__counter].Value.position.y, _listHorizontalGroupMarkers[__counter].transform.position.z);
                        _listHorizontalGroupMarkers[__counter].transform.position = __pos;
                    }
                    else
                    {
                        var __index = __counter + (_listHorizontalGroupMarkers.Count - _listSecurityObjectsThatMatchQuantileThreshold.Count);
                        var __pos = new Vector3(_listHorizontalGroupMarkers[__index].transform.position.x, _listSecurityObjectsThatMatchQuantileThreshold[__counter].Value.position.y, _listHorizontalGroupMarkers[__index].transform.position.z);
                        _listHorizontalGroupMarkers[__index].transform.position = __pos;
                    }
                }
                else
                {
                    var __index = _listHorizontalGroupMarkers.Count - __counter - 1;
                    _listHorizontalGroupMarkers[__index].transform.position  = new Vector3(_listHorizontalGroupMarkers[__index].transform.position.x, -100f, _listHorizontalGroupMarkers[__index].transform.position.z);
                }
            }
        }

        /// <summary>
        /// The vertical markers take the card's height as their y scale.
        /// </summary>
        private void SetVerticalGroupMarkersInitialSize()
        {
            var __size = _mainCard.GetCardSize().y;

            for (int i = 0; i < _listVerticalGroupMarkers.Count; i++)
            {
                _listVerticalGroupMarkers[i].transform.localScale = new Vector3(_listVerticalGroupMarkers[i].transform.localScale.x, __size, _listVerticalGroupMarkers[i].transform.localScale.z);
            }
        }

        /// <summary>
        /// The same scheme along x, with leftover markers moved to x -100.
        /// </summary>
        private void SetVerticalGroupMarkersPositions()
        {
            for (var __counter = 0; __counter < _listVerticalGroupMarkers.Count; __counter++)
            {
                if (__counter < _listSecurityObjectsThatMatchQuantileThreshold.Count)
                {
                    if (_listSecurityObjectsThatMatchQuantileThreshold.Count >= 6)
                    {
                        _listVerticalGroupMarkers[__counter].transform.position = new Vector3(_listSecurityObjectsThatMatchQuantileThreshold[__counter].Value.position.x, _listVerticalGroupMarkers[__counter].transform.position.y, _listVerticalGroupMarkers[__counter].transform.position.z);
                    }
                    else
                    {
                        var __index = __counter + (_listVerticalGroupMarkers.Count - _listSecurityObjectsThatMatchQuantileThreshold.Count);
                        var __pos = new Vector3(_listSecurityObjectsThatMatchQuantileThreshold[__counter].Value.position.x, _listVerticalGroupMarkers[__index].transform.position.y, _listVerticalGroupMarkers[__index].transform.position.z);
                        _listVerticalGroupMarkers[__index].transform.position = __pos;
                    }
                }
                else
                {
                    var __index = _listVerticalGroupMarkers.Count - __counter - 1;
                    _listVerticalGroupMarkers[__index].transform.position = new Vector3(-100f, _listVerticalGroupMarkers[__index].transform.position.y, _listVerticalGroupMarkers[__index].transform.position.z);
                }
            }
        }

        /// <summary>
        /// Repositions the markers and enables a marker only if its quantile does not exceed the
        /// number of plain securities; with 7 securities, a 10-group marker is disabled. Enabled
        /// markers that lie below the handle are shown.
        /// </summary>
        private void UpdateHorizontalMarkersVisibility()
        {
            SetHorizontalGroupMarkersPositions();

            var __amounOfSecurities = 0;

            var __list = _mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
            
            for (int i = 0; i < __list.Count; i++)
            {
                if (__list[i].GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
                {
                    __amounOfSecurities++;
                }
            }

            for (int i = 0; i < _listHorizontalGroupMarkers.Count; i++)
            {
                if (_listHorizontalGroupMarkers[i].quantile > (Quantile)__amounOfSecurities)
                {
                    _listHorizontalGroupMarkers[i].GroupEnabled = false;
                }
                else
                {
                    _listHorizontalGroupMarkers[i].GroupEnabled = true;
                }
                
                if (_listHorizontalGroupMarkers[i].GroupEnabled && _listHorizontalGroupMarkers[i].transform.localPosition.y < _horizontalGroupHandler.transform.localPosition.y)
                {
                    _listHorizontalGroupMarkers[i].Show();
                }
                else
                {
                    _listHorizontalGroupMarkers[i].Hide();
                }
            }
        }
        
        /// <summary>
        /// The same for the vertical markers, showing enabled ones that lie left of the handle.
        /// </summary>
        private void UpdateVerticalMarkersVisibility()
        {
            SetVerticalGroupMarkersPositions();

            var __amounOfSecurities = 0;

            var __list = _mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
            
            for (int i = 0; i < __list.Count; i++)
            {
                if (__list[i].GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
                {
                    __amounOfSecurities++;
                }
            }

            for (int i = 0; i < _listVerticalGroupMarkers.Count; i++)
            {
                if (_listVerticalGroupMarkers[i].quantile > (Quantile)__amounOfSecurities)
                {
                    _listVerticalGroupMarkers[i].GroupEnabled = false;
                }
                else
                {
                    _listVerticalGroupMarkers[i].GroupEnabled = true;
                }

                if (_listVerticalGroupMarkers[i].GroupEnabled && _listVerticalGroupMarkers[i].transform.localPosition.x < _verticalGroupHandler.transform.localPosition.x)
                {
                    _listVerticalGroupMarkers[i].Show();
                }
                else
                {
                    _listVerticalGroupMarkers[i].Hide();
                }
            }
        }

        private void HideHorizontalMarkers()
        {
            for (int i = 0; i < _listHorizontalGroupMarkers.Count; i++)
            {
                _listHorizontalGroupMarkers[i].Hide();
            }
        }
        
        private void HideVerticalMarkers()
        {
            for (int i = 0; i < _listVerticalGroupMarkers.Count; i++)
            {
               _listVerticalGroupMarkers[i].Hide();
            }
        }
        #endregion

        #region Security Group Manipulation

        /// <summary>
        /// Snapshots the securities used for grouping: plain, activated and present at the current
        /// rounded step, a page or period step depending on the data container. Their IDs and x and
        /// y axis values become points, sorted along x while the vertical handle is dragged and
        /// along y otherwise. The threshold transforms are taken from that order.
        /// </summary>
        private void CreateListsPointsCurrentData()
        {
            var __step = _dataContainerType == DataContainerType.PAGE_DATA
                         ? _mainCard.GetCardRoundedCurrentStepInPage()
                         : _mainCard.GetCardRoundedCurrentStepInPeriod();

            listSecurityData = new List<SecuritySerializedData>();
            listSecurities = new List<Security>();

            // A copy, so later changes to the card's list do not affect this snapshot.
            var __listSecuritiesTemp = new List<Security>(_mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));

            for (int i = 0; i < __listSecuritiesTemp.Count; i++)
            {
                var __security = __listSecuritiesTemp[i];

                if (__security.GetSecurityType() != Security.SecurityType.SECURITY_GROUP && __security.IsActivated() && __security.DoesExistInStep(__step))
                {
                    listSecurityData.Add(__security.GetSecurityData());
                    listSecurities.Add(__security);
                }
            }

            var __listCUSIP = GetCUSIPList(listSecurities);
            var __listXAxisValue = GetAxisValueList(_mainCard.GetXAxisValueType(), listSecurities);
            var __listYAxisValue = GetAxisValueList(_mainCard.GetYAxisValueType(), listSecurities);

            _sPointListCurrentData = DataManager.instance.CreateListsPoints(__listCUSIP, __listXAxisValue, __listYAxisValue);

            // SortsPointList sorts in place, so _sPointListCurrentData itself is sorted before
            // UpdateQuantile clusters it.
            var __sortedData = SortsPointList(_sPointListCurrentData, _draggingVertical ? GroupSortOrder.X : GroupSortOrder.Y);

            _listSecurityObjectsThatMatchQuantileThreshold.Clear();

            _listSecurityObjectsThatMatchQuantileThreshold = CreateListTransformsFromOrderedList(__sortedData, __listSecuritiesTemp);
        }

        /// <summary>
        /// List.Sort works in place and is not stable, so points with equal values may come out in
        /// either order.
        /// </summary>
        private List<StatsCalculator.sPoint> SortsPointList(List<StatsCalculator.sPoint> p_unorderedsPointList, GroupSortOrder p_sortOrder)
        {
            if (p_sortOrder == GroupSortOrder.X)
            {
                p_unorderedsPointList.Sort(((A, B) => A.x.CompareTo(B.x)));
                return p_unorderedsPointList;
            }

            p_unorderedsPointList.Sort(((A, B) => A.y.CompareTo(B.y)));
            return p_unorderedsPointList;
        }

        /// <summary>
        /// StatsCalculator.getMaxNumberOfClusters gives the largest group count the points allow.
        /// __auxCounter then skips the larger entries of QuantileSizeArray: QUINTILE starts at
        /// index 1, UNO at 5, and any other result at 0.
        /// </summary>
        private List<KeyValuePair<Quantile, Transform>> CreateListTransformsFromOrderedList(List<StatsCalculator.sPoint> p_orderedsPointList, List<Security> p_listSecurities)
        {
            var __listSecurity = new List<KeyValuePair<Quantile, Transform>>();
            
            int __auxCounter = 0;
            string __currentPointID = "";

            var __maxStep = StatsCalculator.getMaxNumberOfClusters(p_orderedsPointList);

            switch (__maxStep)
            {
                case Quantile.QUINTILE:
                {
                    __auxCounter = 1;
                    break;
                }
                
                case Quantile.QUARTILE:
                {
                    __auxCounter = 2;
                    break;
                }
                
                case Quantile.TERCILE:
                {
                    __auxCounter = 3;
                    break;
                }
                
                case Quantile.MEDIAN:
                {
                    __auxCounter = 4;
                    break;
                }
                
                case Quantile.UNO:
                {
                    __auxCounter = 5;
                    break;
                }
            }
            
            // With six or more securities, the threshold for a count is the point that ends the
            // first group, at index Count / size - 1 with integer division. For 23 points that
            // gives indexes 1, 3, 4, 6, 10 and 22 for 10, 5, 4, 3, 2 and 1 groups. With fewer
            // securities, consecutive points from the start are used.
            for (int i = __auxCounter; i < QuantileSizeArray.Length; i++)
            {
                if (listSecurities.Count >= 6)
                {
                    __currentPointID = p_orderedsPointList[(p_orderedsPointList.Count / QuantileSizeArray[i]) - 1].ID;
                }
                else
                {
                    __currentPointID = p_orderedsPointList[i - __auxCounter].ID;
                }

                // The point ID is matched against each security's data cusip, while the points
                // were built from GetUniqueID. An entry is added only where the two agree; a count
                // with no match is left out and the list gets shorter.
                for (int j = 0; j < listSecurities.Count; j++)
                {
                    if ((listSecurities[j].GetSecurityType() != Security.SecurityType.SECURITY_GROUP) && __currentPointID == listSecurities[j].GetSecurityData().cusip && listSecurities[j].IsActivated())
                    {
                        __listSecurity.Add(new KeyValuePair<Quantile, Transform>((Quantile)QuantileSizeArray[i], listSecurities[j].GetShapeRenderer().transform));
                        break;
                    }
                }
            }

            return __listSecurity;
        }

        /// <summary>
        /// Plays a select or deselect sound and raises hints when a count changes, then stores the
        /// new counts and updates the handle texts. Finally it removes the previous preview groups
        /// and rebuilds them from the clusters.
        /// </summary>
        private void UpdateQuantile(Quantile p_quantile, GroupSortOrder p_sortOrder = GroupSortOrder.Y, Quantile p_secondaryQuantile = Quantile.NONE, GroupSortOrder p_secondarySortOrder = GroupSortOrder.Y)
        {
            if (_primaryQuantile != p_quantile)
            {
                // A select sound plays when coming from no selection or moving to a smaller count;
                // a deselect sound plays for a larger count or for NONE.
                if (_primaryQuantile == Quantile.NONE)
                {
                    AudioManager.instance.PlayGroupSelect();
                }
                else if (_primaryQuantile < p_quantile || p_quantile == Quantile.NONE)
                {
                    AudioManager.instance.PlayGroupDeSelect();

                    if (p_sortOrder == GroupSortOrder.Y)
                    {
                        // Raises the hint when the count leaves the QUARTILE-or-lower range; going
                        // from QUARTILE to a larger count on the y sort raises
                        // DRAG_PRIMARY_HORIZONTAL_ABOVE_4.
                        if (_primaryQuantile <= Quantile.QUARTILE && _primaryQuantile != Quantile.NONE && p_quantile > Quantile.QUARTILE)
                        {
                            onHintEvent?.Invoke(SandboxCreateGroupsStateHintEventType.DRAG_PRIMARY_HORIZONTAL_ABOVE_4);
                        }
                    }
                    else if (p_sortOrder == GroupSortOrder.X)
                    {
                        if (_primaryQuantile <= Quantile.QUARTILE && _primaryQuantile != Quantile.NONE && p_quantile > Quantile.QUARTILE)
                        {
                            onHintEvent?.Invoke(SandboxCreateGroupsStateHintEventType.DRAG_PRIMARY_VERTICAL_ABOVE_4);
                        }
                    }
                }
                else
                {
                    AudioManager.instance.PlayGroupSelect();

                    if (p_sortOrder == GroupSortOrder.Y)
                    {
                        // Raises the hint when a larger count drops to QUARTILE or below.
                        if (_primaryQuantile > Quantile.QUARTILE && p_quantile <= Quantile.QUARTILE && p_quantile != Quantile.NONE)
                        {
                            onHintEvent?.Invoke(SandboxCreateGroupsStateHintEventType.DRAG_PRIMARY_HORIZONTAL_BELOW_4);
                        }
                    }
                    else if (p_sortOrder == GroupSortOrder.X)
                    {
                        if (_primaryQuantile > Quantile.QUARTILE && p_quantile <= Quantile.QUARTILE && p_quantile != Quantile.NONE)
                        {
                            onHintEvent?.Invoke(SandboxCreateGroupsStateHintEventType.DRAG_PRIMARY_VERTICAL_BELOW_4);
                        }
                    }
                }
            }

            // Secondary changes follow the same pattern, with MEDIAN as the boundary. The hint
            // name follows the secondary sort order: X gives the vertical hints and Y the
            // horizontal ones.
            if (_secondaryQuantile != p_secondaryQuantile)
            {
                if (_secondaryQuantile == Quantile.NONE)
                {
                    AudioManager.instance.PlayGroupSelect();
                }
                else if (_secondaryQuantile < p_secondaryQuantile || p_secondaryQuantile == Quantile.NONE)
                {
                    AudioManager.instance.PlayGroupDeSelect();

                    if (p_secondarySortOrder == GroupSortOrder.X)
                    {
                        if (_secondaryQuantile <= Quantile.MEDIAN && _secondaryQuantile != Quantile.NONE && p_secondaryQuantile > Quantile.MEDIAN)
                        {
                            onHintEvent?.Invoke(SandboxCreateGroupsStateHintEventType.DRAG_SECONDARY_VERTICAL_ABOVE_2);
                        }
                    }
                    else if (p_secondarySortOrder == GroupSortOrder.Y)
                    {
                        if (_secondaryQuantile <= Quantile.MEDIAN && _secondaryQuantile != Quantile.NONE && p_secondaryQuantile > Quantile.MEDIAN)
                        {
                            onHintEvent?.Invoke(SandboxCreateGroupsStateHintEventType.DRAG_SECONDARY_HORIZONTAL_ABOVE_2);
                        }
                    }
                }
                else
                {
                    AudioManager.instance.PlayGroupSelect();

                    if (p_secondarySortOrder == GroupSortOrder.X)
                    {
                        if (_secondaryQuantile > Quantile.MEDIAN && p_secondaryQuantile <= Quantile.MEDIAN && p_secondaryQuantile != Quantile.NONE)
                        {
                            onHintEvent?.Invoke(SandboxCreateGroupsStateHintEventType.DRAG_SECONDARY_VERTICAL_BELOW_2);
                        }
                    }
                    else if (p_secondarySortOrder == GroupSortOrder.Y)
                    {
                        if (_secondaryQuantile > Quantile.MEDIAN && p_secondaryQuantile <= Quantile.MEDIAN && p_secondaryQuantile != Quantile.NONE)
                        {
                            onHintEvent?.Invoke(SandboxCreateGroupsStateHintEventType.DRAG_SECONDARY_HORIZONTAL_BELOW_2);
                        }
                    }
                }
            }

            _primaryQuantile = p_quantile;

            _secondaryQuantile = p_secondaryQuantile;


            _sortOrder = p_sortOrder;
            _secondarySortOrder = p_secondarySortOrder;

            // The handle whose axis carries the primary sort shows the primary count.
            if (_sortOrder == GroupSortOrder.Y)
            {
                _horizontalGroupHandler.groupQuantileText.text = ((int) _primaryQuantile).ToString();
                _verticalGroupHandler.groupQuantileText.text = ((int) _secondaryQuantile).ToString();
            }
            else
            {
                _horizontalGroupHandler.groupQuantileText.text = ((int) _secondaryQuantile).ToString();
                _verticalGroupHandler.groupQuantileText.text = ((int) _primaryQuantile).ToString();
            }

            // Works on a copy because groups are removed from the card during the loop. Every
            // preview group is removed, together with the transaction connectors that reference
            // its ID and any position with that same ID.
            var __listSecurities = new List<Security>(_mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));

            for (int i = 0; i < __listSecurities.Count; i++)
            {
                var __security = __listSecurities[i];
                var __type = __security.GetSecurityType();

                if (__type == Security.SecurityType.SECURITY_GROUP)
                {
                    _mainCard.RemoveBusinessObject((SecurityGroup)__security);

                    var __transactionConnectors = _mainCard.GetConnectorListByType<TransactionConnector>(Connector.ConnectorType.TRANSACTION_CONNECTOR);

                    for (int j = 0; j < __transactionConnectors.Count; j++)
                    {
                        var __listConnectedBOInfo = __transactionConnectors[j].GetConnectorSerializedData().listConnectedBusinessObjectsInformation;
                        var __boInfoFound = __listConnectedBOInfo.Find(x => x.businessObjectUniqueID == __security.GetUniqueID());
                        
                        if (__boInfoFound != null)
                        {
                            _mainCard.RemoveConnector(__transactionConnectors[j]);
                            
                            var __position = _mainCard.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Find(x => x.GetUniqueID() == __security.GetUniqueID());
                            
                            if (__position != null)
                            {
                                _mainCard.RemoveBusinessObject(__position);
                            }
                        }
                    }
                }
            }

            // All group connectors are removed as well; new ones are added for the rebuilt groups
            // below.
            var __list = new List<GroupConnector>(_mainCard.GetConnectorListByType<GroupConnector>(Connector.ConnectorType.GROUP_CONNECTOR));
            
            for (int i = 0; i < __list.Count; i++)
            {
                _mainCard.RemoveConnector(__list[i]);
            }
            
            if (_primaryQuantile != Quantile.NONE)
            {
                var __listSteps = new List<int>();
                _listClusters = new List<List<StatsCalculator.sPoint>>();
                
                // The primary clusters come from StatsCalculator, run on the sorted points.
                // _maxSecondaryQuantile is the largest count the first primary cluster allows, and
                // it limits later secondary searches.
                var __listClustersStep1 = StatsCalculator.getClusters(_sPointListCurrentData, _primaryQuantile, _sortOrder);

                _maxSecondaryQuantile = StatsCalculator.getMaxNumberOfClusters(__listClustersStep1[0]);
                
                if (_secondaryQuantile != Quantile.NONE)
                {
                    // Each primary cluster is split again along the secondary sort and the parts
                    // are appended in order, so the sub-clusters of one primary group stay next to
                    // each other. __listSteps records the secondary count for each primary
                    // cluster, for labelling.
                    for (int i = 0; i < __listClustersStep1.Count; i++)
                    {
                        var __listClusters = StatsCalculator.getClusters(__listClustersStep1[i], _secondaryQuantile, _secondarySortOrder);
                        
                        for (int j = 0; j < __listClusters.Count; j++)
                        {
                            _listClusters.Add(__listClusters[j]);
                        }
                        
                        __listSteps.Add((int) _secondaryQuantile);
                    }
                }
                else
                {
                    _listClusters = __listClustersStep1;
                } 

                var __listSecurityGroups = new List<SecurityGroup>();
                
                var __averageMarketCap = 0.0f;

                for (int i = 0; i < _listClusters.Count; i++)
                {
                    var __tempList = new List<SecuritySerializedData>();
                    
                    for (int j = 0; j < _listClusters[i].Count; j++)
                    {
                        // Cluster point IDs are looked up in listSecurityData by cusip; a miss
                        // adds null.
                        var __foundIndex = listSecurityData.Find(x => x.cusip == _listClusters[i][j].ID);
                        __tempList.Add(__foundIndex);
                    }

                    var __step = _dataContainerType == DataContainerType.PAGE_DATA
                                 ? _mainCard.GetCardRoundedCurrentStepInPage()
                                 : _mainCard.GetCardRoundedCurrentStepInPeriod();

                    var __generatedSecurityGroupSerializedData = GeneratePreviewSecurityGroup(__tempList, __step, _mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType());

                    // Preview groups get IDs "1", "2" and so on in cluster order;
                    // CreateSecurityGroupVOs later maps these to the new backend IDs.
                    __generatedSecurityGroupSerializedData.cusip = (i + 1).ToString();
                    __generatedSecurityGroupSerializedData.lastRecalculatedPeriod = _mainCard.GetTimePeriodData();

                    // Sums each group's average market cap at the current step. It is divided
                    // below into the mean over all groups, which each group stores as its base.
                    __averageMarketCap += __generatedSecurityGroupSerializedData.listMarketCap[__step];

                    var __addedSecurityGroup = (SecurityGroup) _mainCard.AddBusinessObject(BusinessObject.BusinessObjectType.SECURITY, DataContainerType.VALUE_OBJECT, __generatedSecurityGroupSerializedData);
                    
                    __addedSecurityGroup.GetSecurityGroupData().cusip = (i + 1).ToString();
                    
                    __listSecurityGroups.Add(__addedSecurityGroup);
                }

                __averageMarketCap /= __listSecurityGroups.Count;
                var __count = 0;
                var __stepCounter = 0;
                
                for (int i = 0; i < __listSecurityGroups.Count; i++)
                {
                    __listSecurityGroups[i].GetSecurityGroupData().baseAverageMarketCap = __averageMarketCap;

                    // Without a secondary count, a group's number is 1 plus the number of other
                    // groups lower along the dragged axis, so groups at y 2, -1 and 0.5 get 3, 1
                    // and 2. With neither dragging flag set, every group gets 1.
                    if (_secondaryQuantile == Quantile.NONE)
                    {
                        __count = 1;

                        if (_draggingHorizontal)
                        {
                            for (int j = 0; j < __listSecurityGroups.Count; j++)
                            {
                                if (i != j)
                                {
                                    if (__listSecurityGroups[i].transform.localPosition.y > __listSecurityGroups[j].transform.localPosition.y)
                                    {
                                        __count++;
                                    }
                                }
                            }
                        }
                        else if (_draggingVertical)
                        {
                            for (int j = 0; j < __listSecurityGroups.Count; j++)
                            {
                                if (i != j)
                                {
                                    if (__listSecurityGroups[i].transform.localPosition.x > __listSecurityGroups[j].transform.localPosition.x)
                                    {
                                        __count++;
                                    }
                                }
                            }
                        }

                        __listSecurityGroups[i].SetGroupNumberText(__count);
                    }
                    else
                    {
                        if (__listSteps[__count] > -1)
                        {
                            __listSecurityGroups[i].SetGroupNumberText(i + 1, $"{__count + 1}-{__stepCounter + 1}");
                        }
                        else
                        {
                            __listSecurityGroups[i].SetGroupNumberText(i + 1, $"{__count + 1}");
                        }

                        __stepCounter++;

                        if (__stepCounter >= __listSteps[__count])
                        {
                            __stepCounter = 0;
                            __count++;
                        }
                    }

                    _mainCard.UpdateBusinessObjectRepresentation(__listSecurityGroups[i]);

                    // Adds one grey, semi-transparent connector 0.03 wide per member, listing the
                    // group first and the member second; the connectors start invisible.
                    for (int j = 0; j < __listSecurityGroups[i].GetSecurityGroupData().listSecurityIDs.Count; j++)
                    {
                        var __security = listSecurities.Find(x => x.GetUniqueID() == __listSecurityGroups[i].GetSecurityGroupData().listSecurityIDs[j]);

                        var __list1 = new List<ConnectedBusinessObjectInfo>();

                        var __connectedFirst = new ConnectedBusinessObjectInfo();
                        __connectedFirst.businessObjectType = BusinessObject.BusinessObjectType.SECURITY;
                        __connectedFirst.businessObjectUniqueID = __listSecurityGroups[i].GetUniqueID();

                        __list1.Add(__connectedFirst);

                        var __connectedSecond = new ConnectedBusinessObjectInfo();
                        __connectedSecond.businessObjectType = BusinessObject.BusinessObjectType.SECURITY;
                        __connectedSecond.businessObjectUniqueID = __security.GetUniqueID();
                        
                        __list1.Add(__connectedSecond);

                        _mainCard.AddConnector(Connector.ConnectorType.GROUP_CONNECTOR, DataContainerType.VALUE_OBJECT, __list1, new Color(0.65f, 0.65f, 0.65f, 0.75f), 0.03f).SetAlpha(0.0f);
                    }
                }

                onGroupCreation?.Invoke(__listSecurityGroups.Count);

                // Cancels any running group fade and hides the groups. After three frames they
                // fade in from 0 to 1 over 0.6 with a cubic ease-out.
                _showSecurityGroupsTweenService.CancelTween();

                _mainCard.SetSecuritiesAlphaForType(Security.SecurityType.SECURITY_GROUP, 0.0f);

                Timer.WaitFrames(3, () =>
                {
                    _showSecurityGroupsTweenService.StartNewTween(0.0f, 1.0f, 0.6f, EaseType.CUBIC_OUT, p_value =>
                    {
                        _mainCard.SetSecuritiesAlphaForType(Security.SecurityType.SECURITY_GROUP, p_value);
                    }, null, TweenLoopType.NONE, UpdateTimeType.UPDATE);
                });

                return;
            }

            onGroupCreation?.Invoke(0);
        }

        /// <summary>
        /// Sets the handle texts from groups already on the card. Plain labels feed the horizontal
        /// text in HORIZONTAL or COMBINED mode and the vertical text in VERTICAL mode. For "a-b"
        /// labels, the largest first part goes to the vertical text and the largest second part to
        /// the horizontal text, so labels 1-1 to 3-2 give 3 and 2. Non-numeric text makes int.Parse
        /// throw FormatException.
        /// </summary>
        private void UpdateHorizontalAndVerticalGroupHandlerTextWithCurrentSecurities()
        {
            if (_groupHandlersActiveType == SandboxViewRules.EnabledGroupHandlers.NONE) return;
            
            var __list = _mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
            var __originalYAxisQuantile = 0;
            var __originalXAxisQuantile = 0;

            for (int i = 0; i < __list.Count; i++)
            {
                var __security = __list[i];

                if (__security.GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                {
                    var __asSecurityGroup = (SecurityGroup)__security;

                    if (!__asSecurityGroup.groupNumberText.text.Contains("-"))
                    {
                        var __currentSecurityYAxis = int.Parse(__asSecurityGroup.groupNumberText.text);

                        if (_groupHandlersActiveType == SandboxViewRules.EnabledGroupHandlers.HORIZONTAL || _groupHandlersActiveType == SandboxViewRules.EnabledGroupHandlers.COMBINED)
                        {
                            if (__originalYAxisQuantile < __currentSecurityYAxis)
                            {
                                __originalYAxisQuantile = __currentSecurityYAxis;
                            }
                        }
                        else if (_groupHandlersActiveType == SandboxViewRules.EnabledGroupHandlers.VERTICAL)
                        {
                            if (__originalXAxisQuantile < __currentSecurityYAxis)
                            {
                                __originalXAxisQuantile = __currentSecurityYAxis;
                            }
                        }
                    }
                    else
                    {
                        var __securityDataSplit = __asSecurityGroup.groupNumberText.text.Split('-');

                        var __currentSecurityYAxis = int.Parse(__securityDataSplit[0]);
                        var __currentSecurityXAxis = int.Parse(__securityDataSplit[1]);

                        if (__originalXAxisQuantile < __currentSecurityYAxis)
                        {
                            __originalXAxisQuantile = __currentSecurityYAxis;
                        }

                        if (__originalYAxisQuantile < __currentSecurityXAxis)
                        {
                            __originalYAxisQuantile = __currentSecurityXAxis;
                        }
                    }
                }
            }
            
            _horizontalGroupHandler.groupQuantileText.text = __originalYAxisQuantile.ToString();
            _verticalGroupHandler.groupQuantileText.text = __originalXAxisQuantile.ToString();
        }

        /// <summary>
        /// Builds preview data for one cluster. Each member's axis values at the step are divided
        /// by 100 and averaged, the market cap is averaged, and the member IDs are listed. An empty
        /// member list gives 0/0, which in float arithmetic is NaN.
        /// </summary>
        private SecurityGroupSerializedData GeneratePreviewSecurityGroup(List<SecuritySerializedData> p_listSecurityData, int p_step, Card.AxisValueType p_xAxisValueType, Card.AxisValueType p_yAxisValueType)
        {
            var __securityGroupSerializedData = new SecurityGroupSerializedData();

            __securityGroupSerializedData.businessObjectType = BusinessObject.BusinessObjectType.SECURITY;
            __securityGroupSerializedData.securityType = Security.SecurityType.SECURITY_GROUP;
            __securityGroupSerializedData.isSelected = true;

            var __xAxisPointGroupValue = 0.0f;
            var __yAxisPointGroupValue = 0.0f;

            var __marketCapValue = 0.0f;

            __securityGroupSerializedData.listSecurityIDs = new List<string>(p_listSecurityData.Count);

            for (int i = 0; i < p_listSecurityData.Count; i++)
            {
                __xAxisPointGroupValue += p_listSecurityData[i].GetAxisValueByStep(p_xAxisValueType, p_step) / 100.0f;
                __yAxisPointGroupValue += p_listSecurityData[i].GetAxisValueByStep(p_yAxisValueType, p_step) / 100.0f;
                __marketCapValue += p_listSecurityData[i].listMarketCap[p_step];
                __securityGroupSerializedData.listSecurityIDs.Add(p_listSecurityData[i].cusip);
            }

            __xAxisPointGroupValue /= p_listSecurityData.Count;
            __yAxisPointGroupValue /= p_listSecurityData.Count;
            __marketCapValue /= p_listSecurityData.Count;

            // The value lists get p_step + 1 entries: zeros for the earlier steps, all marked as
            // existing, with the data at p_step. Step 2, for example, gives three entries with the
            // data at index 2.
            __securityGroupSerializedData.listRisk = new List<float>(p_step + 1);
            __securityGroupSerializedData.listReturn = new List<float>(p_step + 1);
            __securityGroupSerializedData.listMarketCap = new List<float>(p_step + 1);
            __securityGroupSerializedData.listExistInStep = new List<bool>(p_step + 1);

            for (int i = 0; i < p_step; i++)
            {
                __securityGroupSerializedData.listRisk.Add(0.0f);
                __securityGroupSerializedData.listReturn.Add(0.0f);
                __securityGroupSerializedData.listMarketCap.Add(0.0f);
                __securityGroupSerializedData.listExistInStep.Add(true);
            }

            __securityGroupSerializedData.listRisk.Add(0.0f);
            __securityGroupSerializedData.listReturn.Add(0.0f);
            __securityGroupSerializedData.listMarketCap.Add(__marketCapValue);
            __securityGroupSerializedData.listExistInStep.Add(true);

            // Writes the x average and then the y average into the field matching each axis type.
            // An axis type not listed here writes nothing, and if both axes share a type the y
            // value wins.
            for (int i = 0; i < 2; i++)
            {
                var __axisValueType = i == 0 ? p_xAxisValueType : p_yAxisValueType;
                var __axisGroupValue = i == 0
                                       ? __xAxisPointGroupValue
                                       : __yAxisPointGroupValue;

                switch (__axisValueType)
                {
                    case Card.AxisValueType.RISK:
                    {
                        __securityGroupSerializedData.listRisk[p_step] = __axisGroupValue;
                        break;
                    }

                    case Card.AxisValueType.RETURN:
                    {
                        __securityGroupSerializedData.listReturn[p_step] = __axisGroupValue;
                        break;
                    }

                    case Card.AxisValueType.SLOPE:
                    {
                        __securityGroupSerializedData.slope = __axisGroupValue;
                        break;
                    }

                    case Card.AxisValueType.CORRELATION:
                    {
                        __securityGroupSerializedData.correlation = __axisGroupValue;
                        break;
                    }

                    case Card.AxisValueType.BOOK_TO_MARKET:
                    {
                        __securityGroupSerializedData.bookToMarket = __axisGroupValue;
                        break;
                    }

                    case Card.AxisValueType.EARNINGS_TO_PRICE:
                    {
                        __securityGroupSerializedData.earningsToPrice = __axisGroupValue;
                        break;
                    }

                    case Card.AxisValueType.ACCRUAL:
                    {

                        __securityGroupSerializedData.accrualRatio = __axisGroupValue;
                        break;
                    }
                }
            }

            return __securityGroupSerializedData;
        }

        /// <summary>
        /// Returns the values at the current rounded step in the same order as the input, so they
        /// line up index by index with GetCUSIPList for CreateListsPoints.
        /// </summary>
        private List<double> GetAxisValueList(Card.AxisValueType p_whichAxisValueType, List<Security> p_listSecurity)
        {
            var __list = new List<double>();
            var __step = _dataContainerType == DataContainerType.PAGE_DATA
                         ? _mainCard.GetCardRoundedCurrentStepInPage()
                         : _mainCard.GetCardRoundedCurrentStepInPeriod();

            for (var __counter = 0; __counter < p_listSecurity.Count; __counter++)
            {
                __list.Add(p_listSecurity[__counter].GetAxisValueByStep(p_whichAxisValueType, __step));
            }

            return __list;
        }

        /// <summary>
        /// The point IDs are the securities' unique IDs, which CreateListTransformsFromOrderedList
        /// later compares against the data cusip.
        /// </summary>
        private List<string> GetCUSIPList(List<Security> p_listSecurity)
        {
            var __list = new List<string>();

            for (var __counter = 0; __counter < p_listSecurity.Count; __counter++)
            {
                __list.Add(p_listSecurity[__counter].GetUniqueID());
            }

            return __list;
        }

        #endregion

        #region Debug

        /// <summary>
        /// Calls the base first and then drops the onGroupCreation listeners.
        /// </summary>
        public override void ClearEvents()
        {
            base.ClearEvents();
            onGroupCreation = null;
        }

        public override void DebugEventListeners()
        {
            var __listDelegates = new List<Delegate>();

            __listDelegates.Add(onGroupCreation);

            for (var i = 0; i < __listDelegates.Count; i++)
            {
                if (__listDelegates[i] != null)
                {
                    for (var j = 0; j < __listDelegates[i].GetInvocationList().Length; j++)
                    {
                    }
                }
            }
        }

        #endregion
    }
}
