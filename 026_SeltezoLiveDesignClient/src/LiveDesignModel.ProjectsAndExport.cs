/*
 * Talks to a LiveDesign server over REST to list projects, folders and LiveReports, to create,
 * read and update projects, to export one report as SDF and to import an SDF file into a report.
 * Most public methods follow one pattern: InitializeClientAndGetTimeoutToken prepares the shared
 * LiveDesignHttpClient and returns a token that ends the call at its timeout; the request runs
 * under that token; EnsureSuccessStatusCodeAndGetErrorContent checks the response; Newtonsoft.Json
 * reads the body; and a finally block disposes the token source. GetLiveReports chains
 * GetProjects, GetFolders and SearchLiveReports under one shared time budget, then FillProjects
 * files each report under its project and folder. ExportLiveDesignReport changes the report on the
 * server to reveal hidden data, polls until the change shows, exports, then reverts those changes.
 */
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.LiveDesign.Client.Directory.Search;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.LiveDesignServer;
using Seltezo.LiveDesign.Client.LiveReportDetails;
using Seltezo.LiveDesign.Client.LiveReports;
using Seltezo.LiveDesign.Client.Projects;
using Seltezo.LiveDesign.Client.Users;
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Seltezo.LiveDesign.Client
{
    public partial class LiveDesignModel
    {
        /// <summary>
        /// Returns the projects the server lists, without the global project (Id 0) when
        /// IsGlobalProjectHidden says so. The project request and the hidden check run one after
        /// the other. The check gets the full timeoutInMs and the caller's token, not the timeout
        /// token made here.
        /// </summary>
        public virtual async Task<List<LiveDesignProject>> GetProjects(string liveDesignServerUrl,
                                                                       string login,
                                                                       string password,
                                                                       string jSessionId,
                                                                       string apiToken,
                                                                       int timeoutInMs = 360000,
                                                                       System.Threading.CancellationToken cancellationToken = default)
        {
            // Item1 is the token used for the HTTP call. Item2 is the source behind it; the
            // null-conditional dispose in the finally block allows it to be null.
            var timeoutCancelationTokenBundle = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password,
                jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

            var timeoutToken = timeoutCancelationTokenBundle.Item1;
            var timeoutCts = timeoutCancelationTokenBundle.Item2;

            try
            {
                // The _dc query value is the current Unix time in milliseconds, so each request
                // URL differs from the previous one.
                var getProjectResponse =
                    await LiveDesignHttpClient.GetAsync($"{SanitizeLiveDesignServerUrl(liveDesignServerUrl)}/livedesign/api/projects?_dc={DateTimeOffset.Now.ToUnixTimeMilliseconds()}", timeoutToken).ConfigureAwait(false);

                await getProjectResponse.EnsureSuccessStatusCodeAndGetErrorContent("Error while getting projects from LiveDesign server " + liveDesignServerUrl).ConfigureAwait(false);
                var getProjectStr = await getProjectResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                var projects = JsonConvert.DeserializeObject<List<LiveDesignProject>>(getProjectStr);

                if (await IsGlobalProjectHidden(liveDesignServerUrl, login, password,
                        jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false))
                {
                    // First expects a project with Id 0 in the list and throws
                    // InvalidOperationException if there is none. Remove then drops that entry
                    // from the list returned to the caller.
                    projects.Remove(projects.First(p => p.Id == 0));
                }

                return projects;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Returns true only when both configuration properties are present and parse as true.
        /// Admin users skip the search entirely, so for them the result is always false and the
        /// global project stays listed.
        /// </summary>
        public virtual async Task<bool> IsGlobalProjectHidden(string liveDesignServerUrl,
                                                              string login,
                                                              string password,
                                                              string jSessionId,
                                                              string apiToken,
                                                              int timeoutInMs = 360000,
                                                              System.Threading.CancellationToken cancellationToken = default)
        {
            var hideGlobalProject = false;
            var backendReadsHideGlobalProjectFlag= false;
            var liveDesignUser = await GetLiveDesignCurrentUser(liveDesignServerUrl, login, password, jSessionId,
                    apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

            if (liveDesignUser == null || !liveDesignUser.IsAdmin)
            {
                // Both labels are fetched in one search request, and the results are then matched
                // by key.
                var propertySearchRequest = new LiveDesignPropertySearchRequest(new List<string>() { HideGlobalProjectConfigLabel, BackendReadsHideGlobalProjectFlagConfigLabel });
                var searchResponse = await SearchLiveDesignConfigurationProperties(propertySearchRequest, liveDesignServerUrl, login, password,
                    jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

                var confProp = searchResponse.Results.FirstOrDefault(p => p.Key == HideGlobalProjectConfigLabel);
                if (confProp != null)
                {
                    // TryParse ignores case, so "true" and "TRUE" both give true. Any other text,
                    // such as "yes", or a null value sets the out value to false, so the flag
                    // stays false.
                    bool.TryParse(confProp.Value, out hideGlobalProject);
                }

                var backendReadsFlagProp = searchResponse.Results.FirstOrDefault(p => p.Key == BackendReadsHideGlobalProjectFlagConfigLabel);
                if (backendReadsFlagProp != null)
                {
                    bool.TryParse(backendReadsFlagProp.Value, out backendReadsHideGlobalProjectFlag);
                }
            }
            // There can be no configuration settings defined, in this case global project is not hidden
            return hideGlobalProject && backendReadsHideGlobalProjectFlag;
        }

        /// <summary>
        /// Lists LiveReport folders from the tags/live_reports endpoint. When projectIds has
        /// entries, only folders whose ProjectId is in it are kept; null or an empty list keeps
        /// them all.
        /// </summary>
        public virtual async Task<List<LiveDesignFolder>> GetFolders(string liveDesignServerUrl,
                                                                     string login,
                                                                     string password,
                                                                     string jSessionId,
                                                                     string apiToken,
                                                                     List<int> projectIds = null,
                                                                     int timeoutInMs = 360000,
                                                                     System.Threading.CancellationToken cancellationToken = default)
        {
            var timeoutCancelationTokenBundle = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password,
                jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

            var timeoutToken = timeoutCancelationTokenBundle.Item1;
            var timeoutCts = timeoutCancelationTokenBundle.Item2;
            try
            {
                var getFoldersResponse =
                    await LiveDesignHttpClient.GetAsync($"{SanitizeLiveDesignServerUrl(liveDesignServerUrl)}/livedesign/api/tags/live_reports?_dc={DateTimeOffset.Now.ToUnixTimeMilliseconds()}", timeoutToken).ConfigureAwait(false);

                await getFoldersResponse.EnsureSuccessStatusCodeAndGetErrorContent("Error while getting folders from LiveDesign server " + liveDesignServerUrl).ConfigureAwait(false);
                var getFoldersStr = await getFoldersResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                var folders = JsonConvert.DeserializeObject<List<LiveDesignFolder>>(getFoldersStr);
                if (projectIds != null && projectIds.Count > 0)
                {
                    // Example: projectIds [3, 7] keeps the folders of projects 3 and 7 and drops a
                    // folder of project 5.
                    folders = folders.Where(f => projectIds.Contains(f.ProjectId)).ToList();
                }
                if (folders == null)
                {
                    throw new System.ApplicationException("No folders gotten from LiveDesign. Please contact administrators.");
                }
                return folders;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Attaches folders and non-template LiveReports to their projects in place. A report whose
        /// folder id matches one of its project's folders goes into that folder, and the rest are
        /// appended to project.LiveReports. A null or empty projects list returns at once, while
        /// folders and liveReports are used without a null check.
        /// </summary>
        public virtual void FillProjects(List<LiveDesignProject> projects, List<LiveDesignFolder> folders, List<LiveReport> liveReports)
        {
            if (projects == null || projects.Count == 0)
            {
                return;
            }
            // A lookup returns an empty sequence for a project id with no entries, so projects
            // without folders or reports need no special case.
            var foldersByProjectId = folders.ToLookup(f => f.ProjectId);
            // Template reports are left out, so they appear neither in a folder nor in a project
            // list.
            var favsByProjectId = liveReports
                .Where(r => !r.Template)
                .ToLookup(r => r.ProjectId);

            foreach (var project in projects)
            {
                // ToDictionary throws ArgumentException if two folders of one project share an Id.
                // The folder objects are the ones in the caller's folders list, so the LiveReports
                // set below land on those objects.
                project.RawFolders = foldersByProjectId[project.Id].ToDictionary(sf => sf.Id);


                // Holds the ids of reports placed in a folder, so the later loop puts only the
                // others at project level.
                var liveReportIdsWithFoldersReadFromMetadata = new HashSet<int>();
                foreach (var liveDesignFolderKvp in project.RawFolders)
                {
                    var liveDesignFolder = liveDesignFolderKvp.Value;
                    var liveReportsInFolder = new List<LiveReport>();

                    foreach (var liveReport in favsByProjectId[project.Id])
                    {
                        // A report is filed under a folder only when TryGetFolderId succeeds and
                        // gives that folder's Id. The folder and the report come from the same
                        // project's lookups, so a report is never filed under another project's
                        // folder.
                        if (liveReport.TryGetFolderId(out var liveReportFolderId) && liveReportFolderId == liveDesignFolder.Id)
                        {
                            liveReportsInFolder.Add(liveReport);
                            liveReportIdsWithFoldersReadFromMetadata.Add(liveReport.Id);
                        }
                    }

                    // Every folder of the project gets a new list, which is empty if no report
                    // matched. Any list the folder had before is replaced.
                    liveDesignFolder.LiveReports = liveReportsInFolder;
                }

                // Example: project 5 has folders 10 and 11, and has reports A with folder 10, B
                // with folder 99 and C with no folder. Folder 10 gets [A], folder 11 gets an empty
                // list, and B and C are appended to project.LiveReports, which is only added to
                // here and never cleared.
                foreach (var liveReport in favsByProjectId[project.Id])
                {
                    if (!liveReportIdsWithFoldersReadFromMetadata.Contains(liveReport.Id))
                    {
                        project.LiveReports.Add(liveReport);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the project as JSON and returns the project parsed from the server's reply, not
        /// the object passed in, so the caller gets whatever the server sends back.
        /// </summary>
        public virtual async Task<Project> AddProject(Project projectToCreate,
                                                      string liveDesignUrl,
                                                      string login,
                                                      string password,
                                                      string jSessionId,
                                                      string apiToken,
                                                      int timeOutInMs = 360000,
                                                      System.Threading.CancellationToken cancellationToken = default)
        {
            var timeoutCancelationTokenBundle = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password,
                jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);

            var timeoutToken = timeoutCancelationTokenBundle.Item1;
            var timeoutCts = timeoutCancelationTokenBundle.Item2;
            try
            {
                var response = await LiveDesignHttpClient.PostAsync(liveDesignUrl + "/livedesign/api/projects",
                    new StringContent(JsonConvert.SerializeObject(projectToCreate), Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                // The error text includes the full JSON of the project that was sent.
                await response.EnsureSuccessStatusCodeAndGetErrorContent("Failed to create project: \n    " +
                    JsonConvert.SerializeObject(projectToCreate)).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<Project>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Reads one project by id. ImportSdfFile uses it to get the project's name.
        /// </summary>
        public virtual async Task<Project> GetProject(int projectId,
                                                      string liveDesignUrl,
                                                      string login,
                                                      string password,
                                                      string jSessionId,
                                                      string apiToken,
                                                      int timeOutInMs = 360000,
                                                      System.Threading.CancellationToken cancellationToken = default)
        {
            var timeoutCancelationTokenBundle = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password,
                jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);

            var timeoutToken = timeoutCancelationTokenBundle.Item1;
            var timeoutCts = timeoutCancelationTokenBundle.Item2;
            try
            {
                var response = await LiveDesignHttpClient.GetAsync($"{liveDesignUrl}/livedesign/api/projects/{projectId}", timeoutToken).ConfigureAwait(false);
                await response.EnsureSuccessStatusCodeAndGetErrorContent("Failed to get project with id " + projectId).ConfigureAwait(false);
                var projectJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<Project>(projectJson);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Sends the whole project with PUT to a URL built from projectToUpdate.Id, so the Id on
        /// the object picks which project changes. The returned project is parsed from the reply.
        /// </summary>
        public virtual async Task<Project> UpdateProject(Project projectToUpdate,
                                                         string liveDesignUrl,
                                                         string login,
                                                         string password,
                                                         string jSessionId,
                                                         string apiToken,
                                                         int timeOutInMs = 360000,
                                                         System.Threading.CancellationToken cancellationToken = default)
        {
            var timeoutCancelationTokenBundle = await InitializeClientAndGetTimeoutToken(liveDesignUrl, login, password,
                jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);

            var timeoutToken = timeoutCancelationTokenBundle.Item1;
            var timeoutCts = timeoutCancelationTokenBundle.Item2;
            try
            {
                var response = await LiveDesignHttpClient.PutAsync(liveDesignUrl + "/livedesign/api/projects/" + projectToUpdate.Id,
                    new StringContent(JsonConvert.SerializeObject(projectToUpdate), Encoding.UTF8, ApplicationJsonMediaTypeName), timeoutToken).ConfigureAwait(false);
                await response.EnsureSuccessStatusCodeAndGetErrorContent("Failed to get update project with id " +
                    projectToUpdate.Id + " with data:\n    " + JsonConvert.SerializeObject(projectToUpdate)).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<Project>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Builds the full project tree: projects, then all folders, then the LiveReports of every
        /// listed project, after which FillProjects joins them. The result is keyed by project Id.
        /// timeout is one budget for the whole call, reduced by the time each step takes.
        /// </summary>
        public virtual async Task<Dictionary<int, LiveDesignProject>> GetLiveReports(
            string liveDesignServerUrl,
            string login,
            string password,
            string jSessionId,
            string apiToken,
            int timeout = 360000,
            int batchSize = 10,
            bool useFastMetadataUrl = true,
            CancellationToken cancellationToken = default
            )
        {
            // The remaining budget in milliseconds. Example: with timeout 360000, if GetProjects
            // takes 1500 ms then GetFolders gets 358500; if that takes 2000 ms, SearchLiveReports
            // gets 356500.
            int leftTimeout = timeout;
            var stopWatch = Stopwatch.StartNew();
            // GetProjects gets the full timeout, because nothing has been spent yet.
            var projects = await GetProjects(liveDesignServerUrl, login, password, jSessionId, apiToken, timeout, cancellationToken).ConfigureAwait(false);
            if (projects == null)
            {
                throw new System.ApplicationException("No projects gotten from LiveDesign. Please contact administrators.");
            }

            stopWatch.Stop();
            leftTimeout -= (int)stopWatch.ElapsedMilliseconds;
            // A negative remainder throws TimeoutException, naming the total timeout, before the
            // next step starts.
            if (leftTimeout < 0)
            {
                throw new TimeoutException($"{nameof(GetLiveReports)} exceed {timeout}");
            }

            stopWatch.Restart();
            // Passing null for projectIds fetches the folders of all projects; FillProjects later
            // matches them to projects by id.
            var folders = await GetFolders(liveDesignServerUrl, login, password, jSessionId, apiToken, null, leftTimeout, cancellationToken).ConfigureAwait(false);

            stopWatch.Stop();
            leftTimeout -= (int)stopWatch.ElapsedMilliseconds;
            if (leftTimeout < 0)
            {
                throw new TimeoutException($"{nameof(GetLiveReports)} exceed {timeout}");
            }

            stopWatch.Restart();
            var projectsIds = projects.Select(p => p.Id).ToList();
            // Searches the LiveReports of every listed project. batchSize and useFastMetadataUrl
            // are passed to SearchLiveReports unchanged.
            var liveReportsResponse = await SearchLiveReports(liveDesignServerUrl, login, password, jSessionId, apiToken, projectsIds, null, leftTimeout, batchSize, useFastMetadataUrl, cancellationToken).ConfigureAwait(false);
            if (liveReportsResponse == null)
            {
                throw new System.ApplicationException("No LiveReports gotten from LiveDesign. Please contact administrators.");
            }

            stopWatch.Stop();
            leftTimeout -= (int)stopWatch.ElapsedMilliseconds;
            if (leftTimeout < 0)
            {
                throw new TimeoutException($"{nameof(GetLiveReports)} exceed {timeout}");
            }

            stopWatch.Restart();
            var liveReports = liveReportsResponse.Results;
            // FillProjects works only on data already fetched, but its time still comes out of the
            // budget and is checked.
            FillProjects(projects, folders, liveReports);

            stopWatch.Stop();
            leftTimeout -= (int)stopWatch.ElapsedMilliseconds;
            if (leftTimeout < 0)
            {
                throw new TimeoutException($"{nameof(GetLiveReports)} exceed {timeout}");
            }

            // ToDictionary throws if two projects share an Id.
            return projects.ToDictionary(p => p.Id, p => p);
        }

        /// <summary>
        /// Exports one LiveReport to an SDF file at filePath and returns that path. The entity id
        /// column is shown first if it is hidden, and with the flags set, hidden columns and hidden
        /// rows are revealed too. All these changes are made on the server and are reverted in the
        /// inner finally block, also when the export fails or times out.
        /// </summary>
        public virtual async Task<string> ExportLiveDesignReport(string reportId,
                                                                 string filePath,
                                                                 string liveDesignServerUrl,
                                                                 string login,
                                                                 string password,
                                                                 string jSessionId,
                                                                 string apiToken,
                                                                 bool exportAllHiddenColumns = false,
                                                                 bool exportAllHiddenRows = false,
                                                                 int exportTimeOut = 360000,
                                                                 System.Threading.CancellationToken cancellationToken = default)
        {
            var timeoutCancelationTokenBundle = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password,
                jSessionId, apiToken, exportTimeOut, cancellationToken).ConfigureAwait(false);

            var timeoutToken = timeoutCancelationTokenBundle.Item1;
            var timeoutCts = timeoutCancelationTokenBundle.Item2;
            try
            {
                // reportId must be a decimal integer, or int.Parse throws FormatException before
                // any change is made on the server.
                var reportIdAsInt = int.Parse(reportId);
                var entityIdColumn = await GetIdColumnForLiveReport(reportIdAsInt, liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: timeoutToken).ConfigureAwait(false);
                var columnDescriptors = await GetLiveReportColumnDescriptors(reportIdAsInt, liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: timeoutToken).ConfigureAwait(false);
                // The id column is kept out of hiddenColumns because it is shown and hidden on its
                // own. Ids are compared as strings, since AddableColumnId is parsed from a string
                // everywhere else.
                var hiddenColumns = columnDescriptors.Where(cd => cd.Hidden && cd.AddableColumnId != entityIdColumn.Key.ToString()).ToList();
                // First throws if no descriptor has the id column's key. This happens before the
                // inner try, so nothing on the server has been changed yet.
                var entityIdColumnDescriptor = columnDescriptors.First(d => d.AddableColumnId == entityIdColumn.Key.ToString());
                var metadata = await GetLiveReportMetadata(int.Parse(reportId), liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: timeoutToken).ConfigureAwait(false);

                // The hidden rows and the filter flag are copied before metadata is changed, so
                // the finally block can put them back.
                var hiddenRows = new List<string>(metadata.HiddenRows);
                bool previousDisableFilter = metadata.DisableFilters;

                try
                {
                    // Hidden holds the state read before the export, so the finally block uses the
                    // same test and hides only a column that this method showed.
                    if (entityIdColumnDescriptor.Hidden)
                    {
                        await ShowColumn(reportIdAsInt, int.Parse(entityIdColumnDescriptor.AddableColumnId), liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: timeoutToken).ConfigureAwait(false);
                    }
                    if (exportAllHiddenColumns)
                    {
                        foreach (var hiddenColumn in hiddenColumns)
                        {
                            await ShowColumn(reportIdAsInt, int.Parse(hiddenColumn.AddableColumnId), liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: timeoutToken).ConfigureAwait(false);
                        }
                    }
                    // Clears the hidden rows and disables filters on the server through the same
                    // metadata object; the original values were saved above.
                    if (exportAllHiddenRows)
                    {
                        metadata.HiddenRows = new List<string>();
                        metadata.DisableFilters = true;
                        await UpdateLiveReport(reportIdAsInt, metadata, liveDesignServerUrl, login, password, jSessionId, apiToken, exportTimeOut, cancellationToken: timeoutToken).ConfigureAwait(false);
                    }

                    if (exportAllHiddenRows || exportAllHiddenColumns)
                    {
                        // The report needs a refresh and a wait only after such a change. With
                        // neither flag set, the method goes straight to the REST export.
                        await RefreshLiveReport(reportIdAsInt, liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: timeoutToken).ConfigureAwait(false);

                        // Wait until report is refreshed and ready for export
                        var updatedMetadata = await GetLiveReportMetadata(reportIdAsInt, liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: timeoutToken).ConfigureAwait(false);
                        var updatedColumnDescriptors = await GetLiveReportColumnDescriptors(reportIdAsInt, liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: timeoutToken).ConfigureAwait(false);

                        int attempt = 0;
                        // Polls until IsLiveReportReadyForExport sees the requested state. Each
                        // pass checks the token, waits, reads the metadata and column descriptors
                        // again, and counts one attempt; once MaxPollingAttempts is reached it
                        // throws TimeoutException.
                        while (!IsLiveReportReadyForExport(updatedMetadata, updatedColumnDescriptors, ref exportAllHiddenColumns, ref exportAllHiddenRows))
                        {
                            timeoutToken.ThrowIfCancellationRequested();

                            // The poll waits UpdateLiveReportPollIntervalInMs between reads. The delay
                            // and each read honour timeoutToken, so the overall timeout can end
                            // polling before MaxPollingAttempts is reached.
                            await Task.Delay(UpdateLiveReportPollIntervalInMs, timeoutToken).ConfigureAwait(false);

                            updatedMetadata = await GetLiveReportMetadata(int.Parse(reportId), liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: timeoutToken).ConfigureAwait(false);
                            updatedColumnDescriptors = await GetLiveReportColumnDescriptors(reportIdAsInt, liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: timeoutToken).ConfigureAwait(false);

                            // Example: with MaxPollingAttempts 3, the method throws right after
                            // the third re-read inside the loop.
                            if (++attempt >= MaxPollingAttempts)
                            {
                                throw new TimeoutException($"Report not ready for export after {MaxPollingAttempts} polling attempts ({MaxPollingAttempts * UpdateLiveReportPollIntervalInMs / DefaultPollingIntervalMs}s).");
                            }
                        }
                    }

                    Logger.Debug($"Exporting LiveReport {reportId} on Server {liveDesignServerUrl} using REST");
                    // The format is fixed to SDF, and the export runs under timeoutToken. The
                    // call's result is not used, and filePath is checked afterwards instead.
                    await ExportLiveDesignReportUsingRest(reportId, filePath, liveDesignServerUrl, login, password, jSessionId, apiToken, exportTimeOut, "SDF", cancellationToken: timeoutToken).ConfigureAwait(false);
                    // File.Exists is the only test of success. A missing file is logged and thrown
                    // as ApplicationException.
                    if (File.Exists(filePath))
                    {
                        Logger.Info("Export file generated here : " + filePath);
                        return filePath;
                    }
                    else
                    {
                        var errorMessage = "Expected file " + filePath + " was not created for unknown reason. Please contact administrator for investigation";
                        Logger.Error(errorMessage);
                        throw new ApplicationException(errorMessage);
                    }
                }
                finally
                {
                    // We need to really hide columns since hiding is done server side
                    if (entityIdColumnDescriptor.Hidden)
                    {
                        // The restore calls do not use timeoutToken: after a timeout or a cancel
                        // they must still run, or the report would stay in its revealed state.
                        await HideColumn(reportIdAsInt, int.Parse(entityIdColumnDescriptor.AddableColumnId), liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: CancellationToken.None).ConfigureAwait(false);
                    }
                    // Hides again the same columns this method showed, so columns that were
                    // visible before the export stay visible. exportAllHiddenColumns still holds
                    // its starting value here.
                    if (exportAllHiddenColumns)
                    {
                        foreach (var hiddenColumn in hiddenColumns)
                        {
                            await HideColumn(reportIdAsInt, int.Parse(hiddenColumn.AddableColumnId), liveDesignServerUrl, login, password, jSessionId, apiToken, cancellationToken: CancellationToken.None).ConfigureAwait(false);
                        }
                    }
                    if (exportAllHiddenRows)
                    {
                        // Puts back the saved hidden rows and filter flag in one update.
                        metadata.HiddenRows = hiddenRows;
                        metadata.DisableFilters = previousDisableFilter;
                        await UpdateLiveReport(reportIdAsInt, metadata, liveDesignServerUrl, login, password, jSessionId, apiToken, exportTimeOut, cancellationToken: CancellationToken.None).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// The report is ready for export once the server shows what was asked for: no hidden
        /// column when hidden columns are exported; no hidden row, filters disabled and every row
        /// visible when hidden rows are. The flags are left as they are, so the restore reverts
        /// every change made.
        /// </summary>
        protected virtual bool IsLiveReportReadyForExport(LiveReport metadata, List<LiveDesignColumnDescriptor> columnDescriptors, ref bool exportAllHiddenColumns, ref bool exportAllHiddenRows)
        {
            // Any hidden column counts, including the entity id column, which the export also
            // shows.
            if (exportAllHiddenColumns && columnDescriptors.Any(cd => cd.Hidden))
            {
                return false;
            }

            if (exportAllHiddenRows)
            {
                // A null HiddenRows list counts as having no hidden rows.
                if ((metadata.HiddenRows != null && metadata.HiddenRows.Any()) || !metadata.DisableFilters)
                {
                    return false;
                }

                // The row counts show whether the refresh has been applied, not only stored.
                var statistics = metadata.Metadata?.Statistics;
                // Missing statistics skip this test. Example: VisibleRows 40 with TotalRows 50
                // returns false, while 50 of 50 passes.
                if (statistics != null && statistics.VisibleRows < statistics.TotalRows)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uploads an SDF file to the server's import endpoint for the given LiveReport. Returns
        /// true once the response check has returned. The import settings carry the project name,
        /// read with GetProject, and the three flags unchanged.
        /// </summary>
        public virtual async Task<bool> ImportSdfFile(LiveDesignReport liveReport,
                                                      string sdfFile,
                                                      string liveDesignServerUrl,
                                                      string login,
                                                      string password,
                                                      string jSessionId,
                                                      string apiToken,
                                                      int timeOutInMs = 360000,
                                                      bool addDataToLiveReport = true,
                                                      bool compoundsOnly = false,
                                                      bool columnsOnly = false,
                                                      CancellationToken cancellationToken = default)
        {
            var timeoutCancelationTokenBundle = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password,
                jSessionId, apiToken, timeOutInMs, cancellationToken).ConfigureAwait(false);

            var timeoutToken = timeoutCancelationTokenBundle.Item1;
            var timeoutCts = timeoutCancelationTokenBundle.Item2;
            try
            {
                var projectId = liveReport.ProjectId;
                // GetProject receives this method's timeout token as its cancellation token, along
                // with its own timeOutInMs.
                var project = await GetProject(projectId, liveDesignServerUrl, login, password,
                    jSessionId, apiToken, timeOutInMs, timeoutToken).ConfigureAwait(false);
                var liveReportImportSettings = new LiveDesignReportImportSettings
                {
                    ImportType = LiveReportImportType.SDF,
                    ProjectName = project.Name,
                    SourceLiveReportId = liveReport.Id.ToString(),
                    AddDataToLiveReport = addDataToLiveReport,
                    ColumnsOnly = columnsOnly,
                    CompoundsOnly = compoundsOnly
                };
                // Disposing formData at the end of the using block also disposes the file and
                // settings parts added to it.
                using (var formData = new MultipartFormDataContent())
                {
                    // The whole file is read into memory. ReadAllBytes throws if sdfFile does not
                    // exist or cannot be read.
                    var fileContent = new ByteArrayContent(File.ReadAllBytes(sdfFile));
                    fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/octet-stream");
                    // import_data and import_settings are the form field names sent to the import
                    // endpoint.
                    formData.Add(fileContent, "import_data");
                    // The settings are serialized with LiveDesignReportJsonSettings rather than
                    // Json.NET's defaults, which the project calls use.
                    formData.Add(new StringContent(JsonConvert.SerializeObject(liveReportImportSettings, LiveDesignReportJsonSettings)), "import_settings");
                    await (await LiveDesignHttpClient.PostAsync(SanitizeLiveDesignServerUrl(liveDesignServerUrl) + $"/livedesign/api/import", formData, timeoutToken).ConfigureAwait(false))
                        .EnsureSuccessStatusCodeAndGetErrorContent("Import of SDF file " + sdfFile + " has failed").ConfigureAwait(false);
                    return true;
                }
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }
    }
}
