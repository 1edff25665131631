/*
 * Pairs a bundle version string with the date it was saved.
 */
using System;

namespace DBConnectionClasses
{
    public class BeltatoBundleVersionTable
    {
        public string bundleVersion { get; set; }
        public DateTime saveDate { get; set; }
    }
}
