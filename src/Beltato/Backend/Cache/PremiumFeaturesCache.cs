using System.Collections.Generic;

namespace Beltato.Backend.Cache
{
    /// <summary>
    /// Keeps the names of premium features in lower case, with no duplicates.
    /// </summary>
    public class PremiumFeaturesCache : ICache
    {
        /// <summary>
        /// List of all user premium features
        /// </summary>
        public List<string> listPremiumFeatures;

        public PremiumFeaturesCache()
        {
            InitializeListPremiumFeatures();
        }

        /// <summary>
        /// Add items to list of features
        /// </summary>
        /// <param name="p_listPremiumFeatures">List of premium features</param>
        public void AddToList(List<PremiumFeatureVO> p_listPremiumFeatures)
        {
            // Names are made lower case before the duplicate check, so "Charts" and "charts" count
            // as one entry. A null list or featureName throws an exception.
            for (int i = 0; i < p_listPremiumFeatures.Count; i++)
                if (!listPremiumFeatures.Contains(p_listPremiumFeatures[i].featureName.ToLower()))
                    listPremiumFeatures.Add(p_listPremiumFeatures[i].featureName.ToLower());
        }

        private void InitializeListPremiumFeatures()
        {
            listPremiumFeatures = new List<string>();
        }

        /// <summary>
        /// Replaces the list instead of clearing it, so anyone holding the old list keeps the old
        /// entries.
        /// </summary>
        public void Clear()
        {
            InitializeListPremiumFeatures();
        }
    }
}
