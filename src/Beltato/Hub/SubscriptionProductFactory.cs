using UnityEngine;

namespace Beltato.Hub
{
    /// <summary>
    /// Makes one product view per call, a copy of the prefab under the products parent, skinned by
    /// its own colour scheme.
    /// </summary>
    public class SubscriptionProductFactory : ISubscriptionProductFactory
    {
        private readonly SubscriptionProductView _prefab;
        private readonly Transform _parent;

        public SubscriptionProductFactory(SubscriptionProductView p_prefab, Transform p_parent)
        {
            _prefab = p_prefab;
            _parent = p_parent;
        }

        public ISubscriptionProductView Create()
        {
            SubscriptionProductView view = Object.Instantiate(_prefab, _parent);
            view.SetSkinSchemeService(new ModeColorSkinSchemeService(view.colorSchemeProvider));
            return view;
        }
    }
}
