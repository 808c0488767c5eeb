// Stands in for the host API: an add-in's licence and the licensed functions it declares.
using Spotfire.Dxp.Framework.License;

namespace Spotfire.Dxp.Application.Extension
{
    public abstract class CustomLicense
    {
        protected CustomLicense()
        {
        }

        public abstract class Functions
        {
            protected Functions()
            {
            }

            protected static LicensedFunction CreateLicensedFunction(string product, string feature, string description)
            {
                return new LicensedFunction(product, feature);
            }
        }
    }
}
