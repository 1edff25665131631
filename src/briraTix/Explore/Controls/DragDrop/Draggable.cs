/*
 * Lets a scene object be picked up, moved with a finger or trackpad drag, and dropped onto
 * DropLocation objects. AInitialize must run first: it copies the drop location list, resolves the
 * DraggableArt that builds the moving copy, and subscribes HandleDragPhases to the inherited
 * onDrag. A start phase (DragStart) asks the art to build or re-show a copy, places it under the
 * pointer pushed along the camera's forward axis, detaches it from any earlier drop location and
 * enables drop locations. Update phases (DraggingArt, TrackpadDragging) move the copy and raise
 * bounds events. End phases (Released, TrackpadRelease) hand the copy to a drop location through
 * DropOn or discard it through ClearDragging. The static UserDraggingObject, _beingDragged and
 * _draggingArtTransform together record which object is dragging and whether a copy exists.
 */
using System;
using System.Collections.Generic;
using Beltato;
using UnityEngine;

namespace briraTix.Explore.Controls.DragDrop
{
    /// <summary>
    /// Inherits onDrag from FingerGestureListener, so gestures on this object reach
    /// HandleDragPhases once AInitialize has subscribed it; the Action events below are raised only
    /// when non-null.
    /// </summary>
    public class Draggable : FingerGestureListener
    {
        // __Public Variables__
        public enum AttachPoint
        {
            /// <summary>
            /// AddDropLocationTransform copies the chosen member onto the new DropLocation's
            /// AttachOrigin, with Center as its default.
            /// </summary>
            Center,
            Left,
            Right,
            Top,
            Bottom,
            LeftTop,
            LeftBottom,
            RightTop,
            RightBottom
        };
        /// <summary>
        /// Static, so it is shared by every Draggable: DragStart sets it, and ClearDragging, DropOn
        /// and disabling dragging mid-drag clear it; Released compares it with this object when an
        /// end phase arrives without a drag in progress.
        /// </summary>
        public static Draggable UserDraggingObject; // Static reference to a user dragging object.
        /// <summary>
        /// onDragStart fires only when a new copy is built, onDragResumed when DragStart finds one
        /// already built, onDragCancelled on a release away from any drop location, onDragging on
        /// every update, onDroppedOn from DropOn, onPushedOff from PushedOff, and the bounds pair
        /// when the copy crosses BoundsTest.
        /// </summary>
        public Action onDragStart;
        public Action onDragResumed;
        public Action onDragCancelled;
        public Action onDragging;
        public Action onDroppedOn;
        public Action onPushedOff;
        public Action onEnterBounds;
        public Action onExitBounds;

        // __Protected Variables___
        protected List<DropLocation> _myDropLocations;
        /// <summary>
        /// True from DragStart until a drop or cancel; the update and release handlers do nothing
        /// while it is false.
        /// </summary>
        protected bool _beingDragged;
        /// <summary>
        /// Built once in AInitialize and destroyed on a successful drop.
        /// </summary>
        protected GameObject selectionBoxGameObject;

        // __Hidden Variables_
        [HideInInspector] public DropLocation DroppedOn;
        /// <summary>
        /// Cached by AInitialize and null before it; every distance calculation reads this object's
        /// position through it.
        /// </summary>
        protected Transform _myTransform;
        /// <summary>
        /// Recomputed at each start and update from the camera's current forward vector, so camera
        /// moves during a drag are picked up.
        /// </summary>
        protected Vector3 CameraForwardOffset;
        /// <summary>
        /// A zero-sized box turns bounds events off: DragStart checks size and the update handlers
        /// check extents, which are zero together.
        /// </summary>
        [HideInInspector] public Bounds BoundsTest;
        /// <summary>
        /// Seeded in DragStart from the copy's first position, so the first update raises an event
        /// only on a real crossing.
        /// </summary>
        protected bool ContainedInBounds;

        public bool DraggingEnabled
        {
            set
            {
                // Enabling resizes the sphere collider for the current scale; disabling during a
                // drag resets the copy through the art and raises no event.
                _draggingEnabled = value;
                if (_draggingEnabled)
                {
                    AdjustSphereColliderSize();
                }
                if (_beingDragged && !_draggingEnabled)
                {
                    UserDraggingObject = null;
                    _beingDragged = false;
                    _draggingArtTransform = null;
                    DraggableArtInstance.ResetDraggingArt();
                }
            }
            get
            {
                return _draggingEnabled;
            }
        }

        public AttachPoint AttachOrigin;

