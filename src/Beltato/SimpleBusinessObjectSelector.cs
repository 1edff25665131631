/*
 * Fans a list of business objects out into one or more rings around a point on a card, lets the
 * player hover a copy to see its name and tap one to pick it, then folds the copies back. Show
 * spawns a pooled copy of each source object, lays the copies out on rings that grow by eight
 * slots each, keeps the circle inside the card, and tweens the copies outward from their given
 * start points while a faint circle grows behind them. Tapping a copy or the gesture blocker calls
 * Hide, which reverses the tween, returns every copy to its pool and only then reports a pick or a
 * cancel with the caller's list. AInitialize has to run first, since it creates the tween services
 * that every animation uses.
 */
using Beltato.Optimization.Render;
using Beltato.Static;
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza.TweenService;

namespace Beltato
{
    /// <summary>
    /// Has no Unity message methods of its own, so callers drive it through AInitialize, AUpdate,
    /// Show and CloseAndDespawnBusinessObjectInstances. Only pooled copies are moved; the source
    /// objects in the caller's list are read but never repositioned.
    /// </summary>
    public class SimpleBusinessObjectSelector : MonoBehaviour
    {
        /// <summary>
        /// One entry per spawned copy, pairing it with its layout data. All positions are world
        /// positions, filled in two passes: the start point by CreateSimpleBusinessObjects and the
        /// target by CalculateFinalPositionsAndCircleSize.
        /// </summary>
        public class SimpleBusinessObjectSelectionInfo
        {
            public SimpleBusinessObject businessObjectInstance = null;
            /// <summary>
            /// Start point: x and y come from the caller's list, and z sits 0.01 below the
            /// selector's local z, which Show has already set to -9, so it is -9.01.
            /// </summary>
            public Vector3 originalPosition = Vector3.zero;
            public Vector3 inCirclePosition = Vector3.zero;
            /// <summary>
            /// Target minus start with z forced to 0, so the open and close tweens move copies only
            /// in x and y.
            /// </summary>
            public Vector3 distanceToCirclePosition = Vector3.zero;
            public string displayName = String.Empty;
            /// <summary>
            /// Unity instance ID of the source object, not of the copy. It is what
            /// onSelectBusinessObject reports, since the copy is back in its pool by then.
            /// </summary>
            public int originalInstanceID = -1;
        }

        /// <summary>
        /// OPEN is set in Show before the open tween starts, and CLOSED is set at the start of any
        /// close, so the state reflects the last request rather than whether an animation has
        /// finished.
        /// </summary>
        public enum SelectorStateType
        {
            OPEN,
            CLOSED
        }

        /// <summary>
        /// Raised at the start and at the end of ShowAnimation; the finish event comes after every
        /// copy's collider is turned on.
        /// </summary>
        public System.Action onBusinessObjectSelectorStartOpen = null;
        public System.Action onBusinessObjectSelectorFinishOpen = null;

        /// <summary>
        /// Hide raises the start event at once and the finish event last, after
        /// onSelectBusinessObject or onCancelSelection. CloseAndDespawnBusinessObjectInstances
        /// raises neither.
        /// </summary>
        public System.Action onBusinessObjectSelectorStartHide = null;
        public System.Action onBusinessObjectSelectorFinishHide = null;

        /// <summary>
        /// Invoked at the end of a close that came from tapping a copy, with the copy's type, the
        /// source's instance ID and the list passed to Show.
        /// </summary>
        public Action<SimpleBusinessObject.SimpleBusinessObjectType, int, List<SimpleBusinessObject>> onSelectBusinessObject = null;
        /// <summary>
        /// Invoked at the end of a close that came from tapping the gesture blocker, with the list
        /// passed to Show.
        /// </summary>
        public Action<List<SimpleBusinessObject>> onCancelSelection = null;

        /// <summary>
        /// Backdrop circle: while opening it scales from zero to _selectorCircleFinalScale and
        /// fades up to alpha 0.1, and while closing it does the reverse.
        /// </summary>
        public Renderer rendererSelectorCircle = null;
        public TextMesh businessObjectNameText = null;

        /// <summary>
        /// Its collider is on only while the selector is shown. A tap on it cancels, and a hover
        /// event carrying its transform fades out the shown name.
        /// </summary>
        public FingerGestureListener gestureBlocker = null;

        public SelectorStateType selectorState => _selectorState;

        /// <summary>
        /// Uniform x and y scale of the circle when fully open, equal to the outermost ring's
        /// circleRadius; z is 0.
        /// </summary>
        private Vector3 _selectorCircleFinalScale = Vector3.zero;
        private List<SimpleBusinessObjectSelectionInfo> _listBusinessObjects = null;
        /// <summary>
        /// The caller's list as passed to Show, held by reference and handed back untouched in both
        /// result callbacks.
        /// </summary>
        private List<SimpleBusinessObject> _listOriginalSimpleBO = null;

        /// <summary>
        /// Entry whose name is currently shown or fading in. It is null when no name is shown, and
        /// HideBusinessObjectNameText sets it to null.
        /// </summary>
        private SimpleBusinessObjectSelectionInfo _selectedBusinessObject = null;

        private SelectorStateType _selectorState = SelectorStateType.CLOSED;

        /// <summary>
        /// Two separate tween services: one moves the circle and the copies, the other fades the
        /// name text.
        /// </summary>
        private ITweenService _moveObjectsTweenService = null;
        private ITweenService _showNameTextTweenService = null;

