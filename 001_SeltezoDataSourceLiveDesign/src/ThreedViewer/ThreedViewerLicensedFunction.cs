/*
 * Declares a Spotfire custom license whose nested Functions class, hiding the base one through
 * new, exposes a single static LicensedFunction built from product, feature and description
 * strings.
 */
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.License;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer {
    public sealed class ThreedViewerLicensedFunction : CustomLicense {
        public ThreedViewerLicensedFunction()
            : base() {
        }

        public new sealed class Functions : CustomLicense.Functions {
            public Functions()
                : base() {
            }

            /// <summary>
            /// Static field, so the LicensedFunction is created once, during static initialization
            /// of Functions, and shared by every caller.
            /// </summary>
            public static LicensedFunction ThreedViewerLicensedFunction =
                CustomLicense.Functions.CreateLicensedFunction(product: "LDConnector", feature: "Seltezo 3d Viewer", description: "License for the 3d viewer by Seltezo");
        }
    }
}
