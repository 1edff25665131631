/*
 * Declares event arguments reporting whether a product purchase succeeded, and a value pair
 * linking a feature string to a product string.
 */
using System;

namespace Beltato
{
    public class OnBuyProductFinish : EventArgs
    {
        public OnBuyProductFinish(bool p_isSuccess)
        {
            this.IsSuccess = p_isSuccess;
        }

        public bool IsSuccess { get; private set; }

    }

    public struct CompeteFeatureProduct
    {
        public string feature;
        public string product;

        public CompeteFeatureProduct(string p_feature, string p_product)
        {
            this.feature = p_feature;
            this.product = p_product;
        }
    }
}
