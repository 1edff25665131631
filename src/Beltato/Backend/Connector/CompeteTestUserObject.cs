/*
 * Keeps a tester's compete record as values fixed at construction, since every setter is private.
 */
using System;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// A tester's saved compete dates and flags, as the competeTest endpoint returns them.
    /// </summary>
    public class CompeteTestUserObject
    {
        /// <summary>
        /// Each argument is stored as given, with no check, so a null e-mail or default dates pass
        /// straight through; the three dates share one type, so callers must keep their order.
        /// </summary>
        public CompeteTestUserObject(string p_userEmail, DateTime p_currentDate, DateTime p_startDate, DateTime p_latestDate, bool p_testMode, bool p_firstPlayAttempt)
        {
            UserEmail = p_userEmail;
            CurrentDate = p_currentDate;
            StartDate = p_startDate;
            LatestDate = p_latestDate;
            TestMode = p_testMode;
            FirstPlayAttempt = p_firstPlayAttempt;
        }

        public string UserEmail { get; private set; }

        public DateTime CurrentDate { get; private set; }

        public DateTime StartDate { get; private set; }

        public DateTime LatestDate { get; private set; }

        public bool TestMode { get; private set; }

        public bool FirstPlayAttempt { get; private set; }
    }
}
