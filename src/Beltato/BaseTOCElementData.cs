/*
 * Turns table-of-contents entries (TOCVO) into per-row element data for a menu, with subclasses
 * adding the extra fields each kind of entry needs. The base constructor copies title, mode, type
 * and id from the TOCVO and derives the connection mode and row height. Each subclass runs its
 * parent's constructor first and then reads its own extra field. Entries form a tree through
 * parent and listChildren, and listeners on onUpdate are told when the lock state changes.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Beltato
{
    public abstract class BaseTOCElementData
    {
        public TOCVO tocVO;
        public string contentID;
        public int height;
        public bool isLocked;
        public bool isValid;

        public string textMessage;
        public string textSideNote;

        public bool isFoldedOut;
        public bool isSelected;

        public ConnectionMode connectionMode;
        public ModeType modeType;
        public ContentType contentType;

        public BaseTOCElementData parent;
        public List<BaseTOCElementData> listChildren;

        public System.Action onUpdate;

        public BaseTOCElementData() { }

        public BaseTOCElementData(TOCVO p_tocVO)
        {
            tocVO = p_tocVO;
            textMessage = p_tocVO.title;
            modeType = p_tocVO.mode;
            contentType = p_tocVO.type;
            contentID = p_tocVO.id.ToString();
            connectionMode = p_tocVO.requireInternetConnection
                ? ConnectionMode.ONLINE
                : ConnectionMode.ANY;

            // Lesson entries get height 1 and every other content type gets 0.
            height = p_tocVO.type == ContentType.LESSON ? 1 : 0;
        }

        /// <summary>
        /// onUpdate fires only on a real change, so passing the current value again does nothing.
        /// </summary>
        public void UpdateLockedStatus(bool p_newLockStatus)
        {
            if (p_newLockStatus != isLocked)
            {
                isLocked = p_newLockStatus;

                onUpdate?.Invoke();
            }
        }

        /// <summary>
        /// Recurses up the parent chain; the root returns 0.0f, so as written every element ends
        /// with the root's value.
        /// </summary>
        public float GetLeftOffset()
        {
            return parent != null ? parent.GetLeftOffset() : 0.0f;
        }

        /// <summary>
        /// An element with no parent counts as a parent (top-level row), whatever listChildren
        /// holds.
        /// </summary>
        public bool isParent
        {
            get => parent == null;
        }

        public bool isChild
        {
            get => parent != null;
        }

        public bool isHeader
        {
            get => contentType == ContentType.HEADER;
        }
    }

    public class DefaultTOCElementData : BaseTOCElementData
    {
        public bool isComplete;

        public DefaultTOCElementData(TOCVO p_tocVO) : base(p_tocVO)
        {
            // Only the FINISHED completion state counts as complete.
            isComplete = p_tocVO.completionState == TOCVO.TOCVOStateType.FINISHED;
        }
    }

    public class StrategyTOCElementData : DefaultTOCElementData
    {
        public StrategyType strategyType;

        public StrategyTOCElementData(TOCVO p_tocVO) : base(p_tocVO)
        {
            // The scenario number is cast straight to StrategyType, so values outside the enum
            // pass through unchecked.
            strategyType = (StrategyType)p_tocVO.scenario;
        }
    }

    public class LessonsTOCElementData : StrategyTOCElementData
    {
        public int level;

        public LessonsTOCElementData(TOCVO p_tocVO) : base(p_tocVO)
        {
            level = p_tocVO.level;
        }
    }

    /// <summary>
    /// Has no TOCVO constructor, so it uses the empty base constructor and every inherited field
    /// keeps its default, including a null tocVO.
    /// </summary>
    public class CompeteTOCElementData : BaseTOCElementData
    {
        public bool isAddPortfolio;
        public PortfolioType portfolioType;

        public System.DateTime creationDate;
        public StrategyType strategyType;
    }

    public class ActivityTOCElementData : DefaultTOCElementData
    {
        public ActivityType activityType;

        public ActivityTOCElementData(TOCVO p_tocVO) : base(p_tocVO)
        {
            // STATS and LEADERBOARDS map to their activity pages; any other content type gets
            // NONE.
            switch (p_tocVO.type)
            {
                case ContentType.STATS:
                    activityType = ActivityType.STATS_PAGE;
                    break;

                case ContentType.LEADERBOARDS:
                    activityType = ActivityType.LEADERBOARDS;
                    break;

                default:
                    activityType = ActivityType.NONE;
                    break;
            }
        }
    }
}
