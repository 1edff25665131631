using UnityEngine;

namespace Beltato.Hub
{
    /// <summary>
    /// The banner icons of the subscription screen, each set in the scene for the features it
    /// covers.
    /// </summary>
    public class SubscriptionBannerInfoProvider : MonoBehaviour, ISubscriptionBannerIconProvider
    {
        [SerializeField] private SubscriptionBannerInfo[] _banners = new SubscriptionBannerInfo[0];

        /// <summary>
        /// The first banner listing the feature wins; with none, the default struct is returned.
        /// </summary>
        public SubscriptionBannerInfo GetIconForFeature(string p_feature)
        {
            int index = FindBannerIndex(p_feature);
            return index >= 0 ? _banners[index] : default(SubscriptionBannerInfo);
        }

        public bool HasIconForFeature(string p_feature)
        {
            return FindBannerIndex(p_feature) >= 0;
        }

        private int FindBannerIndex(string p_feature)
        {
            for (int i = 0; i < _banners.Length; i++)
            {
                if (_banners[i].features != null && System.Array.IndexOf(_banners[i].features, p_feature) >= 0)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
