namespace Seltezo.DataSource.LiveDesign.Connector
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net.Http;
    using System.Reflection;
    using System.Threading;
    using System.Web.Script.Serialization;
    using Seltezo.DataSource.LiveDesign.Connector.Data;
    using Seltezo.DataSource.LiveDesign.Library;
    using Seltezo.DataSource.LiveDesign.Preferences;
    using Seltezo.DataSource.LiveDesign.Utils;
    using Seltezo.LiveDesign.Client;
    using Seltezo.LiveDesign.Client.Users;
    using HtmlAgilityPack;
    using log4net;
    using Spotfire.Dxp.Application;
    using Spotfire.Dxp.Application.Extension;
    using Spotfire.Dxp.Application.Visuals;
    using Spotfire.Dxp.Data;
    using Spotfire.Dxp.Data.DataOperations;
    using Spotfire.Dxp.Framework.ApplicationModel;
    using Spotfire.Dxp.Framework.Library;
    using Spotfire.Dxp.Framework.Persistence;
    using Spotfire.Dxp.Framework.Services;

    /// <summary>
    /// Class that will serve as the customPanel in Spotfire, allowing for communication with JS code
    /// through two-way messaging.
    /// </summary>
    public partial class LiveDesignConnectorCustomPanel : CustomPanel
    {
        /// <summary>
        /// Gets a value indicating whether the current document can be saved from the UI.
        /// </summary>
        /// <returns>True if the document can be saved from the UI, false otherwise.</returns>
        public bool GetCanSave()
        {
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            ApplicationThread apt = app.GetService<ApplicationThread>();
            bool canSave = false;
            var preferences = this.GetPreferences();
            try
            {
                bool isEntryPointDocumentKnown = GadgetConfigurationReader.TryGetEntryPointDocumentIdOrPath(
                    preferences.GadgetConfiguration, out string entryPointDocumentIdOrPath);

                LibraryItem defaultDocumentLibraryItem = app.GetDefaultDocument();
                // The document metadata is read on the application thread. The default document
                // and the preferences are fetched before this, outside the invoke.
                apt.Invoke(() =>
                {
                    LibraryItem savedLibraryItem = app.DocumentMetadata.LibraryItemUsedBySave;
                    if (savedLibraryItem != null)
                    {
                        // The saved document is blocked when it is the gadget's entry-point
                        // document. When the entry point cannot be read from the configuration,
                        // this check never blocks saving.
                        bool isSavedEntryPointDocument = isEntryPointDocumentKnown &&
                            GadgetConfigurationReader.IsEntryPointDocument(
                                savedLibraryItem, entryPointDocumentIdOrPath);
                        bool isSavedDefaultDocument = defaultDocumentLibraryItem != null &&
                            savedLibraryItem.Id == defaultDocumentLibraryItem.Id;

                        // Saving is allowed only for a document that was saved before, is neither
                        // the entry-point nor the default document, lies under the configured
                        // library path (a substring match), and when the gadget is ready. A
                        // document never saved leaves canSave false.
                        canSave = !isSavedEntryPointDocument &&
                            !isSavedDefaultDocument &&
                            savedLibraryItem.Path.Contains(preferences.DefaultLibraryPath) &&
                            app.CheckGadgetReady();
                    }
                });
            }
            catch (Exception e)
            {
                // Errors are only logged, so the UI receives false instead of an exception.
                Logger.Error("An error occurred when checking if the current document can be saved from the UI. ", e);
            }

            return canSave;
        }

        /// <summary>
        /// Retrieves the default export preferences from the page, in order to propagate it to
        /// <see cref="LiveDesignDataSourceContext"/>.
        /// </summary>
        /// <returns>The default export preferences.</returns>
        public Dictionary<string, object> GetDefaultExportPreferences()
        {
            var app = this.GetService<AnalysisApplication>();
            try
            {
                var preferences = this.GetPreferences();
                var advancedPrefs = this.GetAdvancedPreferences();
                var imageImportOptions = LiveDesignDataSourceContext.GetDefaultImageImportOptions(app);
                return new Dictionary<string, object>
                {
                    { "defaultExportDataTable", LiveDesignDataSourceContext.DefaultDestinationTable },
                    { "generateMolFile", imageImportOptions.ImportMolFile },
                    { "generatePNG", imageImportOptions.ImportPNG },
                    { "generateSmiles", imageImportOptions.ImportSmiles },
                    { "generateInChi", imageImportOptions.ImportInChi },
                    { "generateLiveReportImage", imageImportOptions.ImportLiveReportImage },
                    { "defaultLibraryPath", preferences.DefaultLibraryPath },
                    { "gadgetUri", preferences.GadgetUri },
                    { "isDebugMode", advancedPrefs.IsDebugMode },
                };
            }
            catch (Exception e)
            {
                // The error is shown to the user and then rethrown, so the caller also sees the
                // failure.
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, "An error occurred when getting default export preferences", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Authenticates against the LiveDesign server with the parameters given in input.
        /// If the loginInfo was made of an API Token we ignore the result of authentication.
        /// The authentication is done in order to propagate the session information on the
        /// metadata of the LiveDesign server and to be able to run table operations lately.
        /// </summary>
        /// <param name="loginInfo">The parameters containing the login, server url and password.
        /// If loginInfo contains and apiToken, we can't authenticate using password and username.</param>
        public LiveDesignLoginResult Authenticate(LiveDesignLoginInput loginInfo)
        {
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            LiveDesignLoginResult loginResult = new LiveDesignLoginResult
            {
                LoginInput = loginInfo
            };

            LiveDesignDataSourcePreferences preferences = this.GetPreferences();
            string password = GetPassword(loginInfo);
            string apiToken = GetApiToken(loginInfo);

            // The model is only used to check connections and read the user here, so no consumer
            // name is needed.
            LiveDesignModel model = new LiveDesignModel(string.Empty); // No need for consumer name since we will never run any table
            try
            {
                var loginTask = model.CheckConnection(
                    loginInfo.ServerUrl, loginInfo.Username, password, preferences.SessionId, apiToken);
                // This blocks until the connection check completes. Its failures arrive wrapped in
                // an AggregateException, which is unwrapped below.
                loginTask.Wait();
                if (loginTask.Result)
                {
                    this.SaveUserPreferences(loginInfo);

                    var userContext = this.GetService<UserContext>();
                    if (userContext != null)
                    {
                        // This is computed before the new session and token are stored, so it
                        // compares against the previous values for this user and server.
                        bool needRefreshRendererOnAuthenticate = RendererNeedsRefreshOnAuthenticate(loginInfo, userContext, model, password, apiToken);

                        // Store session for the Spotfire user and LiveDesign server.
                        string jSessionId = string.IsNullOrEmpty(apiToken) ? model.GetJSessionIdSync(loginInfo.ServerUrl, loginInfo.Username, password) : string.Empty;
                        LiveDesignDataSourceContext.SetSessionId(userContext.Username, loginInfo.ServerUrl, jSessionId);
                        LiveDesignDataSourceContext.SetApiToken(userContext.Username, loginInfo.ServerUrl, apiToken);

                        loginResult.IsAuthenticated = true;
                        if (loginInfo.RefreshRenderer || needRefreshRendererOnAuthenticate)
                        {
                            var apt = this.GetService<ApplicationThread>();
                            apt.Invoke(() => this.RefreshRenderer(app));
                        }
                    }
                }
            }
            catch (HttpRequestException ce)
            {
                this.ExtractAuthenticationErrorFromHttpRequestException(ce);
            }
            catch (AggregateException ae1)
            {
                HttpRequestException ce = ae1.InnerException as HttpRequestException;
                if (ce != null)
                {
                    this.ExtractAuthenticationErrorFromHttpRequestException(ce);
                }
                else
                {
                    this.DisplayAndLogAuthenticationError(ae1);
                }
            }
            catch (Exception e)
            {
                this.DisplayAndLogAuthenticationError(e);
            }

            // This runs only after a successful sign-in. If reading the current user fails here,
            // it is not caught by the handlers above.
            if (loginResult.IsAuthenticated)
            {
                // The raw password and token fields from loginInfo are passed here, before they
                // are cleared below.
                LiveDesignUser user = model.GetLiveDesignCurrentUser(
                    loginInfo.ServerUrl, loginInfo.Username, loginInfo.Password, string.Empty, loginInfo.ApiToken).Result;
                loginInfo.Username = user.Username;
                // The plain password and token are replaced by encrypted copies before loginInfo
                // is returned to the page.
                loginInfo.EncryptedPassword = EncryptionHelper.Encrypt(password);
                loginInfo.Password = string.Empty;

                loginInfo.EncryptedApiToken = EncryptionHelper.Encrypt(apiToken);
                loginInfo.ApiToken = string.Empty;

                loginResult.LoginInput = loginInfo;
                // The refresh request is consumed once, so the echoed input does not trigger
                // another renderer refresh.
                loginResult.LoginInput.RefreshRenderer = false;

                StoreGadgetConfiguration(preferences, loginInfo.ServerUrl, loginInfo.Username, password, apiToken);
            }

            return loginResult;
        }

        /// <summary>
        /// Downloads the gadget configuration and stores it in the preferences. A failure is only
        /// logged as a warning, so a successful sign-in never fails because of it; the previously
        /// stored configuration is kept.
        /// </summary>
        private void StoreGadgetConfiguration(
            LiveDesignDataSourcePreferences preferences, string serverUrl,
            string login, string password, string apiToken)
        {
            try
            {
                string gadgetConfiguration = GadgetConfigurationReader.DownloadConfiguration(
                    serverUrl, preferences.GadgetUri, login, password, preferences.SessionId, apiToken);
                preferences.GadgetConfiguration = gadgetConfiguration;
            }
            catch (Exception e)
            {
                Logger.Warn("The gadget configuration could not be stored for the current user.", e);
            }
        }

        /// <summary>
        /// Check if the renderer needs to be refreshed when authenticating using Spotfire credentials.
        /// </summary>
        /// <param name="loginInfo">The LiveDesign login info.</param>
        /// <returns>True if the renderer needs to be refreshed, false otherwise.</returns>
        private static bool RendererNeedsRefreshOnAuthenticate(LiveDesignLoginInput loginInfo, UserContext userContext, LiveDesignModel liveDesignModel, string password, string apiToken)
        {
            bool needRefreshRendererOnAuthenticate = false;
            string jSessionId = LiveDesignDataSourceContext.GetSessionId(userContext.Username, loginInfo.ServerUrl);
            string storedApiToken = LiveDesignDataSourceContext.GetApiToken(userContext.Username, loginInfo.ServerUrl);
            // A refresh is needed when there is no stored session or token, or when the stored
            // ones no longer connect. Because of this, a user who signs in with a password and has
            // no stored token is always refreshed.
            if (string.IsNullOrWhiteSpace(jSessionId)
                || string.IsNullOrWhiteSpace(storedApiToken)
                || !liveDesignModel.CheckConnection(loginInfo.ServerUrl, loginInfo.Username, password, jSessionId, storedApiToken).Result)
            {
                needRefreshRendererOnAuthenticate = true;
            }

            return needRefreshRendererOnAuthenticate;
        }

        public SpotfireFolder GetTemplatesForLiveReport(LiveDesignImportRequest request)
        {
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            try
            {
                var totalSw = Stopwatch.StartNew();

                int projectId = request.ProjectId;
                int reportId = request.ReportId;

                // Step 1 – retrieve the full library hierarchy once.
                var hierarchySw = Stopwatch.StartNew();
                // The full hierarchy is fetched once, including empty folders, and then filtered
                // in memory.
                SpotfireFolder fullHierarchy = GetLiveDesignTemplates(
                    getNamesFromLiveDesign: true,
                    warningOnNamesNotFound: false,
                    forceRefresh: false);
                long hierarchyMs = hierarchySw.ElapsedMilliseconds;

                // Only the root's own properties are copied. Its children come solely from the
                // selected folders.
                var root = new SpotfireFolder
                {
                    Id = fullHierarchy.Id,
                    Title = fullHierarchy.Title,
                    Description = fullHierarchy.Description,
                    Path = fullHierarchy.Path,
                    Created = fullHierarchy.Created,
                    LastModified = fullHierarchy.LastModified
                };

                // Step 2 – select only the relevant project sub-folders.
                var selectionSw = Stopwatch.StartNew();
                List<SpotfireFolder> filteredFolders = SelectViewsForLiveReport(fullHierarchy, projectId, reportId);
                root.Folders.AddRange(filteredFolders);
                long selectionMs = selectionSw.ElapsedMilliseconds;
                totalSw.Stop();

                int folderCount, templateCount;
                CountSpotfireFolderContent(root, out folderCount, out templateCount);
                Logger.Info(
                    $"GetTemplatesForLiveReport (project {projectId}, LiveReport {reportId}) " +
                    $"completed in {totalSw.ElapsedMilliseconds} ms " +
                    $"(folders: {folderCount}, templates: {templateCount}) " +
                    $"[hierarchy: {hierarchyMs} ms, selection: {selectionMs} ms]");

                return root;
            }
            catch (Exception e)
            {
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, "An error occurred when getting the templates of the LiveReport", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Filters a pre-fetched full Spotfire library hierarchy to return only the folders relevant
        /// for a given LiveDesign LiveReport.
        ///
        /// Two cases are supported, all relative to the root of the given hierarchy:
        ///
        ///   1. projectId != 0 — the LiveReport belongs to a specific project.
        ///      Returns three sibling folders:
        ///       a. "Project N / LiveReport M"    — templates specific to this LiveReport.
        ///       b. "Project N"                   — project-level templates, with the
        ///                                          "LiveReport*" sub-folders stripped out.
        ///       c. "Project 0"                   — global templates available to all
        ///                                          projects, with "LiveReport*" sub-folders
        ///                                          also stripped out.
        ///
        ///   2. projectId == 0 (no project) — the LiveReport lives under "Project 0".
        ///      Returns two folders:
        ///       a. "Project 0 / LiveReport M"    — templates specific to this LiveReport.
        ///       b. "Project 0"                   — global templates available to all
        ///                                          projects, with "LiveReport*" sub-folders
        ///                                          also stripped out.
        ///
        /// Folders that do not exist in the hierarchy are left out.
        /// </summary>
        /// <param name="libraryRoot">
        /// The full library hierarchy starting at the "Seltezo" root (as returned by
        /// GetLiveDesignTemplates(true, false, false)). It must contain the
        /// "Seltezo/LiveDesign" folder branch.
        /// </param>
        /// <param name="projectId">The LiveDesign project Id (0 = no project).</param>
        /// <param name="reportId">The LiveDesign LiveReport Id.</param>
        /// <returns>
        /// A list of <see cref="SpotfireFolder"/> that together contain only the relevant content.
        /// Empty input produces an empty list without any exception.
        /// </returns>
        private List<SpotfireFolder> SelectViewsForLiveReport(SpotfireFolder libraryRoot, int projectId, int reportId)
        {
            var selectedFolders = new List<SpotfireFolder>();

            // Normalise: strip trailing slash so we can do simple equality comparisons later.
            string seltezoRootPath = libraryRoot.Path.TrimEnd('/');

            // Build the expected paths using the shared root.
            string projectFolderPath = $"{seltezoRootPath}/Project {projectId}";
            // For example, with root "/Seltezo/LiveDesign", project 2 and report 12, the paths
            // are "/Seltezo/LiveDesign/Project 2" and ".../Project 2/LiveReport 12".
            string liveReportFolderPath = $"{projectFolderPath}/LiveReport {reportId}";

            // LiveReport-specific folder
            var liveReportFolder = FindFolderByPath(libraryRoot, liveReportFolderPath);
            if (liveReportFolder != null)
            {
                // The LiveReport folder is added before its parent's LiveReport subfolders are
                // stripped below. This works because it is the same instance, which remains in
                // this list.
                selectedFolders.Add(liveReportFolder);
            }

            // Always include the "Project N" folder itself — it may contain project-level templates
            // that are not inside a LiveReport sub-folder.
            // The "LiveReport M" sub-folders are removed from itss tree.
            var projectFolder = FindFolderByPath(libraryRoot, projectFolderPath);
            if (projectFolder != null)
            {
                // This changes the shared hierarchy in place. When projectId is 0, this single
                // call already returns Project 0 without its LiveReport subfolders.
                selectedFolders.Add(WithoutLiveReportFolders(projectFolder));
            }

            // Always include the "Project 0" folder too, whether projectId is 0 or not
            // The subfolders "LiveReport M" are removed from it.
            if (projectId != 0)
            {
                string project0FolderPath = $"{seltezoRootPath}/Project 0";
                var project0Folder = FindFolderByPath(libraryRoot, project0FolderPath);
                if (project0Folder != null)
                {
                    selectedFolders.Add(WithoutLiveReportFolders(project0Folder));
                }
            }

            return selectedFolders;
        }


        /// <summary>
        /// Recursively searches the folder tree for a folder with the given absolute path.
        /// </summary>
        /// <param name="folder">Root folder to search from.</param>
        /// <param name="path">Absolute path to look for (compared case-insensitively).</param>
        /// <returns>The matching <see cref="SpotfireFolder"/>, or <c>null</c> if not found.</returns>
        private SpotfireFolder FindFolderByPath(SpotfireFolder folder, string path)
        {
            // The match is case-insensitive and must be exact, so a trailing slash in a folder
            // path prevents a match.
            if (string.Equals(folder.Path, path, StringComparison.OrdinalIgnoreCase))
            {
                return folder;
            }

            // The search is depth-first, so the first match in tree order wins.
            foreach (SpotfireFolder subFolder in folder.Folders)
            {
                SpotfireFolder result = FindFolderByPath(subFolder, path);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes all direct children of a Project folder that are LiveReport-specific
        /// (i.e. whose last path segment matches the LiveReport folder pattern).
        /// The projectFolder is modified in place and returned to allow chaining.
        /// </summary>
        /// <param name="projectFolder">The Project folder to clean up.</param>
        /// <returns>The same folder with LiveReport sub-folders removed.</returns>
        private SpotfireFolder WithoutLiveReportFolders(SpotfireFolder projectFolder)
        {
            // Only direct children are removed, and the folder passed in is modified.
            projectFolder.Folders.RemoveAll(subFolder =>
                LiveReportFolderRegex.IsMatch(GetLastPathSegment(subFolder.Path)));

            return projectFolder;
        }

        /// <summary>
        /// Returns the last segment of an absolute path, e.g. "LiveReport 12" from "/Project 2/LiveReport 12".
        /// Returns <see cref="string.Empty"/> if the path is <c>null</c>, empty, or has no segments.
        /// </summary>
        private static string GetLastPathSegment(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // Empty entries are dropped, so trailing or doubled slashes do not produce an empty
            // last segment.
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return segments.Length > 0 ? segments[segments.Length - 1] : string.Empty;
        }

        private static void CountSpotfireFolderContent(
            SpotfireFolder folder,
            out int folderCount,
            out int templateCount)
        {
            folderCount = 0;
            templateCount = folder.Templates.Count;

            foreach (SpotfireFolder subFolder in folder.Folders)
            {
                int subFolderCount;
                int subTemplateCount;
                CountSpotfireFolderContent(subFolder, out subFolderCount, out subTemplateCount);
                // Every subfolder at any depth is counted, but the root folder itself is not.
                folderCount += 1 + subFolderCount;
                templateCount += subTemplateCount;
            }
        }

        private static void SortSpotfireLibraryFolderView(List<SpotfireLibraryFolderView> folders)
        {
            // Intended order: LiveReport folders first, then project folders, with the global
            // "Project 0" last. Pairs not covered here compare as equal, and List.Sort is not
            // stable, so their relative order may change.
            folders.Sort((folder, otherFolder) =>
                {
                    if (folder is SpotfireLibraryFolderForLiveReportView && otherFolder is SpotfireLibraryFolderForProjectView)
                    {
                        // "LiveDesign/Project i/LiveReport j" first
                        return -1;
                    }

                    if (folder is SpotfireLibraryFolderForProjectView projectFolder &&
                        otherFolder is SpotfireLibraryFolderForProjectView otherProjectFolder)
                    {
                        if (projectFolder.IsGlobalProjectFolder())
                        {
                            // "LiveDesign/Project 0" last
                            return 1;
                        }
                        else if (otherProjectFolder.IsGlobalProjectFolder())
                        {
                            // "LiveDesign/Project 0" last
                            return -1;
                        }
                    }

                    if (folder is SpotfireLibraryFolderForProjectView &&
                        otherFolder is SpotfireLibraryFolderForLiveReportView)
                    {
                        // "LiveDesign/LiveReport j" first
                        return 1;
                    }

                    return 0;
                });
        }

        private void FillSpotfireFolder(SpotfireFolder root, IEnumerable<SpotfireLibraryFolderView> folders)
        {
            foreach (SpotfireLibraryFolderView folder in folders)
            {
                var toReturnFolder = new SpotfireFolder
                {
                    Id = folder.Id,
                    Title = folder.DisplayName,
                    Description = folder.DisplayName,
                    Path = folder.Path
                };
                // The children are filled before this folder is attached to its parent, so the
                // whole subtree is built depth-first.
                FillSpotfireFolder(toReturnFolder, folder.SubFolders);
                // Every template takes the accessibility derived from the path of the folder that
                // directly contains it.
                TemplateAccessibility templateAccessibility = DetermineTemplateAccessibilityFromFolderPath(folder.Path);

                foreach (LibraryItem analysisItem in folder.AnalysisItems)
                {
                    var toReturnTemplate = new SpotfireTemplate
                    {
                        Id = analysisItem.Id.ToString(),
                        Path = analysisItem.Path,
                        Title = analysisItem.Title,
                        Description = analysisItem.Description,
                        FolderPath = folder.Path,
                        Accessibility = templateAccessibility
                    };
                    toReturnFolder.Templates.Add(toReturnTemplate);
                }

                root.Folders.Add(toReturnFolder);
            }
        }

        /// <summary>
        /// Gets the metadata of DataTables of the current analysis document related to LiveDesign.
        /// </summary>
        public List<DataTableMetadata> GetLiveDesignRelatedDataTableMetadata()
        {
            var liveDesignRelatedDataTables = new List<DataTableMetadata>();
            var app = this.GetService<AnalysisApplication>();
            var apt = this.GetService<ApplicationThread>();
            try
            {
                // The document's tables are enumerated on the application thread.
                apt.Invoke(() =>
                {
                    if (app.Document != null)
                    {
                        foreach (var dataTable in app.Document.Data.Tables)
                        {
                            if (dataTable.IsLiveDesignRelatedDataTable())
                            {
                                liveDesignRelatedDataTables.Add(new DataTableMetadata { Id = dataTable.Id, Name = dataTable.Name });
                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                string errorMessage = $"Error while getting list of LiveDesign related DataTable";
                Logger.Error(errorMessage, e);
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, errorMessage, e.ToString());
            }

            return liveDesignRelatedDataTables;
        }

        public bool AddProjectColumnToLiveReport(ManageProjectColumnRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            try
            {
                const string consumerName = ""; // No need to specify the name of the client consuming the request.

                var password = request.LoginInfo.GetPassword();
                var apiToken = request.LoginInfo.GetApiToken();
                // ReportId and ColumnId are parsed here. A non-numeric value throws, which shows
                // up as an error notification and a false return.
                new LiveDesignModel(consumerName).AddColumnToLiveReport(
                    int.Parse(request.ReportId),
                    int.Parse(request.ColumnId),
                    request.LoginInfo.ServerUrl,
                    request.LoginInfo.Username,
                    password,
                    consumerName,
                    apiToken).Wait();
                return true;
            }
            catch (Exception e)
            {
                string errorMessage = $"Error while trying to add project column with id {request.ColumnId} to LiveReport with Id {request.ReportId}";
                Logger.Error(errorMessage, e);
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, errorMessage, e.ToString());
            }

            return false;
        }

        public bool RemoveProjectColumnFromLiveReport(ManageProjectColumnRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            try
            {
                const string consumerName = ""; // No need to specify the name of the client consuming the request.

                var password = request.LoginInfo.GetPassword();
                var apiToken = request.LoginInfo.GetApiToken();
                new LiveDesignModel(consumerName).RemoveColumnFromLiveReport(
                    int.Parse(request.ReportId),
                    int.Parse(request.ColumnId),
                    request.LoginInfo.ServerUrl,
                    request.LoginInfo.Username,
                    password,
                    consumerName,
                    apiToken).Wait();
                return true;
            }
            catch (Exception e)
            {
                string errorMessage = $"Error while trying to remove project column with id {request.ColumnId} to LiveReport with Id {request.ReportId}";
                Logger.Error(errorMessage, e);
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, errorMessage, e.ToString());
            }

            return false;
        }

        public bool RefreshDataTable(RefreshDataTableRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            var progressService = this.GetService<ProgressService>();
            var password = GetPassword(request.LoginInfo);
            var apiToken = GetApiToken(request.LoginInfo);
            try
            {
                // The refresh runs under a progress dialog. A missing table or a missing document
                // does nothing and still returns true.
                progressService.ExecuteWithProgress("LiveDesign Connector", "Refreshing DataTable " + request.DataTableName, () =>
                {
                    DataTable dataTableToRefresh;
                    // The table is looked up by name, not by id.
                    if (app.Document != null && app.Document.Data.Tables.TryGetValue(request.DataTableName, out dataTableToRefresh))
                    {
                        RefreshDataTableSourceView(request.LoginInfo, dataTableToRefresh, password, apiToken, app);
                    }
                });
                return true;
            }
            catch (Exception e)
            {
                string errorMessage = "Error occured during refresh of th datatable " + request.DataTableName;
                Logger.Error(errorMessage, e);
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, errorMessage, e.ToString());
            }

            return false;
        }

        public static DateTime GetDataSourcesDataLoadTimeStamp(DataSourceOperation dataSourceOperation)
        {
            if (dataSourceOperation == null)
            {
                throw new ArgumentNullException(nameof(dataSourceOperation));
            }

            var producerField = dataSourceOperation.GetType().GetField("producer", BindingFlags.NonPublic | BindingFlags.Instance);
            // The producer is read by reflection from a non-public field, so this depends on the
            // private layout of DataSourceOperation. If the field is missing or null, this method
            // throws instead of guessing a timestamp.
            if (producerField == null)
            {
                throw new InvalidOperationException("Field 'producer' not found.");
            }

            var producerObj = producerField.GetValue(dataSourceOperation);
            if (producerObj == null)
            {
                throw new InvalidOperationException("The field 'producer' is null.");
            }

            var dataLoadTimeStampProp = producerObj.GetType().GetProperty("DataLoadTimeStamp", BindingFlags.Public | BindingFlags.Instance);
            if (dataLoadTimeStampProp == null)
            {
                throw new InvalidOperationException("Property 'DataLoadTimeStamp' not found in the producer object.");
            }

            return (DateTime)dataLoadTimeStampProp.GetValue(producerObj);
        }

        private static bool NeedToRefreshBasedOnDataBehavior(DataSourceOperation dso)
        {
            DataLoadingBehavior behavior = dso.DataLoadingBehavior;
            switch (behavior)
            {
                case DataLoadingBehavior.PreserveLoadedData:
                    return false;
                case DataLoadingBehavior.AutomaticRefreshIfNeeded:
                    DateTime? dataLoadTime = null;
                    try
                    {
                        dataLoadTime = GetDataSourcesDataLoadTimeStamp(dso);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }

                    // Data loaded within the last minute counts as fresh. For example, data loaded
                    // at 10:00:30 and checked at 10:01:10 is 40 seconds old, so no reload happens.
                    // When the timestamp could not be read, it stays null and the data is always
                    // refreshed.
                    if (dataLoadTime != null && dataLoadTime > DateTime.Now.AddMinutes(-1))
                    {
                        // Don't need to reload
                        return false;
                    }

                    return true;
                case DataLoadingBehavior.AutomaticRefreshOrNotifyIfNeeded:
                case DataLoadingBehavior.AlwaysLoadDataWhenDocumentOpens:
                    return true;
                default:
                    // Any loading behavior added later that is not listed here throws rather than
                    // silently picking a refresh policy.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static void RefreshDataTableSourceView(LiveDesignLoginInput loginInfo,
            DataTable dataTableToRefresh, string password, string apiToken,
            AnalysisApplication app, bool shouldRefreshAnyway = true)
        {
            SourceView sourceView = dataTableToRefresh.GenerateSourceView();
            var allOperations = sourceView.GetAllOperations<DataSourceOperation>();
            foreach (DataSourceOperation dso in allOperations)
            {
                // Only the first LiveDesign data source operation is updated. The loop then
                // breaks, so later LiveDesign operations in the same source view keep their old
                // credentials.
                if (dso.GetDataFlow()?.DataSource is LiveDesignDataSource ds)
                {
                    // When refreshing is optional and the behavior says no, the whole method
                    // returns at once. No other operation in the view is examined.
                    if (!shouldRefreshAnyway && !NeedToRefreshBasedOnDataBehavior(dso))
                    {
                        return;
                    }

                    ds.LiveDesignLogin = loginInfo.Username;
                    ds.LiveDesignPassword = password;
                    ds.LiveDesignServerUrl = loginInfo.ServerUrl;
                    ds.LiveDesignApiToken = apiToken;
                    // The prompt is disabled so that replacing the data source reuses the
                    // credentials just set instead of asking the user for them again.
                    ds.DisablePrompt = true;
                    dataTableToRefresh.ReplaceDataSource(ds, app);
                    break;
                }
            }
        }

        public bool RunModel(RunModelRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            var prefs = LiveDesignDataSourceContext.GetPreferences<AdvancedConfigurationPreferences>(app);
            bool result = false;

            try
            {
                const string consumerName = ""; // No need to specify the name of the client consuming the request.
                var password = request.LoginInfo.GetPassword();
                var apiToken = request.LoginInfo.GetApiToken();

                var model = new LiveDesignModel(consumerName);

                // Execute logic on wrapped thread to make sure progress bar always has timeout
                var workerResetEvent = new ManualResetEvent(false);
                Exception workerError = null;
                var workerThread = new Thread(() =>
                {
                    try
                    {
                        // The same timeout, in milliseconds, is also passed to the model call. For
                        // example, 30 seconds becomes 30000 ms, both here and in the WaitOne
                        // below.
                        result = model.RunModel(
                            request.ReportId,
                            int.Parse(request.ColumnId),
                            request.LoginInfo.ServerUrl,
                            request.LoginInfo.Username,
                            password,
                            consumerName,
                            apiToken,
                            request.FailedOnly,
                            null,
                            prefs.RunModelTimeoutInSeconds * 1000).Result;
                    }
                    catch (Exception e)
                    {
                        string errorMessage = $"An Error occurred when running the model for column {request.ColumnId} and LiveReport with id {request.ReportId}.";
                        Logger.Error(errorMessage, e);
                        // The exception is handed back through a captured variable because the
                        // thread cannot throw to the caller. It is read only after the reset event
                        // has been set.
                        workerError = e;
                    }
                    finally
                    {
                        workerResetEvent.Set();
                    }
                })
                {
                    Name = "LiveDesign Worker",
                    IsBackground = true
                };
                workerThread.Start();

                // Wait for eq timeout in ms
                if (!workerResetEvent.WaitOne(prefs.RunModelTimeoutInSeconds * 1000))
                {
                    throw new TimeoutException($"Running the model for column {request.ColumnId} and LiveReport with id {request.ReportId} has timed out after {prefs.RunModelTimeoutInSeconds} second(s). Contact your LiveDesign administrator and/or Spotfire administrator.");
                }
                if (workerError != null)
                {
                    throw new ApplicationException($"An Error occurred when running the model for column {request.ColumnId} and LiveReport with id {request.ReportId}.", workerError);
                }

                return result;
            }
            catch (Exception e)
            {
                string errorMessage = $"Error when running the model for column {request.ColumnId} and LiveReport with Id {request.ReportId}";
                Logger.Error(errorMessage, e);
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, errorMessage, e.ToString());
            }

            // On a timeout or failure this returns whatever result holds at this moment, which is
            // false unless the worker already finished.
            return result;
        }

        public string GetVersion()
        {
            // This is the version of the assembly containing this panel.
            return this.GetType().Assembly.GetName().Version.ToString();
        }

        public bool IsTemplateAlreadyExisting(SaveTemplateRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            var libraryManager = this.GetService<LibraryManager>();
            var preferences = this.GetPreferences();
            try
            {
                // Only the computed destination path is used. It is looked up as an analysis item,
                // and a failure is reported and then treated as not existing.
                ConvertToSaveAsTemplateModel(request, app, preferences, out string itemDestinationPath);

                return libraryManager.TryGetItem(
                    itemDestinationPath,
                    LibraryItemType.Analysis,
                    out var _,
                    LibraryItemRetrievalOption.IncludePath);
            }
            catch (Exception e)
            {
                string errorMessage = $"Error when checking existence of template " + request.TemplateName;
                Logger.Error(errorMessage, e);
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, errorMessage, e.ToString());
            }

            return false;
        }
    }
}
