/*
 * Diagnostic check that reads the LiveDesign data source preferences from the PreferenceManager
 * service and reports whether the license, default library path and server URL are filled in. A
 * null, empty or whitespace-only value sets the result status to Ko and adds a request to set it.
 * A filled value adds an informational line, which shows the value except for the license. An
 * exception during the lookup is caught, logged and reported as Ko. The collected message is then
 * handed on through RaiseWorkFinished.
 */
using System;
using System.Text;
using Seltezo.DataSource.LiveDesign.Preferences;
using log4net;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.DataSource.LiveDesign.Diagnostics.Workers
{
    public class LiveDesignPreferencesDiagnosticWorker : DiagnosticWorker
    {
        public LiveDesignPreferencesDiagnosticWorker(IServiceProvider serviceProvider)
            : base("LiveDesign Preferences Check", serviceProvider)
        {
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignPreferencesDiagnosticWorker));
        public override void Run(Guid runningSession)
        {
            base.Run(runningSession);

            var message = new StringBuilder();
            var result = new DiagnosticResult();
            try
            {

                var deploymentAreaService = _serviceProvider.GetService(typeof(PreferenceManager)) as PreferenceManager;

                // If the provider has no PreferenceManager, the as-cast gives null and this call
                // throws NullReferenceException, which the catch below turns into a Ko result.
                var preferencesList = deploymentAreaService.GetPreference<LiveDesignDataSourcePreferences>();
                // The three checks are independent, so several missing preferences each set Ko and
                // each add their own line.
                if (string.IsNullOrWhiteSpace(preferencesList.License))
                {
                    result.Status = ResultStatus.Ko;
                    message.AppendLine("No license set. Please fill your license.");
                }
                else
                {
                    message.AppendLine("\"License\" preference is set.");
                }

                if (string.IsNullOrWhiteSpace(preferencesList.DefaultLibraryPath))
                {
                    result.Status = ResultStatus.Ko;
                    message.AppendLine("No DefaultLibraryPath. Please set it.");
                }
                else
                {
                    message.AppendLine($"\"DefaultLibraryPath\" preference is set to \"{preferencesList.DefaultLibraryPath}\".");
                }

                if (string.IsNullOrWhiteSpace(preferencesList.LiveDesignServerUrl))
                {
                    result.Status = ResultStatus.Ko;
                    message.AppendLine("No LiveDesign server Url. Please set it.");
                }
                else
                {
                    message.AppendLine($"\"LiveDesignServerUrl\" preference is set to \"{preferencesList.LiveDesignServerUrl}\".");
                }
            }
            catch (Exception ex)
            {
                result.Status = ResultStatus.Ko;
                message.AppendLine($"Error while checking preferences: {ex.Message}.");
                // The logged text includes every line gathered before the failure, not only the
                // exception message.
                Logger.Error(message.ToString(), ex);
            }

            // When no exception occurs, every check appends a line in either branch, so the
            // message reports the state of all three preferences.
            result.Message = message.Length > 0 ? message.ToString() : "Ok";
            RaiseWorkFinished(result);
        }
    }
}
