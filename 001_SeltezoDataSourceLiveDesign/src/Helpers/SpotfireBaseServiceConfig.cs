/*
 * Describes one Spotfire service or service instance as parsed from config tool output: identity,
 * capabilities, deployment area id, node id and configuration name; Capabilities starts as an
 * empty list.
 */
using System.Collections.Generic;

namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireBaseServiceConfig
    {
        public SpotfireBaseServiceConfig()
        {
            Capabilities = new List<string>();
        }

        public string Status { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public string Host { get; set; }

        public List<string> Capabilities { get; set; }

        public string DeploymentArea { get; set; }

        public string NodeId { get; set; }

        public string ServiceConfigName { get; set; }
    }
}
