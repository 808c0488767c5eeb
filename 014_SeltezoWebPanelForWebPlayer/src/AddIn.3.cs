/*
 * Hooks into Spotfire's add-in startup, registering a Preference type and one ApplicationHandler
 * instance with the application.
 */
using Spotfire.Dxp.Application.Extension;
using WebPanelForWebPlayer.Core;

namespace Seltezo.WebPanelForWebPlayer {
    public class AddIn : Spotfire.Dxp.Application.Extension.AddIn {
        protected override void RegisterPreferences(PreferenceRegistrar registrar) {
            base.RegisterPreferences(registrar);
            // Preference is registered by type, so no Preference object is built here.
            registrar.Register<Preference>();
        }

        protected override void RegisterApplicationEventHandlers(ApplicationEventHandlerRegistrar registrar) {
            ApplicationHandler myCustomApplicationEventHandler = new ApplicationHandler();
            base.RegisterApplicationEventHandlers(registrar);
            // The handler created above is passed to the registrar only after the base
            // registration has run.
            registrar.Register(myCustomApplicationEventHandler);
        }
    }
}