        public bool BeingDragged
        {
            get
            {
                return _beingDragged;
            }
        }

        /// <summary>
        /// Set by AInitialize; every build, drop, return and reset of the copy goes through it.
        /// </summary>
        [HideInInspector] public DraggableArt DraggableArtInstance;
        /// <summary>
        /// Non-null means a copy has been built: DragStart builds only when it is null, while
        /// ClearDragging, PushedOff and disabling set it back to null; DropOn keeps it, so a
        /// dropped object resumes with the same copy.
        /// </summary>
        [HideInInspector] public Transform _draggingArtTransform;

        public Transform MyTransform
        {
            get
            {
                return _myTransform;
            }
        }

        /// <summary>
        /// Starts true, so a freshly initialized object can be dragged at once.
        /// </summary>
        protected bool _draggingEnabled = true;

        /// <summary>
        /// If the draggable art is a child of another Draggable, the sphere collider size needs to change.
        /// Largest scale axis (x,y,z) gets multiplied by sphereBaseScale to create size.
        /// </summary>
        private void AdjustSphereColliderSize()
        {
            // Only acts when a SphereCollider sits on this same object; otherwise nothing changes.
            SphereCollider _collider = gameObject.GetComponent<SphereCollider>();
            if (_collider != null)
            {
                float largestLossyAxis;
                largestLossyAxis = Mathf.Max(transform.lossyScale.x, transform.lossyScale.y, transform.lossyScale.z);
                // Dividing by the largest lossy axis keeps the world radius at 0.4, since a sphere
                // collider scales with its largest axis: a lossy scale of (2, 1, 1) gives a local
                // radius of 0.2, which is 0.4 in the world.
                _collider.radius = 0.4f * (1 / largestLossyAxis);
            }
        }

        // __Public Methods__

        /// <summary>
        /// Initializes public and private variables. Adds delegates to local/protected methods.
        /// </summary>
        /// <param name="p_listDropLocations"></param>
        /// <param name="p_artCreationObj"></param>
        /// 
        public void AInitialize(List<DropLocation> p_listDropLocations = null, DraggableArt p_artCreationObj = null)
        {
            // The list is copied, so later Add and Remove calls change only this object's list and
            // not the caller's.
            if (p_listDropLocations != null)
            {
                _myDropLocations = new List<DropLocation>(p_listDropLocations);
            }
            else
            {
                _myDropLocations = new List<DropLocation>();
            }
            
            if (p_artCreationObj != null)
            {
                DraggableArtInstance = p_artCreationObj;
            }
            else
            {
                // Without an art object passed in, a component on this same object implementing
                // DraggableArt is used; if none exists the method throws before subscribing to any
                // gesture.
                DraggableArtInstance = gameObject.GetComponent(typeof(DraggableArt)) as DraggableArt;
                if (DraggableArtInstance == null)
                {
                    throw new MissingReferenceException(string.Format("{0} doesn't have an object that implements the DraggableArt interface.", base.gameObject.name));
                }
            }

            _myTransform = gameObject.transform;

            // Built only on the first call, then placed 0.15 units toward negative z from this
            // object.
            if (selectionBoxGameObject == null)
            {
                selectionBoxGameObject = MeshCreation.NewSelectionBoxGameObject(base.transform, new Color(.5f, .5f, .5f, 1), true);
                selectionBoxGameObject.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, base.transform.position.z - 0.15f);
                selectionBoxGameObject.name = "SelectIndicator";
            }

            // From here on each drag gesture on this object is routed through HandleDragPhases.
            onDrag += HandleDragPhases; // Delegate: registers method to be exucuted at the same time OnDrag is executed.

            AdjustSphereColliderSize();
        }

        public void AddDropLocation(DropLocation p_newDropLocation)
        {
            // Null and duplicate entries are both rejected with ArgumentException, so the list
            // stays free of repeats.
            if (p_newDropLocation == null || _myDropLocations.Contains(p_newDropLocation))
            {
                throw new ArgumentException(string.Format("{0} Attempted to AddDropLocation that was ether null or is already included.", base.gameObject.name));
            }

            _myDropLocations.Add(p_newDropLocation);
        }

