/*
 * Defines data holders derived from GameInfo, one per kind of content, each passing its content
 * type and ID straight to the base constructor. They carry only public mutable fields and contain
 * no logic.
 */
using System;
using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// Gathers the strategy, view, grid-display flag and card date shared by the lesson, simulate
    /// and compete holders.
    /// </summary>
    public abstract class StrategyInfo : GameInfo
    {
        public StrategyType currentStrategy;
        public View.ViewType currentView;
        public bool showingGridDisplay;
        public DateTime cardDate;

        public StrategyInfo(ContentType p_currentContentType, int p_contentID) : base(p_currentContentType, p_contentID)
        {

        }
    }


    public class LessonsInfo : StrategyInfo
    {
        public int currentContentNumber;

        public LessonsInfo(ContentType p_currentContentType, int p_contentID) : base(p_currentContentType, p_contentID)
        {
        }
    }

    public class SimulateInfo : StrategyInfo
    {
        public SimulateInfo(ContentType p_currentContentType, int p_contentID) : base(p_currentContentType, p_contentID)
        {
        }
    }

    public class CompeteInfo : StrategyInfo
    {
        public string currentPortfolioID;
        public AnalysisFrequencyType currentAnalysisFrequencyType;
        /// <summary>
        /// A new instance starts with this false, as C# defaults bool fields.
        /// </summary>
        public bool isInitialized;

        /// <summary>
        /// The ID defaults to 0, so callers may supply only the content type.
        /// </summary>
        public CompeteInfo(ContentType p_currentContentType, int p_contentID = 0) : base(p_currentContentType, p_contentID)
        {
        }
    }

    /// <summary>
    /// Derives from GameInfo directly, so it has none of the strategy fields.
    /// </summary>
    public class ActivityInfo : GameInfo
    {
        public ActivityType currentActivityType;

        public ActivityInfo(ContentType p_currentContentType, int p_contentID) : base(p_currentContentType, p_contentID)
        {
        }
    }
}
