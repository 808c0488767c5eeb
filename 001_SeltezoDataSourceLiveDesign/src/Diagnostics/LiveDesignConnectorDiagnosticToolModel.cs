/*
 * Holds the state behind a diagnostic view of the connector and exports each worker's outcome to a
 * CSV file. That state is a bindable list of diagnostic workers, the server's Spotfire areas and
 * the chosen area. The constructor always adds four user-level workers. A principal in the Admin
 * or Administrator role also gets the diagnostic preferences, four server-side workers and the
 * area list. The Version and SelectedArea setters push their values into matching workers looked
 * up in DiagnosticWorkers, so they reach the workers only once those are in that list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;

using Seltezo.DataSource.LiveDesign.Diagnostics.Workers;
using Seltezo.DataSource.LiveDesign.Helpers;

using log4net;

using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    public class LiveDesignConnectorDiagnosticToolModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignConnectorDiagnosticToolModel));

        private readonly IServiceProvider _serviceProvider;

        private string _version;

        /// <summary>
        /// Holds an element of SpotfireAreas or null, because the setter resolves every assigned
        /// value by name against that list.
        /// </summary>
        private SpotfireArea _selectedArea;
        /// <summary>
        /// Assigned only in the admin branch of the constructor; stays null for other users.
        /// </summary>
        private readonly SpotfireAdministrationService _spotfireService;

        public IServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
        }

        public LiveDesignConnectorDiagnosticToolModel(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;

            DiagnosticWorkers = new BindingList<DiagnosticWorker>();
            SpotfireAreas = new BindingList<SpotfireArea>();

            // DiagnosticWorkers is still empty here, so the setter's worker updates find nothing;
            // the version-check workers receive the same string through their constructor
            // arguments below.
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // A principal in neither role gets only the four workers listed next, an empty
            // SpotfireAreas, a null SelectedArea and a null DiagnosticPreferences.
            var principal = Thread.CurrentPrincipal;
            List<DiagnosticWorker> workerList = new List<DiagnosticWorker>();
            workerList.AddRange(new List<DiagnosticWorker>
            {
                new LiveDesignPreferencesDiagnosticWorker(_serviceProvider),
                new LiveDesignLibraryDiagnosticWorker(_serviceProvider),
                new LiveDesignCurrentUserLicenseDiagnosticWorker(_serviceProvider),
                new LiveDesignGadgetCheckWorker(_serviceProvider)
            });
            if(principal.IsInRole("Admin") || principal.IsInRole("Administrator"))
            {
                var preferencesManager = serviceProvider.GetService(typeof(PreferenceManager)) as PreferenceManager;
                if(preferencesManager != null)
                {
                    DiagnosticPreferences = preferencesManager.GetPreference<LiveDesignDiagnosticPreferences>();
                }

                // GetDirectoryName can return null; the empty-string fallback keeps Contains from
                // throwing and selects the DataSource id pair.
                string assemblyFolder = Path.GetDirectoryName(GetType().Assembly.Location) ?? string.Empty;
                // Example: an assembly in a folder whose path contains "OtherMenu" checks both
                // OtherMenu ids, while the web-player workers check only the OtherMenu WebPlayer
                // id; any other folder uses the DataSource ids instead.
                var idList = assemblyFolder.Contains("OtherMenu")
                    ? new List<string> { "Seltezo.LiveDesign.OtherMenu.Analyst", "Seltezo.LiveDesign.OtherMenu.WebPlayer" }
                    : new List<string> { "Seltezo.DataSource.LiveDesign", "Seltezo.DataSource.LiveDesign.Web" };
                var webPlayerIdList = assemblyFolder.Contains("OtherMenu")
                    ? new List<string> { "Seltezo.LiveDesign.OtherMenu.WebPlayer" }
                    : new List<string> { "Seltezo.DataSource.LiveDesign.Web" };

                workerList.AddRange(new DiagnosticWorker[]
                {
                    new SpotfireAreaExtensionVersionCheckDiagnosticWorker(_serviceProvider, idList, null, Version),
                    new WebPlayerInAreaExtensionVersionCheckDiagnosticWorker(_serviceProvider, webPlayerIdList, null, Version),
                    new WebPlayerInAreaCheckConfigNotDefault(_serviceProvider, webPlayerIdList, null),
                    new LiveDesignLicenseAdminDiagnosticWorker(_serviceProvider)
                });

                // Check areas
                _spotfireService = SpotfireAdministrationService.GetSpotfireAdministrationService(_serviceProvider);

                Guid runningSession = Guid.NewGuid();
                foreach (var area in _spotfireService.GetServerSpotfireAreas(runningSession))
                {
                    SpotfireAreas.Add(area);
                }

                // Picks the area named exactly "Production", else the first area returned, and
                // leaves SelectedArea null when the server lists none.
                var productionArea = SpotfireAreas.FirstOrDefault( a=> a.Name == "Production");

                if (productionArea != null)
                {
                    SelectedArea = productionArea;   
                }
                else
                {
                    if (SpotfireAreas.Count > 0)
                    {
                        SelectedArea = SpotfireAreas[0];
                    }
                }
            }
            
            // Workers are added after the admin branch, so user workers come first and admin
            // workers after them, which is also the row order of the CSV export.
            foreach (var worker in workerList)
            {
                DiagnosticWorkers.Add(worker);
            }

            // Push the area chosen above to the workers now that they are in the list.
            SelectedArea = _selectedArea;
        }

        public BindingList<DiagnosticWorker> DiagnosticWorkers { get; }

        public BindingList<SpotfireArea> SpotfireAreas { get; set; }

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                // Setting Version also updates the version check diagnostic workers
                var checkAreaWorker = DiagnosticWorkers.FirstOrDefault(dw => dw is SpotfireAreaExtensionVersionCheckDiagnosticWorker) as SpotfireAreaExtensionVersionCheckDiagnosticWorker;
                if (checkAreaWorker != null)
                {
                    checkAreaWorker.Version = _version;
                }

                var checkWebPlayerWorker = DiagnosticWorkers.FirstOrDefault(dw => dw is WebPlayerInAreaExtensionVersionCheckDiagnosticWorker) as WebPlayerInAreaExtensionVersionCheckDiagnosticWorker;
                if (checkWebPlayerWorker != null)
                {
                    checkWebPlayerWorker.Version = _version;
                }
            }
        }

        public SpotfireArea SelectedArea
        {
            get
            {
                return _selectedArea;
            }
            set
            {
                // Stores the list's own instance with that name, so a null value or a name absent
                // from SpotfireAreas leaves the field null.
                _selectedArea = (value != null)
                    ? SpotfireAreas.FirstOrDefault(a => a.Name == value.Name)
                    : null;

                // On null the workers are left untouched and keep whatever AreaName they had
                // before.
                if (_selectedArea == null)
                {
                    return;
                }

                var checkAreaWorker = DiagnosticWorkers.FirstOrDefault(dw => dw is SpotfireAreaExtensionVersionCheckDiagnosticWorker) as SpotfireAreaExtensionVersionCheckDiagnosticWorker;
                if (checkAreaWorker != null)
                {
                    checkAreaWorker.AreaName = _selectedArea.Name;
                }

                var checkWebPlayerExtVersionWorker = DiagnosticWorkers.FirstOrDefault(dw => dw is WebPlayerInAreaExtensionVersionCheckDiagnosticWorker) as WebPlayerInAreaExtensionVersionCheckDiagnosticWorker;
                if (checkWebPlayerExtVersionWorker != null)
                {
                    checkWebPlayerExtVersionWorker.AreaName = _selectedArea.Name;
                }

                var checkWebPlayerWorker = DiagnosticWorkers.FirstOrDefault(dw => dw is WebPlayerInAreaCheckConfigNotDefault) as WebPlayerInAreaCheckConfigNotDefault;
                if (checkWebPlayerWorker != null)
                {
                    checkWebPlayerWorker.AreaName = _selectedArea.Name;
                }
            }
        }

        /// <summary>
        /// Null unless the user is an admin and a PreferenceManager service was found.
        /// </summary>
        public LiveDesignDiagnosticPreferences DiagnosticPreferences { get; }

        public void EndCheck(Guid runningSession)
        {
            // Nothing to do
        }

        public CheckExportResult ExportResults()
        {
            CheckExportResult exportResult = new CheckExportResult();
            // A fixed file name in the folder named by the TMP environment variable, so each
            // export replaces the previous one.
            string reportPath = Path.Combine(Environment.GetEnvironmentVariable("TMP"), "LDConnectorCheckExport.csv");
            try
            {
                // File.OpenWrite does not truncate an existing file, so deleting it first keeps
                // leftover bytes of a longer earlier report out of the new one.
                if (File.Exists(reportPath))
                {
                    File.Delete(reportPath);
                }
                using (StreamWriter sw = new StreamWriter(File.OpenWrite(reportPath)))
                {
                    sw.WriteLine("\"Name\";\"RunningState\";\"ResultState\";\"Message\"");
                    foreach (DiagnosticWorker diagnosticWorker in DiagnosticWorkers)
                    {
                        // Double quotes are removed rather than escaped, so a message cannot close
                        // its quoted field, and trailing newlines are trimmed: a message Found "x"
                        // followed by a newline becomes Found x.
                        string Message = diagnosticWorker.Message.Replace("\"", string.Empty).TrimEnd(new []{'\n'});
                        sw.WriteLine($"\"{diagnosticWorker.Name}\";\"{diagnosticWorker.CurrentState}\";\"{diagnosticWorker.ResultStatus}\";\"{Message}\";");
                    }
                }

                // Success is reported only if the file exists after the writer has been disposed.
                if (File.Exists(reportPath))
                {
                    exportResult.Message = "Export done to " + reportPath;
                    exportResult.ExportFilePath = reportPath;
                    exportResult.ExportDone = true;
                }
            }
            catch (Exception exception)
            {
                // Any failure inside the try while deleting, opening or writing ends here; the
                // path goes into the message, the exception into the log, and the result is
                // returned instead of rethrowing.
                exportResult.ExportDone = false;
                exportResult.Message = "Error while exporting check results to " + reportPath;
                Logger.Error(exportResult.Message, exception);
            }

            return exportResult;
        }
    }
}
