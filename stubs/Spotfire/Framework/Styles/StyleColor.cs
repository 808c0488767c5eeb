// Stands in for the host API: a style's colours and font for a WinForms control.
using System.Drawing;
using System.Globalization;

namespace Spotfire.Dxp.Framework.Styles
{
    public sealed class StyleColor
    {
        private readonly string m_css;

        internal StyleColor(string css)
        {
            m_css = css;
        }

        public Color ToColor()
        {
            return ColorTranslator.FromHtml(m_css);
        }

        public override string ToString()
        {
            return m_css;
        }
    }

    public sealed partial class StyleProperties
    {
        public Font CreateFont()
        {
            return new Font(FontFamily.Split(',')[0].Trim(), float.Parse(FontSize.Replace("px", ""), CultureInfo.InvariantCulture), GraphicsUnit.Pixel);
        }

        public Color GetEffectiveBackgroundColor()
        {
            return ColorTranslator.FromHtml(BackgroundColor);
        }
    }
}