        /// <summary>
        /// Puts the selector into its hidden rest state: circle and name fully transparent with
        /// their renderers off, blocker collider off, state CLOSED. Must run once before Show or
        /// CloseAndDespawnBusinessObjectInstances, since those start tweens on the services created
        /// here.
        /// </summary>
        public void AInitialize()
        {
            _moveObjectsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _showNameTextTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            rendererSelectorCircle.material.color = new Color(rendererSelectorCircle.material.color.r, rendererSelectorCircle.material.color.g, rendererSelectorCircle.material.color.b, 0f);
            rendererSelectorCircle.GetComponent<Renderer>().enabled = false;

            gestureBlocker.GetComponent<Collider>().enabled = false;

            businessObjectNameText.color = new Color(businessObjectNameText.color.r, businessObjectNameText.color.g, businessObjectNameText.color.b, 0f);
            businessObjectNameText.GetComponent<Renderer>().enabled = false;

            // Vector3.back is (0, 0, -1); Show later moves the selector to the requested point.
            transform.localPosition = Vector3.back;

            _selectorState = SelectorStateType.CLOSED;
        }

        /// <summary>
        /// Forwards the per-frame update to every live copy. It expects Show to have created the
        /// list. After a close the list is emptied rather than set to null, so the loop then does
        /// nothing.
        /// </summary>
        public void AUpdate()
        {
            for (int i = 0; i < _listBusinessObjects.Count; i++)
            {
                _listBusinessObjects[i].businessObjectInstance.AUpdate();
            }
        }

        /// <summary>
        /// Entry point for opening, and the order of steps matters. The selector is placed first
        /// because CreateSimpleBusinessObjects reads its z for the start points. The layout needs
        /// the copies to exist, and ShowAnimation needs the targets the layout computes. The list
        /// of positions is read by index, so it must hold at least as many entries as the list of
        /// objects.
        /// </summary>
        public void Show(Vector3 p_selectorPosition, Vector2 p_cardSize, List<SimpleBusinessObject> p_listSimpleBO, List<Vector3> p_listOriginalPosition, bool p_isSandboxView = false)
        {
            _listBusinessObjects = new List<SimpleBusinessObjectSelectionInfo>();
            _listOriginalSimpleBO = p_listSimpleBO;

            // z is forced to -9 whatever z is passed in. x and y may still be shifted by the
            // clamping in CalculateFinalPositionsAndCircleSize.
            transform.localPosition = new Vector3(p_selectorPosition.x, p_selectorPosition.y, -9f);

            // Turned on so the blocker can raise the tap that cancels. HideAnimation's end and
            // CloseAndDespawnBusinessObjectInstances turn it off again.
            gestureBlocker.GetComponent<Collider>().enabled = true;

            // Both colors are reset to white at alpha 0, so a tint left from earlier use does not
            // carry over; the tweens only ever change alpha.
            businessObjectNameText.color = new Color(1f, 1f, 1f, 0f);
            rendererSelectorCircle.material.color = new Color(1f, 1f, 1f, 0f);
            businessObjectNameText.GetComponent<Renderer>().enabled = false;

            CreateSimpleBusinessObjects(p_listSimpleBO, p_listOriginalPosition);
            CalculateFinalPositionsAndCircleSize(p_cardSize);

            EnableGestureBlockerInputs();

            // Set before the animation, so selectorState reads OPEN for the whole open tween.
            _selectorState = SelectorStateType.OPEN;

            ShowAnimation();
        }

