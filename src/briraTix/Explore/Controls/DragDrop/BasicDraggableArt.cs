using UnityEngine;

namespace briraTix.Explore.Controls.DragDrop
{
    /// <summary>
    /// Creates and Destroys the dragged art in scene, within the DraggingManager list of possibles, and
    /// when dropping into a proper drop location, places the dragged art as a child of the drop location.
    /// </summary>
    public class BasicDraggableArt : MonoBehaviour, DraggableArt
    {
        // __Private Variables__
        private GameObject DraggingArtObj;
        /// <summary>
        /// Temporary cover placed behind this art's original spot while its copy is dragged;
        /// destroyed by ResetDraggingArt, and rebuilt on every BuildDraggingArt call.
        /// </summary>
        private GameObject OldObjCover;

        public GameObject CoverArtPrefab;

        /// <summary>
        /// Builds the dragging art in between touching the art and dropping or cancelling the drag.
        /// Returns a transform of the gameObject created for easy parenting and moving in the directing call.
        /// </summary>
        /// <param name="p_originalDraggable">The Draggable that originated this art instance.</param>
        /// <param name="Drag">
        /// Handler that receives the drag phases of the dragging art instance.
        /// </param>
        /// <returns>Transform of the dragging art instance.</returns>
        public Transform BuildDraggingArt(Draggable p_originalDraggable, HandlerDrag Drag)
        {
            Vector3 newDir = Vector3.Normalize(Camera.main.transform.forward);
            Vector3 absDir = new Vector3(Mathf.Abs(newDir.x), Mathf.Abs(newDir.y), Mathf.Abs(newDir.z));

            if (DraggingArtObj == null)// If the dragging art doesn't already exist.
            {
                // The copy is built once and then only hidden or shown; the checks below strip it
                // so it cannot be touched, dropped onto or dragged as a second piece.
                DraggingArtObj = Instantiate(base.gameObject); // Duplicate this art object.

                // Remove the new instance's colliders.
                foreach (Collider col in DraggingArtObj.GetComponents<Collider>())
                {
                    // Destroy is deferred to the end of the frame, so these components still exist
                    // for the rest of this call.
                    Destroy(col);
                }

                // If the object has child objects, destroy those.
                for (int i = DraggingArtObj.transform.childCount - 1; i > -1 ; i--)
                {
                    // Children are removed from the last index down; the same deferred destroy
                    // means childCount does not drop during this call.
                    Destroy(DraggingArtObj.transform.GetChild(i).gameObject);
                }

                // Without this the copy would carry its own DraggableArt and could spawn copies of
                // itself.
                Destroy(DraggingArtObj.GetComponent(typeof(DraggableArt))); // Remove the DraggableArt script.
                // Add a temporary script that stores the Draggable class that originated this art instance. Easy access instead of .parent calls.
                DraggingArtObj.AddComponent<DraggableArtData>().OriginalDraggable = p_originalDraggable;

                // Only listeners on the root are removed; the listener added to the child below
                // becomes the copy's single gesture source.
                foreach (FingerGestureListener fg in DraggingArtObj.GetComponents<FingerGestureListener>())
                {
                    Destroy(fg);
                }
                    
                
                // To protect the new instance from subscribing to unintended events, the instance gets a child object that subscribes and allows drag phases.
                var temp = new GameObject();
                // This child is moved to child 0 at once, ahead of the original children whose
                // destroy is deferred; DropDraggingArt, ReturnToDraggingArt and the offset below
                // all reach it through GetChild(0).
                temp.transform.parent = DraggingArtObj.transform;
                temp.transform.SetAsFirstSibling();
                temp.transform.localScale = Vector3.one;
                BoxCollider temp_boxCollider = temp.AddComponent<BoxCollider>();
                // The collider stays off while the finger is down and is turned on only after a
                // drag ends, so the moving copy never blocks raycasts meant for drop locations.
                temp_boxCollider.enabled = false;
                temp.AddComponent<Rigidbody>().isKinematic = true;
                FingerGestureListener continuedDraggingGesture = temp.AddComponent<FingerGestureListener>();
                continuedDraggingGesture.onDrag +=
                (DragGesture p_dragGesture) =>
                {
                    if (p_dragGesture.Phase == ContinuousGesturePhase.Started)
                    {
                        temp_boxCollider.enabled = false;
                    }
                    else if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
                    {
                        temp_boxCollider.enabled = true;
                    }
                    if (Drag != null)
                    {
                        // The same handler the original Draggable uses, so a drag that starts on
                        // the floating copy resumes the original's drag phases.
                        Drag(p_dragGesture); // Passes to Draggable class through subscriber.
                    }
                };
                // Aligns the rotation of the new instance with the camera instead of the draggable art object that initiated the gesture.
                DraggingArtObj.transform.forward = newDir;

                // When another piece already sits in this art's drop location, that piece is shown
                // on the copy too, and its own old spot gets a cover.
                if(base.gameObject.GetComponentInChildren<DropLocation>() != null && base.gameObject.GetComponentInChildren<DropLocation>().DroppedInTransform != null)
                {
                    DropLocation targetdropLocation = base.gameObject.GetComponentInChildren<DropLocation>();
                    GameObject CoverBoxInstance = Instantiate(targetdropLocation.DroppedInTransform.gameObject);
                    // Child 0 of the attached piece is dropped from the copy, leaving its outer
                    // shape only.
                    Destroy(CoverBoxInstance.transform.GetChild(0).gameObject);
                    CoverBoxInstance.transform.forward = DraggingArtObj.transform.forward;
                    CoverBoxInstance.transform.parent = DraggingArtObj.transform;
                    // Keeps the attached piece at the same offset from the copy as it had from
                    // this art.
                    Vector3 relativePos = targetdropLocation.DroppedInTransform.position - base.transform.position;
                    CoverBoxInstance.transform.position = DraggingArtObj.transform.position + relativePos;
                    DraggableArtData parData = targetdropLocation.DroppedInTransform.GetComponent<DraggableArtData>();
                    parData.ArtCoverWhileAttachedAndDragging = Instantiate(CoverArtPrefab);
                    parData.ArtCoverWhileAttachedAndDragging.transform.parent = targetdropLocation.DroppedInTransform;
                    parData.ArtCoverWhileAttachedAndDragging.transform.localScale = Vector3.one;
                    parData.ArtCoverWhileAttachedAndDragging.transform.forward = newDir;
                    parData.ArtCoverWhileAttachedAndDragging.transform.position = targetdropLocation.DroppedInTransform.position;

                    // The cover is pushed back along the view direction by the mesh depth on the
                    // axis the camera mostly faces, plus 0.0001 so it sits just behind and does
                    // not z-fight. Example: extents.z 0.1 gives a shift of 0.2001 along newDir.
                    if (absDir.z >= absDir.x && absDir.z >= absDir.y)
                    {
                        parData.ArtCoverWhileAttachedAndDragging.transform.position -= newDir * (GetComponent<MeshRenderer>().bounds.extents.z * 2 + .0001f);
                    }
                    else if (absDir.x >= absDir.z && absDir.x >= absDir.y)
                    {
                        parData.ArtCoverWhileAttachedAndDragging.transform.position -= newDir * (GetComponent<MeshRenderer>().bounds.extents.x * 2 + .0001f);
                    }
                    else if (absDir.y >= absDir.z && absDir.y >= absDir.x)
                    {
                        parData.ArtCoverWhileAttachedAndDragging.transform.position -= newDir * (GetComponent<MeshRenderer>().bounds.extents.y * 2 + .0001f);
                    }
                    parData.ArtCoverWhileAttachedAndDragging.transform.parent = targetdropLocation.DroppedInTransform;
                    targetdropLocation.DroppedInTransform.GetComponent<DraggableArtData>().ArtCoverWhileAttachedAndDragging.name += "CoverBox";
                }

                // The listener is initialised only after its collider and handler are in place.
                continuedDraggingGesture.AInitialize();
            }
            else
            {
                DraggingArtObj.SetActive(true);    // Else set the drag art object to be visible.
            }

            // Child 0 floats 0.5 units toward the camera from the copy's origin so the dragged
            // piece draws in front of the scene.
            DraggingArtObj.transform.GetChild(0).position = DraggingArtObj.transform.position + (newDir * 0.5f);

            // Unlike the copy, a new cover is made on each call, so ResetDraggingArt must run
            // before the next BuildDraggingArt or the previous cover is no longer referenced.
            OldObjCover = Instantiate(CoverArtPrefab);
            OldObjCover.transform.parent = base.gameObject.transform;
            OldObjCover.transform.localScale = Vector3.one;
            OldObjCover.transform.forward = newDir;
            OldObjCover.transform.position = base.gameObject.transform.position;

            // Same depth push as the attached piece's cover: twice the extent on the dominant view
            // axis plus 0.0001.
            if (absDir.z >= absDir.x && absDir.z >= absDir.y)
            {
                OldObjCover.transform.position -= newDir * (GetComponent<MeshRenderer>().bounds.extents.z * 2 + .0001f);
            }
            else if (absDir.x >= absDir.z && absDir.x >= absDir.y)
            {
                OldObjCover.transform.position -= newDir * (GetComponent<MeshRenderer>().bounds.extents.x * 2 + .0001f);
            }
            else if (absDir.y >= absDir.z && absDir.y >= absDir.x)
            {
                OldObjCover.transform.position -= newDir * (GetComponent<MeshRenderer>().bounds.extents.y * 2 + .0001f);
            }

            return DraggingArtObj.transform;
        }

