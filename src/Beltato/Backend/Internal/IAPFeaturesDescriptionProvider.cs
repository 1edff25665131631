/*
 * Holds feature descriptions by featureID and answers lookups by lowercased id, falling back to
 * the "default" entry.
 */
using System.Collections.Generic;

namespace Beltato.Backend.Internal
{
    public class IAPFeaturesDescriptionProvider : IIAPFeatureDescriptionBucket, IIAPFeatureDescriptionProvider
    {
        private Dictionary<string, Connector.IAPFeatureDescriptionData> _data = new Dictionary<string, Connector.IAPFeatureDescriptionData>();

        public Connector.IAPFeatureDescriptionData GetDescriptionData(string p_featureID)
        {
            Connector.IAPFeatureDescriptionData res;
            // If neither the lowercased id nor "default" is present, res keeps the value the
            // failed TryGetValue set, the type's default.
            if (!_data.TryGetValue(p_featureID.ToLower(), out res))
                if (_data.ContainsKey("default"))
                {
                    res = _data["default"];
                }

            return res;
        }

        public bool HasDescription(string p_featureID)
        {
            return _data.ContainsKey(p_featureID.ToLower());
        }

        public void Add(List<Connector.IAPFeatureDescriptionData> p_listData)
        {
            // Keys keep the featureID as given, while lookups lowercase their argument, so lookups
            // match only featureIDs stored in lowercase; a featureID already present makes
            // Dictionary.Add throw.
            for (int i = 0; i < p_listData.Count; i++)
                _data.Add(p_listData[i].featureID, p_listData[i]);
        }

        public void Clear()
        {
            _data.Clear();
        }
    }
}
