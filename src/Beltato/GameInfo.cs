/*
 * Abstract base that records the content type and ID of an instance, and only the constructor sets
 * them.
 */
namespace Beltato
{
    public abstract class GameInfo
    {
        public ContentType currentContentType { get; private set; }
        public int contentID { get; private set; }

        /// <summary>
        /// Each accessor casts this to one subclass, so reading the wrong accessor throws
        /// InvalidCastException at runtime.
        /// </summary>
        public StrategyInfo Strategy { get { return (StrategyInfo)this; } }
        public LessonsInfo Lessons { get { return (LessonsInfo)this; } }
        public SimulateInfo Simulate { get { return (SimulateInfo)this; } }
        public CompeteInfo Compete { get { return (CompeteInfo)this; } }
        public ActivityInfo Activity { get { return (ActivityInfo)this; } }

        public GameInfo(ContentType p_currentContentType, int p_contentID)
        {
            currentContentType = p_currentContentType;
            contentID = p_contentID;
        }
    }
}