        /// <summary>
        /// Spawns one pooled copy per source object, choosing the pool and the initialization data
        /// by the source's type. For each copy it records the start point, the hover name and the
        /// source's ID. Index i pairs each source with the same index in the list of positions.
        /// </summary>
        private void CreateSimpleBusinessObjects(List<SimpleBusinessObject> p_listSimpleBO, List<Vector3> p_listOriginalPosition)
        {
            for (int i = 0; i < p_listSimpleBO.Count; i++)
            {
                string displayText = "";
                SimpleBusinessObject simpleBusinessObject = null;

                // Each case casts the source to the class that matches its type and spawns from
                // that type's pool.
                switch (p_listSimpleBO[i].GetBusinessObjectType())
                {
                    case SimpleBusinessObject.SimpleBusinessObjectType.EQUITY:
                    case SimpleBusinessObject.SimpleBusinessObjectType.ETF:

                        SimplePredefinedSecurity simplePredefinedSecurity = p_listSimpleBO[i] as SimplePredefinedSecurity;
                        // EQUITY and ETF both come from the equity pool and take all their state
                        // through CopySimpleBusinessObject instead of an AInitialize array.
                        simpleBusinessObject = PoolManager.Instance.Spawn<SimpleBusinessObject>(PoolManager.PoolType.SIMPLE_EQUITY);
                        simpleBusinessObject.SetGameObjectName("SimpleEquity_" + simplePredefinedSecurity.symbolText.text + "_" + simplePredefinedSecurity.GetCusip());
                        simpleBusinessObject.CopySimpleBusinessObject(p_listSimpleBO[i]);
                        // The hover name is the text of the source's symbolText.
                        displayText = simplePredefinedSecurity.symbolText.text;

                        break;
                    case SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP:

                        simpleBusinessObject = PoolManager.Instance.Spawn<SimpleBusinessObject>(PoolManager.PoolType.SIMPLE_SECURITY_GROUP);
                        // The group copy is built from three values in this order: the group
                        // number text, a 0, and the list from GetListEquityCusips.
                        simpleBusinessObject.AInitialize(new object[]{ (p_listSimpleBO[i] as SimpleSecurityGroup).GetGroupNumberText(),
                                                                       0,
                                                                       (p_listSimpleBO[i] as SimpleSecurityGroup).GetListEquityCusips() });
                        simpleBusinessObject.SetGameObjectName("SecurityGroup_" + (p_listSimpleBO[i] as SimpleSecurityGroup).GetGroupNumberText());
                        // For example, a group number text of 3 gives the hover name Group 3.
                        displayText = "Group " + (p_listSimpleBO[i] as SimpleSecurityGroup).GetGroupNumberText();

                        break;
                    case SimpleBusinessObject.SimpleBusinessObjectType.STRATEGY_PORTFOLIO:

                        SimplePortfolio simpleStrategyPortfolio = p_listSimpleBO[i] as SimplePortfolio;
                        // The untyped Spawn is followed by GetComponent to reach the
                        // SimpleBusinessObject, unlike the typed Spawn calls in the other cases.
                        simpleBusinessObject = PoolManager.Instance.Spawn(PoolManager.PoolType.SIMPLE_STRATEGY_PORTFOLIO).GetComponent<SimpleBusinessObject>();
                        simpleBusinessObject.AInitialize(new object[]{ simpleStrategyPortfolio.portfolioType,
                                                                       simpleStrategyPortfolio.GetInvestmentStrategy(),
                                                                       simpleStrategyPortfolio.GetOrder() });
                        simpleBusinessObject.SetGameObjectName("Portfolio_" + simpleStrategyPortfolio.portfolioType);
                        // The hover name has two lines. For example, MOMENTUM gives Momentum, a
                        // line break, then Strategy Portfolio; an unmapped strategy leaves the
                        // first line empty.
                        displayText = GetStrategyNameFromEnum(simpleStrategyPortfolio.GetInvestmentStrategy()) + "\nStrategy Portfolio";

                        break;
                    case SimpleBusinessObject.SimpleBusinessObjectType.SUB_PORTFOLIO:

                        SimplePortfolio simpleSubPortfolio = p_listSimpleBO[i] as SimplePortfolio;
                        simpleBusinessObject = PoolManager.Instance.Spawn(PoolManager.PoolType.SIMPLE_SUBPORTFOLIO).GetComponent<SimpleBusinessObject>();
                        // The fourth value passed is always false for copies made here.
                        simpleBusinessObject.AInitialize(new object[]{ simpleSubPortfolio.portfolioType,
                                                                       simpleSubPortfolio.GetPortfolioNumber(),
                                                                       simpleSubPortfolio.GetOrder(),
                                                                       false
                                                                     });
                        simpleBusinessObject.SetGameObjectName("Portfolio_" + (p_listSimpleBO[i] as SimplePortfolio).portfolioType);
                        // For example, VALUE_INVESTING with portfolio number 2 gives Value
                        // Investing, a line break, then Sub Portfolio 2.
                        displayText = GetStrategyNameFromEnum(simpleSubPortfolio.GetInvestmentStrategy()) + "\nSub Portfolio " + simpleSubPortfolio.GetPortfolioNumber();

                        break;
                    case SimpleBusinessObject.SimpleBusinessObjectType.STATS:
                        StatsPageBusinessObject statsPageBusinessObject = p_listSimpleBO[i] as StatsPageBusinessObject;
                        simpleBusinessObject = PoolManager.Instance.Spawn<StatsPageBusinessObject>(PoolManager.PoolType.STATS_PAGE_BUSINESS_OBJECT);
                        simpleBusinessObject.AInitialize(new object[] { statsPageBusinessObject.GetBusinessObjectUserPerformanceVO() });

                        string gameObjectName = "";
                        // Enum.Parse throws if playMode matches no ModeType member.
                        ModeType modeType = (ModeType)Enum.Parse(typeof(ModeType), statsPageBusinessObject.GetBusinessObjectUserPerformanceVO().playMode);
                        string extraInfoText = string.Empty;
                        // The date is formatted as year, month and day joined by dashes, and the
                        // dashes are then replaced by slashes, giving the yyyy/MM/dd form.
                        string formattedDate = statsPageBusinessObject.GetBusinessObjectUserPerformanceVO().datePlayed.ToString("yyyy-MM-dd").Replace("-", "/");

                        // Only LEARN and SIMULATE produce text; any other mode leaves
                        // extraInfoText empty.
                        switch (modeType)
                        {
                            case ModeType.LEARN:
                                // For example, level 5 gives Lab 5, and the full text becomes Lab
                                // 5 - followed by the date.
                                string levelText = string.Format("{0} {1}", "Lab", statsPageBusinessObject.GetBusinessObjectUserPerformanceVO().level.ToString());
                                extraInfoText = string.Format("{0} - {1}", levelText, formattedDate);
                                break;

                            case ModeType.SIMULATE:
                                // The text starts with a space and a dash, with no lab label
                                // before it.
                                extraInfoText = string.Format(" - {0}", formattedDate);
                                break;

                            default:
                                break;
                        }

                        // Scenarios 1 to 4 all take extraInfoText unchanged. Any other scenario
                        // value leaves the name empty, so both the copy's GameObject name and its
                        // hover name are empty.
                        switch (statsPageBusinessObject.GetBusinessObjectUserPerformanceVO().scenario)
                        {
                            case 1:
                                gameObjectName = extraInfoText;
                                break;

                            case 2:
                                gameObjectName = extraInfoText;
                                break;

                            case 3:
                                gameObjectName = extraInfoText;
                                break;

                            case 4:
                                gameObjectName = extraInfoText;
                                break;
                        }

                        simpleBusinessObject.SetGameObjectName(gameObjectName);
                        displayText = gameObjectName;

                        break;
                    case SimpleBusinessObject.SimpleBusinessObjectType.LEADERBOARDS:
                        LeaderboardsPageBusinessObject leaderboardsPageBusinessObject = p_listSimpleBO[i] as LeaderboardsPageBusinessObject;
                        // Compares the performance record's email with the signed-in user's email
                        // using string equality, which is case sensitive. In the code shown, only
                        // the shape color depends on the result.
                        bool isCurrentUser = leaderboardsPageBusinessObject.GetBusinessObjectUserPerformanceVO().userEmail == BeltatoBackend.instance.UserManager.User.email;
                        simpleBusinessObject = PoolManager.Instance.Spawn<LeaderboardsPageBusinessObject>(PoolManager.PoolType.LEADERBOARDS_PAGE_BO);
                        simpleBusinessObject.AInitialize(new object[] { leaderboardsPageBusinessObject.UserEmail,
                                                                        leaderboardsPageBusinessObject.UserName,
                                                                        leaderboardsPageBusinessObject.GetBusinessObjectUserPerformanceVO(),
                                                                        leaderboardsPageBusinessObject.GetPercentileXAxisValue(),
                                                                        leaderboardsPageBusinessObject.GetPercentileYAxisValue()});
                        simpleBusinessObject.SetShapeColor(LeaderboardsColors.GetLeaderboardPageBusinessObjectColor(isCurrentUser));
                        (simpleBusinessObject as LeaderboardsPageBusinessObject).SetPercentileMode(leaderboardsPageBusinessObject.IsPercentileModeOn, true);
                        if (!leaderboardsPageBusinessObject.IsPercentileModeOn) {
                            (simpleBusinessObject as LeaderboardsPageBusinessObject).SetActiveUserNamePanel(false); // Hide always in the Year Selection Mode, even for the Current User
                        }
                        displayText = leaderboardsPageBusinessObject.UserName;

                        break;

                    case SimpleBusinessObject.SimpleBusinessObjectType.PAST_PERFORMANCE:

                        PastPerformanceBO pastPerformanceBO = p_listSimpleBO[i] as PastPerformanceBO;

                        simpleBusinessObject = PoolManager.Instance.Spawn<PastPerformanceBO>(PoolManager.PoolType.PAST_PERFORMANCE_BO);
                        // Unlike the other cases, no GameObject name is set for this copy.
                        simpleBusinessObject.AInitialize(new object[] { pastPerformanceBO.GetBusinessObjectUserPerformanceVO() });
                        // Here the date keeps its dashes, giving yyyy-MM-dd, unlike the slashes
                        // used for STATS.
                        displayText = pastPerformanceBO.GetBusinessObjectUserPerformanceVO().datePlayed.ToString("yyyy-MM-dd");
                        break;
                }

                // Every copy starts fully opaque with its collider off; ShowAnimation turns
                // colliders on only when the open tween ends.
                simpleBusinessObject.SetAlpha(1f);
                simpleBusinessObject.SetColliderEnabled(false);
                // Assigning the parent this way keeps the copy's world position.
                simpleBusinessObject.transform.parent = transform;

                SimpleBusinessObjectSelectionInfo businessObjectSelectionInfo = new SimpleBusinessObjectSelectionInfo();

                businessObjectSelectionInfo.businessObjectInstance = (simpleBusinessObject);
                businessObjectSelectionInfo.originalPosition = new Vector3(p_listOriginalPosition[i].x, p_listOriginalPosition[i].y, transform.localPosition.z - 0.01f);
                businessObjectSelectionInfo.displayName = displayText;
                businessObjectSelectionInfo.originalInstanceID = p_listSimpleBO[i].GetInstanceID();

                ListenBusinessObjectSelectionInputs(businessObjectSelectionInfo);

                _listBusinessObjects.Add(businessObjectSelectionInfo);
            }
        }

