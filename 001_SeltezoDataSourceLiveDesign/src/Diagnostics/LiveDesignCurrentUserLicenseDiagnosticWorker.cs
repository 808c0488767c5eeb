/*
 * Checks whether the current user has each licensed function in _expectedLicensedFunctions enabled
 * and reports the outcome as one diagnostic result. Run gets the LicenseManager from the service
 * provider and writes one line per function. It marks the result Ko when a function is disabled or
 * the lookup throws, then raises the result through RaiseWorkFinished on the calling thread.
 */
using System;
using System.Text;
using log4net;
using Spotfire.Dxp.Framework.License;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    public class LiveDesignCurrentUserLicenseDiagnosticWorker : DiagnosticWorker
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LiveDesignCurrentUserLicenseDiagnosticWorker));
        /// <summary>
        /// Holds the functions Run tests; the constructor fills it with one entry, so a successful
        /// run writes exactly one line.
        /// </summary>
        private readonly LicensedFunction[] _expectedLicensedFunctions;

        public LiveDesignCurrentUserLicenseDiagnosticWorker(IServiceProvider serviceProvider) : base("LiveDesign User License check", serviceProvider)
        {
            _expectedLicensedFunctions = new[] { LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction };
        }

        public override void Run(Guid runningSession)
        {
            base.Run(runningSession);
            var result = new DiagnosticResult();
            var messageBuilder = new StringBuilder();

            try
            {
                var licenseManager = _serviceProvider.GetService(typeof(LicenseManager)) as LicenseManager;
                foreach (var expectedLicensedFunction in _expectedLicensedFunctions)
                {
                    // A disabled function sets Ko, but the loop goes on, so every missing function
                    // gets its own line.
                    if (!licenseManager.IsEnabled(expectedLicensedFunction))
                    {
                        result.Status = ResultStatus.Ko;
                        messageBuilder.AppendLine($"License \"{expectedLicensedFunction.Name}\" is not enabled for your user. Please contact administrator to activate it.");
                    }
                    else
                    {
                        messageBuilder.AppendLine($"License \"{expectedLicensedFunction.Name}\" is enabled for your user.");
                    }
                }
            }
            catch (Exception e)
            {
                messageBuilder.AppendLine($"Error while checking license for current user: {e.Message}.");
                // The logged text is everything built so far plus the error line, not only the
                // exception message.
                _logger.Error(messageBuilder.ToString(), e);
                result.Status = ResultStatus.Ko;

            }

            result.Message = messageBuilder.Length > 0 ? messageBuilder.ToString() : "Ok";
            RaiseWorkFinished(result);
        }
    }
}
