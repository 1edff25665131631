using System;
using UnityEngine;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Records how far one user has got on one TOC entry.
    /// </summary>
    public class UserTOCObject
    {
        public UserTOCObject(string p_userID, int p_tocID, DateTime p_lastUpdated, TOCVO.TOCVOStateType p_completionState)
        {
            // p_userID is stored as userEmail, so the value the caller passes as an id is read
            // back under that name.
            userEmail = p_userID;
            tocID = p_tocID;
            lastUpdated = p_lastUpdated;
            completionState = p_completionState;
        }

        /// <summary>
        /// User ID
        /// </summary>
        public string userEmail { get; private set; }

        /// <summary>
        /// TOC ID
        /// </summary>
        public int tocID { get; private set; }

        /// <summary>
        /// Last update
        /// </summary>
        public DateTime lastUpdated { get; private set; }

        /// <summary>
        /// Object completion state
        /// </summary>
        public TOCVO.TOCVOStateType completionState { get; private set; }

    }
}
