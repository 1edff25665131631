/*
 * Looks up banner icons by feature name; SubscriptionBannerInfo pairs one Sprite with its feature
 * names and is Serializable for the Inspector.
 */
using UnityEngine;

namespace Beltato.Hub
{
    public interface ISubscriptionBannerIconProvider
    {
        SubscriptionBannerInfo GetIconForFeature(string p_feature);
        bool HasIconForFeature(string p_feature);
    }

    public enum SpriteSchemeID
    {
        SUBSCRIPTION_SCREEN_BG
    }

    [System.Serializable]
    public struct SubscriptionBannerInfo
    {
        public string[] features;
        public Sprite icon;
    }
}
