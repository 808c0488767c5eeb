/*
 * Declares a custom license with one licensed function, giving its id, display name and
 * description; the function is created once, when the nested Functions class is initialized.
 */
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.License;

namespace MashupWebPanel.Core.Context
{
    public sealed class MashupWebPanelLicense : CustomLicense
    {
        public sealed class Functions : CustomLicense.Functions
        {
            public static readonly LicensedFunction seltezoWPLicense =
                CreateLicensedFunction("seltezoWPLicense", "Seltezo Web Panel", "Web panels showing an outside web application.");
        }
    }
}
