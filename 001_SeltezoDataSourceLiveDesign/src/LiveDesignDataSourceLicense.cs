using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.License;

namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// Licence of the LiveDesign connector: the data source, its renderers, panels and tools.
    /// </summary>
    public sealed class LiveDesignDataSourceLicense : CustomLicense
    {
        public LiveDesignDataSourceLicense()
        {
        }

        public new sealed class Functions : CustomLicense.Functions
        {
            public Functions()
            {
            }

            public static LicensedFunction LiveDesignDataSourceLicensedFunction = CreateLicensedFunction(
                "LDConnector", "Seltezo LiveDesign Connector", "License for the Live Design connector by Seltezo");
        }
    }
}
