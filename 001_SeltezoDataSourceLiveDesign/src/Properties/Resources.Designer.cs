// Strongly typed access to Resources.resx: the images and SVG icons the add-in reads (blank placeholders).
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Seltezo.DataSource.LiveDesign.Properties
{
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new ResourceManager("Seltezo.DataSource.LiveDesign.Properties.Resources", typeof(Resources).Assembly)); }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap working
        {
            get { return (Bitmap)ResourceManager.GetObject("working", Culture); }
        }

        internal static Bitmap OK
        {
            get { return (Bitmap)ResourceManager.GetObject("OK", Culture); }
        }

        internal static Bitmap KO
        {
            get { return (Bitmap)ResourceManager.GetObject("KO", Culture); }
        }

        internal static Bitmap Warning
        {
            get { return (Bitmap)ResourceManager.GetObject("Warning", Culture); }
        }

        internal static Bitmap Question
        {
            get { return (Bitmap)ResourceManager.GetObject("Question", Culture); }
        }

        internal static Bitmap FileDownload
        {
            get { return (Bitmap)ResourceManager.GetObject("FileDownload", Culture); }
        }

        internal static Bitmap _3dViz
        {
            get { return (Bitmap)ResourceManager.GetObject("_3dViz", Culture); }
        }

        internal static byte[] ConnectorSpinner
        {
            get { return (byte[])ResourceManager.GetObject("ConnectorSpinner", Culture); }
        }

        internal static byte[] _3dVizSVG
        {
            get { return (byte[])ResourceManager.GetObject("_3dVizSVG", Culture); }
        }
    }
}
