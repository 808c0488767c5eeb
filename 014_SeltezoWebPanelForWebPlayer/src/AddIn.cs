/*
 * Spotfire add-in entry point for the web panel. The static constructor runs before the first use
 * of the type and hooks two process-wide handlers: unhandled exceptions are logged, and failed
 * assembly loads are retried from this add-in's folder. The instance constructor then fills static
 * names, title and icon on MashupWebPanelApplicationContext and SpotfireApplicationAdapter.
 * Because it runs before Spotfire can call any Register override on the instance, those values are
 * in place when preferences, tools, the event handler, panel factories and views are registered.
 * Each override calls its base first and then adds its own items.
 */
using Seltezo.Swapp;
using Seltezo.Swapp.Panels;
using Seltezo.Swapp.Preferences;
using Seltezo.Swapp.Tools;
using Seltezo.WebPanelForWebPlayer.ConnectorWebPanel;
using Seltezo.WebPanelForWebPlayer.Events;
using log4net;
using MashupWebPanel.Core.Adapters;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Presenters;
using MashupWebPanel.Core.Views;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using static Spotfire.Dxp.Application.Extension.AddIn;
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using Seltezo.WebPanelForWebPlayer.Properties;

namespace Seltezo.WebPanelForWebPlayer
{
    /// <summary>
    /// An <see cref="AddIn"/> that extends Spotfire. The Seltezo client automation entry point.
    /// </summary>
    public class AddIn : Spotfire.Dxp.Application.Extension.AddIn
    {
        #region Static Fields

