/*
 * Wraps the configuration of one installed service or instance.
 */
namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireNodeService
    {
        public SpotfireBaseServiceConfig BaseServiceConfig { get; set; }
    }
}
