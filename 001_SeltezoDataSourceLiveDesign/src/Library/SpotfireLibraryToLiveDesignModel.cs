/*
 * Builds folder views of the Spotfire library in which folders tagged as LiveDesign projects or
 * LiveReports are enriched with metadata fetched from a LiveDesign server. Public async methods
 * resolve library folders through LibraryManager, classify each with IsProjectFolder or
 * IsLiveReportFolder, and turn it into a project view, a LiveReport view or a plain folder view.
 * Recursive conversion walks subfolders and attaches the .dxp analyses in each folder. The Sync
 * entry points run the async methods on a dedicated background thread and block the caller until
 * they finish or the configured timeout passes.
 */
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.Framework.Path;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.Directory;
using log4net;
using Spotfire.Dxp.Framework.Library;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Seltezo.DataSource.LiveDesign.Library
{
    /// <summary>
    /// Stateless apart from the shared logger, so one instance can serve any number of requests;
    /// every call creates its own LiveDesignModel client.
    /// </summary>
    public class SpotfireLibraryToLiveDesignModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SpotfireLibraryToLiveDesignModel));

        public IEnumerable<SpotfireLibraryFolderView> GetSpotfireLibraryViewForLiveReportSync(LiveDesignDataSourcePreferences preferences, AdvancedConfigurationPreferences advanced, LibraryManager libraryManager, SpotfireLibraryToLiveDesignViewForLiveReportRequest request)
        {
            // The advanced setting is in seconds and ExecuteSync expects milliseconds, so a
            // setting of 30 becomes 30000.
            return ExecuteSync(() => GetSpotfireLibraryViewForLiveReport(preferences, advanced, libraryManager, request), advanced.GetLiveReportsLibraryTimeoutInSeconds * 1000);
        }

        /// <summary>
        /// Retrieves the library folder views for the requested LiveDesign project and LiveReport or, when no project
        /// or LiveReport is requested, for the LiveDesign project and LiveReport folders directly in the default library folder
        /// </summary>
        /// <param name="preferences"></param>
        /// <param name="advanced"></param>
        /// <param name="libraryManager"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<IEnumerable<SpotfireLibraryFolderView>> GetSpotfireLibraryViewForLiveReport(LiveDesignDataSourcePreferences preferences, AdvancedConfigurationPreferences advanced, LibraryManager libraryManager, SpotfireLibraryToLiveDesignViewForLiveReportRequest request)
        {
            // Initialize all fields used
            var views = new List<SpotfireLibraryFolderView>();
            // The validated temp folder is handed to the LiveDesign client; GetSpotfireLibraryView
            // passes an empty string instead.
            var tempFolder = TempPathUtils.ValidateAndGetTempFolder(preferences.TempFolder);
            var liveDesignClient = new LiveDesignModel(tempFolder);
            // Keyed by LiveDesign project id; id 0 is the default project and is always inserted
            // first, so it is never fetched twice.
            var projects = new Dictionary<int, LiveDesignProject>();
            // Start and Stop are paired around each phase, and a Stopwatch resumes rather than
            // restarts, so ElapsedMilliseconds is the total time spent in each kind of work across
            // all phases.
            var liveDesignStopwatch = new Stopwatch();
            var spotfireLibraryStopwatch = new Stopwatch();

            // Retrieve the default LiveDesign project metadata from LiveDesign server
            liveDesignStopwatch.Start();
            var defaultProject = await liveDesignClient.GetProjectMetadata(0, request.ServerUrl, request.Username, request.Password, request.JSessionId, request.ApiToken);
            liveDesignStopwatch.Stop();
            projects.Add(0, defaultProject);
            // Both ids must be set for the targeted branch; if either is -1 the method instead
            // scans the folders directly under the default library path.
            if (request.ProjectId != -1 && request.ReportId != -1)
            {
                // Skips a second fetch when the requested project is the default one; for
                // ProjectId 0 only one metadata call is made.
                if (!projects.ContainsKey(request.ProjectId))
                {
                    liveDesignStopwatch.Start();
                    var project = await liveDesignClient.GetProjectMetadata(request.ProjectId, request.ServerUrl, request.Username, request.Password, request.JSessionId, request.ApiToken);
                    liveDesignStopwatch.Stop();
                    projects.Add(request.ProjectId, project);
                }

                // Project folders follow a fixed naming rule under the default path: with
                // DefaultLibraryPath "/Data/LD" and ProjectId 12 this yields "/Data/LD/Project 0"
                // and "/Data/LD/Project 12".
                Dictionary<int, string> projectFolderPaths = new Dictionary<int, string>()
                {
                    // Add project with id 0: is identified by default library path
                    { 0, $"{preferences.DefaultLibraryPath}/Project 0" }
                };
                if (!projectFolderPaths.ContainsKey(request.ProjectId))
                {
                    projectFolderPaths.Add(request.ProjectId, $"{preferences.DefaultLibraryPath}/Project {request.ProjectId}");
                }

                // Convert LiveDesign projects to SpotfireLibrary view
                spotfireLibraryStopwatch.Start();
                // Every fetched project is mapped to its folder with filterLiveReportFolders true,
                // so LiveReport subfolders are left out of the project trees and appear only
                // through the separate LiveReport view added below. Projects whose folder is
                // missing give null and are dropped.
                views.AddRange(projects.Select(p => GetProjectFolderView(libraryManager, p.Value, projectFolderPaths[p.Key], true, true)).Where(v => v != null));
                spotfireLibraryStopwatch.Stop();

                // Retrieve LiveDesign report metadata
                liveDesignStopwatch.Start();
                var report = await liveDesignClient.GetLiveReportMetadata(request.ReportId, request.ServerUrl, request.Username, request.Password, request.JSessionId, request.ApiToken);
                liveDesignStopwatch.Stop();
                // The LiveReport folder is expected inside the requested project folder, e.g.
                // "/Data/LD/Project 12/LiveReport 34".
                var liveReportFolderPath = $"{preferences.DefaultLibraryPath}/Project {request.ProjectId}/LiveReport {request.ReportId}";

                // Convert LiveReport to SpotfireLibrary view
                spotfireLibraryStopwatch.Start();
                var liveReportView = GetLiveReportFolderView(libraryManager, report, liveReportFolderPath, true);
                spotfireLibraryStopwatch.Stop();
                // A missing LiveReport folder has already been logged as a warning and simply
                // yields no view.
                if (liveReportView != null)
                {
                    views.Add(liveReportView);
                }

                Logger.Info(
                    $"GetSpotfireLibraryViewForLiveReport for project {request.ProjectId} " +
                    $"and LiveReport {request.ReportId}: {views.Count} root view(s) " +
                    $"[LiveDesign metadata: {liveDesignStopwatch.ElapsedMilliseconds} ms, " +
                    $"library reads: {spotfireLibraryStopwatch.ElapsedMilliseconds} ms]");
            }
            else
            {
                // Convert the project and LiveReport folders directly in the default library folder
                var rootPath = preferences.DefaultLibraryPath.Trim('/');
                // Trimming makes "/Data/LD/" into "Data/LD" before the lookup; if the folder does
                // not exist an empty list is returned.
                if (libraryManager.TryGetItem(rootPath, LibraryItemType.Folder, out var rootFolder, LibraryItemRetrievalOption.IncludePath))
                {
                    await ConvertLibraryItem(preferences, liveDesignClient, libraryManager, rootFolder, request, false, false);
                    // Only direct child folders of the root are examined here; their own
                    // descendants are reached through the recursive conversion below.
                    var subFolders = libraryManager.Search($"parent_id::{rootFolder.Id} (item_type:folder)", LibraryItemRetrievalOption.IncludePath);
                    var projectFolderPaths = new Dictionary<int, string>()
                    {
                        { 0, $"{preferences.DefaultLibraryPath}/Project 0" }
                    };
                    foreach (var subFolder in subFolders)
                    {
                        if (subFolder.IsProjectFolder(out var projectId))
                        {
                            // Project ids already seen, including the default id 0, are skipped,
                            // so each project appears at most once even when several folders carry
                            // the same id.
                            if (projects.ContainsKey(projectId))
                            {
                                continue;
                            }
                            // These LiveDesign calls are not wrapped in try/catch, so a failing
                            // metadata request ends the whole method with that exception.
                            var project = await liveDesignClient.GetProjectMetadata(projectId, request.ServerUrl, request.Username, request.Password, request.JSessionId, request.ApiToken);
                            projects.Add(projectId, project);
                            if (!projectFolderPaths.ContainsKey(projectId))
                            {
                                projectFolderPaths.Add(projectId, $"{preferences.DefaultLibraryPath}/Project {projectId}");
                            }
                            // Unlike the targeted branch, LiveReport folders are not filtered out
                            // here, so those nested in a project show up as plain folder views
                            // inside the project tree.
                            var projectView = GetProjectFolderView(libraryManager, project, projectFolderPaths[projectId], false, true);
                            if (projectView != null)
                            {
                                views.Add(projectView);
                            }
                        }
                        else if (subFolder.IsLiveReportFolder(out var reportId))
                        {
                            var report = await liveDesignClient.GetLiveReportMetadata(reportId, request.ServerUrl, request.Username, request.Password, request.JSessionId, request.ApiToken);
                            // The folder's own path is used, so LiveReport folders are found
                            // wherever they sit directly under the root, not only inside a project
                            // folder.
                            var liveReportFolderPath = subFolder.Path;
                            var liveReportView = GetLiveReportFolderView(libraryManager, report, liveReportFolderPath, true);
                            if (liveReportView != null)
                            {
                                views.Add(liveReportView);
                            }
                        }
                    }
                }
            }

            return views;
        }

        /// <summary>
        /// Retrieve a library folder view for a folder entry into SpotfireLibrary, mapped to the LiveDesign project that resides in it or return
        /// an empty (without subfolders) SpotfireLibraryFolderView 
        /// </summary>
        /// <param name="preferences"></param>
        /// <param name="libraryManager"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public SpotfireLibraryFolderView GetSpotfireLibraryViewSync(LiveDesignDataSourcePreferences preferences, AdvancedConfigurationPreferences advanced, LibraryManager libraryManager, SpotfireLibraryToLiveDesignViewForFolderRequest request)
        {
            return ExecuteSync(() => GetSpotfireLibraryView(preferences, advanced, libraryManager, request), advanced.GetLiveReportsLibraryTimeoutInSeconds * 1000);
        }

        /// <summary>
        /// Retrieve a library folder view for a folder entry into SpotfireLibrary, mapped to the LiveDesign project that resides in it or return
        /// an empty (without subfolders) SpotfireLibraryFolderView 
        /// </summary>
        /// <param name="preferences"></param>
        /// <param name="libraryManager"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<SpotfireLibraryFolderView> GetSpotfireLibraryView(LiveDesignDataSourcePreferences preferences, AdvancedConfigurationPreferences advanced, LibraryManager libraryManager, SpotfireLibraryToLiveDesignViewForFolderRequest request)
        {
            // No temp folder is passed here, unlike GetSpotfireLibraryViewForLiveReport.
            var liveDesignClient = new LiveDesignModel("");
            // An empty or whitespace folder in the request falls back to the default library path.
            var folder = string.IsNullOrWhiteSpace(request.Folder) ? preferences.DefaultLibraryPath : request.Folder;
            if (libraryManager.TryGetItem(folder, LibraryItemType.Folder, out var rootFolder, LibraryItemRetrievalOption.IncludePath))
            {
                // The root is converted non-recursively, so its analyses and subfolders are filled
                // in by the steps below for exactly one level.
                var view = await ConvertLibraryItem(preferences, liveDesignClient, libraryManager, rootFolder, request, false, false);

                // Turn root analysis items in virtual folders
                var analysisItems = libraryManager.Search($"parent_id::{rootFolder.Id} (item_type:folder or item_type:dxp)", LibraryItemRetrievalOption.IncludePath).ToList();
                var dxpItems = analysisItems.Where(li => li.ItemType.Equals(LibraryItemType.Analysis)).ToList();
                view.AnalysisItems.AddRange(dxpItems);
                view.Analysis.AddRange(dxpItems.Select(li => li.Path));

                // Only retrieve subfolders for a single level
                view.SubFolders.AddRange(analysisItems.Where(li => li.ItemType.Equals(LibraryItemType.Folder)).Select(li => ConvertLibraryItem(preferences, liveDesignClient, libraryManager, li, request, false, false).Result));
                return view;
            }

            // Null means the requested folder was not found in the library.
            return null;
        }

        /// <summary>
        /// Runs an async operation to completion on a new background thread and blocks the calling
        /// thread on a ManualResetEvent; the default timeout is 360000 ms.
        /// </summary>
        private T ExecuteSync<T>(Func<Task<T>> workerTaskCreator, int timeOutInMs = 360000, [CallerMemberName] string caller = "")
        {
            Exception exception = null;
            T results;
            var resetEvent = new ManualResetEvent(false);
            
            results = default(T);
            Thread worker = new Thread(delegate()
            {
                try
                {
                    // The task is created on the worker thread, so the async work starts there
                    // rather than on the caller's thread.
                    var localTask = workerTaskCreator();
                    localTask.Wait(new TimeSpan(0, 0, timeOutInMs));
                    // Reading Result on a faulted task throws an AggregateException, which is
                    // caught and stored for the calling thread.
                    results = localTask.Result;
                }
                catch (Exception e)
                {
                    exception = e;
                }
                finally
                {
                    // Set in finally so the waiting caller is released whether the work succeeded
                    // or failed.
                    resetEvent.Set();
                }
            }) {Name = "SpotfireLibraryToLiveDesignModel Worker", IsBackground = true};

            worker.Start();

            // If the event is not signalled within the timeout the worker is aborted, and unless
            // it recorded an exception the caller receives default(T), which is null for the view
            // types used here.
            if (!resetEvent.WaitOne(timeOutInMs))
            {
                if (worker.IsAlive)
                {
                    worker.Abort();
                }
            }

            // A failure captured on the worker is logged and rethrown on the calling thread.
            if (exception != null)
            {
                Logger.Error($"Error while executing synchronously method of SpotfireLibraryToLiveDesignModel caller", exception);
                throw exception;
            }

            return results;
        }

        /// <summary>
        /// Converts a LibraryItem to equivalent SpotfireLibraryFolderView based on registered information in
        /// LiveDesignProject or LiveReport folders. If a certain folder is not known within LiveDesign (e.g. no projectid is
        /// stored in a LiveDesignProject folder), it is converted as a regular folder.
        /// </summary>
        /// <param name="preferences"></param>
        /// <param name="liveDesignClient"></param>
        /// <param name="libraryManager"></param>
        /// <param name="libraryItem"></param>
        /// <param name="filterLiveReportsFolder"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public static async Task<SpotfireLibraryFolderView> ConvertLibraryItemToSpotfireLibraryFolderView(LiveDesignDataSourcePreferences preferences, LiveDesignModel liveDesignClient, LibraryManager libraryManager, LibraryItem libraryItem, bool filterLiveReportsFolder, bool recursive)
        {
            // Same classification as ConvertLibraryItem, but the LiveDesign credentials come from
            // the stored preferences instead of a request.
            SpotfireLibraryFolderView view = null;
            // Check if folder is a LiveDesignProject folder
            if (libraryItem.IsProjectFolder(out var projectId))
            {
                // A project folder whose metadata cannot be fetched does not fail the call: the
                // error is logged, view stays null, and the item falls through to the checks
                // below.
                try
                {
                    var liveDesignProject = await liveDesignClient.GetProjectMetadata(projectId, preferences.LiveDesignServerUrl, preferences.Login, preferences.Password, preferences.SessionId, preferences.ApiToken);
                    view = ConvertLibraryItemForProjectToLiveDesignView(libraryManager, libraryItem, liveDesignProject, filterLiveReportsFolder, recursive);
                }
                catch (Exception e)
                {
                    Logger.Error($"Error while converting folder for project with id {projectId}", e);
                }
            }
            // Or check if folder is a LiveReport folder
            if (view == null && libraryItem.IsLiveReportFolder(out var reportId))
            {
                try
                {
                    var liveDesignReport = await liveDesignClient.GetLiveReportMetadata(reportId, preferences.LiveDesignServerUrl, preferences.Login, preferences.Password, preferences.SessionId, preferences.ApiToken);
                    view = ConvertLibraryItemForLiveReportToLiveDesignView(libraryManager, libraryItem, liveDesignReport, recursive);
                }
                catch (Exception)
                {
                    Logger.Error($"Error while converting folder for LiveReport with id {reportId}");
                }
            }
            // Or handle it as a regular folder
            if (view == null)
            {
                view = ConvertLibraryItemForSubFolder(libraryManager, libraryItem, recursive);
            }

            return view;
        }

        /// <summary>
        /// Same fallback order as the static variant (project, then LiveReport, then plain folder),
        /// with credentials taken from the request.
        /// </summary>
        private async Task<SpotfireLibraryFolderView> ConvertLibraryItem(LiveDesignDataSourcePreferences preferences, LiveDesignModel liveDesignClient, LibraryManager libraryManager, LibraryItem libraryItem, SpotfireLibraryToLiveDesignViewRequest request, bool filterLiveReportsFolder, bool recursive)
        {
            SpotfireLibraryFolderView view = null;
            // Check if folder is a LiveDesignProject folder
            if (libraryItem.IsProjectFolder(out var projectId))
            {
                try
                {
                    var liveDesignProject = await liveDesignClient.GetProjectMetadata(projectId, request.ServerUrl, request.Username, request.Password, request.JSessionId, request.ApiToken);
                    view = ConvertLibraryItemForProjectToLiveDesignView(libraryManager, libraryItem, liveDesignProject, filterLiveReportsFolder, recursive);
                }
                catch (Exception e)
                {
                    Logger.Error($"Error while converting folder for project with id {projectId}", e);
                }
            }
            // Or check if folder is a LiveReport folder
            if (view == null && libraryItem.IsLiveReportFolder(out var reportId))
            {
                try
                {
                    var liveDesignReport = await liveDesignClient.GetLiveReportMetadata(reportId, request.ServerUrl, request.Username, request.Password, request.JSessionId, request.ApiToken);
                    view = ConvertLibraryItemForLiveReportToLiveDesignView(libraryManager, libraryItem, liveDesignReport, recursive);
                }
                catch (Exception)
                {
                    Logger.Error($"Error while converting folder for LiveReport with id {reportId}");
                }
            }
            // Or handle it as a regular folder
            if (view == null)
            {
                view = ConvertLibraryItemForSubFolder(libraryManager, libraryItem, recursive);
            }

            return view;
        }

        /// <summary>
        /// Looks the folder up by path and returns null, with a warning, when it does not exist.
        /// </summary>
        private SpotfireLibraryFolderView GetLiveReportFolderView(LibraryManager libraryManager, LiveReport liveReportMetadata, string liveReportFolderPath, bool recursive)
        {
            if (libraryManager.TryGetItem(liveReportFolderPath, LibraryItemType.Folder, out var analysisFolder, LibraryItemRetrievalOption.IncludePath))
            {
                return ConvertLibraryItemForLiveReportToLiveDesignView(libraryManager, analysisFolder, liveReportMetadata, recursive);
            }
            else
            {
                Logger.Warn($"No folder found for LiveReport with id {liveReportMetadata.Id}");
                return null;
            }
        }

        private static SpotfireLibraryFolderView ConvertLibraryItemForLiveReportToLiveDesignView(LibraryManager libraryManager, LibraryItem libraryItem, LiveReport liveReportMetadata, bool recursive)
        {
            // Display name combines title and id, e.g. Title "Assay" with Id 34 gives "LiveReport
            // Assay (34)".
            var view = new SpotfireLibraryFolderForLiveReportView()
            {
                Id = libraryItem.Id.ToString(),
                Path = libraryItem.Path,
                LiveReportId = liveReportMetadata.Id,
                LiveReportName = liveReportMetadata.Title,
                DisplayName = $"LiveReport {liveReportMetadata.Title} ({liveReportMetadata.Id})"
            };
            
            // When not recursive the view carries only identity and metadata, with empty analysis
            // and subfolder lists.
            if (recursive)
            {
                AddAnalysisToFolderView(libraryManager, view);
                // No filter is applied, so every descendant folder is included as a plain folder
                // view.
                view.SubFolders.AddRange(GetSubFolders(libraryManager, view.Id, null, recursive: true));
            }
            return view;
        }

        /// <summary>
        /// Returns null, with a warning, when the expected project folder path does not exist.
        /// </summary>
        private static SpotfireLibraryFolderForProjectView GetProjectFolderView(LibraryManager libraryManager, LiveDesignProject project, string projectFolderPath, bool filterLiveReportFolders, bool recursive)
        {
            if (libraryManager.TryGetItem(projectFolderPath, LibraryItemType.Folder, out var projectFolder, LibraryItemRetrievalOption.IncludePath))
            {
                return ConvertLibraryItemForProjectToLiveDesignView(libraryManager, projectFolder, project, filterLiveReportFolders, recursive);
            }
            else
            {
                Logger.Warn($"No folder found for LiveDesign project with id {project.Id}");
                return null;
            }
        }

        private static SpotfireLibraryFolderForProjectView ConvertLibraryItemForProjectToLiveDesignView(LibraryManager libraryManager, LibraryItem libraryItem, LiveDesignProject project, bool filterLiveReportFolders, bool recursive)
        {
            // Display name combines name and id, e.g. Name "Oncology" with Id 12 gives "Project
            // Oncology (12)".
            var view = new SpotfireLibraryFolderForProjectView()
            {
                Id = libraryItem.Id.ToString(),
                Path = libraryItem.Path,
                LiveDesignProjectId = project.Id,
                LiveDesignProjectName = project.Name,
                DisplayName = $"Project {project.Name} ({project.Id})"
            };
            if (recursive)
            {
                AddAnalysisToFolderView(libraryManager, view);
                Func<LibraryItem, bool> predicate = null;
                // The filter only removes LiveReport folders that are direct children of the
                // project folder; deeper levels are converted without a filter.
                if (filterLiveReportFolders)
                {
                    predicate = item => !item.IsLiveReportFolder(out var _);
                }
                view.SubFolders.AddRange(GetSubFolders(libraryManager, view.Id, predicate, recursive: true));
            }
            return view;
        }

        private static IEnumerable<SpotfireLibraryFolderView> GetSubFolders(LibraryManager libraryManager, string folderViewId, Func<LibraryItem, bool> predicate = null, bool recursive = false)
        {
            // The search result is materialized once, so the optional filter and the conversion
            // run over an in-memory list.
            var libraryItems = libraryManager.Search($"parent_id::{folderViewId} item_type:folder", LibraryItemRetrievalOption.IncludePath).ToList().AsEnumerable();
            if (predicate != null)
            {
                libraryItems = libraryItems.Where(predicate);
            }
            // ToList forces conversion now; with recursive true each child in turn searches its
            // own children, so the entire subtree is loaded with two library searches per folder.
            return libraryItems.Select(li => ConvertLibraryItemForSubFolder(libraryManager, li, recursive)).ToList();
        }

        private static List<LibraryItem> GetAnalysisItems(LibraryManager libraryManager, string folderViewId)
        {
            // Returns the .dxp analysis items found by searching under the given folder id.
            return libraryManager.Search($"parent_id:{folderViewId} item_type:dxp", LibraryItemRetrievalOption.IncludePath).ToList();
        }

        private static void AddAnalysisToFolderView(LibraryManager libraryManager, SpotfireLibraryFolderView folderView)
        {
            // The items are materialized as a list, so enumerating them twice for AnalysisItems
            // and Analysis does not repeat the search.
            IEnumerable<LibraryItem> analysisItems = GetAnalysisItems(libraryManager, folderView.Id);
            folderView.AnalysisItems.AddRange(analysisItems);
            folderView.Analysis.AddRange(analysisItems.Select(li => li.Path));
        }

        /// <summary>
        /// Builds a plain folder view whose display name is the library title; LiveDesign metadata
        /// is never looked up here, even for project or LiveReport folders.
        /// </summary>
        private static SpotfireLibraryFolderView ConvertLibraryItemForSubFolder(LibraryManager libraryManager, LibraryItem subFolder, bool recursive)
        {
            var folderView = new SpotfireLibraryFolderView()
            {
                Id = subFolder.Id.ToString(),
                Path = subFolder.Path,
                DisplayName = subFolder.Title
            };
            // With recursive true this and GetSubFolders call each other, descending until folders
            // with no subfolders are reached.
            if (recursive)
            {
                AddAnalysisToFolderView(libraryManager, folderView);
                folderView.SubFolders.AddRange(GetSubFolders(libraryManager, folderView.Id, null, true));
            }
            return folderView;
        }
    }
}
