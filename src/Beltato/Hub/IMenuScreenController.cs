/*
 * Show and hide contract with an isShowing flag; ISubscriptionScreenController extends it.
 */
namespace Beltato.Hub
{
    public interface IMenuScreenController
    {
        bool isShowing { get; }

        void Hide();
        void Show();
    }
}
