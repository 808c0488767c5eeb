/*
 * Holds the sketcher panel's type identifier, an internal name plus a display name and
 * description, which is passed to the panel factory.
 */
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.Sketcher.Panel
{
    public sealed class SketcherCustomPanelIdentifiers : CustomTypeIdentifiers
    {
        public static readonly CustomTypeIdentifier SketcherCustomPanel = CustomTypeIdentifiers.CreateTypeIdentifier(
          "Seltezo.Sketcher.SketcherCustomPanel",
          "Seltezo Sketcher",
          "Seltezo Sketcher");
    }
}
