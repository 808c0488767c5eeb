/*
 * A package name and version, with an optional id.
 */
namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireServicePackage
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
