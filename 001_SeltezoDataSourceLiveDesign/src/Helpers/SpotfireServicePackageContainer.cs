/*
 * Holds one package under the InstalledModule property.
 */
namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireServicePackageContainer
    {
        public SpotfireServicePackage InstalledModule { get; set; }
    }
}
