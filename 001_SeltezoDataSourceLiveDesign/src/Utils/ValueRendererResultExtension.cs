/*
 * Lets callers set a rendering result's text or link through the non-public SetText and SetHref
 * methods, found by reflection on the result's runtime type.
 */
using System.Reflection;
using Spotfire.Dxp.Application.Visuals.ValueRenderers;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    public static class ValueRendererResultExtension
    {
        public static void SetTextValue(this ValueRendererResult result, string text)
        {
            var resultType = result.GetType();
            var setText = resultType.GetMethod("SetText", BindingFlags.NonPublic | BindingFlags.Instance);

            // When the method is not found, the null-conditional call is skipped, so the text is
            // not set and no error is raised.
            setText?.Invoke(result, new object[] { text });
        }

        public static void SetHrefValue(this ValueRendererResult result, string href)
        {
            var resultType = result.GetType();
            var setText = resultType.GetMethod("SetHref", BindingFlags.NonPublic | BindingFlags.Instance);

            // A missing SetHref method likewise leaves the link unset without an error.
            setText?.Invoke(result, new object[] { href });
        }
    }
}
