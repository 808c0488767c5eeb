/*
 * Identifies a server node by id, server name and port.
 */
namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireNode
    {
        public string Id { get; set; }

        public string ServerName { get; set; }

        public int Port { get; set; }
    }
}
