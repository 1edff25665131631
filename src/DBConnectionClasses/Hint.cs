/*
 * Describes one hint: its delays, state and type, mobile and standalone text, end-condition type,
 * and the region, mode and strategy it carries.
 */
using UnityEngine;

namespace DBConnectionClasses
{
    public class Hint
    {
        public int ID { get; set; }
        /// <summary>
        /// Both delays are plain ints, and no unit is given here.
        /// </summary>
        public int initialDelay { get; set; }
        public int finalDelay { get; set; }
        public string state { get; set; }
        public string type { get; set; }
        public string mobileText { get; set; }
        public string standaloneText { get; set; }
        public string endConditionType { get; set; }
        public string region { get; set; }
        public string mode { get; set; }
        public string strategy { get; set; }
    }
}