        /// <summary>
        /// Sets the dragging art object to the same location as the object that originated the dragging gesture.
        /// </summary>
        public void DropDraggingArt()
        {
            // Brings child 0 back to the copy's origin, undoing the 0.5 lift, so the dropped piece
            // lines up with where the copy sits.
            DraggingArtObj.transform.GetChild(0).localPosition = Vector3.zero;
        }

        /// <summary>
        /// Lifts child 0 0.5 units toward the camera again, matching the offset used when the copy
        /// is built.
        /// </summary>
        public void ReturnToDraggingArt()
        {
            DraggingArtObj.transform.GetChild(0).position = DraggingArtObj.transform.position + Vector3.Normalize(Camera.main.transform.forward) * 0.5f;
        }

        /// <summary>
        /// Destroys or resets the dragging art.
        /// </summary>
        public void ResetDraggingArt()
        {
            // The copy is destroyed here, not hidden, so the next drag builds a fresh one.
            Destroy(DraggingArtObj);
            Destroy(OldObjCover);
            if (base.gameObject.GetComponentInChildren<DropLocation>() != null && base.gameObject.GetComponentInChildren<DropLocation>().DroppedInTransform != null)
            {
                DropLocation targetdropLocation = base.gameObject.GetComponentInChildren<DropLocation>();
                // Also removes the cover made for a piece attached in this art's drop location.
                Destroy(targetdropLocation.DroppedInTransform.GetComponent<DraggableArtData>().ArtCoverWhileAttachedAndDragging);
            }
        }
    }
}
