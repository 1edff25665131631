/*
 * Tracks one user's completion state for the table-of-contents entry given by toc_id, with a
 * sent-to-server flag.
 */
using System;

namespace DBConnectionClasses
{
    public class UserTOC
    {
        public string userEmail { get; set; }
        public int toc_id { get; set; }
        public bool sentToServer { get; set; }
        public string completionState { get; set; }
        public DateTime lastUpdated { get; set; }
    }
}