        public void AddDropLocationTransform(Transform p_newTransform, AttachPoint p_attachOrigin = AttachPoint.Center)
        {
            // Needs a transform that has a Collider and no DropLocation yet; the created location
            // is initialized but not added to _myDropLocations, so DropLocationsEnable and the
            // trackpad checks do not reach it.
            if (p_newTransform == null || p_newTransform.GetComponent<DropLocation>() != null || p_newTransform.GetComponent<Collider>() == null)
            {
                throw new ArgumentException(string.Format("{0} Attempted to AddDropLocation that was ether null, is already included, or has no Collider", base.gameObject.name));
            }
            DropLocation newDropLocationInstance = p_newTransform.gameObject.AddComponent<DropLocation>();
            newDropLocationInstance.AInitialize();
            newDropLocationInstance.AttachOrigin = p_attachOrigin;
            return;
        }

        public void RemoveDropLocation(DropLocation p_oldDropLocation)
        {
            if (p_oldDropLocation == null || !_myDropLocations.Contains(p_oldDropLocation))
            {
                throw new ArgumentException(string.Format("{0} Attempted to RemoveDropLocation that was ether null or is not known by this Draggable object.", base.gameObject.name));
            }

            // Disabled before removal, because once it leaves the list DropLocationsEnable can no
            // longer switch it off.
            p_oldDropLocation.DropEnabled = false;
            _myDropLocations.Remove(p_oldDropLocation);
        }

        /// <summary>
        /// Subscribes to onDrag delegate. This one local method replaces onDragStart/Dragging/Released for simplicity.
        /// This delegate overload also only provides a single DragGesture input, whereas the subscribable delegates
        /// require a DragGesture argument.
        ///</summary>
        ///<param name="p_dragGesture">DragGesture</param>
        protected void HandleDragPhases(DragGesture p_dragGesture)
        {
            // Receives gestures both from this object and, through the handler passed to
            // BuildDraggingArt, from the copy's own listener; any other phase falls through and is
            // ignored.
            if (p_dragGesture.Phase == ContinuousGesturePhase.Updated)
            {
                DraggingArt(p_dragGesture);
                return;
            }
            else if (p_dragGesture.Phase == ContinuousGesturePhase.Started)
            {
                DragStart();
                return;
            }
            else if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
            {
                Released();
                return;
            }
        }

        public void HandleTrackpadDragPhases(DragInfo p_drag)
        {
            // The trackpad path shares DragStart, but moves and drops by screen movement and
            // raycast instead of DropLocationHovering.
            if (p_drag.phase == GesturePhaseType.START)
            {
                DragStart();
                return;
            }
            else if (p_drag.phase == GesturePhaseType.UPDATE)
            {
                TrackpadDragging(p_drag);
                return;
            }
            else if (p_drag.phase == GesturePhaseType.FINISH)
            {
                TrackpadRelease(p_drag);
                return;
            }
        }

        /// <summary>
        /// Triggered by touching this object with the finger. Instantiates a mutable version of this object, or if one already exists, unhides the mutable version.
        /// </summary>
        protected void DragStart()
        {
            // The whole method does nothing while dragging is disabled, so no sound, state change
            // or event occurs.
            if (_draggingEnabled)
            {
                AudioManager.instance.PlayDragDrop();
                _beingDragged = true;
                UserDraggingObject = this;

                if (_draggingArtTransform == null)
                {
                    // Passing HandleDragPhases lets a drag that begins on the copy re-enter this
                    // object's phase handling.
                    _draggingArtTransform = DraggableArtInstance.BuildDraggingArt(this, HandleDragPhases);

                    float distBetweenCamAndObj = 0;

                    // Picks the axis on which the camera's forward component is largest, then
                    // measures the distance from camera to this object along that axis only; with
                    // the camera at z = -10 looking along (0, 0, 1) and the object at z = 0, the
                    // distance is 10.
                    if ((Camera.main.transform.forward.z >= Camera.main.transform.forward.x) && (Camera.main.transform.forward.z >= Camera.main.transform.forward.y))
                    {
                        distBetweenCamAndObj = Mathf.Abs(_myTransform.position.z - Camera.main.transform.position.z);
                    }
                    else if ((Camera.main.transform.forward.x >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.x >= Camera.main.transform.forward.y))
                    {
                        distBetweenCamAndObj = Mathf.Abs(_myTransform.position.x - Camera.main.transform.position.x);
                    }
                    else if ((Camera.main.transform.forward.y >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.y >= Camera.main.transform.forward.x))
                    {
                        distBetweenCamAndObj = Mathf.Abs(_myTransform.position.y - Camera.main.transform.position.y);
                    }

                    // Piece offset for depth perception
                    CameraForwardOffset = Vector3.Normalize(Camera.main.transform.forward) * distBetweenCamAndObj;

                    if ((Camera.main.transform.forward.z >= Camera.main.transform.forward.x) && (Camera.main.transform.forward.z >= Camera.main.transform.forward.y))
                    {
                        CameraForwardOffset.z -= 2.25f;
                    }
                    else if ((Camera.main.transform.forward.x >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.x >= Camera.main.transform.forward.y))
                    {
                        CameraForwardOffset.x -= 0.25f;
                    }
                    else if ((Camera.main.transform.forward.y >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.y >= Camera.main.transform.forward.x))
                    {
                        CameraForwardOffset.y -= 0.25f;
                    }

                    // The copy lands at the world point under the current pointer position plus
                    // the offset.
                    _draggingArtTransform.position = Camera.main.ScreenToWorldPoint(CameraManager.instance.mousePosition) + CameraForwardOffset;

                    if (onDragStart != null)
                    {
                        onDragStart();
                    }
                }
                else
                {
                    if (onDragResumed != null)
                    {
                        onDragResumed();
                    }
                }

                // A resumed drag first notifies the location that held this object and forgets it,
                // so it is not still counted as dropped there.
                if (DroppedOn != null)
                {
                    DroppedOn.PulledOff();
                    DroppedOn = null;
                }
                // In the BasicDraggableArt implementation this lifts the copy's first child half a
                // unit along the camera's forward axis.
                DraggableArtInstance.ReturnToDraggingArt();

                if (BoundsTest.size != Vector3.zero)
                {
                    ContainedInBounds = BoundsTest.Contains(_draggingArtTransform.position);
                }

                // Drop locations accept drops only from this point until the release handlers turn
                // them off again.
                DropLocationsEnable(true);
            }
        }