        /// <summary>
        /// Wires hover and press on one copy. The lambdas capture this entry, so each handler knows
        /// which copy it belongs to without a lookup.
        /// </summary>
        private void ListenBusinessObjectSelectionInputs(SimpleBusinessObjectSelectionInfo p_businessObjectSelectionInfo)
        {
            // Setting onMouseOver to null drops any handler the pooled copy already carries before
            // the new one is added.
            p_businessObjectSelectionInfo.businessObjectInstance.onMouseOver = null;
            p_businessObjectSelectionInfo.businessObjectInstance.onMouseOver += (objectTransform) =>
            {
                // The event passes a transform. This copy's own transform selects it, while the
                // blocker's transform is treated as the pointer leaving the copies.
                if (objectTransform == p_businessObjectSelectionInfo.businessObjectInstance.transform)
                {
                    // Skipping the entry that is already shown keeps its name from fading in again
                    // from zero, since ShowBusinessObjectNameText resets alpha to 0 each time. For
                    // example, moving from copy A to copy B swaps the text and restarts the fade
                    // once.
                    if (p_businessObjectSelectionInfo != _selectedBusinessObject)
                    {
                        _selectedBusinessObject = p_businessObjectSelectionInfo;
                        businessObjectNameText.text = _selectedBusinessObject.displayName;
                        ShowBusinessObjectNameText();
                    }
                }
                else if (objectTransform == gestureBlocker.transform)
                {
                    // The name fades out only while one is selected. HideBusinessObjectNameText
                    // clears the selection, so repeated blocker events start no further fades.
                    if (_selectedBusinessObject != null)
                    {
                        HideBusinessObjectNameText();
                    }
                }
            };

            // onButtonPress is added to without a reset, since DespawnBusinessObjectInstances calls
            // Clear on each copy before it goes back to its pool. Each pick or tap hides the
            // selector and reports the item captured here.
            p_businessObjectSelectionInfo.businessObjectInstance.onButtonPress += (p_object, p_fingerUpEvent) =>
            {
                // Passing the entry makes the close end in onSelectBusinessObject rather than
                // onCancelSelection.
                Hide(p_businessObjectSelectionInfo);
            };
        }

        private void HandleMouseOverBusinessObject(Transform p_objectTransform)
        {

        }

