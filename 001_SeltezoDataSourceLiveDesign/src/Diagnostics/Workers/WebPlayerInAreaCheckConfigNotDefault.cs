/*
 * Diagnostic check that finds, within a named deployment area, the web player services with
 * running instances whose installed packages include every listed package. It warns when such a
 * service uses the default service configuration. The class reuses the package list and area name
 * of the area version check but replaces Run, and it never reads the expected version. The work
 * runs through the application thread's worker-thread call, and a status and message builder
 * captured by the lambda are filled in and passed to RaiseWorkFinished. A missing area, no running
 * web player, or no matching service gives Ko; a blank or default configuration gives Warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Seltezo.DataSource.LiveDesign.Helpers;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataSource.LiveDesign.Diagnostics.Workers
{
    public class WebPlayerInAreaCheckConfigNotDefault : SpotfireAreaExtensionVersionCheckDiagnosticWorker
    {
        private static ILog Logger = LogManager.GetLogger(typeof(WebPlayerInAreaCheckConfigNotDefault));
        /// <summary>
        /// No version is passed, so the base falls back to the executing assembly's version, which
        /// this check does not use.
        /// </summary>
        public WebPlayerInAreaCheckConfigNotDefault(IServiceProvider serviceProvider, List<string> packagesNamesToCheck, string areaName = null) 
            : base(serviceProvider,packagesNamesToCheck, areaName)
        {
            // Overrides the display name. Run also uses it to label the worker-thread task as
            // "diagnostic_" + Name.
            Name = "WebPlayer Custom Config Check";
        }

        public override void Run(Guid runningSession)
        {
            // Without an AnalysisApplication in the provider, nothing runs and no result is
            // raised.
            if (_serviceProvider.GetService(typeof(AnalysisApplication)) is AnalysisApplication application)
            {
                var applicationThread = application.GetService<ApplicationThread>();
                CurrentState = DiagnosticState.Running;
                Message = "Running...";

                var result = new DiagnosticResult();
                var resultStatus = ResultStatus.Ok;
                var messageBuilder = new StringBuilder();

                applicationThread.ExecuteOnWorkerThread("diagnostic_" + Name, () =>
                {
                    try
                    {
                        var spotfireAdminService = SpotfireAdministrationService.GetSpotfireAdministrationService(_serviceProvider);
                        // 1/ Find the deploymeent aera given in input
                        var area = spotfireAdminService.GetServerSpotfireAreas(runningSession).FirstOrDefault(a => a.Name == AreaName);
                        if (area != null)
                        {
                            // 2/ Find all "configured" webplayer
                            // 2.A/ All services
                            var nodeServices = spotfireAdminService.GetNodeServices(area, runningSession)
                                .ToList();
                            // This first test ignores the deployment area, so a running web player
                            // bound to any area passes it. ServiceInstances?.Count > 0 is false
                            // when ServiceInstances is null, because the lifted comparison with
                            // null yields false.
                            if (nodeServices.Any(ns =>
                                    ns.InstalledService.BaseServiceConfig.Capabilities.Contains("WEB_PLAYER") &&
                                    ns.ServiceInstances?.Count > 0))
                            {
                                // 2.B/ Service with "WEB_PLAYER" capability selected
                                var webplayers = nodeServices.Where(ns =>
                                        ns.InstalledService.BaseServiceConfig.Capabilities.Contains("WEB_PLAYER") &&
                                        ns.InstalledService.BaseServiceConfig.DeploymentArea == area.Guid &&
                                        ns.ServiceInstances != null && ns.ServiceInstances.Count > 0)
                                    // The area module must be in the service
                                    .Where(nsc =>
                                    {
                                        // A service is kept only if each listed name appears
                                        // exactly, untrimmed, in its package list, which is
                                        // fetched again for every name. An empty package list
                                        // keeps every candidate.
                                        foreach (var packagesName in PackagesNames)
                                        {
                                            if (spotfireAdminService
                                                .GetPackagesForService(nsc.InstalledService, runningSession)
                                                .All(p => p.Name != packagesName))
                                            {
                                                return false;
                                            }
                                        }

                                        return true;
                                    })
                                    .ToList();
                                // Empty when running web players exist but none is bound to this
                                // area's Guid or carries all the packages. The else branch then
                                // reports Ko.
                                if (webplayers.Any()) // If some webplayers are existing
                                {
                                    foreach (var webplayer in webplayers)
                                    {
                                        // A blank name or exactly "Default" (case-sensitive)
                                        // counts as the default configuration and sets the status
                                        // to Warning. A later custom service does not reset it.
                                        if (string.IsNullOrWhiteSpace(webplayer.InstalledService.BaseServiceConfig
                                                .ServiceConfigName) || webplayer.InstalledService.BaseServiceConfig.ServiceConfigName == "Default")
                                        {
                                            resultStatus = ResultStatus.Warning;
                                            messageBuilder.AppendLine(
                                                $"Service \"{webplayer.InstalledService.BaseServiceConfig.Name}\" using area \"{AreaName}\" has Default config. Please check folder access in configuration as indicated in installation documentation.");
                                        }
                                        else
                                        {
                                            // A custom configuration leaves the status unchanged
                                            // and only adds a reminder line for that service.
                                            messageBuilder.AppendLine(
                                                $"Service \"{webplayer.InstalledService.BaseServiceConfig.Name}\" has a custom config \"{webplayer.InstalledService.BaseServiceConfig.ServiceConfigName}\". Ensure that this configuration gives access to temp folder.");
                                        }
                                    }
                                }
                                else
                                {
                                    resultStatus = ResultStatus.Ko;
                                    messageBuilder.AppendLine(
                                        $"No services instances available with distribution from area \"{area.Name}\" and packages in {string.Join(",", PackagesNames)}.");
                                }

                            }
                            else
                            {
                                // Reached only when no service in the list at all has both the
                                // WEB_PLAYER capability and running instances, whatever its area.
                                resultStatus = ResultStatus.Ko;
                                messageBuilder.AppendLine(
                                    $"No Webplayer found using \"{area.Name}\".");
                            }
                        }
                        else
                        {
                            resultStatus = ResultStatus.Ko;
                            messageBuilder.AppendLine(
                                string.IsNullOrWhiteSpace(AreaName) ? "Area name is not set." : $"Area \"{AreaName}\" does not exist.");
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception stops the remaining checks but keeps the lines already
                        // written, then appends the exception message and sets Ko.
                        Logger.Error("Error while performing check up.", e);
                        resultStatus = ResultStatus.Ko;
                        messageBuilder.AppendLine(e.Message);
                    }

                    // The status can end as Ok, Warning or Ko. An exception after a Warning still
                    // ends as Ko.
                    result.Status = resultStatus;
                    result.Message = messageBuilder.Length > 0 ? messageBuilder.ToString() : "Ok";
                    RaiseWorkFinished(result);
                });
            }
        }
    }
}