        /// <summary>
        /// Handles the end of a single finger drag gesture. Tests if the draggable is over a drop location (passed by subscription). If yes, DropLocation has the final say on success, 
        /// else released drag returns the draggable to the default mutable object.
        /// </summary>
        protected void Released()
        {
            if (_beingDragged)
            {
                AudioManager.instance.PlayDragDrop();
                // DroppedOn is set before DroppedInto runs; DropOn ends the drag and supplies the
                // copy's transform, and a location that does not attach keeps no copy, so it is
                // cleared.
                if (DropLocation.DropLocationHovering != null)
                {
                    DropLocation hovering = DropLocation.DropLocationHovering;
                    DroppedOn = hovering;
                    hovering.DroppedInto(DropOn());
                    Destroy(selectionBoxGameObject);
                    if (!hovering.AttachDroppedInObj)
                    {
                        ClearDragging();
                    }
                }
                // DropLocationHovering is read again after DroppedInto rather than using else, so
                // whatever DroppedInto does to that static decides whether the cancel path also
                // runs.
                if (DropLocation.DropLocationHovering == null)
                {
                    ClearDragging();
                    if (onDragCancelled != null)
                    {
                        onDragCancelled();
                    }
                }
                // Runs in every outcome of an active drag, so no location stays open for drops
                // after a release.
                DropLocationsEnable(false);
            }
            else
            {
                // Reached when an end phase arrives here without a drag while another object is
                // being dragged; it renames this object, pauses the editor and throws.
                if (UserDraggingObject != null && UserDraggingObject != this)
                { // User has multiple draggable objects, but somehow ended the drag on this object and not the object they initially selected for drag.
                    gameObject.name = "I_THREW_THE_ERROR";
                    print("User Dragging: " + UserDraggingObject.name);
                    Debug.Break();
                    throw new Exception("please tell me when this ever happens now");
                }
            }
        }

        protected void TrackpadRelease(DragInfo p_drag)
        {
            if (_beingDragged)
            {
                AudioManager.instance.PlayDragDrop();
                // Only the first drop location is tested, so with an empty list every trackpad
                // release is a cancel.
                if (RaycastHitOnDropLocation(p_drag))
                {
                    // Trackpad drops only ever test the first drop location.
                    DroppedOn = _myDropLocations[0];
                    _myDropLocations[0].DroppedInto(DropOn());
                    Destroy(selectionBoxGameObject);
                    if (!_myDropLocations[0].AttachDroppedInObj)
                    {
                        ClearDragging();
                    }
                }
                else
                {
                    ClearDragging();
                    if (onDragCancelled != null)
                    {
                        onDragCancelled();
                    }
                }
                DropLocationsEnable(false);
            }
        }

