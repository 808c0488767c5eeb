/*
 * Pairs one license with the functions it grants; Functions starts as an empty list ready for
 * adding.
 */
using System.Collections.Generic;

namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireLicenseContainer
    {
        public SpotfireLicenseContainer()
        {
            Functions = new List<SpotfireLicensedFunction>();
        }

        public SpotfireLicense License { get; set; }

        public IList<SpotfireLicensedFunction> Functions { get; set; }
    }
}
