/*
 * Data holders describing a distribution and the extension packages it lists. The constructor
 * starts Packages as an empty list, so callers can add to it without a null check unless the
 * setter replaces it.
 */
using System.Collections.Generic;
using Seltezo.DataSource.LiveDesign.Helpers;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    public class SpotfireDistribution
    {
        public SpotfireDistribution()
        {
            Packages = new List<SpotfireExtensionPackage>();
        }

        public string InstanceId { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Area { get; set; }
        public List<SpotfireExtensionPackage> Packages { get; set; }
    }

    public class SpotfireExtensionPackage
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
