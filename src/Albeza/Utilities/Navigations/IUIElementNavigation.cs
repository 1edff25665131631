namespace Albeza.Utilities.Navigations
{
    /// <summary>
    /// A UI element that NavigationBuilder links to its neighbours by its y position.
    /// </summary>
    public interface IUIElementNavigation : INavigation, IPosition2D
    {
    }
}