        /// <summary>
        /// Places copies on concentric rings of up to 8, 16, 24 and so on, each ring's radius 3.5
        /// larger than the last. It sets the circle's final scale from the outermost ring, shifts
        /// the whole selector so the circle stays inside the card, and finally stores each copy's
        /// travel vector. With an empty list no ring is built and the scale stays 3.5.
        /// </summary>
        private void CalculateFinalPositionsAndCircleSize(Vector2 p_cardSize)
        {
            int maxPerCircle = 8;
            int circleObjectsCount = _listBusinessObjects.Count;
            // The first ring takes up to maxPerCircle copies; with 5 copies it holds all 5, spaced
            // 72 degrees apart.
            int circlePositionCount = circleObjectsCount > maxPerCircle ? maxPerCircle : circleObjectsCount;
            int offsetIndex = 0;
            float baseRadius = 3.5f;
            float circleRadius = baseRadius;

            for (int i = 0; i < _listBusinessObjects.Count; i++)
            {
                // Crossing the end of the current ring starts the next one. With 11 copies,
                // indices 0 to 7 fill the first ring at 45 degree steps. At index 8, offsetIndex
                // becomes 8 and the count would be 16, but 16 + 8 exceeds 11. The count therefore
                // drops to 11 - 8 = 3, and those 3 copies sit 120 degrees apart with radius 7.
                if (i >= (circlePositionCount + offsetIndex))
                {
                    offsetIndex += circlePositionCount;
                    // Each ring allows eight more slots than the one before: 8, 16, 24.
                    circlePositionCount += maxPerCircle;
                    if ((circlePositionCount + offsetIndex) > _listBusinessObjects.Count)
                    {
                        circlePositionCount = _listBusinessObjects.Count - offsetIndex;
                    }
                    circleRadius += baseRadius;
                }

                // The angle is measured from the ring's first slot, so the first copy of each ring
                // sits at 0 degrees.
                float angle = (360f / circlePositionCount) * (i - offsetIndex);
                // The value named cosAngle holds the sine and sinAngle holds the cosine. So x
                // follows the cosine and y the sine: angle 0 points along local +x, and increasing
                // angles turn toward +y.
                float cosAngle = Mathf.Sin(angle * Mathf.Deg2Rad);
                float sinAngle = Mathf.Cos(angle * Mathf.Deg2Rad);
                // Distance from the center is half of circleRadius minus 0.2625 (half of 3.5,
                // times 0.15). That gives 1.4875 on the first ring and 3.2375 on the second.
                float x = sinAngle * (circleRadius * 0.5f) - (sinAngle * (baseRadius * 0.5f * 0.15f));
                float y = cosAngle * (circleRadius * 0.5f) - (cosAngle * (baseRadius * 0.5f * 0.15f));

                // The local point is turned into world space through the selector's transform, so
                // targets are world positions, like originalPosition.
                _listBusinessObjects[i].inCirclePosition = transform.TransformPoint(new Vector3(x, y, transform.localPosition.z - 0.01f));
            }

            // The circle scale equals the last circleRadius: 3.5 with up to 8 copies, and 7 with 9
            // to 24.
            _selectorCircleFinalScale = new Vector3(circleRadius, circleRadius, 0f);

            // Fix circle shape width to fit the card size
            float leftCorrection = 0;
            // Both corrections are offsets to the selector's local x and y; they stay 0 when the
            // circle already fits.
            float topCorrection = 0;

            // The card is treated as centered on the parent's origin, with edges at plus and minus
            // half its width and height.
            float halfSelectorCardWidth = p_cardSize.x / 2;
            float finalCardLeftEdge = -halfSelectorCardWidth;

            // The circle's left edge is the selector's x minus half the circle scale. With a card
            // width of 10, selector x -3 and scale 7, the left edge -6.5 lies past -5, so
            // leftCorrection is 1.5.
            float circlePositionX = transform.localPosition.x - (_selectorCircleFinalScale.x / 2);
            // Only one side is corrected per axis. If the left edge is out, the right edge is not
            // checked, so a circle wider than the card is aligned to the left edge.
            if (circlePositionX < finalCardLeftEdge)
            {
                leftCorrection = finalCardLeftEdge - circlePositionX;
            }
            else
            {
                float halfSelectorCardRight = p_cardSize.x / 2;
                float circlePositionRight = transform.localPosition.x + (_selectorCircleFinalScale.x / 2);

                // With a card width of 10, selector x 3 and scale 7, the right edge 6.5 exceeds 5,
                // so leftCorrection is -1.5 and the selector moves to x 1.5.
                if (circlePositionRight > halfSelectorCardRight)
                {
                    leftCorrection = halfSelectorCardRight - circlePositionRight;
                }
            }

            // Tldr: If the circle top position near from the top of the Selector Card so the selector will down (topCorrection is negative)
            //       If the circle bottom position near from the bottom of the Selector Card so the selector will up (topCorrection is positive)

            float halfSelectorCardTop = p_cardSize.y / 2;
            float circlePositionTop = transform.localPosition.y + (_selectorCircleFinalScale.y / 2);
            // The same one-sided rule applies on y: an overflow at the top is corrected and the
            // bottom is then not checked.
            if (circlePositionTop > halfSelectorCardTop)
            {
                topCorrection = halfSelectorCardTop - circlePositionTop;
            }
            else
            {
                float halfSelectorCardBottom = -(p_cardSize.y / 2);
                float circlePositionBottom = transform.localPosition.y - (_selectorCircleFinalScale.y / 2);

                if (circlePositionBottom < halfSelectorCardBottom)
                {
                    topCorrection = halfSelectorCardBottom - circlePositionBottom;
                }
            }

            // The selector and every target move by the same offsets, so the ring keeps its shape.
            // The targets were computed before the move, in world space, and get the offsets added
            // directly.
            if (leftCorrection != 0 || topCorrection != 0)
            {
                transform.localPosition = new Vector3(transform.localPosition.x + leftCorrection, transform.localPosition.y + topCorrection, transform.localPosition.z);

                for (int i = 0; i < _listBusinessObjects.Count; i++)
                {
                    _listBusinessObjects[i].inCirclePosition = new Vector3(_listBusinessObjects[i].inCirclePosition.x + leftCorrection, _listBusinessObjects[i].inCirclePosition.y + topCorrection, _listBusinessObjects[i].inCirclePosition.z);
                }
            }

            // Runs after any correction, so each travel vector points to the corrected target.
            for (int i = 0; i < _listBusinessObjects.Count; i++)
            {
                _listBusinessObjects[i].distanceToCirclePosition = _listBusinessObjects[i].inCirclePosition - _listBusinessObjects[i].originalPosition;
                // Dropping z keeps each copy at its start z throughout the tweens instead of
                // letting it slide to the ring's z.
                _listBusinessObjects[i].distanceToCirclePosition = new Vector3(_listBusinessObjects[i].distanceToCirclePosition.x, _listBusinessObjects[i].distanceToCirclePosition.y, 0f);
            }
        }