        // Log initialization
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AddIn));
        #endregion

        #region Static constructor

        /// <summary>
        /// Initializes all static variables
        /// </summary>
        static AddIn()
        {
            // The handler only logs and does not stop the process from terminating.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // The hook is AppDomain-wide, so it is also called when assemblies from other
            // components fail to load. The first guard in HandleAssemblyResolve filters those
            // requests out.
            AppDomain.CurrentDomain.AssemblyResolve += HandleAssemblyResolve;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The `as` cast gives null when the thrown object is not an Exception, so only the
            // message is logged in that case.
            Logger.Error("Why ?!?", e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Looks for an assembly in the executing folder of the addin if it can't be found elsewhere, and loads it
        /// </summary>
        private static Assembly HandleAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var requestingAssembly = args.RequestingAssembly;
            // When the requester is unknown or has no file location, such as an in-memory
            // assembly, the folder check is skipped and resolution goes on.
            if (requestingAssembly != null)
            {
                var requestingDirectory = string.IsNullOrEmpty(requestingAssembly.Location) ? null : Path.GetDirectoryName(requestingAssembly.Location);
                var currentDirectory = Path.GetDirectoryName(typeof(AddIn).Assembly.Location);
                // Requests from assemblies whose folder does not start with this add-in's folder
                // get null, which leaves them to other resolvers or to a normal load failure.
                if(!String.IsNullOrWhiteSpace(requestingDirectory) && !String.IsNullOrWhiteSpace(currentDirectory) && !requestingDirectory.StartsWith(currentDirectory))
                {
                    Logger.Debug($"Requesting assembly {requestingDirectory} is not a Seltezo addin one. Exiting.");
                    return null;
                }
            }
            // The comparison is on the full display name, so a loaded assembly with another
            // version or public key token does not match.
            var alreadyLoadedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
            if (alreadyLoadedAssembly != null)
            {
                return alreadyLoadedAssembly;
            }

            var assemblyName = args.Name.EndsWith(".dll") ? args.Name : $"{args.Name.Split(new[] { ',' })[0]}.dll".ToLower();

            // These two name prefixes are never loaded through this handler. Returning null lets
            // resolution fail the usual way.
            if (assemblyName.ToLower().StartsWith("rdkit") || assemblyName.ToLower().StartsWith("log4net"))
                return null;

            // This is the same assembly as typeof(AddIn) above, so the lookup folder is the
            // add-in's own folder.
            var executingFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (executingFolder == null)
            {
                Logger.Error("Location of the current assembly is null. Resolution can't be done");
                return null;
            }

            var assemblyPath = Path.Combine(executingFolder, assemblyName);
            if (!File.Exists(assemblyPath))
            {
                Logger.Debug($"Assembly {assemblyPath} not in the module path. Exiting.");
                return null;
            }
            Logger.Debug($"Trying to load assembly from {assemblyPath}");

            // The assembly is loaded by path, so its own dependencies can trigger this handler
            // again.
            return Assembly.LoadFrom(assemblyPath);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of AddIn class.
        /// </summary>
        public AddIn()
            : base()
        {
            // These are static settings, so they are shared by every user of the context in the
            // process and are overwritten each time an AddIn instance is built.
            MashupWebPanelApplicationContext.MashupStartupUrlPropertyName = "SeltezoWebPanelStartupUrl";
            MashupWebPanelApplicationContext.MashupWebPanelUrlPropertyName = "SeltezoWebPanelUrl";
            MashupWebPanelApplicationContext.PanelTitle = "Seltezo Client Automation";
            MashupWebPanelApplicationContext.PanelPageTitle = "Page";
            MashupWebPanelApplicationContext.MenuItem = "New document";
            MashupWebPanelApplicationContext.PreferencesCategory = "SeltezoWebPanel";
            MashupWebPanelApplicationContext.LicenceProjectName = "SELTEZOWEBPANEL";
            MashupWebPanelApplicationContext.ToolIcon = Resources.Seltezo;
            MashupWebPanelApplicationContext.ReturnPropertyName = "WebPanelReturnValue";
            MashupWebPanelApplicationContext.LastErrorPropertyName = "WebPanelLastError";
            SpotfireApplicationAdapter.SpotfireModuleLabel = "SeltezoClientAutomation";
        }

        #endregion

        #region Register Methods
        /// <inheritdoc />
        protected override void RegisterPreferences(Spotfire.Dxp.Application.Extension.AddIn.PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);

            // Shared preferences come first, then the Swapp ones.
            ClientAutomationCommon.Core.Preference.RegisterPreference(registrar);
            SwappPreference.Register(registrar);
        }

        /// <inheritdoc />
        protected override void RegisterTools(Spotfire.Dxp.Application.Extension.AddIn.ToolRegistrar registrar)
        {
            base.RegisterTools(registrar);
            //Tools defined in ClientAutomationCommon
            registrar.Register(new ClientAutomationCommon.Core.InitializeRequiredPropertiesTool());
            // PythonTool registers itself through a static helper instead of being passed in as an
            // instance.
            ClientAutomationCommon.Core.PythonTool.RegisterTool(registrar);
            registrar.Register(new ClientAutomationCommon.Core.SaveTool());

            //Tools defined here     
            registrar.Register(new ConnectorWebPanelForWebPlayerTool());
            registrar.Register(new ConnectorWebPanelForWebPlayerDisplayTool());

            registrar.Register(new SwappTool());
        }

        /// <summary>
        /// The handler adds or shows the web player panel on each page when the document changes.
        /// </summary>
        protected override void RegisterApplicationEventHandlers(ApplicationEventHandlerRegistrar registrar)
        {
            var appEventh = new WebPlayerApplicationEventHandler();
            base.RegisterApplicationEventHandlers(registrar);
            registrar.Register(appEventh);
        }

        /// <inheritdoc/>
        protected override void RegisterPanels(Spotfire.Dxp.Application.Extension.AddIn.PanelRegistrar registrar)
        {
            base.RegisterPanels(registrar);
            //Need to have this in the same class as the ConnectorWebPanelForWebPlayer type and name and TypeIdentifier
            ConnectorWebPanelForWebPlayerFactory.Register(registrar);

            SwappPanelFactory.Register(registrar);
            try
            {
                // The icon comes from the context that the constructor filled in. A failure here
                // is logged as a warning and swallowed, so add-in loading still completes.
                registrar.Register(new MashupWebPanelFactory(MashupWebPanelApplicationContext.GetToolIcon()));
            }
            catch (Exception e)
            {
                Logger.Warn($"Error while registering {typeof(MashupWebPanelFactory)}. It may have already been registered", e);
            }
        }

        /// <inheritdoc />
        protected override void RegisterViews(Spotfire.Dxp.Application.Extension.AddIn.ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Both panel types share the same view class, registered once per type.
            ConnectorWebPanelView.Register<ConnectorWebPanelForWebPlayer>(registrar);
            ConnectorWebPanelView.Register<SwappPanel>(registrar);

        }
        #endregion
    }
}
