/*
 * Banner title, body and description for one feature ID; the connector returns every entry in one
 * list, together with a success flag.
 */
using System;
using System.Collections.Generic;

namespace Beltato.Backend.Connector
{
    public struct IAPFeatureDescriptionData
    {
        public string featureID;
        public string bannerTitle;
        public string bannerBody;
        public string description;
    }

    public interface IIAPFeaturesDescriptionConnector
    {
        void GetAllFeaturesDescriptions(Action<bool, List<IAPFeatureDescriptionData>> p_callback);
    }
}