        /// <summary>
        /// Raises the start-open event, then tweens one value from 0 to 1 over 0.3 seconds. The
        /// circle scales from zero to its final size and fades up to alpha 0.1. Each copy moves
        /// from its start point by that fraction of its travel vector while shrinking from 1 to
        /// 0.65.
        /// </summary>
        private void ShowAnimation()
        {
            onBusinessObjectSelectorStartOpen?.Invoke();

            float finalCircleAlpha = 0.1f;
            float businessObjectScaleReduction = 0.35f;

            rendererSelectorCircle.transform.localScale = new Vector3(0f, 0f, 1f);
            rendererSelectorCircle.material.color = new Color(rendererSelectorCircle.material.color.r, rendererSelectorCircle.material.color.g, rendererSelectorCircle.material.color.b, 0f);
            rendererSelectorCircle.GetComponent<Renderer>().enabled = true;

            // The circle's alpha was just set to 0, so the starting value is 0 and the time works
            // out to the full 0.3 seconds. The same formula in HideAnimation gives shorter times
            // for a partly open circle.
            float startingCircleAlphaValue = rendererSelectorCircle.material.color.a / finalCircleAlpha;
            float tweenTime = 0.3f * ((1f - startingCircleAlphaValue) / (1f - 0f)); // Base tween time / (Final tween value - Start tween value) / (Full normalized tween value - 0)

            _moveObjectsTweenService.StartNewTween(startingCircleAlphaValue, 1f, tweenTime, EaseType.CUBIC_OUT,
              (p_value) =>
              {
                  rendererSelectorCircle.transform.localScale = _selectorCircleFinalScale * p_value;
                  rendererSelectorCircle.material.color = new Color(rendererSelectorCircle.material.color.r, rendererSelectorCircle.material.color.g, rendererSelectorCircle.material.color.b, finalCircleAlpha * p_value);

                  for (int i = 0; i < _listBusinessObjects.Count; i++)
                  {
                      Transform businessObjectRenderer = _listBusinessObjects[i].businessObjectInstance.transform;

                      businessObjectRenderer.position = _listBusinessObjects[i].originalPosition + ((_listBusinessObjects[i].distanceToCirclePosition) * p_value);
                      // The scale is 1 - 0.35 times the value: 1 at the start and 0.65 when fully
                      // open, while the z scale stays 1.
                      businessObjectRenderer.localScale = new Vector3(1f - (businessObjectScaleReduction * p_value), 1f - (businessObjectScaleReduction * p_value), 1f);
                  }
              },
              () =>
              {
                  // Colliders turn on only after the fan has settled, so a tap cannot land on a
                  // copy that is still moving. The finish-open event is raised once, after the
                  // loop.
                  for (int i = 0; i < _listBusinessObjects.Count; i++)
                  {
                      _listBusinessObjects[i].businessObjectInstance.SetColliderEnabled(true);
                  }
                  onBusinessObjectSelectorFinishOpen?.Invoke();
              });
        }

        /// <summary>
        /// Closes with animation. A null entry, as from a tap on the blocker, ends in
        /// onCancelSelection, and an entry from a tapped copy ends in onSelectBusinessObject. The
        /// order is: start-hide event, inputs off, state CLOSED, then the animation, whose end
        /// despawns the copies, reports the result and raises finish-hide.
        /// </summary>
        private void Hide(SimpleBusinessObjectSelectionInfo p_businessObjectSelectionInfo = null)
        {
            onBusinessObjectSelectorStartHide?.Invoke();

            // Colliders go off before the tween, so copies stop taking input while they move back.
            for (int i = 0; i < _listBusinessObjects.Count; i++)
            {
                _listBusinessObjects[i].businessObjectInstance.SetColliderEnabled(false);
            }

            DisableGestureBlockerInputs();
            // Not animated here, so the name vanishes at once and _selectedBusinessObject is
            // cleared.
            HideBusinessObjectNameText(false);
            _selectorState = SelectorStateType.CLOSED;

            HideAnimation(p_businessObjectSelectionInfo, () =>
            {
                onBusinessObjectSelectorFinishHide?.Invoke();
            });
        }

        /// <summary>
        /// This closes at once without waiting for the tween. The copies are despawned and the list
        /// emptied right after the scale tween starts, so that tween finds no copies to scale. It
        /// is safe to call before Show, since the list is null then.
        /// </summary>
        public void CloseAndDespawnBusinessObjectInstances()
        {
            if (_listBusinessObjects != null)
            {
                float finalCircleAlpha = 0.1f;
                float businessObjectScaleReduction = 0.35f;

                // The start value is the circle's current alpha divided by 0.1, so a fully open
                // circle gives 1 and a 0.3 second tween.
                float startingCircleAlphaValue = rendererSelectorCircle.material.color.a / finalCircleAlpha;
                float tweenTime = 0.3f * ((0 - startingCircleAlphaValue) / (-1 - 0)); // Base tween time / (Final tween value - Start tween value) / (Full normalized tween value - 0)

                // Only copy scales are tweened here. The circle is not animated; its renderer is
                // simply switched off below.
                _moveObjectsTweenService.StartNewTween(startingCircleAlphaValue, 0f, tweenTime, EaseType.QUAD_IN,
                  (p_value) =>
                  {
                      for (int i = 0; i < _listBusinessObjects.Count; i++)
                      {
                          _listBusinessObjects[i].businessObjectInstance.transform.localScale = new Vector3(1f - (businessObjectScaleReduction * p_value), 1f - (businessObjectScaleReduction * p_value), 1f);
                      }
                  });

                for (int i = 0; i < _listBusinessObjects.Count; i++)
                {
                    _listBusinessObjects[i].businessObjectInstance.SetColliderEnabled(false);
                }
            }

            // Unlike Hide, this path raises no hide event and calls neither onSelectBusinessObject
            // nor onCancelSelection.
            DisableGestureBlockerInputs();
            HideBusinessObjectNameText(false);
            _selectorState = SelectorStateType.CLOSED;

            gestureBlocker.GetComponent<Collider>().enabled = false;
            rendererSelectorCircle.GetComponent<Renderer>().enabled = false;

            // The copies go back to their pools, and the list is emptied but kept non-null.
            DespawnBusinessObjectInstances();
        }

