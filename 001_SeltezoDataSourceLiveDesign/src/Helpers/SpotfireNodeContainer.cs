/*
 * Groups a node with the service containers on it; Services starts empty for callers to fill.
 */
using System.Collections.Generic;

namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireNodeContainer
    {
        public SpotfireNodeContainer()
        {
            Services = new List<SpotfireNodeServiceContainer>();
        }

        public SpotfireNode Node { get; set; }

        public List<SpotfireNodeServiceContainer> Services { get; set; }
    }
}
