using System;
using System.Net;
using System.Text;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.Styles;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// Builds the HTML shown on the analysis page when the plugin refuses to run because
    /// of a license problem.
    ///
    /// The page style comes from the "visual content" part of the document style.
    /// Text is HTML-encoded to avoid any injection.
    /// </summary>
    public static class LicenseErrorPage
    {
        /// <summary>
        /// Builds the full HTML document for a license error page.
        /// </summary>
        /// <param name="document">Current Spotfire document, used to read the visual style.</param>
        /// <param name="productName">Plugin product name, e.g. "LiveDesign Connector for Spotfire".</param>
        /// <param name="message">Main message. Lines are rendered as paragraphs.</param>
        public static string Build(Document document, string productName, string message)
        {
            // Every piece of user-visible text is HTML-encoded; only the style string from the
            // document is inserted unencoded.
            var html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html>");
            var style = document.GetStyle(StyleElement.VisualContent);
            html.AppendFormat("<body style='{0} padding: 16px;'>", style.ToInlineCss());
            html.AppendLine();
            html.AppendLine("<h1>" + WebUtility.HtmlEncode(productName) + " License</h1>");
            // Splitting only on '\n' leaves any '\r' at the end of a line, where encoding passes
            // it on as whitespace.
            foreach (var line in message.Split('\n'))
            {
                html.AppendLine("<p>" + WebUtility.HtmlEncode(line) + "</p>");
            }
            html.AppendLine("</body>");
            html.AppendLine("</html>");
            return html.ToString();
        }
    }
}
