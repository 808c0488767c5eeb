/*
 * Spotfire add-in entry point that, when the application registers extensions, adds the
 * preferences from Preference and one ApplicationHandler, calling the base implementation first in
 * each override.
 */
using ClientAutomationCommon.Core;
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.WebPanelForWebPlayer
{
    public class AddIn : Spotfire.Dxp.Application.Extension.AddIn
    {
        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);

            Preference.RegisterPreference(registrar);
        }

        protected override void RegisterApplicationEventHandlers(ApplicationEventHandlerRegistrar registrar)
        {
            // The handler is created before the base call but registered only after it.
            var handler = new ApplicationHandler();

            base.RegisterApplicationEventHandlers(registrar);

            registrar.Register(handler);
        }
    }
}
