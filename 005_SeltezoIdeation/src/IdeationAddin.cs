using Seltezo.Ideation.Panels;
using Seltezo.Ideation.Preferences;
using Seltezo.Ideation.Tools;
using Seltezo.Ideation.Utils;
using Seltezo.Ideation.Views;
using MashupWebPanel.Core.Utils;
using Spotfire.Dxp.Application.Extension;
using System;
using System.Reflection;

namespace Seltezo.Ideation
{
    /// <summary>
    /// This is an AddIn for adding custom panels, views, preferences and tools.
    /// </summary>
    public class IdeationAddin : AddIn
    {
        /// <summary>
        /// The static constructor runs once per AppDomain before any instance member, so the
        /// license project name and the resolve handler are both in place before the host calls any
        /// Register method.
        /// </summary>
        static IdeationAddin()
        {
            // This registers the license project name against the preference type before any tool
            // or panel reads it.
            WebPanelHelpers.RegisterLicenseProjectName<IdeationPreferences>(Utils.Constants.LicenceProjectName);

            // Add this handler to the AppDomain when your addin gets loaded
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(HandleAssemblyResolve);
        }

        /// <summary>
        /// Only requests for this add-in's own short name, with or without the dll extension, are
        /// answered. Returning null for every other name lets the next handler, or the default
        /// probing failure, take over.
        /// </summary>
        private static Assembly HandleAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // This handler is called only when the Framework can't find this assembly by its short name
            if (String.Equals(args.Name?.Trim(), "seltezo.ideation", StringComparison.InvariantCultureIgnoreCase) ||
                String.Equals(args.Name?.Trim(), "seltezo.ideation.dll", StringComparison.InvariantCultureIgnoreCase))
                return Assembly.GetExecutingAssembly();

            return null;
        }

        /// <summary>
        /// Implements the RegisterPreferences member of the Spotfire.Dxp.Application.Extension.AddIn class.
        /// </summary>
        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            // Each override calls the base first, then adds this add-in's own registration.
            base.RegisterPreferences(registrar);
            IdeationPreferences.RegisterPreference(registrar);
        }

        /// <summary>
        /// Implements the RegisterPanels member of the Spotfire.Dxp.Application.Extension.AddIn class.
        /// </summary>
        protected override void RegisterPanels(PanelRegistrar registrar)
        {
            base.RegisterPanels(registrar);
            IdeationPanelFactory.Register(registrar);
        }

        /// <summary>
        /// Implements the RegisterViews member of the Spotfire.Dxp.Application.Extension.AddIn class.
        /// </summary>
        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            IdeationPanelView.Register<IdeationPanel>(registrar);
        }

        /// <summary>
        /// Implements the RegisterTools member of the Spotfire.Dxp.Application.Extension.AddIn class.
        /// </summary>
        protected override void RegisterTools(ToolRegistrar registrar)
        {
            base.RegisterTools(registrar);
            registrar.Register(new IdeationTools());
        }
    }


}
