/*
 * Checks the connector's own license key and how licenses are assigned to server user groups. Run
 * first reads the key from the add-in preferences; an empty key ends the check at once with Ko.
 * Otherwise it validates the key and notes a near expiry on the calling thread. It then fetches
 * the user groups on a worker thread through SpotfireAdministrationService. The administrator
 * group and each other group that already has all expected licensed functions are checked, and the
 * result is raised from there. Group problems set Warning; key and query errors set Ko.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Seltezo.DataSource.LiveDesign.Helpers;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.Utils;
using log4net;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.DataSource.LiveDesign.Diagnostics.Workers
{
    public class LiveDesignLicenseAdminDiagnosticWorker : DiagnosticWorker
    {
        private static ILog _logger = LogManager.GetLogger(typeof(LiveDesignLicenseAdminDiagnosticWorker));
        /// <summary>
        /// Product license names each checked group is expected to hold; CheckGroupLicenses writes
        /// one line per entry.
        /// </summary>
        private readonly string[] _expectedLicense;
        /// <summary>
        /// Function ids as strings, the form SpotfireGroup.HasLicenseFunction is called with.
        /// </summary>
        private readonly string[] _expectedLicensedFunctions;
        public LiveDesignLicenseAdminDiagnosticWorker(IServiceProvider serviceProvider) : base("LiveDesign Connector License Check", serviceProvider)
        {
            _expectedLicense = new[] { "Spotfire.Dxp.WebPlayer", "Spotfire.Dxp.EnterprisePlayer" };
            _expectedLicensedFunctions = new[]
            {
                LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction.Id
            };
        }


        public override void Run(Guid runningSession)
        {
            base.Run(runningSession);
            Message = "Running...";
            var prefMgr = _serviceProvider.GetService(typeof(PreferenceManager)) as PreferenceManager;
            var prefs = prefMgr.GetPreference<LiveDesignDataSourcePreferences>();
            var messageBuilder = new StringBuilder();
            var result = new DiagnosticResult();
            // Without a key no later check runs; the missing-key text is the whole message and the
            // result is raised on the calling thread.
            if (string.IsNullOrWhiteSpace(prefs.License))
            {
                result.Status = ResultStatus.Ko;
                messageBuilder.AppendLine(LicenseNotifications.MissingKeyMessage("LiveDesign Connector for Spotfire"));
                result.Message = messageBuilder.ToString();
                RaiseWorkFinished(result);
                return;
            }

            // A failed key check sets Ko and records its message but does not return, so the group
            // checks still run. The expiry notice is added only for a valid key and leaves Status
            // unchanged.
            if (!LiveDesignDataSourceContext.CheckLicense(_serviceProvider, out var resultMessage))
            {
                result.Status = ResultStatus.Ko;
                messageBuilder.AppendLine(resultMessage);
            }
            else
            {
                if (LiveDesignDataSourceContext.IsLicenseInExpirationPeriod(_serviceProvider,
                     out var numOfDaysBeforeExpiration))
                {
                    // The int cast drops any fractional part of the day count, e.g. 2.9 becomes 2.
                    messageBuilder.AppendLine(LicenseNotifications.ExpiringSoonMessage("LiveDesign Connector for Spotfire", (int)numOfDaysBeforeExpiration));
                }
            }
            (_serviceProvider.GetService(typeof(ApplicationThread)) as ApplicationThread).ExecuteOnWorkerThread(
                $"diagnostics_{Name}",
                () =>
                {
                    var sfAdmin = SpotfireAdministrationService.GetSpotfireAdministrationService(_serviceProvider);

                    try
                    {
                        // runningSession is passed on to the group query; ToList fetches once, so
                        // the admin search and the filter below reuse the same list.
                        var userGroups = sfAdmin.GetUserGroups(runningSession).ToList();
                        // Check administrator group licenses
                        CheckAdminGroupLicenses(userGroups, result, messageBuilder);
                        // Check user groups "Users"
                        var usersToCheck = userGroups.Where(g =>
                                g.Name.ToLower() != "administrator" && _expectedLicensedFunctions.All(g.HasLicenseFunction))
                            .ToList();
                        // Only groups whose lowercased name isn't "administrator" and that already
                        // hold every expected function are selected, so a group missing them is
                        // skipped, not reported. An empty selection sets Warning.
                        if (!usersToCheck.Any())
                        {
                            result.Status = ResultStatus.Warning;
                            messageBuilder.AppendLine($"No non admin group has all expected licensed functions: {string.Join(",", _expectedLicensedFunctions)} enabled. Please fix this to ensure a standard user can access the LiveDesign Datasource.");
                        }
                        else
                        {
                            foreach (var group in usersToCheck)
                            {
                                CheckGroupLicenses(group, result, messageBuilder);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        result.Status = ResultStatus.Ko;
                        messageBuilder.AppendLine($"Error while analyzing licenses: {e.Message}.");
                        _logger.Error(messageBuilder.ToString(), e);
                    }

                    // Except on the missing-key path, the result is raised from this worker
                    // callback, so Run returns before it is available.
                    result.Message = messageBuilder.Length > 0 ? messageBuilder.ToString() : "Ok";
                    RaiseWorkFinished(result);
                });

        }

        private void CheckAdminGroupLicenses(IEnumerable<SpotfireGroup> groups, DiagnosticResult result, StringBuilder messageBuilder)
        {
            // ToLower makes the match case-insensitive; only the first matching group is checked.
            var adminGroup = groups.FirstOrDefault(g => g.Name.ToLower() == "administrator");
            if (adminGroup != null)
            {
                CheckGroupLicenses(adminGroup, result, messageBuilder);
            }
            else
            {
                // A missing administrator group is a Warning, not Ko, and the user group checks
                // still run.
                result.Status = ResultStatus.Warning;
                messageBuilder.AppendLine($"Did not find administrator group.");
            }
        }

        /// <summary>
        /// Writes one line per expected license and one per expected function, so with the current
        /// arrays a group gets three lines. Each missing item sets Warning.
        /// </summary>
        private void CheckGroupLicenses(SpotfireGroup group, DiagnosticResult result,
            StringBuilder messageBuilder)
        {
            foreach (var license in _expectedLicense)
            {
                // Check that group has correct LiveDesign datasource license
                if (!group.HasLicense(license))
                {
                    result.Status = ResultStatus.Warning;
                    messageBuilder.AppendLine($"WARNING: \"{group.Name}\" group has no license \"{license}\".");
                }
                else
                {
                    messageBuilder.AppendLine($"\"{group.DisplayName}\" group has license \"{license}\".");
                }
            }

            foreach (var expectedLicensedFunction in _expectedLicensedFunctions)
            {
                if (!group.HasLicenseFunction(expectedLicensedFunction))
                {
                    result.Status = ResultStatus.Warning;
                    messageBuilder.AppendLine($"WARNING: \"{group.DisplayName}\" group has no licensed function \"{expectedLicensedFunction}\".");
                }
                else
                {
                    messageBuilder.AppendLine($"\"{group.DisplayName}\" group has licensed function \"{expectedLicensedFunction}\".");
                }
            }
        }
    }
}
