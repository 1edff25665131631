/*
 * Answers whether premium features are enabled, asked by StrategyType, by StrategyType with an out
 * CompeteFeatureProduct, or by a feature name string; CacheLocalValidatedPremiumFeatures takes an
 * e-mail and a completion callback.
 */
using Beltato.Analytics.Events;
using Beltato.Backend.Connector;
using System;
using System.Collections.Generic;
using Albeza;

namespace Beltato.Backend.Internal
{
   public interface IPremiumFeaturesController
   {
      List<string> listPremiumFeatures { get; }

      void CacheLocalValidatedPremiumFeatures(string p_userEmail, Action p_callbackFinish);

      void ClearPremiumFeatures();
      
      bool IsAnyCompeteFeatureEnabled();

      bool IsPremiumFeatureEnabled(StrategyType p_strategyType);

      bool IsPremiumFeatureEnabled(StrategyType p_strategyType, out CompeteFeatureProduct? out_competeFeature);

      bool IsPremiumFeatureEnabled(string p_requiredFeature);
   }
}
