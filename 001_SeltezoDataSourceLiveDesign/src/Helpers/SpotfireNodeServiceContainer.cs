/*
 * Pairs an installed service with its instances; ServiceInstances starts empty and GetNodeServices
 * adds instances matched by service id.
 */
using System.Collections.Generic;

namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireNodeServiceContainer
    {
        public SpotfireNodeServiceContainer()
        {
            ServiceInstances = new List<SpotfireNodeService>();
        }
        
        public SpotfireNodeService InstalledService { get; set; }

        public List<SpotfireNodeService> ServiceInstances { get; set; }
    }
}