        /// <summary>
        /// Reverses ShowAnimation from wherever the circle currently stands, then tears down and
        /// reports the result. The tween value runs from the current open fraction down to 0, so
        /// the circle, copy positions and copy scales all retrace the open path.
        /// </summary>
        private void HideAnimation(SimpleBusinessObjectSelectionInfo p_businessObjectSelectionInfo = null, Action p_callbackFinish = null)
        {
            float finalCircleAlpha = 0.1f;
            float businessObjectScaleReduction = 0.35f;

            // When fully open, alpha 0.1 gives 1 and a time of 0.3 seconds. If interrupted
            // halfway, alpha 0.05 gives 0.5 and 0.15 seconds, so the closing speed matches the
            // opening speed.
            float startingCircleAlphaValue = rendererSelectorCircle.material.color.a / finalCircleAlpha;
            float tweenTime = 0.3f * ((0 - startingCircleAlphaValue) / (-1 - 0)); // Base tween time / (Final tween value - Start tween value) / (Full normalized tween value - 0)

            _moveObjectsTweenService.StartNewTween(startingCircleAlphaValue, 0f, tweenTime, EaseType.QUAD_IN,
              (p_value) =>
              {
                  rendererSelectorCircle.transform.localScale = _selectorCircleFinalScale * p_value;
                  rendererSelectorCircle.material.color = new Color(rendererSelectorCircle.material.color.r,
                                                                    rendererSelectorCircle.material.color.g,
                                                                    rendererSelectorCircle.material.color.b,
                                                                    finalCircleAlpha * p_value);

                  for (int i = 0; i < _listBusinessObjects.Count; i++)
                  {
                      SimpleBusinessObject businessObjectRenderer = _listBusinessObjects[i].businessObjectInstance;
                      // This equals originalPosition plus the travel vector times the value. Only
                      // x and y matter, since z is overwritten on the next line.
                      Vector3 newPosition = _listBusinessObjects[i].originalPosition * (1f - p_value) + (_listBusinessObjects[i].originalPosition + _listBusinessObjects[i].distanceToCirclePosition) * p_value;
                      // z is kept at the copy's current z.
                      newPosition.z = businessObjectRenderer.transform.position.z;

                      businessObjectRenderer.transform.position = newPosition;
                      businessObjectRenderer.transform.localScale = new Vector3(1f - (businessObjectScaleReduction * p_value), 1f - (businessObjectScaleReduction * p_value), 1f);
                  }
              }, () =>
              {
                  for (int i = 0; i < _listBusinessObjects.Count; i++)
                  {
                      Vector3 businessObjectPosition = _listBusinessObjects[i].businessObjectInstance.transform.position;
                      businessObjectPosition.z = -0.06f; // Z position fixed to fix cases when the SimpleBO is closed too fast and the initial Z value made them do overdraw to the other BOs
                      _listBusinessObjects[i].businessObjectInstance.transform.position = businessObjectPosition; // The BO will be despawn in a while
                  }

                  // Hide circle
                  gestureBlocker.GetComponent<Collider>().enabled = false;
                  rendererSelectorCircle.GetComponent<Renderer>().enabled = false;

                  // Copies are despawned before the result callbacks run, so listeners get the
                  // caller's list and never these copies.
                  DespawnBusinessObjectInstances();

                  // Which callback fires depends only on whether Hide was given an entry.
                  if (p_businessObjectSelectionInfo != null)
                  {
                      onSelectBusinessObject?.Invoke(p_businessObjectSelectionInfo.businessObjectInstance.GetBusinessObjectType(), p_businessObjectSelectionInfo.originalInstanceID, _listOriginalSimpleBO);
                  }
                  else
                  {
                      onCancelSelection?.Invoke(_listOriginalSimpleBO);
                  }

                  // The finish callback runs last, after the selection or cancel callback.
                  p_callbackFinish?.Invoke();
              });
        }

        /// <summary>
        /// Builds a new list of the copies in entry order, leaving the entry list itself unchanged.
        /// </summary>
        private List<SimpleBusinessObject> GetListOfBusinessObjectInstancesFromInfo(List<SimpleBusinessObjectSelectionInfo> p_listBusinessObjectInfo)
        {
            List<SimpleBusinessObject> listBusinessObjectInstance = new List<SimpleBusinessObject>();

            for (int i = 0; i < p_listBusinessObjectInfo.Count; i++)
            {
                listBusinessObjectInstance.Add(p_listBusinessObjectInfo[i].businessObjectInstance);
            }

            return listBusinessObjectInstance;
        }

        /// <summary>
        /// Fades the name in from alpha 0 to 1 over 0.15 seconds on its own tween service; the
        /// caller sets the text first.
        /// </summary>
        private void ShowBusinessObjectNameText()
        {
            businessObjectNameText.color = new Color(businessObjectNameText.color.r, businessObjectNameText.color.g, businessObjectNameText.color.b, 0f);
            businessObjectNameText.GetComponent<Renderer>().enabled = true;

            _showNameTextTweenService.StartNewTween(0f, 1f, 0.15f, EaseType.LINEAR,
             (p_value) =>
             {
                 businessObjectNameText.color = new Color(businessObjectNameText.color.r, businessObjectNameText.color.g, businessObjectNameText.color.b, p_value);
             });
        }

