/*
 * Creates product views, exposes them as an array and applies a ModeType skin.
 */
using UnityEngine;

namespace Beltato.Hub
{
    public interface ISubscriptionProductsCreator
    {
        ISubscriptionProductView[] products { get; }

        void CreateProducts();

        void SetProductsSkinForMode(ModeType p_mode);
    }
}
