/*
 * Declares the Spotfire licensed function that RendererAddin passes to the renderer factory and
 * that CheckLicense queries through the license manager.
 */
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.License;

namespace Seltezo.Renderers.Utils
{

    public class RendererLicense:CustomLicense
    {

        public sealed class Functions : CustomLicense.Functions
        {
            public static LicensedFunction RendererLicensedFunction = CreateLicensedFunction("Seltezo.Renderers", "Seltezo Renderers", "Licensed function that allow usage of Seltezo renderers for molecules.");

        }

    }
}
