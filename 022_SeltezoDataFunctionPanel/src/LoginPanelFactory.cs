/*
 * Creates the login panel, docked at the left edge and gated by the Seltezo license function. The
 * panel is built from the connector preferences read through the host's services. When the
 * preference is not registered, an error notification is raised before building the panel.
 */
using System;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Preferences;
using Seltezo.DataFunctionCore;
using Seltezo.DataFunctionCore.Util;

namespace Seltezo.DataFunctionPanel
{
    public class LoginPanelFactory : CustomPanelFactory<LoginPanel>
    {
        public LoginPanelFactory() : base(TypeIdentifierFactory.LoginPanel, Properties.Resources.seltezo_standard,
            new DockingPlacement(PanelRegion.LeftEdge, 0), PanelState.Docked,
            SeltezoDataFunctionLicense.Functions.SeltezoDataFunctionLicense)
        {
        }

        protected override LoginPanel CreateCore(IServiceProvider p_context)
        {
            // Services are fetched with as-casts; a service the host does not provide becomes
            // null, and the next use of it throws.
            var analysisApplication = p_context.GetService(typeof(AnalysisApplication)) as AnalysisApplication;
            var pPreferenceService = p_context.GetService(typeof(PreferenceManager)) as PreferenceManager;
            var pNotificationService = p_context.GetService(typeof(NotificationService)) as NotificationService;

            // The notification does not stop creation: the panel is still built from GetPreference
            // on the next line.
            if (!pPreferenceService.PreferenceExists<DataFunctionConnectorPreference>())
            {
                pNotificationService.AddErrorNotification("Seltezo Pipeline Pilot Data Functions", "Data function preferences not found, error in installation contact your administrator.", System.String.Empty);
            }
            return new LoginPanel(new DataFunctionConnectorPreference.Data(pPreferenceService.GetPreference<DataFunctionConnectorPreference>(),analysisApplication));
        }
    }
}