        /// <summary>
        /// Clears the selection first on both paths, so hovering the same copy again shows its name
        /// anew. With p_animated false the name disappears at once. Otherwise it fades from its
        /// current alpha to 0 over 0.15 seconds, and the renderer switches off when the fade ends.
        /// </summary>
        private void HideBusinessObjectNameText(bool p_animated = true)
        {
            _selectedBusinessObject = null;

            if (!p_animated)
            {
                businessObjectNameText.color = new Color(businessObjectNameText.color.r, businessObjectNameText.color.g, businessObjectNameText.color.b, 0f);
                businessObjectNameText.GetComponent<Renderer>().enabled = false;

                return;
            }

            // Starting from the current alpha means a name still fading in fades out from the
            // point it reached, over the full 0.15 seconds.
            _showNameTextTweenService.StartNewTween(businessObjectNameText.color.a, 0f, 0.15f, EaseType.LINEAR,
             (p_value) =>
             {
                 businessObjectNameText.color = new Color(businessObjectNameText.color.r, businessObjectNameText.color.g, businessObjectNameText.color.b, p_value);
             },
             () =>
             {
                 businessObjectNameText.GetComponent<Renderer>().enabled = false;
             });
        }

        // -- Inputs

        private void EnableGestureBlockerInputs()
        {
            // Removing the handler before adding it keeps it subscribed only once, even if Show
            // runs again while the selector is open. Removing a handler that is not subscribed
            // does nothing.
            gestureBlocker.onTap -= HandleOnGestureBlockerFingerUp;
            gestureBlocker.onTap += HandleOnGestureBlockerFingerUp;
        }

        private void DisableGestureBlockerInputs()
        {
            // Called on both close paths, so taps on the blocker stop cancelling as soon as a
            // close begins.
            gestureBlocker.onTap -= HandleOnGestureBlockerFingerUp;
        }

        private void HandleOnGestureBlockerFingerUp(TapGesture p_tap)
        {
            // A blocker tap is a cancel: Hide with no entry ends in onCancelSelection.
            Hide();
        }

        /// <summary>
        /// Clears each copy and returns it to the pool its type was spawned from, then empties the
        /// list. The list object stays, so AUpdate and any tween still running see zero copies.
        /// </summary>
        private void DespawnBusinessObjectInstances()
        {
            if (_listBusinessObjects != null)
            {
                for (int i = 0; i < _listBusinessObjects.Count; i++)
                {
                    _listBusinessObjects[i].businessObjectInstance.Clear();

                    // The type switch here has to match the pool each case spawns from in
                    // CreateSimpleBusinessObjects, or instances end up in the wrong pool. ETF
                    // copies come from the equity pool, so ETF shares the EQUITY case.
                    switch (_listBusinessObjects[i].businessObjectInstance.GetBusinessObjectType())
                    {
                        case SimpleBusinessObject.SimpleBusinessObjectType.EQUITY:
                        case SimpleBusinessObject.SimpleBusinessObjectType.ETF:
                            PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_EQUITY, _listBusinessObjects[i].businessObjectInstance.gameObject);
                            break;
                        case SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP:
                            PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_SECURITY_GROUP, _listBusinessObjects[i].businessObjectInstance.gameObject);
                            break;
                        case SimpleBusinessObject.SimpleBusinessObjectType.STRATEGY_PORTFOLIO:
                            PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_STRATEGY_PORTFOLIO, _listBusinessObjects[i].businessObjectInstance.gameObject);
                            break;
                        case SimpleBusinessObject.SimpleBusinessObjectType.SUB_PORTFOLIO:
                            PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_SUBPORTFOLIO, _listBusinessObjects[i].businessObjectInstance.gameObject);
                            break;
                        case SimpleBusinessObject.SimpleBusinessObjectType.STATS:
                            PoolManager.Instance.Despawn(PoolManager.PoolType.STATS_PAGE_BUSINESS_OBJECT, _listBusinessObjects[i].businessObjectInstance.gameObject);
                            break;
                        case SimpleBusinessObject.SimpleBusinessObjectType.LEADERBOARDS:
                            // Leaderboard copies go back to the general pool, since they are
                            // always spawned from the general pool above.
                            PoolManager.Instance.Despawn(PoolManager.PoolType.LEADERBOARDS_PAGE_BO, _listBusinessObjects[i].businessObjectInstance.gameObject);
                            break;
                        case SimpleBusinessObject.SimpleBusinessObjectType.PAST_PERFORMANCE:
                            PoolManager.Instance.Despawn(PoolManager.PoolType.PAST_PERFORMANCE_BO, _listBusinessObjects[i].businessObjectInstance.gameObject);
                            break;
                    }
                }

                // Clearing rather than setting to null leaves the null check above to cover only
                // the case before the first Show.
                _listBusinessObjects.Clear();
            }
        }

        /// <summary>
        /// Maps a strategy to the first line of a portfolio hover name.
        /// </summary>
        private string GetStrategyNameFromEnum(StrategyType p_strategyType)
        {
            switch (p_strategyType)
            {
                case StrategyType.MOMENTUM: return "Momentum";
                case StrategyType.PAIRS_TRADING: return "Pairs Trading";
                case StrategyType.VALUE_INVESTING: return "Value Investing";
                case StrategyType.ACCRUAL: return "Accrual";
                // AD_HOC is shown as Freeform.
                case StrategyType.AD_HOC: return "Freeform";
                case StrategyType.F_SCORE: return "F-Score";
                // Any other value gives an empty string, so that hover name starts with a line
                // break.
                default: return "";
            }
        }
    }
}
