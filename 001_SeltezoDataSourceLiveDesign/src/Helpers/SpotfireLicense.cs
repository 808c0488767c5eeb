/*
 * A license name and whether it is enabled.
 */
namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireLicense
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
    }
}
