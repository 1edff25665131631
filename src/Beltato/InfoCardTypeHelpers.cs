using System;

namespace Beltato
{
    /// <summary>
    /// Data that info card types carry in their value strings.
    /// </summary>
    public static class InfoCardTypeHelpers
    {
        /// <summary>
        /// The compete feature an info card presents and the page it opens on.
        /// </summary>
        [Serializable]
        public class CompeteFeatureData
        {
            public CompeteFeatureProduct competeFeature;
            public int page;

            public CompeteFeatureData(CompeteFeatureProduct p_competeFeature, int p_page)
            {
                competeFeature = p_competeFeature;
                page = p_page;
            }
        }
    }
}
