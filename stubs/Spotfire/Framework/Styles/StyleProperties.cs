// Stands in for the host API: the style of a document element, written as inline CSS.
namespace Spotfire.Dxp.Framework.Styles
{
    public enum StyleElement
    {
        VisualContent
    }

    public sealed partial class StyleProperties
    {
        internal StyleProperties(string backgroundColor, string color, string fontFamily, string fontSize)
        {
            BackgroundColor = backgroundColor;
            Color = new StyleColor(color);
            FontFamily = fontFamily;
            FontSize = fontSize;
        }

        internal string BackgroundColor { get; }
        public StyleColor Color { get; }
        internal string FontFamily { get; }
        internal string FontSize { get; }

        public string ToInlineCss()
        {
            return "background-color: " + BackgroundColor + "; color: " + Color + "; font-family: " + FontFamily + "; font-size: " + FontSize + ";";
        }
    }
}
