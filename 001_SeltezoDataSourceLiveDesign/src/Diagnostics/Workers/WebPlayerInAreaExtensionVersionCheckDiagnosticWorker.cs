/*
 * Diagnostic check that finds the web player services with running instances that are bound to a
 * named deployment area. For each such service, it compares the version of every listed package
 * installed there with the expected version. The class inherits the package list, area name and
 * expected version from the area version check, which defaults the version to the executing
 * assembly's version, and replaces Run. The work runs through the application thread's
 * worker-thread call. A status and message builder captured by the lambda collect one line per
 * service and package, then go to RaiseWorkFinished. A missing area, web player or package, or any
 * version mismatch, makes the result Ko.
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
    public class WebPlayerInAreaExtensionVersionCheckDiagnosticWorker : SpotfireAreaExtensionVersionCheckDiagnosticWorker
    {
        private static ILog Logger = LogManager.GetLogger(typeof(WebPlayerInAreaExtensionVersionCheckDiagnosticWorker));
        /// <summary>
        /// The version is passed through; a null value makes the base use the executing assembly's
        /// version.
        /// </summary>
        public WebPlayerInAreaExtensionVersionCheckDiagnosticWorker(IServiceProvider serviceProvider, List<string> packagesNamesToCheck, string areaName = null, string version = null) 
            : base(serviceProvider,packagesNamesToCheck, areaName, version)
        {
            Name = "WebPlayer Extension Version Check";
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
                            var nodeServices = spotfireAdminService.GetNodeServices(area, runningSession);
                            // This first test ignores the deployment area, so a running web player
                            // bound to another area still passes. The area is checked only in the
                            // filter below.
                            if (nodeServices.Any(ns =>
                                    ns.InstalledService.BaseServiceConfig.Capabilities.Contains("WEB_PLAYER") &&
                                    ns.ServiceInstances?.Count > 0))
                            {
                                // 2.B/ Service with "WEB_PLAYER" capability selected
                                var webplayers = nodeServices.Where(ns =>
                                        ns.InstalledService.BaseServiceConfig.Capabilities.Contains("WEB_PLAYER") &&
                                        ns.InstalledService.BaseServiceConfig.DeploymentArea == area.Guid &&
                                        ns.ServiceInstances != null && ns.ServiceInstances.Count > 0)
                                    .ToList();
                                // Unlike the config check, services are not filtered by package
                                // here. A service that lacks a package is therefore reported for
                                // that package instead of being dropped.
                                if (webplayers.Any()) // If some webplayers are existing
                                {
                                    foreach (var webplayer in webplayers)
                                    {
                                        // The service's package list is fetched once and reused
                                        // for every package name.
                                        var installedServices =
                                            spotfireAdminService.GetPackagesForService(webplayer.InstalledService,
                                                runningSession);
                                        foreach (var packageName in PackagesNames)
                                        {
                                            // Names are matched exactly, without trimming, and the
                                            // first match is used.
                                            var installedService = installedServices
                                                .FirstOrDefault(p => p.Name == packageName);
                                            if (installedService == null)
                                            {
                                                // A missing package sets Ko but does not stop the
                                                // loop, so the remaining packages and services are
                                                // still reported.
                                                resultStatus = ResultStatus.Ko;
                                                messageBuilder.AppendLine(
                                                    $"Package \"{packageName}\" is not installed in service \"{webplayer.InstalledService.BaseServiceConfig.Name}\"");
                                            }
                                            else if (installedService.Version != Version)
                                            {
                                                resultStatus = ResultStatus.Ko;
                                                messageBuilder.AppendLine(
                                                    $"Package \"{packageName}\" is in version {installedService.Version}. Expected:  {Version} for service {webplayer.InstalledService.BaseServiceConfig.Name}/{webplayer.InstalledService.BaseServiceConfig.Id}.");
                                            }
                                            else
                                            {
                                                // Each pass appends exactly one line, so two
                                                // services and three packages give six lines when no
                                                // exception interrupts the loop.
                                                messageBuilder.AppendLine(
                                                    $"Service \"{webplayer.InstalledService.BaseServiceConfig.Name}\" has package \"{packageName}\" in version {Version} from area \"{AreaName}\".");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached when running web players exist but none has this
                                    // area's Guid as its deployment area.
                                    resultStatus = ResultStatus.Ko;
                                    messageBuilder.AppendLine(
                                        $"No services instances available with distribution from area \"{area.Name}\".");
                                }
                            }
                            else
                            {
                                // Reached only when no node service has both the WEB_PLAYER
                                // capability and a running instance, whatever its area.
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

                    // The status starts as Ok and is only ever set to Ko, so one failing package
                    // in one service fails the whole check.
                    result.Status = resultStatus;
                    result.Message = messageBuilder.Length > 0 ? messageBuilder.ToString() : "Ok";
                    RaiseWorkFinished(result);
                });
            }
        }
    }
}
