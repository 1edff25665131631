/*
 * Loads every in-app feature description in a single GET and maps each element of response.data to
 * an IAPFeatureDescriptionData. A bool reports success alongside the list. Unlike the data
 * connectors, this class derives directly from BaseBeltatoAPIConnector and uses the REQUIRED
 * process type with 1 as the fourth argument.
 */
using Beltato.Backend.Request;
using SimpleJSON;
using System;
using System.Collections.Generic;

namespace Beltato.Backend.Connector
{
    public class IAPFeatureDescriptionConnector : BaseBeltatoAPIConnector, IIAPFeaturesDescriptionConnector
    {
        public IAPFeatureDescriptionConnector() : base()
        {
            _urlEndpoint = "featureDescription";
        }

        public void GetAllFeaturesDescriptions(Action<bool, List<IAPFeatureDescriptionData>> p_callback)
        {
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.REQUIRED, 1, GetBaseURL(false) + "/", null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // On any error, the callback gets false and a null list, so callers must check the
                // flag before touching the list.
                if(p_eventArgs.Error != RequestErrorType.None)
                {
                    p_callback?.Invoke(false, null);
                    return;
                }

                JSONNode jsonData = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                List<IAPFeatureDescriptionData> listFeatures = new List<IAPFeatureDescriptionData>();
                for(int i = 0; i < jsonData.Count; i++)
                {
                    // Each feature's ID comes from the guid key; the banner and description fields
                    // map from snake_case keys.
                    IAPFeatureDescriptionData feature = new IAPFeatureDescriptionData()
                    {
                        featureID = jsonData[i]["guid"],
                        bannerTitle = jsonData[i]["banner_title"],
                        bannerBody = jsonData[i]["banner_body"],
                        description = jsonData[i]["description"]
                    };
                    listFeatures.Add(feature);
                }

                // An empty data array still reports true, together with an empty list.
                p_callback?.Invoke(true, listFeatures);
            });
        }
    }
}