        /// <summary>
        /// Resets every piece of drag state, then lets the art destroy the copy and its cover
        /// objects.
        /// </summary>
        protected void ClearDragging()
        {
            _beingDragged = false;
            UserDraggingObject = null;
            DroppedOn = null;
            _draggingArtTransform = null;
            DraggableArtInstance.ResetDraggingArt();
        }

        /// <summary>
        /// Turns all drop locations on or off to allow for dropping.
        /// </summary>
        /// <param name="TorF"></param>
        protected void DropLocationsEnable(bool TorF)
        {
            // hasChild is true when a DropLocation on this object or its children already holds
            // something; attaching locations then stay off. With TorF true and hasChild true, an
            // attaching location is disabled and a non-attaching one enabled.
            bool hasChild = false;
            DropLocation targetdropLocation = base.gameObject.GetComponentInChildren<DropLocation>();
            if (targetdropLocation != null && targetdropLocation.DroppedInTransform != null)
            {
                hasChild = true;
            }
            for (int i = 0; i < _myDropLocations.Count; i++)
            {
                _myDropLocations[i].DropEnabled = TorF && !(hasChild == true && _myDropLocations[i].AttachDroppedInObj == true);
            }
        }

        /// <summary>
        /// Leaves _beingDragged and UserDraggingObject untouched; it only drops the copy and the
        /// link to the location before raising onPushedOff.
        /// </summary>
        public void PushedOff()
        {
            _draggingArtTransform = null;
            DroppedOn = null;
            DraggableArtInstance.ResetDraggingArt();
            if (onPushedOff != null)
            {
                onPushedOff();
            }
        }

        protected Transform DropOn()
        {
            // Outside a drag it returns null, so a location called after the drag ended receives
            // no transform.
            if (_beingDragged)
            {
                _beingDragged = false;
                UserDraggingObject = null;
                DraggableArtInstance.DropDraggingArt();
                if (onDroppedOn != null)
                {
                    onDroppedOn();
                }
                return _draggingArtTransform;
            }
            return null;
        }

        private bool RaycastHitOnDropLocation(DragInfo p_drag)
        {
            // Casts from the main camera through the pointer position plus the drag's total screen
            // movement.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition + (Vector3)p_drag.screenTotalMovement);
            RaycastHit[] hits;
            // Casts from the main camera through the start point plus the total drag movement; a
            // hit is found only on the first drop location.
            hits = Physics.RaycastAll(ray.origin, ray.direction);
            bool hasDroppedLocation = false;
            // The loop is skipped when the list is empty, giving false.
            for (int i = 0; i < hits.Length && _myDropLocations.Count > 0; i++)
            {
                if (hits[i].transform == _myDropLocations[0].transform)
                {
                    hasDroppedLocation = true;
                }
            }
            return hasDroppedLocation;
        }

        /// <summary>
        /// Applies the drag gesture offset to the draggable object so it can move with finger during the gesture duration.
        /// </summary>
        /// <param name="p_dragEvent"></param>
        protected void DraggingArt(DragGesture p_dragEvent)
        {
            // Ignores updates unless a drag started on this object, so stray gestures do not move
            // the copy.
            if (_beingDragged)
            {
                float distBetweenCamAndObj = 0;

                // Same axis choice and offset as in DragStart, recomputed so camera changes take
                // effect each update.
                if ((Camera.main.transform.forward.z >= Camera.main.transform.forward.x) && (Camera.main.transform.forward.z >= Camera.main.transform.forward.y))
                {
                    distBetweenCamAndObj = Mathf.Abs(_myTransform.position.z - Camera.main.transform.position.z);
                }
                else if ((Camera.main.transform.forward.x >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.x >= Camera.main.transform.forward.y))
                {
                    distBetweenCamAndObj = Mathf.Abs(_myTransform.position.x - Camera.main.transform.position.x);
                }
                else if ((Camera.main.transform.forward.y >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.y >= Camera.main.transform.forward.x))
                {
                    distBetweenCamAndObj = Mathf.Abs(_myTransform.position.y - Camera.main.transform.position.y);
                }

                // Piece offset for depth perception
                CameraForwardOffset = Vector3.Normalize(Camera.main.transform.forward) * distBetweenCamAndObj;

                if ((Camera.main.transform.forward.z >= Camera.main.transform.forward.x) && (Camera.main.transform.forward.z >= Camera.main.transform.forward.y))
                {
                    CameraForwardOffset.z -= 2.25f;
                }
                else if ((Camera.main.transform.forward.x >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.x >= Camera.main.transform.forward.y))
                {
                    CameraForwardOffset.x -= 0.25f;
                }
                else if ((Camera.main.transform.forward.y >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.y >= Camera.main.transform.forward.x))
                {
                    CameraForwardOffset.y -= 0.25f;
                }

                // When Position is a Vector2 the cast leaves z at zero, so ScreenToWorldPoint
                // returns a point at the camera itself and CameraForwardOffset alone sets the
                // copy's depth.
                _draggingArtTransform.position = Camera.main.ScreenToWorldPoint((Vector3)p_dragEvent.Position) + CameraForwardOffset;

                // Events fire only on a change of state: leaving raises onExitBounds once,
                // entering raises onEnterBounds once, and staying on either side raises nothing.
                if (BoundsTest.extents != Vector3.zero)
                {
                    if (ContainedInBounds)
                    {
                        if (!BoundsTest.Contains(_draggingArtTransform.position))
                        {
                            ContainedInBounds = false;
                            if (onExitBounds != null)
                            {
                                onExitBounds();
                            }
                        }
                    }
                    else if (BoundsTest.Contains(_draggingArtTransform.position))
                    {
                        ContainedInBounds = true;
                        if (onEnterBounds != null)
                        {
                            onEnterBounds();
                        }
                    }
                }
                // Subscriber responding to additional phases?
                if (onDragging != null)
                {
                    onDragging();
                }
            }
        }

