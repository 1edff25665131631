namespace Beltato
{
    /// <summary>
    /// An event a view raises for the steps that drive it.
    /// </summary>
    public interface IViewEvent
    {
    }

    /// <summary>
    /// The events every view raises.
    /// </summary>
    public interface IViewEvents : IOnTapViewEvent
    {
    }
}
