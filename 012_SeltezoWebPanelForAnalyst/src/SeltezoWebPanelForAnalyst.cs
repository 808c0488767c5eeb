/*
 * Entry point of the add-in. It configures the shared application context, registers its tools,
 * panels, views, preferences and event handler with the platform, and installs process-wide hooks.
 * The static constructor runs once per AppDomain and attaches an unhandled exception logger and an
 * assembly resolver that loads missing dependencies from this add-in's own directory. Each
 * Register override calls the base first and then adds this add-in's items, so base registrations
 * come before them.
 */
using log4net;
using log4net.Config;
using MashupWebPanel.Core.Addin;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Utils;
using System;
using System.Linq;
using System.Reflection;

namespace Seltezo.WebPanelForAnalyst
{
    public class SeltezoWebPanelForAnalyst : WebPanelForAnalystAddInBase
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SeltezoWebPanelForAnalyst));

        static SeltezoWebPanelForAnalyst()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.AssemblyResolve += HandleAssemblyResolve;
        }

        /// <summary>
        /// Returning null lets other resolvers or the default probing handle the request. An
        /// assembly is returned only when one is already loaded under the exact requested full
        /// name, or when a matching .dll file exists beside this add-in's assembly.
        /// </summary>
        private static Assembly HandleAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly requestingAssembly = args.RequestingAssembly;
            // Don't try to resolve if the requesting assembly is not a Seltezo one (where assembly.Location exists and directory of this one start with the same name as the one of SeltezoClientAutomation
            // Used for .NET in webplayer
            if (requestingAssembly != null)
            {
                // Requests from assemblies outside this add-in's directory are ignored: for
                // example, a requester in C:\other\bin with the add-in in C:\addins\web gives
                // null. The test is a plain prefix match, and it is skipped when the requester is
                // unknown or has no file location, as for assemblies loaded from memory.
                var requestingAssemblyDirectory = string.IsNullOrEmpty(requestingAssembly.Location) ? null : System.IO.Path.GetDirectoryName(requestingAssembly.Location);
                var seltezoPath = System.IO.Path.GetDirectoryName(typeof(SeltezoWebPanelForAnalyst).Assembly.Location);
                if (!string.IsNullOrWhiteSpace(requestingAssemblyDirectory) &&
                    !string.IsNullOrWhiteSpace(seltezoPath) &&
                    !requestingAssemblyDirectory.StartsWith(seltezoPath))
                {
                    Logger.Debug($"Requesting assembly {requestingAssemblyDirectory} is not a Seltezo addin one. Exiting.");
                    return null;
                }
            }
            
            // If the assembly is already loaded, returns it
            var existingAssemblyInDomain = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
            if (existingAssemblyInDomain != null)
            {
                return existingAssemblyInDomain;
            }


            // builds path if only name is provided
            var assemblyName = args.Name.EndsWith(".dll") ? args.Name : (args.Name.Split(',')[0] + ".dll").ToLower();
            // Assemblies whose file name starts with rdkit or log4net are never resolved here and
            // are left to other resolution.
            if (assemblyName.ToLower().StartsWith("rdkit") || assemblyName.ToLower().StartsWith("log4net"))
            {
                return null;
            }

            // gets the location of this assembly
            var currentAssemblyLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (currentAssemblyLocation == null)
            {
                Logger.Error($"Location of the current assembly is null. Resolution can't be done");
                return null;
            }

            // builds the path of the asked assembly
            var assemblyPath = System.IO.Path.Combine(currentAssemblyLocation, assemblyName);
            // Only this one directory is probed; subfolders and other paths are not searched.
            if (!System.IO.File.Exists(assemblyPath))
            {
                // if assembly not found in core module path
                Logger.Debug($"Assembly {assemblyPath} not in the module path. Exiting.");
                return null;
            }

            // if found, loads and returns it
            Logger.Debug($"Trying to load assembly from {assemblyPath}");
            // Loads the file by path in the load-from context.
            return Assembly.LoadFrom(assemblyPath);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

            Logger.Error("Why ?!?", e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Sets static values on the shared application context when the add-in instance is built,
        /// before its Register overrides run. Other code reads them: for example, PanelPageTitle is
        /// the start page name fallback in SwappForAnalystTool.
        /// </summary>
        public SeltezoWebPanelForAnalyst() : base()
        {
            MashupWebPanelApplicationContext.MashupStartupUrlPropertyName = "SeltezoWebPanelStartupUrl";
            MashupWebPanelApplicationContext.MashupWebPanelUrlPropertyName = "SeltezoWebPanelUrl";
            MashupWebPanelApplicationContext.PanelTitle = "Seltezo Client Automation";
            MashupWebPanelApplicationContext.PanelPageTitle = "Page";
            MashupWebPanelApplicationContext.MenuItem = "New document";
            MashupWebPanelApplicationContext.PreferencesCategory = "SeltezoWebPanel";
            MashupWebPanelApplicationContext.LicenceProjectName = "SELTEZOWEBPANEL";
            MashupWebPanelApplicationContext.ToolIcon = Properties.Resources.panel_icon.ToBitmap();
            MashupWebPanelApplicationContext.ReturnPropertyName = "WebPanelReturnValue";
            MashupWebPanelApplicationContext.LastErrorPropertyName = "WebPanelLastError";
            MashupWebPanel.Core.Adapters.SpotfireApplicationAdapter.SpotfireModuleLabel = "SeltezoClientAutomation";
            MenuGroupIcon = Properties.Resources.Seltezo;

        }
        /// <summary>
        /// The new-document, show-panel and web tools are registered directly. The analyst tool
        /// goes through its own RegisterTool, which logs a warning instead of throwing if
        /// registration fails.
        /// </summary>
        protected override void RegisterTools(Spotfire.Dxp.Application.Extension.AddIn.ToolRegistrar registrar)
        {
            base.RegisterTools(registrar);

            //Register classic tools
            registrar.Register(new ConnectorWebPanel.ConnectorWebPanelForAnalystTool());
            registrar.Register(new ConnectorWebPanel.ConnectorWebPanelForAnalystDisplayTool());
            registrar.Register(new Swapp.SwappForWebTool());
            Swapp.SwappForAnalystTool.RegisterTool(registrar);
        }

        protected override void RegisterPanels(Spotfire.Dxp.Application.Extension.AddIn.PanelRegistrar registrar)
        {
            base.RegisterPanels(registrar);
            ConnectorWebPanel.ConnectorWebPanelForAnalystFactory.Register(registrar);
            Seltezo.Swapp.Panels.SwappPanelFactory.Register(registrar);
        }

        protected override void RegisterViews(Spotfire.Dxp.Application.Extension.AddIn.ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Both panel types use the same ConnectorWebPanelView registration.
            MashupWebPanel.Core.Views.ConnectorWebPanelView.Register<ConnectorWebPanel.ConnectorWebPanelForAnalyst>(registrar);
            MashupWebPanel.Core.Views.ConnectorWebPanelView.Register<Seltezo.Swapp.Panels.SwappPanel>(registrar);
        }

        protected override void RegisterPreferences(Spotfire.Dxp.Application.Extension.AddIn.PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            Seltezo.Swapp.Preferences.SwappPreference.Register(registrar);
        }

        protected override void RegisterApplicationEventHandlers(Spotfire.Dxp.Application.Extension.AddIn.ApplicationEventHandlerRegistrar registrar)
        {
            base.RegisterApplicationEventHandlers(registrar);
            // Adds the handler that hides missing web player panel placeholders when documents
            // change.
            registrar.Register(new Events.CleanPanelsOnOpenedEventHandler());
        }
    }
}
