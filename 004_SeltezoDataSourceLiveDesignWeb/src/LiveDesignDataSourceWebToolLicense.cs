/*
 * Defines a Spotfire custom license whose nested Functions class holds the single licensed
 * function for the web LiveDesign connector.
 */
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.License;

namespace Seltezo.DataSource.LiveDesign.Web
{
    public sealed class LiveDesignDataSourceWebToolLicense : Spotfire.Dxp.Application.Extension.CustomLicense
    {
        public LiveDesignDataSourceWebToolLicense()
        {
        }

        public sealed class Functions : Spotfire.Dxp.Application.Extension.CustomLicense.Functions
        {
            public Functions()
            {
            }

            /// <summary>
            /// Built once by the static initializer from three strings, in order: an identifier, a
            /// display name and a description.
            /// </summary>
            public static LicensedFunction LiveDesignDataSourceWebToolLicensedFunction = CreateLicensedFunction(
                "LDConnector", "Seltezo LiveDesign Connector", "License for the Live Design connector by Seltezo for web");
        }
    }
}
