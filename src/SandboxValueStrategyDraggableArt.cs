/*
 * Builds a drag visual for this art object by cloning it once and caching the clone. The clone
 * loses its colliders, its DraggableArt component, its gesture listeners and every child except
 * those named "RatioPrefab(Clone)". Each build also puts a cover over the original, pushed toward
 * the camera. Drop and return do nothing, and ResetDraggingArt destroys the clone and the cover,
 * so the next build clones again.
 */
using System;
using briraTix.Explore.Controls.DragDrop;
using UnityEngine;

public class SandboxValueStrategyDraggableArt : MonoBehaviour, DraggableArt
{
    private GameObject DraggingArtObj;
    private GameObject OldObjCover;

    public GameObject CoverArtPrefab;

    public Transform BuildDraggingArt(Draggable p_originalDraggable, HandlerDrag Drag)
    {
        Vector3 l_CamForward = Vector3.Normalize(Camera.main.transform.forward);
        if (DraggingArtObj == null)
        {
            // Only the first build clones. Later builds reactivate the cached clone until
            // ResetDraggingArt destroys it.
            DraggingArtObj = Instantiate(gameObject);
            foreach(Collider l_Collider in DraggingArtObj.GetComponents<Collider>())
            {
                DestroyObject(l_Collider);
            }

            for (int i = DraggingArtObj.transform.childCount - 1; i > -1; i--)
            {
                // Children with exactly this name stay on the clone. The loop runs backwards so
                // the remaining indices stay valid.
                if(DraggingArtObj.transform.GetChild(i).gameObject.name != "RatioPrefab(Clone)")
                {
                    Destroy(DraggingArtObj.transform.GetChild(i).gameObject);
                }                
            }

            Destroy(DraggingArtObj.GetComponent(typeof(DraggableArt)));
            // The clone carries a link back to the draggable it stands for.
            DraggingArtObj.AddComponent<DraggableArtData>().OriginalDraggable = p_originalDraggable;

            foreach (FingerGestureListener teste in DraggingArtObj.GetComponents<FingerGestureListener>())
            {
                Destroy(teste);
            }

            DraggingArtObj.transform.forward = l_CamForward;
            
        }
        else
        {
            DraggingArtObj.SetActive(true);
        }
        

        // A new cover is made on each build and parented to the original object.
        OldObjCover = Instantiate(CoverArtPrefab);
        OldObjCover.transform.parent = gameObject.transform;
        OldObjCover.transform.localScale = Vector3.one;
        OldObjCover.transform.forward = l_CamForward;
        OldObjCover.transform.position = gameObject.transform.position;

        // Moves the cover toward the camera by twice this object's extent on the axis where the
        // camera direction has the largest signed component, plus 0.0001. With forward (1, 0, 0)
        // and extents.x 0.2 that is 0.4001.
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

        return DraggingArtObj.transform;
    }

    public void DropDraggingArt()
    {
       
    }

    public void ReturnToDraggingArt()
    {
        
    }

    public void ResetDraggingArt()
    {
        // The next BuildDraggingArt sees the destroyed clone as null and builds a fresh one.
        Destroy(DraggingArtObj);
        Destroy(OldObjCover);               
    }
}
