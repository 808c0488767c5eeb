/*
 * Declares a non-sealed Spotfire custom license with a nested Functions class that holds one
 * static LicensedFunction made from product, feature and description strings.
 */
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.License;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer.Utils {
    public class RendererLicense : CustomLicense {
        public RendererLicense()
            : base() {
        }

        public new sealed class Functions : CustomLicense.Functions {
            public Functions()
                : base() {
            }

            /// <summary>
            /// Created once when Functions is statically initialized. Because the new class hides
            /// the base Functions, callers reach this field as
            /// RendererLicense.Functions.RendererLicensedFunction.
            /// </summary>
            public static LicensedFunction RendererLicensedFunction =
                CustomLicense.Functions.CreateLicensedFunction(product: "Seltezo.Renderers", feature: "Seltezo Renderers", description: "Licensed function that allow usage of Seltezo renderers for molecules.");
        }
    }
}
