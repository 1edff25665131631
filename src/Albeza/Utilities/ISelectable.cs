/*
 * Anything that reports whether it is interactable and can be selected.
 */
namespace Albeza.Utilities
{
    public interface ISelectable
    {
        bool IsInteractable();

        void Select();
    }
}
