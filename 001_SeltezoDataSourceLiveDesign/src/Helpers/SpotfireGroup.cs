/*
 * Holds a Spotfire group and the license containers granted to it; SetLicenses merges by license
 * name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireGroup
    {
        public SpotfireGroup()
        {
            SpotfireLicenses = new List<SpotfireLicenseContainer>();
        }

        public string Guid { get; set; }

        public string Name { get; set; }
        public string DisplayName { get; set; }


        public List<SpotfireLicenseContainer> SpotfireLicenses { get; set; }


        /// <summary>
        /// True when any license, enabled or not, has an enabled function with exactly this name.
        /// </summary>
        public bool HasLicenseFunction(string name)
        {
            return SpotfireLicenses.Any(l => l.Functions.Any(f => f.Name == name && f.Enabled));
        }

        /// <summary>
        /// Replaces by name: if a container with the same license name exists, the first such one
        /// is removed and the new one appended, so adding "LicA" twice keeps one entry, the latest.
        /// </summary>
        public void SetLicenses(IEnumerable<SpotfireLicenseContainer> licensesToAdd)
        {
            foreach (var spotfireLicenseContainer in licensesToAdd)
            {
                if (SpotfireLicenses.Any(lc => lc.License.Name == spotfireLicenseContainer.License.Name))
                {
                    SpotfireLicenses.Remove(SpotfireLicenses.First(lc => lc.License.Name == spotfireLicenseContainer.License.Name));
                }
                SpotfireLicenses.Add(spotfireLicenseContainer);
            }
        }

        /// <summary>
        /// Checks the license itself, not its functions, and requires it to be enabled.
        /// </summary>
        public bool HasLicense(string expectedLicense)
        {
            return SpotfireLicenses.Any(lc => lc.License.Name == expectedLicense && lc.License.Enabled);
        }
    }
}
