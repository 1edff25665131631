/*
 * A builder that is cleared, given IUIElementNavigation elements one by one, and then built.
 */
namespace Albeza.Utilities.Navigations
{
    public interface INavigationBuilder
    {
        void Clear();
        void AddElement(IUIElementNavigation p_element);
        void Build();
    }
}
