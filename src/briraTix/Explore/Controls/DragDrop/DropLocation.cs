/*
 * A drop target for dragged objects. While a drag is under way it highlights its indicator on
 * finger hover and records itself in the static DropLocationHovering. On DroppedInto it snaps the
 * dropped object so that chosen attach points of the two colliders meet. AInitialize must run
 * first, because it caches the colliders the DropEnabled setter checks and subscribes the hover
 * handler. The indicator is built the first time DropEnabled is set, and the two bounds methods at
 * the end rely on that. One object stays attached at a time, since a new drop pushes the old one
 * off, and each change is reported through the Action callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace briraTix.Explore.Controls.DragDrop
{
    public class DropLocation : FingerGestureListener
    {
        /// <summary>
        /// When this is false, a drop only raises onDroppedInto, and nothing is attached or moved.
        /// </summary>
        public bool AttachDroppedInObj = true;

        /// <summary>
        /// Shared by all instances, so at most one location is the hover target at once. It is set
        /// on hover enter and cleared one frame after exit.
        /// </summary>
        public static DropLocation DropLocationHovering;

        public System.Action onDroppedInto;
        public System.Action onAttachedAdded;
        public System.Action onAttachedRemoved;
        public System.Action onPushedOff;
        public System.Action onDragEnter;
        public System.Action onDragExit;

        /// <summary>
        /// Chooses the point on this location's BoxCollider that the dropped object snaps to, as
        /// worked out by AttachPointOffset.
        /// </summary>
        public Draggable.AttachPoint AttachOrigin;

        [HideInInspector]
        public Transform DropLocationTransform;

        protected GameObject DropIndicatorArt;
        protected Collider[] _listColliders;
        protected Transform _droppedInTransform;//rational= gets set when something is dropped in, when null, nothing's dropped in
        /// <summary>
        /// Setting a different value raises onAttachedAdded for a non-null transform or
        /// onAttachedRemoved for null. Assigning the current value raises nothing, and swapping one
        /// object for another raises only onAttachedAdded.
        /// </summary>
        public Transform DroppedInTransform
        {
            get
            {
                return _droppedInTransform; 
            }
            protected set
            {
                if (_droppedInTransform != value)
                {
                    _droppedInTransform = value;
                    if (_droppedInTransform != null)
                    {
                        if (onAttachedAdded != null)
                            onAttachedAdded();
                    }
                    else
                    {
                        if (onAttachedRemoved != null)
                            onAttachedRemoved();
                    }
                }
            }
        }

        public bool DropEnabled
        {
            get
            {
                return _dropEnabled;
            }
            set
            {
                _dropEnabled = value;
                // AInitialize must have run before this setter is used, or it throws
                // MissingReferenceException.
                if (_listColliders == null || _listColliders.Length == 0)
                    throw new MissingReferenceException("Collider wasn't set yet.  Call AInitialize first");

                if (_dropEnabled)
                {
                    //Try to resize sphere collider
                    SphereCollider thisSphereCollider = gameObject.GetComponent<SphereCollider>();
                    if (thisSphereCollider!= null)
                    {
                        float tmpLargestScale = Mathf.Max(transform.lossyScale.x, transform.lossyScale.y, transform.lossyScale.z);

                        // Dividing by the largest world scale keeps the sphere's world radius at
                        // 0.4. For example, lossyScale (2,1,1) gives a local radius of 0.2, which
                        // Unity scales back up by 2.
                        thisSphereCollider.radius = .4f * (1 / tmpLargestScale);
                    }
                }
                
                // Built once on the first set and reused afterwards. Its white at 0.75 alpha is
                // the same colour that hover exit restores.
                if (DropIndicatorArt == null)
                {
                    DropIndicatorArt = MeshCreation.NewSelectionBoxGameObject(transform, new Color(1, 1, 1, 0.75f), true);
                    DropIndicatorArt.name = "DropIndicator";
                }

                Bounds tmpBounds;

                // If this object has no MeshRenderer, its parent must have one, and the parent's
                // bounds and position are used instead.
                MeshRenderer tmpMeshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (tmpMeshRenderer != null)
                {
                    tmpBounds = tmpMeshRenderer.bounds;
                    DropIndicatorArt.transform.position = this.transform.position;
                }
                else
                {
                    tmpBounds = transform.parent.GetComponent<MeshRenderer>().bounds;
                    DropIndicatorArt.transform.position = transform.parent.position;
                }

                // The position is reassigned above on every set, so this shift never builds up. A
                // half-depth of 0.5 moves the indicator 0.505 toward negative z, just past that
                // face, while a flat object moves only 0.01.
                if (tmpBounds.extents.z > 0.01f)//in case you have a non-planar DropLocation object
                    DropIndicatorArt.transform.position -= new Vector3(0f, 0f, tmpBounds.extents.z*1.01f);
                else
                    DropIndicatorArt.transform.position -= new Vector3(0f, 0f, 0.01f);
                
                DropIndicatorArt.SetActive(_dropEnabled);

                if (_droppedInTransform != null)//you just disabled a drop location that this object was attached to, SNAP IT BACK
                {
                    // The attached object must carry DraggableArtData, whose original Draggable
                    // supplies the art that gets switched.
                    DraggableArt tmpAttachedDraggableArt = _droppedInTransform.GetComponent<DraggableArtData>().OriginalDraggable.DraggableArtInstance;

                    if (_dropEnabled)//You enabled it, so draw the dragging Art
                        tmpAttachedDraggableArt.ReturnToDraggingArt();
                    else
                        tmpAttachedDraggableArt.DropDraggingArt();
                }
            }
        }
        protected bool _dropEnabled;

        public override void AInitialize()
        {
            // _collider takes only a BoxCollider and is null without one. DroppedInto passes it to
            // AttachPointOffset, so attaching needs a BoxCollider even though any collider passes
            // the check below.
            _collider = gameObject.GetComponent<BoxCollider>();
            _listColliders = gameObject.GetComponents<Collider>();
            if (_listColliders.Length==0)
                throw new MissingReferenceException("There is no collider on this object");

            onFingerHover += HandleonFingerHover;
            // This transform's position is the spot DroppedInto snaps attached objects to.
            DropLocationTransform = this.transform;
        }

       protected void HandleonFingerHover(FingerHoverEvent p_hoverEvent)
        {
            // Hover events are ignored unless a drag is in progress.
            if (Draggable.UserDraggingObject != null)
            {
                if (p_hoverEvent.Phase == FingerHoverPhase.Enter)
                {
                    // Enter counts only when the indicator exists, has a Renderer and is active,
                    // so a location with drop disabled never becomes the hover target.
                    if (DropIndicatorArt != null && DropIndicatorArt.GetComponent<Renderer>() != null && DropIndicatorArt.activeSelf)
                    {               
                            DropLocationHovering = this;

                            if (onDragEnter != null)
                                onDragEnter();

                            DropIndicatorArt.GetComponent<Renderer>().material.color = Color.grey;                        
                    }
                }
                else if (p_hoverEvent.Phase == FingerHoverPhase.Exit)
                {                
                    // Only the location currently being hovered handles exit, so a stale exit
                    // cannot reset another location's highlight.
                    if (DropLocationHovering == this && DropIndicatorArt != null && DropIndicatorArt.GetComponent<Renderer>() != null)
                    {
                        DropIndicatorArt.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0.75f);

                        StartCoroutine(WaitAFrameToEndHovering());
                    }
                }
            }
        }

        IEnumerator WaitAFrameToEndHovering()
        {
            // Waiting one frame keeps DropLocationHovering pointing here for anything that reads
            // it later in the same frame.
            yield return 0;

            //If the user stopped dragging, don't need to do the hover exit because we already closed the drop locations
            if (Draggable.UserDraggingObject!=null)
            {
                if (onDragExit != null)
                    onDragExit();
            }

            // Another location may have taken over on enter during that frame, and this check
            // keeps its value from being cleared.
            if (DropLocationHovering == this)
                DropLocationHovering = null;
        }
        
        /// <summary>
        /// The callback fires first on every drop, before any push-off, attach or move.
        /// </summary>
        public virtual void DroppedInto(Transform p_draggableArtObject)
        {
            if(onDroppedInto!=null)
                onDroppedInto();

            if (AttachDroppedInObj == true)
            {
                //If there's already something attached to this DropLocation
                if (_droppedInTransform != null)
                {                                 
                    // The previous object is told it was pushed off before the new one replaces
                    // it, and it must carry DraggableArtData.
                    _droppedInTransform.GetComponent<DraggableArtData>().OriginalDraggable.PushedOff();
                    
                    if (onPushedOff != null)
                        onPushedOff();
                }
                   
                DroppedInTransform = p_draggableArtObject;

                if (_droppedInTransform != null)
                {
                    _droppedInTransform.position = DropLocationTransform.position;//I moved this here because I got a race condition due to the iEnumerator only happening on the first frame

                    // Worked case: AttachOrigin Right on a box of half-width 1 adds +1 in x and
                    // minus the half-depth in z. A draggable with Left and half-width 0.5 then
                    // gives (-0.5, 0, 0) after z is zeroed. Subtracting that moves the draggable
                    // +0.5, so its left edge meets this box's right edge.
                    _droppedInTransform.position += AttachPointOffset(AttachOrigin, _collider);

                    // The draggable's offset comes from a BoxCollider on its first child, so the
                    // dropped object needs a child at index 0 that has one.
                    Vector3 offset = AttachPointOffset(p_draggableArtObject.GetComponent<DraggableArtData>().OriginalDraggable.AttachOrigin, p_draggableArtObject.transform.GetChild(0).GetComponent<BoxCollider>());
                    offset.z = 0;//this is so the draggable attaches exactly at the point irregardless of if there's a z offset or not
                    _droppedInTransform.position -= offset;                
                }
            }
        }

        /// <summary>
        /// Clears the attachment and raises onAttachedRemoved if something was attached. The object
        /// itself is neither moved nor notified.
        /// </summary>
        public void PulledOff()
        {
            DroppedInTransform = null;
        }

        /// <summary>
        /// Returns the world-space vector from a collider's centre to the chosen edge or corner,
        /// with z always set to minus the half-depth. An AttachPoint not listed below returns only
        /// that z part.
        /// </summary>
        protected Vector3 AttachPointOffset(Draggable.AttachPoint p_whichPoint, Collider p_whichCollider)
        {
            bool wasDisabled = false;
            // Unity reports empty bounds for a disabled collider, so the collider is enabled just
            // long enough to read its extents and then disabled again.
            if (!p_whichCollider.enabled)
            {
                wasDisabled = true;
                p_whichCollider.enabled = true;
            }

            Vector3 returnVector = new Vector3(0, 0, -1 * p_whichCollider.bounds.extents.z);

            switch (p_whichPoint)
            {
                case Draggable.AttachPoint.Left:
                    {
                        returnVector.x -= p_whichCollider.bounds.extents.x;
                        break;
                    }
                case Draggable.AttachPoint.Right:
                    {
                        returnVector.x += p_whichCollider.bounds.extents.x;
                        break;
                    }
                case Draggable.AttachPoint.Top:
                    {
                        returnVector.y += p_whichCollider.bounds.extents.y;
                        break;
                    }
                case Draggable.AttachPoint.Bottom:
                    {
                        returnVector.y -= p_whichCollider.bounds.extents.y;
                        break;
                    }
                case Draggable.AttachPoint.LeftBottom:
                    {
                        returnVector.x -= p_whichCollider.bounds.extents.x;
                        returnVector.y -= p_whichCollider.bounds.extents.y;
                        break;
                    }
                case Draggable.AttachPoint.LeftTop:
                    {
                        returnVector.x -= p_whichCollider.bounds.extents.x;
                        returnVector.y += p_whichCollider.bounds.extents.y;
                        break;
                    }
                case Draggable.AttachPoint.RightBottom:
                    {
                        returnVector.x += p_whichCollider.bounds.extents.x;
                        returnVector.y -= p_whichCollider.bounds.extents.y;
                        break;
                    }
                case Draggable.AttachPoint.RightTop:
                    {
                        returnVector.x += p_whichCollider.bounds.extents.x;
                        returnVector.y += p_whichCollider.bounds.extents.y;
                        break;
                    }
            }

            if (wasDisabled)
                p_whichCollider.enabled = false;

            return returnVector;
        }

        /// <summary>
        /// Gives the same highlight and onDragEnter as a hover enter, but skips the drag check and
        /// leaves DropLocationHovering alone. DropIndicatorArt must already exist, which means
        /// DropEnabled has been set at least once.
        /// </summary>
        public void OnEnterDropLocationBounds()
        {
            DropIndicatorArt.GetComponent<Renderer>().material.color = Color.grey;

            if (onDragEnter != null)
                onDragEnter();
        }

        /// <summary>
        /// Restores the un-hovered colour and raises onDragExit right away, with no one-frame delay
        /// and without clearing DropLocationHovering.
        /// </summary>
        public void WhenNotOnDropLocationBounds()
        {
            DropIndicatorArt.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0.75f);

            if (onDragExit != null)
                onDragExit();
        }
    }
}