        protected void TrackpadDragging(DragInfo p_drag)
        {
            // Mirrors DraggingArt, but uses the trackpad's total movement from the manager's
            // pointer position instead of a gesture position.
            if (_beingDragged)
            {
                float distBetweenCamAndObj = 0;

                if ((Camera.main.transform.forward.z >= Camera.main.transform.forward.x) && (Camera.main.transform.forward.z >= Camera.main.transform.forward.y))
                {
                    distBetweenCamAndObj = Mathf.Abs(_myTransform.position.z - Camera.main.transform.position.z);
                }
                else if ((Camera.main.transform.forward.x >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.x >= Camera.main.transform.forward.y))
                {
                    distBetweenCamAndObj = Mathf.Abs(_myTransform.position.x - Camera.main.transform.position.x);
                }
                else if ((Camera.main.transform.forward.y >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.y >= Camera.main.transform.forward.x))
                {
                    distBetweenCamAndObj = Mathf.Abs(_myTransform.position.y - Camera.main.transform.position.y);
                }

                // Piece offset for depth perception
                CameraForwardOffset = Vector3.Normalize(Camera.main.transform.forward) * distBetweenCamAndObj;

                if ((Camera.main.transform.forward.z >= Camera.main.transform.forward.x) && (Camera.main.transform.forward.z >= Camera.main.transform.forward.y))
                {
                    CameraForwardOffset.z -= 2.25f;
                }
                else if ((Camera.main.transform.forward.x >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.x >= Camera.main.transform.forward.y))
                {
                    CameraForwardOffset.x -= 0.25f;
                }
                else if ((Camera.main.transform.forward.y >= Camera.main.transform.forward.z) && (Camera.main.transform.forward.y >= Camera.main.transform.forward.x))
                {
                    CameraForwardOffset.y -= 0.25f;
                }

                _draggingArtTransform.position = Camera.main.ScreenToWorldPoint((Vector3)(CameraManager.instance.mousePosition + p_drag.screenTotalMovement))
                     + CameraForwardOffset;

                // Hover feedback goes to the first drop location only; the Count check keeps an
                // empty list from being indexed.
                if (RaycastHitOnDropLocation(p_drag))
                {
                    _myDropLocations[0].OnEnterDropLocationBounds();
                }
                else if (_myDropLocations.Count > 0)
                {
                    _myDropLocations[0].WhenNotOnDropLocationBounds();
                }

                // Same single-event bounds crossing rule as in DraggingArt.
                if (BoundsTest.extents != Vector3.zero)
                {
                    if (ContainedInBounds)
                    {
                        if (!BoundsTest.Contains(_draggingArtTransform.position))
                        {
                            ContainedInBounds = false;
                            if (onExitBounds != null)
                            {
                                onExitBounds();
                            }
                        }
                    }
                    else if (BoundsTest.Contains(_draggingArtTransform.position))
                    {
                        ContainedInBounds = true;
                        if (onEnterBounds != null)
                        {
                            onEnterBounds();
                        }
                    }
                }
                // Subscriber responding to additional phases?
                if (onDragging != null)
                {
                    onDragging();
                }
            }
        }
    }
}
