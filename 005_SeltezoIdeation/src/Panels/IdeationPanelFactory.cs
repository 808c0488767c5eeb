using Seltezo.Ideation.Utils;
using log4net;
using MashupWebPanel.Core.Utils;
using MashupWebPanel.Core.Views.Data;
using Newtonsoft.Json;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.InformationModel;
using System;
using Seltezo.Ideation.Properties;

namespace Seltezo.Ideation.Panels
{
    public class IdeationCustomIdentifiers : Spotfire.Dxp.Application.Extension.CustomTypeIdentifiers
    {
        public static readonly string IdeationPanelIdentifierName = "Seltezo.Ideation.Panels.IdeationPanel";
        /// <summary>
        /// This identifier name must stay equal to the panel's full type name and to the name
        /// registered below, or saved documents will not deserialize.
        /// </summary>
        public static readonly CustomTypeIdentifier IdeationPanelIdentifier = CreateTypeIdentifier(IdeationPanelIdentifierName, "Seltezo Ideation", "Integration of Seltezo Ideation cloud application in Spotfire");

        static IdeationCustomIdentifiers()
        {
            // must be called to register the deserialization port (provider) during static class instantiation
            TypeIdentifierRegistryService.RegisterTypeIdentifier(IdeationPanelIdentifierName, IdeationPanelIdentifier);
        }

    }
    /// <summary>
    /// This factory creates the Ideation panel, docked on the left of the analysis.
    /// </summary>
    public class IdeationPanelFactory : CustomPanelFactory<IdeationPanel>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IdeationPanelFactory));

        public IdeationPanelFactory()
            : base(IdeationCustomIdentifiers.IdeationPanelIdentifier, Resources.panel_icon.ToBitmap(),
                new DockingPlacement(PanelRegion.Left, 0), PanelState.Docked, IdeationLicense.Functions.IdeationLicensedFunction)
        {
        }
        protected override IdeationPanel CreateCore(IServiceProvider context)
        {
            return new IdeationPanel();
        }

        /// <summary>
        /// This method is used to register custom panel to the analysis
        /// </summary>
        /// <param name="registrar">The registry object received during Addin initiliation.</param>
        public static void Register(AddIn.PanelRegistrar registrar)
        {
            try
            {
                // A duplicate registration throws. It is logged as a warning instead of stopping
                // the add-in from loading.
                registrar.Register<IdeationPanel>(new IdeationPanelFactory());
            }
            catch (Exception ex)
            {
                Logger.Warn(
                    String.Format(
                        "Error while registering {0}. It may have already been registered",
                        typeof(IdeationPanelFactory)), ex);
            }
        }

    }
}
