namespace Albeza.Utilities
{
    /// <summary>
    /// The name under which the subscription screen holds a DefaultUIImage.
    /// </summary>
    public class UIImageComponent : DefaultUIImage
    {
    }
}
