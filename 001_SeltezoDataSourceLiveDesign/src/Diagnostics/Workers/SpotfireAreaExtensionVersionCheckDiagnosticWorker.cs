/*
 * Diagnostic check that looks up a named deployment area on the Spotfire server and compares the
 * version of each listed package in that area with an expected version. The check body runs
 * through the application thread's worker-thread call. A status and a message builder captured by
 * the lambda collect the findings, which are then passed to RaiseWorkFinished from inside that
 * lambda. The expected version defaults to the executing assembly's version. Subclasses reuse the
 * package list, area name and version and supply their own Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Seltezo.DataSource.LiveDesign.Helpers;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataSource.LiveDesign.Diagnostics.Workers
{
    public class SpotfireAreaExtensionVersionCheckDiagnosticWorker : DiagnosticWorker
    {
        private static ILog Logger = LogManager.GetLogger(typeof(SpotfireAreaExtensionVersionCheckDiagnosticWorker));
        /// <summary>
        /// Package names to look for. Each entry produces one line in the result message.
        /// </summary>
        protected readonly List<string> PackagesNames;
        public string AreaName { get; set; }
        public string Version { get; set; }

        public SpotfireAreaExtensionVersionCheckDiagnosticWorker(IServiceProvider serviceProvider, List<string> packagesNamesToCheck, string areaName = default, string version = default)
            : base("Deployment Area Version Check", serviceProvider)
        {
            PackagesNames = packagesNamesToCheck;
            Version = version ?? Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // A null area name becomes empty. If no area has that name, the not-found branch
            // reports "Area name is not set."
            AreaName = areaName ?? string.Empty;
        }

        public override void Run(Guid runningSession)
        {
            // If the provider holds no AnalysisApplication, Run returns without changing state or
            // raising any result.
            if (_serviceProvider.GetService(typeof(AnalysisApplication)) is AnalysisApplication application)
            {
                var applicationThread = application.GetService<ApplicationThread>();
                CurrentState = DiagnosticState.Running;
                Message = "Running...";

                var result = new DiagnosticResult();
                var resultStatus = ResultStatus.Ok;
                var messageBuilder = new StringBuilder();
                // The result is delivered only through RaiseWorkFinished inside this lambda, not
                // by Run's return.
                applicationThread.ExecuteOnWorkerThread("diagnostic_" + Name, () =>
                {
                    try
                    {
                        var spotfireAdminService = SpotfireAdministrationService.GetSpotfireAdministrationService(_serviceProvider);
                        // Area names are compared with plain string equality, so case matters.
                        // When several areas share a name, the first one is used.
                        var area = spotfireAdminService.GetServerSpotfireAreas(runningSession).FirstOrDefault(a => a.Name == AreaName);
                        if (area != null)
                        {
                            foreach (var packageName in PackagesNames)
                            {
                                // Both names are trimmed before comparing, so "Pkg " matches
                                // "Pkg". The area's package list is fetched again for every
                                // package name.
                                var areaModule = spotfireAdminService.GetPackagesForArea(area, runningSession).FirstOrDefault(p => p.Name.Trim() == packageName.Trim());
                                if (areaModule != null && areaModule.Version != Version)
                                {
                                    resultStatus = ResultStatus.Ko;
                                    messageBuilder.AppendLine(
                                        $"Package \"{packageName}\" in area \"{area.Name}\" is in version {areaModule.Version}. Expected {Version}.");
                                }
                                else if (areaModule == null)
                                {
                                    messageBuilder.AppendLine($"Package \"{packageName}\" was not found in area \"{area.Name}\".");
                                    resultStatus = ResultStatus.Ko;
                                }
                                else
                                {
                                    messageBuilder.AppendLine($"Area \"{AreaName}\" has package \"{packageName}\" in version {Version}.");
                                }
                            }
                        }
                        else
                        {
                            resultStatus = ResultStatus.Ko;
                            messageBuilder.AppendLine(
                                string.IsNullOrWhiteSpace(AreaName) ? "Area name is not set." : $"Area {AreaName} does not exist.");
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception stops the remaining package checks but keeps the lines
                        // already written, then appends the exception message.
                        Logger.Error("Error while performing check up.", e);
                        resultStatus = ResultStatus.Ko;
                        messageBuilder.AppendLine(e.Message);
                    }

                    // The status starts as Ok and is only ever set to Ko, so a single mismatched
                    // or missing package fails the whole check.
                    result.Status = resultStatus;
                    result.Message = messageBuilder.Length > 0 ? messageBuilder.ToString() : "Ok";
                    RaiseWorkFinished(result);
                });
            }
        }
    }
}
