/*
 * MIME type strings for PNG and SVG renderer output.
 */
using System.Collections.Concurrent;

namespace Seltezo.Renderers.Utils
{
    public static class ContentTypes
    {
        public static readonly string Png = "image/png";
        public static readonly string Svg = "image/svg+xml";
    }
}
