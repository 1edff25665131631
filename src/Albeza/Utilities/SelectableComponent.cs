using UnityEngine;
using UnityEngine.UI;

namespace Albeza.Utilities
{
    /// <summary>
    /// Puts the Selectable of its object (an input field, say) behind ISelectable, so that
    /// SelectableSwitcher can move the selection with Tab.
    /// </summary>
    [RequireComponent(typeof(Selectable))]
    public class SelectableComponent : MonoBehaviour, ISelectable
    {
        public bool IsInteractable()
        {
            return GetComponent<Selectable>().IsInteractable();
        }

        public void Select()
        {
            GetComponent<Selectable>().Select();
        }
    }
}
