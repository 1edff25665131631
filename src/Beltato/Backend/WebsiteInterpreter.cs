/*
 * Passes a request to open the subscription learn-more page, with platform and region, to the
 * website connector held by ConnectorManager.
 */
using System.Security.Cryptography;
using UnityEngine;
using BestHTTP;
using Beltato.Backend;
using Beltato.Backend.Connector;

namespace Beltato.Backend
{
    public class WebsiteInterpreter
    {
        public void OpenSubscriptionLearnMoreURL(string p_platform, string p_region)
        {
            ConnectorManager.Beltato.websiteConnector.OpenSubscriptionLearnMoreURL(p_platform,p_region);
        }
    }
}
