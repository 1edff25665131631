/*
 * Builds the visual that follows the pointer while this art object is dragged, plus a cover placed
 * over the original. On the first build the object is cloned and the clone is stripped of
 * colliders, children, its DraggableArt component and its gesture listeners. Then an empty first
 * child is added that carries a switchable collider and a listener forwarding drags to the
 * caller's handler. If a DropLocation below this object holds a dropped item, that item is copied
 * onto the clone and a cover is also put over the original item. Later builds just reactivate the
 * cached clone. DropDraggingArt and ReturnToDraggingArt move that first child, and
 * ResetDraggingArt destroys everything the builds created.
 */
using System;
using briraTix.Explore.Controls.DragDrop;
using UnityEngine;

public class SandboxValueStrategyBorderedDraggableArt : MonoBehaviour, DraggableArt
{
    /// <summary>
    /// Cached clone. It is rebuilt only after ResetDraggingArt destroys it, because Unity's == null
    /// is true for destroyed objects.
    /// </summary>
    private GameObject DraggingArtObj;
    /// <summary>
    /// A new cover is instantiated on every build and destroyed only by ResetDraggingArt.
    /// </summary>
    private GameObject OldObjCover;

    public GameObject CoverArtPrefab;

    public Transform BuildDraggingArt(Draggable p_originalDraggable, HandlerDrag Drag)
    {
        Vector3 l_CamForward = Vector3.Normalize(Camera.main.transform.forward);
        if (DraggingArtObj == null)
        {
            DraggingArtObj = Instantiate(gameObject);
            foreach(Collider l_Collider in DraggingArtObj.GetComponents<Collider>())
            {
                DestroyObject(l_Collider);
            }

            // The loop runs backwards so the indices of children not yet visited stay valid while
            // it goes.
            for (int i = DraggingArtObj.transform.childCount - 1; i > -1; i--)
            {
                Destroy(DraggingArtObj.transform.GetChild(i).gameObject);
            }

            Destroy(DraggingArtObj.GetComponent(typeof(DraggableArt)));
            // The clone carries a link back to the draggable it stands for.
            DraggingArtObj.AddComponent<DraggableArtData>().OriginalDraggable = p_originalDraggable;

            foreach (FingerGestureListener teste in DraggingArtObj.GetComponents<FingerGestureListener>())
            {
                Destroy(teste);
            }

            GameObject l_StrategyCoverLocation = new GameObject();
            l_StrategyCoverLocation.transform.parent = DraggingArtObj.transform;
            // Making it the first sibling keeps it at index 0. The GetChild(0) calls later rely on
            // this, and Unity's Destroy only removes the old children at the end of the frame.
            l_StrategyCoverLocation.transform.SetAsFirstSibling();
            l_StrategyCoverLocation.transform.localScale = Vector3.one;

            BoxCollider l_TempBoxCollider = l_StrategyCoverLocation.AddComponent<BoxCollider>();
            // The collider starts off, and the drag callback below turns it off at drag start and
            // back on at drag end.
            l_TempBoxCollider.enabled = false;

            l_StrategyCoverLocation.AddComponent<Rigidbody>().isKinematic = true;
            FingerGestureListener l_StrategyCoverListener = l_StrategyCoverLocation.AddComponent<FingerGestureListener>();

            l_StrategyCoverListener.onDrag += delegate (DragGesture p_dragGesture)
            {
                if (p_dragGesture.Phase == ContinuousGesturePhase.Started)
                {
                    l_TempBoxCollider.enabled = false;
                }
                else if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
                {
                    l_TempBoxCollider.enabled = true;
                }
                // The drag is forwarded for every phase, after the collider toggle.
                if (Drag != null)
                {
                    Drag(p_dragGesture);
                }
            };

            DraggingArtObj.transform.forward = l_CamForward;

            DropLocation l_RatioLocation = gameObject.GetComponentInChildren<DropLocation>();

            if (l_RatioLocation != null && l_RatioLocation.DroppedInTransform != null)
            {
                GameObject l_RatioCopy = Instantiate(l_RatioLocation.DroppedInTransform.gameObject);
                // The copy's first child is removed so only the item itself is carried.
                Destroy(l_RatioCopy.transform.GetChild(0).gameObject);
                l_RatioCopy.transform.forward = DraggingArtObj.transform.forward;
                l_RatioCopy.transform.parent = DraggingArtObj.transform;
                // The copy keeps the same offset from the clone that the dropped item has from
                // this object.
                Vector3 l_CopyPositionOffset = l_RatioLocation.DroppedInTransform.position - transform.position;
                l_RatioCopy.transform.position = DraggingArtObj.transform.position + l_CopyPositionOffset;

                DraggableArtData l_RatioArtData = l_RatioLocation.DroppedInTransform.GetComponent<DraggableArtData>();

                l_RatioArtData.ArtCoverWhileAttachedAndDragging = Instantiate(CoverArtPrefab);
                l_RatioArtData.ArtCoverWhileAttachedAndDragging.transform.parent = l_RatioLocation.DroppedInTransform;
                l_RatioArtData.ArtCoverWhileAttachedAndDragging.transform.localScale = Vector3.one;
                l_RatioArtData.ArtCoverWhileAttachedAndDragging.transform.forward = l_CamForward;
                l_RatioArtData.ArtCoverWhileAttachedAndDragging.transform.position = l_RatioLocation.DroppedInTransform.position;

                // The cover moves toward the camera by twice this object's extent on the axis
                // where the normalized camera direction has the largest signed component, plus
                // 0.0001. With forward (0, 0, 1) and extents.z 0.05 it moves back 0.1001.
                if (l_CamForward.z >= l_CamForward.x && l_CamForward.z >= l_CamForward.y)
                {
                    l_RatioArtData.ArtCoverWhileAttachedAndDragging.transform.position -= l_CamForward * (gameObject.GetComponent<MeshRenderer>().bounds.extents.z * 2 + 0.0001f);
                }
                else if (l_CamForward.x >= l_CamForward.z && l_CamForward.x >= l_CamForward.y)
                {
                    l_RatioArtData.ArtCoverWhileAttachedAndDragging.transform.position -= l_CamForward * (gameObject.GetComponent<MeshRenderer>().bounds.extents.x * 2 + 0.0001f);
                }
                else if (l_CamForward.y >= l_CamForward.z && l_CamForward.y >= l_CamForward.x)
                {
                    l_RatioArtData.ArtCoverWhileAttachedAndDragging.transform.position -= l_CamForward * (gameObject.GetComponent<MeshRenderer>().bounds.extents.y * 2 + 0.0001f);
                }

                l_RatioArtData.ArtCoverWhileAttachedAndDragging.transform.parent = l_RatioLocation.DroppedInTransform;

                l_RatioArtData.ArtCoverWhileAttachedAndDragging.name += "CoverBox";
            }

            l_StrategyCoverListener.AInitialize();
        }
        else
        {
            DraggingArtObj.SetActive(true);
        }

        // Pushes the listener child 0.5 units along the camera's view direction. DropDraggingArt
        // resets it to the clone's origin and ReturnToDraggingArt pushes it out again.
        DraggingArtObj.transform.GetChild(0).position = DraggingArtObj.transform.position + l_CamForward * 0.5f;

        OldObjCover = Instantiate(CoverArtPrefab);
        OldObjCover.transform.parent = gameObject.transform;
        OldObjCover.transform.localScale = Vector3.one;
        OldObjCover.transform.forward = l_CamForward;
        OldObjCover.transform.position = gameObject.transform.position;

        // Same placement rule as the dropped item's cover, applied to this object.
        if (l_CamForward.z >= l_CamForward.x && l_CamForward.z >= l_CamForward.y)
        {
            OldObjCover.transform.position -= l_CamForward * (gameObject.GetComponent<MeshRenderer>().bounds.extents.z * 2 + 0.0001f);
        }
        else if (l_CamForward.x >= l_CamForward.z && l_CamForward.x >= l_CamForward.y)
        {
            OldObjCover.transform.position -= l_CamForward * (gameObject.GetComponent<MeshRenderer>().bounds.extents.x * 2 + 0.0001f);
        }
        else if (l_CamForward.y >= l_CamForward.z && l_CamForward.y >= l_CamForward.x)
        {
            OldObjCover.transform.position -= l_CamForward * (gameObject.GetComponent<MeshRenderer>().bounds.extents.y * 2 + 0.0001f);
        }

        // Called on every build, including when the cached clone is only reactivated.
        MeshCreation.NewSelectionBoxGameObject(DraggingArtObj.transform, Color.black, true);

        return DraggingArtObj.transform;
    }

    public void DropDraggingArt()
    {
        // This assumes BuildDraggingArt has run; before that DraggingArtObj is null.
        DraggingArtObj.transform.GetChild(0).localPosition = Vector3.zero;
    }

    public void ReturnToDraggingArt()
    {
        DraggingArtObj.transform.GetChild(0).position = DraggingArtObj.transform.position + Vector3.Normalize(Camera.main.transform.forward) * 0.5f;
    }

    public void ResetDraggingArt()
    {
        Destroy(DraggingArtObj);
        Destroy(OldObjCover);

        DropLocation l_RatioLocation = gameObject.GetComponentInChildren<DropLocation>();

        if (l_RatioLocation != null && l_RatioLocation.DroppedInTransform != null)
        {
            // Removes the cover that BuildDraggingArt put on the dropped item, if an item is still
            // attached.
            Destroy(l_RatioLocation.DroppedInTransform.GetComponent<DraggableArtData>().ArtCoverWhileAttachedAndDragging);
        }
    }
}
