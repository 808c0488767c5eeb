/*
 * Reads the add-in's bitmaps and login page text by name from the embedded resource set that the
 * manager is built with.
 */
using System.Drawing;
using System.Resources;

namespace Seltezo.DataFunctionPanel.Properties
{
    /// <summary>
    /// The add-in's resources (Resources.resx): its icons and the login panel's page.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The base name must match the embedded resource's full name, or every getter throws
        /// MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager ResourceManager = new ResourceManager("Seltezo.DataFunctionPanel.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap Panel
        {
            // A name missing from the set gives null, and a stored object that is not a Bitmap
            // makes the cast throw.
            get { return (Bitmap)ResourceManager.GetObject("Panel"); }
        }

        internal static Bitmap PP_DF_icon
        {
            get { return (Bitmap)ResourceManager.GetObject("PP_DF_icon"); }
        }

        internal static Bitmap seltezo_standard
        {
            get { return (Bitmap)ResourceManager.GetObject("seltezo_standard"); }
        }

        internal static string LoginPageHTML
        {
            get { return ResourceManager.GetString("LoginPageHTML"); }
        }

        internal static string LoginPageJs
        {
            get { return ResourceManager.GetString("LoginPageJs"); }
        }

        internal static string LoginPageCss
        {
            get { return ResourceManager.GetString("LoginPageCss"); }
        }
    }
}
