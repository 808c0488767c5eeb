/*
 * Adds a Spotfire tool that opens the LiveDesign report assistant. The tool is enabled only when
 * the license check on the application passes. Running it copies the saved connection preferences
 * into a prompt model. It then shows the assistant form on a new STA thread with its own message
 * loop, so ExecuteCore returns at once. Failures on that thread are logged rather than raised.
 */
using System;
using System.Threading;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.DataProperties;
using Spotfire.Dxp.Data.Import;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    public class ImportLiveDesignReportAssistantToolForAnalyst : CustomTool<AnalysisApplication>
    {
        public ImportLiveDesignReportAssistantToolForAnalyst() : base("Import LiveDesign Report Assistant", LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction)
        {
        }

        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            return LiveDesignDataSourceContext.CheckLicense(context);
        }

        protected override bool GetSupportsPromptingCore()
        {
            // The tool runs without a Spotfire prompt; all input is gathered by the assistant
            // window.
            return false;
        }

        protected override void ExecuteCore(AnalysisApplication context)
        {
            var config = LiveDesignDataSourceContext.GetPreferences(context);
            var promptModel = new LiveDesignDataSourcePromptModelForAssistant()
            {
                LiveDesignServerUrl = config.LiveDesignServerUrl,
                LiveDesignVersion = config.LiveDesignVersion,
                Login = config.Login,
                Password = config.Password,
                SavePassword = config.SavePassword,
                PythonVersion = config.PythonVersion
            };
            // Application.Run pumps messages on this thread and returns only after the form
            // closes; the log line marks that point.
            var t = new Thread(() =>
            {
                try
                {
                    System.Windows.Forms.Application.Run(new ImportLiveDesignReportAssistantForm(promptModel, context));
                    Logger.Info("Exiting assistant tool pump message loop");
                }
                catch (Exception e)
                {
                    Logger.Error("Error on loading LiveDesign DataSource Assistant", e);
                }
            });

            // WPF content in an ElementHost needs a single-threaded apartment, and the state must
            // be set before Start.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ImportLiveDesignReportAssistantToolForAnalyst));

    }
}
