using Albeza.Utilities;

namespace Beltato.Hub
{
    /// <summary>
    /// A UI button the Hub controllers listen to, enable and show or hide.
    /// </summary>
    public interface IButton : IButtonClickable
    {
        bool interactable { get; set; }

        void SetActive(bool p_active);
    }
}
