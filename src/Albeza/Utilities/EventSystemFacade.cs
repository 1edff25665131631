/*
 * Reads and clears the selection of the current EventSystem, and does nothing when there is none.
 */
using UnityEngine.EventSystems;

namespace Albeza.Utilities
{
    /// <summary>
    /// The current EventSystem's selection behind IEventSystem.
    /// </summary>
    public class EventSystemFacade : IEventSystem
    {
        public bool hasSelection => EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null;

        public void DeselectAll()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
}
