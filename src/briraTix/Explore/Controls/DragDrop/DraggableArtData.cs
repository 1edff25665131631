using UnityEngine;

namespace briraTix.Explore.Controls.DragDrop
{
    /// <summary>
    /// Temporary script alocated to dragging art instances, holds data about the instance, such as originating Draggable class.
    /// </summary>
    public class DraggableArtData : MonoBehaviour
    {
        /// <summary>
        /// Set on the dragging copy so the originating Draggable can be found without walking
        /// parents.
        /// </summary>
        public Draggable OriginalDraggable;
        public GameObject ArtCoverWhileAttachedAndDragging;
    }
}
