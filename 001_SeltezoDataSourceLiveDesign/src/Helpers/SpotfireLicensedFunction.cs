/*
 * A licensed function name and whether it is enabled.
 */
namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireLicensedFunction
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
    }
}
