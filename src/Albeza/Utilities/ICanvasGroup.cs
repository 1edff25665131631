/*
 * Canvas group view: alpha can be read and written, while interactable and blockRaycasts are
 * write-only.
 */
namespace Albeza.Utilities
{
    public interface ICanvasGroup
    {
        float alpha { get; set; }

        bool interactable { set; }

        bool blockRaycasts { set; }
    }
}
