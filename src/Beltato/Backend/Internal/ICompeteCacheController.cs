/*
 * Compete cache contract: DictPortfolioCache exposes PortfolioCache entries by string key, and
 * create-portfolio previews are started for an e-mail and date, stopped per StrategyType and read
 * back through a CompetePaginationObject callback.
 */
using Beltato.Backend.Connector;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato.Backend.Internal
{
   public interface ICompeteCacheController
   {
      Dictionary<string, PortfolioCache> DictPortfolioCache { get; }

      void ClearCache();
      void ClearCachedCreatedPortfolioPreview();
      void GetCachedCreatePortfolioPreview(StrategyType p_strategyType, Action<CompetePaginationObject> p_callbackFinish);

      void StartCacheCreatePortfolioPreview(string p_userEmail, DateTime p_date);
      void StopCacheCreatePortfolioPreview(StrategyType p_strategyType);
   }
}
