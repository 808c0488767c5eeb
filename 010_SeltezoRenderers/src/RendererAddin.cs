/*
 * Spotfire add-in entry point. It registers the molecule renderer factory bound to the renderer
 * licensed function, an application event handler that refreshes per-user license and affinity
 * caches, the two preference types, and the settings form as the view for
 * MoleculeRendererSettings. Each override calls its base implementation before adding its own
 * registrations.
 */
using Seltezo.Renderers.Preferences;
using Seltezo.Renderers.Utils;
using Spotfire.Dxp.Application.Extension;
using System.Windows.Forms;

namespace Seltezo.Renderers
{
    public class RendererAddin : AddIn
    {
        protected override void RegisterValueRenderers(ValueRendererRegistrar registrar)
        {
            base.RegisterValueRenderers(registrar);
            registrar.Register(new MoleculeRendererFactory(MoleculeRendererTypeIdentifiers.MoleculeRenderer, RendererLicense.Functions.RendererLicensedFunction));
        }

        protected override void RegisterApplicationEventHandlers(ApplicationEventHandlerRegistrar registrar)
        {
            base.RegisterApplicationEventHandlers(registrar);
            registrar.Register(new RendererApplicationEventHandler());
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            registrar.Register<RendererPreferences>();
            registrar.Register<AdvancedRendererPreferences>();
        }

        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Maps the MoleculeRendererSettings model to MoleculeRendererSettingsView as its
            // Form-type view.
            registrar.Register(typeof(Form), typeof(MoleculeRendererSettings), typeof(MoleculeRendererSettingsView));
        }
    }
}
