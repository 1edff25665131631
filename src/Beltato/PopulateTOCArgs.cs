/*
 * Holds argument objects for filling a table of contents. The compete variant carries the selected
 * analysis frequency and a dictionary of portfolio caches keyed by string.
 */
using System;

namespace Beltato {
    public abstract class PopulateTOCArgs {
        protected PopulateTOCArgs() { }
    }

    public class PopulateCompeteTOCArgs : PopulateTOCArgs {
        /// <summary>
        /// The timeframe that was selected for the game.
        /// </summary>
        public AnalysisFrequencyType AnalysisFrequencyType { get; private set; }
        public DateTime CardDate { get; private set; }
        public DateTime PeriodStartDate { get; private set; }

        /// <summary>
        /// The constructor stores the caller's dictionary reference, so later changes the caller
        /// makes to it are visible here.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, PortfolioCache> DictPortfolioCache { get; private set; }

        public PopulateCompeteTOCArgs(AnalysisFrequencyType p_analysisFrequencyType, System.Collections.Generic.Dictionary<string, PortfolioCache> p_dictPortfolioCache) {
            this.AnalysisFrequencyType = p_analysisFrequencyType;
            this.DictPortfolioCache = p_dictPortfolioCache;
        }
    }
}
