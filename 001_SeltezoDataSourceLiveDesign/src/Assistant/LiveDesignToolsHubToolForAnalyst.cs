/*
 * Menu tool that opens the LiveDesign tools hub form from the application. It is enabled only when
 * LiveDesignDataSourceContext.CheckLicense passes for the current application, and it never
 * prompts. Executing it copies the saved preferences into a new LiveDesignToolsModel and runs the
 * form on a dedicated thread.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Seltezo.DataSource.LiveDesign.Preferences;
using log4net;
using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    /// <summary>
    /// Small tool to call <see cref="LiveDesignToolsHubForm"/> to import reports in Analyst
    /// </summary>
    public class LiveDesignToolsHubToolForAnalyst : BaseLiveDesignTools
    {  
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignToolsHubToolForAnalyst));

        public LiveDesignToolsHubToolForAnalyst() :
            base("LiveDesign Import Assistant",
                LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction, MenuCategory.CreateCustom("Seltezo")
            )
        { }

        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            return LiveDesignDataSourceContext.CheckLicense(context, true);
        }
        protected override bool GetSupportsPromptingCore() => false;

        protected override void ExecuteCore(AnalysisApplication context)
        {
            var preferences = LiveDesignDataSourceContext.GetPreferences(context);
            var model = new LiveDesignToolsModel(context)
            {
                LiveDesignServerUrl = preferences.LiveDesignServerUrl,
                LiveDesignVersion = preferences.LiveDesignVersion,
                Login = preferences.Login,
                Password = preferences.Password,
                SavePassword = preferences.SavePassword,
                PythonVersion = preferences.PythonVersion
            };

            // The form gets its own thread and message loop through Application.Run, so
            // ExecuteCore returns right after Start. The thread ends when the form closes, and any
            // exception there is logged rather than passed to the host.
            Thread uiThread = new Thread(() =>
            {
                try
                {
                    Application.Run(new LiveDesignToolsHubForm(model, context, preferences.CloseToolAfterAction));
                    Logger.Info("Exiting assistant tool pump message loop");
                }
                catch (Exception ex)
                {
                    Logger.Error("Error on loading LiveDesign DataSource Assistant", ex);
                }
            });

            // The apartment state must be set to STA before Start, since WinForms and the hosted
            // WPF control need a single-threaded apartment.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
        }
    }
}
