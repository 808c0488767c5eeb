/*
 * Plain data holder for an area's Guid, name and default flag.
 */
namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    public class SpotfireArea
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public bool Default { get; set; }
    }
}
