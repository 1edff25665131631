/*
 * Loads every in-app feature description through the injected connector and replaces the contents
 * of the injected bucket with them. Nothing is written to a database table, and completion is
 * stamped with the local clock.
 */
using System;
using Beltato.Backend.Connector;
using Beltato.Backend.Internal;
using DBConnectionClasses;

namespace Beltato.Models
{
    public class IAPFeaturesDescriptionModel : ConnectionModel
    {
        private readonly IIAPFeatureDescriptionBucket _bucket;
        private readonly IIAPFeaturesDescriptionConnector _connector;

        public IAPFeaturesDescriptionModel(IIAPFeatureDescriptionBucket p_productsBucket, IIAPFeaturesDescriptionConnector p_connector)
        {
            _bucket = p_productsBucket;
            _connector = p_connector;
        }

        public override void AInitialize()
        {
        }

        public override void DataRequest(object[] p_params)
        {
            _connector.GetAllFeaturesDescriptions((p_isSuccess, p_featureDescriptions) =>
            {
                // A null list counts as failure even when the call succeeded, so the bucket is
                // cleared only when a replacement is at hand.
                if (p_featureDescriptions != null && p_isSuccess)
                {
                    _bucket.Clear();
                    _bucket.Add(p_featureDescriptions);
                    onUpdate?.Invoke(1);
                    onCompleted?.Invoke(1, DateTime.Now);
                }
                else
                {
                    onFailed?.Invoke((object[]) null);
                }
            });
        }
    }
}
