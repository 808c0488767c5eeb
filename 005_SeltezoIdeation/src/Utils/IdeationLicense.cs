using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.License;

namespace Seltezo.Ideation.Utils
{
    /// <summary>
    /// Provides a license implementation for the Ideation feature.
    /// </summary>
    public sealed class IdeationLicense : CustomLicense
    {
        public IdeationLicense()
        {
            
        }
        /// <summary>
        /// Provides license functionality for the Ideation feature.
        /// </summary>
        public sealed new class Functions : CustomLicense.Functions
        {
            /// <summary>
            /// The licensed-function name "Ideation" is shared by the tool and the panel factory.
            /// </summary>
            public static LicensedFunction IdeationLicensedFunction = CreateLicensedFunction("Ideation", "Seltezo Ideation for Spotfire", "Integration of Ideation application in Spotfire.");
        }
    }
}
