/*
 * Queries a Spotfire server's administration data by running the server's config.bat through
 * cmd.exe and parsing its text output with regular expressions. One shared instance, created on
 * first request, reads the tool folder, bootstrap file and its password from
 * LiveDesignDiagnosticPreferences. Every query goes through ExecuteConfigToolAndGetOutput, which
 * retries up to three times and throws when all attempts fail. The public methods catch that, log
 * it and return what they parsed, often an empty list. GetUserGroups runs show-licenses once and
 * hands its output to GetLicensedFunctionsForGroup for each group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Seltezo.DataSource.LiveDesign.Diagnostics;
using log4net;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.DataSource.LiveDesign.Helpers
{
    public class SpotfireAdministrationService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SpotfireAdministrationService));
        /// <summary>
        /// Guards creation of the single shared instance.
        /// </summary>
        private static readonly object LockObject = new object();

        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Read once in the constructor from preferences and placed on every config tool command
        /// line.
        /// </summary>
        private readonly string _configToolPath;
        private readonly string _bootstrapFilePath;
        
        private readonly string _bootstrapPassword;

        private static SpotfireAdministrationService _instance;
        /// <summary>
        /// Creates the instance on the first call under LockObject; later calls return that same
        /// instance and ignore their serviceProvider argument.
        /// </summary>
        public static SpotfireAdministrationService GetSpotfireAdministrationService(IServiceProvider serviceProvider)
        {
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new SpotfireAdministrationService(serviceProvider);
                }
            }
            return _instance;
        }

        private SpotfireAdministrationService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;

            // When the provider has no PreferenceManager, the tool path and bootstrap settings
            // stay null and the command line gets empty quoted values.
            if (serviceProvider.GetService(typeof(PreferenceManager)) is PreferenceManager preferenceManager)
            {
                LiveDesignDiagnosticPreferences preferences = preferenceManager.GetPreference<LiveDesignDiagnosticPreferences>();

                _configToolPath = preferences.ConfigToolPath;
                _bootstrapFilePath = preferences.DefaultBootstrapFile;
                _bootstrapPassword = preferences.DefaultBootstrapFilePassword;
            }
        }

        /// <summary>
        /// Runs list-deployment-areas and keeps each output line that matches the area pattern;
        /// non-matching lines are skipped and a tool failure is logged and gives an empty list.
        /// </summary>
        public IEnumerable<SpotfireArea> GetServerSpotfireAreas(Guid runningSession)
        {
            List<SpotfireArea> areas = new List<SpotfireArea>();
            try
            {
                var output = ExecuteConfigToolAndGetOutput("list-deployment-areas", runningSession);
                // For "Test [id=42, default=false]" this gives Name "Test", Guid "42" and Default
                // false; Default is true only when the captured text is exactly "true".
                Regex regex = new Regex("(?<name>[^ ]+) \\[id=(?<id>[^,]+), default=(?<isDefault>[truefals]+)]");
                foreach (var line in output)
                {
                    Match m = regex.Match(line);
                    if (m.Success)
                    {
                        areas.Add(new SpotfireArea() { Name = m.Groups["name"].Value, Default = m.Groups["isDefault"].Value == "true", Guid = m.Groups["id"].Value });
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while getting areas", e);
            }
            return areas;
        }

        /// <summary>
        /// Probe used before a real query: runs list-deployment-areas and returns true, or wraps
        /// any failure in an ApplicationException for the caller to handle.
        /// </summary>
        private bool CheckExecuteToolCapabilityState(Guid runningSession)
        {
            try
            {
                ExecuteConfigToolAndGetOutput("list-deployment-areas", runningSession);
                return true;
            }
            catch (Exception e)
            {
                throw new ApplicationException("Current Spotfire Service is not able to execute tool command. Please check configuration", e);
            }
        }

        /// <summary>
        /// Runs one config tool command, retrying up to three times until the process exits with
        /// code 0, and returns the non-blank standard output lines followed by the non-blank
        /// standard error lines. Throws ApplicationException carrying the collected output when no
        /// attempt succeeds.
        /// </summary>
        private IEnumerable<string> ExecuteConfigToolAndGetOutput(string command, Guid runningSession, string commandArguments = "", int timeoutInMs = 10000)
        {
            Stopwatch timedWatch = Stopwatch.StartNew();
            int retry = 3;
            int tryCount = 0;
            // Not cleared between attempts, so lines from every attempt accumulate and all of them
            // appear in the failure message.
            List<string> outputLines = new List<string>();
            bool success = false;
            while (tryCount < retry && !success)
            {
                try
                {
                    // The bootstrap file and password go in as -b and -t; commandArguments is
                    // appended as given, so callers quote values themselves, as GetPackagesForArea
                    // does for the area name.
                    ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe", $"/c config.bat {command} -b \"{_bootstrapFilePath}\" -t \"{_bootstrapPassword}\" {commandArguments} && exit")
                    {
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WorkingDirectory = _configToolPath,
                        LoadUserProfile = true
                    };

                    Process process = new Process
                    {
                        StartInfo = processStartInfo
                    };

                    process.Start();
                    // Standard error is drained in the background during the wait; standard output
                    // is read only after WaitForExit returns.
                    var errorTask = process.StandardError.ReadToEndAsync();
                    // Waits at most timeoutInMs (10000 ms by default); the process may still be
                    // running afterwards, which the Kill below handles.
                    process.WaitForExit(timeoutInMs);

                    while (!process.StandardOutput.EndOfStream)
                    {
                        var line = process.StandardOutput.ReadLine();
                        if (!string.IsNullOrWhiteSpace(line.Trim())) outputLines.Add(line);
                    }

                    // Error lines are appended after all output lines; splitting on both CRLF and
                    // LF handles either line ending.
                    foreach (var line in errorTask.Result.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
                    {
                        if (!string.IsNullOrWhiteSpace(line.Trim())) outputLines.Add(line);
                    }

                    if (!process.HasExited)
                    {
                        process.Kill();
                    }

                    // Only exit code 0 counts as success; any other code leads to another attempt
                    // while attempts remain.
                    success = process.ExitCode == 0;
                }
                finally
                {
                    // After a failed attempt, including the third, the loop pauses one second; an
                    // exception thrown in the try still passes through here and then leaves the
                    // method with no further attempt.
                    tryCount++;
                    if (success)
                    {
                        // Elapsed time covers every attempt and pause, not just the successful
                        // run.
                        timedWatch.Stop();
                        Logger.Debug($"Method {nameof(ExecuteConfigToolAndGetOutput)} with command \"{command} {commandArguments}\" took {timedWatch.ElapsedMilliseconds} ms");
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
            }

            if (!success)
            {
                throw new ApplicationException("Unknown error while executing Spotfire config tool. Please check the configuration of the tool and the bootstrap file.\n" +
                                               "    Output : " + string.Join("\n", outputLines));
            }

            return outputLines;
        }

        /// <summary>
        /// Checks that the tool works, then runs show-deployment for the area name and parses
        /// package lines; any failure, including the probe, is logged and yields an empty list.
        /// </summary>
        public IEnumerable<SpotfireExtensionPackage> GetPackagesForArea(SpotfireArea area, Guid runningSession)
        {
            List<SpotfireExtensionPackage> extensionPackages = new List<SpotfireExtensionPackage>();
            try
            {
                CheckExecuteToolCapabilityState(runningSession);

                var output = ExecuteConfigToolAndGetOutput("show-deployment", runningSession, $"-s -a \"{area.Name}\"");

                Regex regex = new Regex("^(?<name>.+)[\\s]+(?<version>[0-9]+\\.[0-9]+\\.[0-9]+\\.[0-9]+)");
                foreach (var line in output)
                {
                    Match m = regex.Match(line);
                    if (m.Success)
                    {
                        SpotfireExtensionPackage info = new SpotfireExtensionPackage
                        {
                            Name = m.Groups["name"].Value.Trim(),
                            Version = m.Groups["version"].Value.Trim()
                        };
                        extensionPackages.Add(info);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while getting list of packages for area " + area.Name, e);
            }

            return extensionPackages;
        }

        /// <summary>
        /// Runs list-services and list-service-instances in verbose mode and builds one container
        /// per service line. It then attaches each instance to the container whose service id
        /// matches; instances with no matching service are dropped.
        /// </summary>
        public IEnumerable<SpotfireNodeServiceContainer> GetNodeServices(SpotfireArea area, Guid runningSession)
        {
            List<SpotfireNodeServiceContainer> services = new List<SpotfireNodeServiceContainer>();
            try
            {
                List<string> servicesOutput = ExecuteConfigToolAndGetOutput("list-services", runningSession, "-v true").ToList();
                List<string> instancesOutput = ExecuteConfigToolAndGetOutput("list-service-instances", runningSession, "-v true").ToList();

                // Parse nodes
                Regex nodeRegex = new Regex(@"[\S]+[\s]+(?<nodeid>.+)");

                // Parse services
                Regex serviceRegex =
                    new Regex(
                        @"^(?<serviceId>[a-z0-9]{8}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{12})[\s]{2} *(?<name>.+) +""(?<capability>.+)"".+ (?<configuration>[\S]+) +(?<areaId>[a-z0-9]{8}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{12})");

                // Parse instances
                Regex instancesRegex = new Regex(
                    @"^(?<instanceId>[a-z0-9]{8}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{12}) + *(?<name>.+) +""(?<capability>.+)"".+(?<areaId>[a-z0-9]{8}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{12}) .+ (?<serviceId>[a-z0-9]{8}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{12})$");

                // Node id is carried forward: each service line takes the id from the most recent
                // "Node" header, and it stays empty for services before the first header.
                string nodeId = string.Empty;
                foreach (var line in servicesOutput)
                {
                    if (line.StartsWith("Node"))
                    {
                        // The id comes from the instances output, two lines below the line equal
                        // to this header, as the text after the first whitespace-separated token.
                        var nodeInfoLine = instancesOutput[instancesOutput.IndexOf(line) + 2];
                        // Should have only 1 match
                        nodeId = nodeRegex.Match(nodeInfoLine).Groups["nodeid"].Value;
                    }

                    // A service line starts with a lowercase GUID, then the name, the quoted
                    // capability, a configuration token and the area GUID; each parsed service
                    // gets exactly one capability.
                    Match m = serviceRegex.Match(line);
                    if (m.Success)
                    {
                        SpotfireNodeServiceContainer service = new SpotfireNodeServiceContainer()
                        {
                            InstalledService = new SpotfireNodeService
                            {
                                BaseServiceConfig = new SpotfireBaseServiceConfig
                                {
                                    Name = m.Groups["name"].Value.Trim(),
                                    Capabilities = new List<string> { m.Groups["capability"].Value },
                                    Id = m.Groups["serviceId"].Value.Trim(),
                                    NodeId = nodeId,
                                    DeploymentArea = m.Groups["areaId"].Value.Trim(),
                                    ServiceConfigName = m.Groups["configuration"].Value.Trim()
                                }
                            }
                        };
                        services.Add(service);
                    }
                }

                foreach (var line in instancesOutput)
                {
                    Match m = instancesRegex.Match(line);
                    if (m.Success)
                    {
                        string serviceId = m.Groups["serviceId"].Value;
                        // Linear search by service id; the first container with that id receives
                        // the instance.
                        var serviceContainer = services.FirstOrDefault(s => s.InstalledService.BaseServiceConfig.Id == serviceId);
                        if (serviceContainer != null)
                        {
                            // Instances inherit the configuration name and node id of their
                            // service, since the instance pattern captures neither.
                            serviceContainer.ServiceInstances.Add(new SpotfireNodeService()
                            {
                                BaseServiceConfig = new SpotfireBaseServiceConfig
                                {
                                    Name = m.Groups["name"].Value,
                                    Id = m.Groups["instanceId"].Value,
                                    Capabilities = new List<string> { m.Groups["capability"].Value },
                                    DeploymentArea = m.Groups["areaId"].Value,
                                    ServiceConfigName = serviceContainer.InstalledService.BaseServiceConfig.ServiceConfigName,
                                    NodeId = serviceContainer.InstalledService.BaseServiceConfig.NodeId,
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while getting list of service", e);
            }

            return services;
        }

        /// <summary>
        /// Resolves the service's DeploymentArea id to an area by Guid and returns that area's
        /// packages as SpotfireServicePackage with Id unset. No matching area, or a null
        /// nodeService, is logged where applicable and gives an empty list.
        /// </summary>
        public IEnumerable<SpotfireServicePackage> GetPackagesForService(SpotfireNodeService nodeService, Guid runningSession)
        {
            List<SpotfireServicePackage> servicesPackages = new List<SpotfireServicePackage>();
            try
            {
                if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));

                // Each call runs the config tool again here, and GetPackagesForArea runs it twice
                // more for the probe and show-deployment.
                var area = GetServerSpotfireAreas(runningSession).FirstOrDefault(a => a.Guid == nodeService.BaseServiceConfig.DeploymentArea);
                if (area != null)
                {
                    var packages = GetPackagesForArea(area, runningSession);
                    servicesPackages.AddRange(packages.ToList().Select(p => new SpotfireServicePackage { Name = p.Name, Version = p.Version }));
                }
            }
            catch (ArgumentNullException e)
            {
                Logger.Error("nodeService is null", e);
            }
            catch (Exception e)
            {
                Logger.Error("Error while getting packages for service " + nodeService.BaseServiceConfig.Name + "/" + nodeService.BaseServiceConfig.Id, e);
            }

            return servicesPackages;
        }

        /// <summary>
        /// Takes the last line of show-licenses output as the path of a semicolon-separated license
        /// file. For every row whose fourth field, quotes trimmed, equals the group name, it files
        /// the seventh field as a function under the license named in the sixth field. Passing
        /// licensesRawOutput avoids running show-licenses again.
        /// </summary>
        public IEnumerable<SpotfireLicenseContainer> GetLicensedFunctionsForGroup(SpotfireGroup spotfireGroup, Guid runningSession, string[] licensesRawOutput = null)
        {
            List<SpotfireLicenseContainer> licensed = new List<SpotfireLicenseContainer>();

            try
            {
                // We parse the last line to get the file containing the Spotfire licenses
                var lastLine = licensesRawOutput ?? ExecuteConfigToolAndGetOutput("show-licenses", runningSession).ToArray();
                // Empty output makes this index -1 and throws, which the catch turns into an empty
                // list.
                string licenseFilePath = lastLine[lastLine.Length - 1];
                var licenseLines = new List<string>();

                // We then parse this csv file to get the licenses
                using (StreamReader sr = new StreamReader(File.OpenRead(licenseFilePath)))
                {
                    while (!sr.EndOfStream)
                    {
                        licenseLines.Add(sr.ReadLine());
                    }
                }

                // Row "x";"y";"z";"Admins";"w";"LicA";"FnB" for group Admins adds function FnB
                // under license LicA. A row too short for the field being read throws, and the
                // containers built so far are returned.
                foreach (var lg in licenseLines.Where(lg => spotfireGroup.Name == lg.Split(';')[3].Trim('"')))
                {
                    var fields = lg.Split(';');
                    var licenseContainer = licensed.FirstOrDefault(l => l.License.Name == fields[5].Trim('"'));
                    if (licenseContainer == null)
                    {
                        licenseContainer = new SpotfireLicenseContainer
                        {
                            License = new SpotfireLicense
                            {
                                Enabled = true,
                                Name = fields[5].Trim('"')
                            }
                        };
                        licensed.Add(licenseContainer);
                    }

                    // Every license and function is marked enabled; a second row for the same
                    // license appends to the existing container, and repeated rows add duplicate
                    // function entries.
                    licenseContainer.Functions.Add(new SpotfireLicensedFunction
                    {
                        Name = fields[6].Trim('"'),
                        Enabled = true
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while loading License functions from server", e);
            }

            return licensed;
        }

        /// <summary>
        /// Runs list-groups (with -l 1000) and show-licenses once, then builds a group per inner
        /// output line, reading each group's licenses from the shared show-licenses output.
        /// </summary>
        public IEnumerable<SpotfireGroup> GetUserGroups(Guid runningSession)
        {
            List<SpotfireGroup> licensed = new List<SpotfireGroup>();

            try
            {
                var lines = ExecuteConfigToolAndGetOutput("list-groups", runningSession, "-l 1000").ToArray();
                var licenseLines = ExecuteConfigToolAndGetOutput("show-licenses", runningSession).ToArray();

                // Skips the first line and the last two: with 5 output lines only indices 1 and 2
                // become groups, 4 lines give one group and fewer give none.
                for (int i = 1; i < lines.Length - 2; i++)
                {
                    var line = lines[i];
                    // Spaces and tabs around the line are removed; the same text becomes Name and
                    // DisplayName, and Guid stays unset.
                    string name = line.Trim().Trim('\t');

                    var spotfireGroup = new SpotfireGroup
                    {
                        DisplayName = name, 
                        Name = name
                    };
                    // Each call rereads the license file from disk.
                    var lcs = GetLicensedFunctionsForGroup(spotfireGroup, runningSession, licenseLines).ToList();
                    spotfireGroup.SetLicenses(lcs);
                    licensed.Add(spotfireGroup);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while loading License functions from server", e);
            }

            return licensed;
        }
    }
}
