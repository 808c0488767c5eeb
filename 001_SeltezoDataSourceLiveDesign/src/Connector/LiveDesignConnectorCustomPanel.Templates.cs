/*
 * Builds a tree of Spotfire library folders and templates under one root path, optionally titling
 * folders whose segment names match the project or LiveReport patterns with names fetched from
 * LiveDesign, and classifies each template's accessibility from its folder path.
 * GetAllFolderItemsFromLibrary and BuildLiveDesignLookups produce the path and id dictionaries
 * that BuildHierarchyFromPaths passes to EnsureFolderPath, which shares a path-keyed cache with it
 * so each folder node is created once and attached to its parent. Folders whose names could not be
 * resolved are gathered in a caller-supplied list. The remaining public methods open a template
 * and refresh its LiveDesign tables, save the current document as a template, and forward
 * export-metadata, column-folder and save-readiness requests, notifying the user when they fail.
 */
#nullable disable

#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.Authentication;
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.LiveReportDetails;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Services;
using Spotfire.Dxp.Framework.Settings;

#endregion

// ReSharper disable RedundantDefaultMemberInitializer

namespace Seltezo.DataSource.LiveDesign.Connector
{
    public partial class LiveDesignConnectorCustomPanel : CustomPanel
    {
        /// <summary>
        /// Case-insensitive test for an item at or below the root. A slash is appended to the root
        /// before the prefix test, so for root "/A" the path "/A/B" matches but "/AB" does not; a
        /// null or empty item path is never under the root.
        /// </summary>
        private static bool IsUnderRootPath(string itemPath, string rootPath)
        {
            if (string.IsNullOrEmpty(itemPath))
            {
                return false;
            }
            if (string.Equals(itemPath, rootPath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            var rootPrefix = rootPath.EndsWith("/") ? rootPath : rootPath + "/";
            return itemPath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Searches the whole library for folders, with paths included, and keeps only those at or
        /// under rootPath, keyed by path without regard to case; a later item with the same path
        /// replaces an earlier one.
        /// </summary>
        private Dictionary<string, LibraryItem> GetAllFolderItemsFromLibrary(LibraryManager libraryManager, string rootPath)
        {
            var folderItems = libraryManager.Search("item_type:folder", LibraryItemRetrievalOption.IncludePath);
            var result = new Dictionary<string, LibraryItem>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in folderItems)
            {
                if (IsUnderRootPath(item.Path, rootPath))
                {
                    result[item.Path] = item;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a project id to name map and a (project id, report id) to report title map built
        /// from the LiveDesign library. Any failure, including a repeated project id rejected by
        /// ToDictionary, is logged and yields two empty maps, so later name resolution marks every
        /// project or report segment as an error.
        /// </summary>
        private (Dictionary<int, string> projectLookup, Dictionary<(int ProjectId, int ReportId), string> reportLookup) BuildLiveDesignLookups(LiveDesignLoginInput loginInfo, bool forceRefresh = false)
        {
            try
            {
                var projects = GetLiveDesignLibrary(loginInfo, forceRefresh).Projects;
                var projectLookup = projects.ToDictionary(p => p.Id, p => p.Name);
                var reportLookup = projects
                    .SelectMany(p =>
                    {
                        // Top-level reports come before reports found in nested folders, so when
                        // GroupBy merges duplicate (project, report) keys, First keeps the
                        // top-level title.
                        var projectReports = p.LiveReports ?? Enumerable.Empty<LiveReport>();
                        var folderReports = (p.Folders ?? Enumerable.Empty<LiveDesignFolder>()).SelectMany(EnumerateReports);
                        return projectReports.Concat(folderReports)
                            .Select(r => new { ProjectId = p.Id, Report = r });
                    })
                    .GroupBy(x => (x.ProjectId, ReportId: x.Report.Id))
                    .ToDictionary(g => g.Key, g => g.First().Report.Title);

                return (projectLookup, reportLookup);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to build LiveDesign lookups", e);
                return (new Dictionary<int, string>(), new Dictionary<(int ProjectId, int ReportId), string>());
            }
        }

        /// <summary>
        /// Depth-first walk yielding a folder's own reports before those of its subfolders,
        /// recursively; null folders and null collections are treated as empty.
        /// </summary>
        private static IEnumerable<LiveReport> EnumerateReports(LiveDesignFolder folder)
        {
            if (folder == null)
            {
                yield break;
            }

            foreach (var report in folder.LiveReports ?? Enumerable.Empty<LiveReport>())
            {
                yield return report;
            }

            foreach (var childFolder in folder.Folders ?? Enumerable.Empty<LiveDesignFolder>())
            {
                foreach (var report in EnumerateReports(childFolder))
                {
                    yield return report;
                }
            }
        }

        /// <summary>
        /// Turns a raw path segment into a display title. A project segment whose id is in
        /// projectLookup becomes "Project {name} ({id})", for example id 12 named Chem gives
        /// "Project Chem (12)". A report segment is looked up with the nearest project id above it,
        /// so report 7 under project 12 uses key (12, 7). A matching segment that cannot be
        /// resolved comes back unchanged with hadError set; any other segment comes back unchanged
        /// without error.
        /// </summary>
        private string ResolveSegmentName(
            string segmentName,
            int? ancestorProjectId,
            Dictionary<int, string> projectLookup,
            Dictionary<(int ProjectId, int ReportId), string> reportLookup,
            out bool hadError)
        {
            hadError = false;

            var projectMatch = ProjectFolderRegex.Match(segmentName);
            // If the project pattern matches but the id does not parse as an int, the segment
            // falls through to the report check.
            if (projectMatch.Success && int.TryParse(projectMatch.Groups["id"].Value, out var projectId))
            {
                if (projectLookup != null && projectLookup.TryGetValue(projectId, out var projectName))
                {
                    return $"Project {projectName} ({projectId})";
                }
                hadError = true;
                return segmentName;
            }

            var reportMatch = LiveReportFolderRegex.Match(segmentName);
            if (reportMatch.Success && int.TryParse(reportMatch.Groups["id"].Value, out var reportId))
            {
                if (ancestorProjectId.HasValue && reportLookup != null && reportLookup.TryGetValue((ancestorProjectId.Value, reportId), out var reportTitle))
                {
                    return $"LiveReport {reportTitle} ({reportId})";
                }
                hadError = true;
                return segmentName;
            }

            return segmentName;
        }

        /// <summary>
        /// Returns everything before the last slash: "/A/B/t" gives "/A/B". A path whose only slash
        /// is at position 0, or that has no slash, gives "/".
        /// </summary>
        private string GetParentPath(string itemPath)
        {
            var segments = itemPath.LastIndexOf('/');
            return segments > 0 ? itemPath.Substring(0, segments) : "/";
        }

        /// <summary>
        /// Returns the node for folderPath, creating missing nodes for each segment below the root
        /// and linking each one to its parent. Taking root "/R" and folderPath "/R/P/L" as an
        /// example, the relative part "/P/L" splits into P and L, and the paths "/R/P" and "/R/P/L"
        /// are looked up or created in turn. A path that does not start with the root path is
        /// treated as wholly relative and appended below the root.
        /// </summary>
        private SpotfireFolder EnsureFolderPath(string folderPath, SpotfireFolder root, Dictionary<string, SpotfireFolder> folderCache, Dictionary<string, LibraryItem> folderItemsByPath, Dictionary<int, string> projectLookup, Dictionary<(int ProjectId, int ReportId), string> reportLookup, bool getNamesFromLiveDesign, List<SpotfireFolder> errorToGetNameFromFolders)
        {
            if (folderCache.TryGetValue(folderPath, out var folderCommand))
            {
                return folderCommand;
            }

            var rootPath = root.Path;
            var relativePath = folderPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase)
                ? folderPath.Substring(rootPath.Length)
                : folderPath;

            var segments = relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var currentPath = rootPath;
            var currentFolder = root;
            int? projectAncestorId = null;

            foreach (var segment in segments)
            {
                currentPath = $"{currentPath}/{segment}";
                // The project id is tracked before the cache check, so a LiveReport segment below
                // a project folder that is already cached still resolves with that project's id.
                var projectSegmentMatch = ProjectFolderRegex.Match(segment);
                if (projectSegmentMatch.Success && int.TryParse(projectSegmentMatch.Groups["id"].Value, out var currentProjectId))
                {
                    projectAncestorId = currentProjectId;
                }

                if (folderCache.TryGetValue(currentPath, out var existingFolder))
                {
                    currentFolder = existingFolder;
                    continue;
                }

                var folderName = segment;
                var hadError = false;
                if (getNamesFromLiveDesign)
                {
                    folderName = ResolveSegmentName(segment, projectAncestorId, projectLookup, reportLookup, out hadError);
                }

                // Every folder that is not already cached must have a matching library item,
                // because its id, description and dates come from that item; otherwise building
                // stops with an exception.
                if (folderItemsByPath == null)
                {
                    throw new ApplicationException(
                        "Unable to build the Spotfire template hierarchy: the library folders have not been retrieved.");
                }

                if (!folderItemsByPath.TryGetValue(currentPath, out var folderItem))
                {
                    throw new ApplicationException(
                        $"Unable to build the Spotfire template hierarchy: no library folder found for path '{currentPath}'.");
                }

                var folder = new SpotfireFolder
                {
                    Id = folderItem.Id.ToString(),
                    Title = folderName,
                    Description = folderItem.Description,
                    Path = currentPath,
                    Created = folderItem.Created,
                    LastModified = folderItem.LastModified
                };

                // A folder whose name could not be resolved keeps its raw segment as its title and
                // is recorded in the error list passed in by the caller.
                if (hadError)
                {
                    folder.Title = segment;
                    errorToGetNameFromFolders.Add(folder);
                }

                currentFolder.Folders.Add(folder);
                folderCache[currentPath] = folder;
                currentFolder = folder;
            }

            return currentFolder;
        }

        /// <summary>
        /// Creates the root node from the root library item and seeds the cache with it, then fills
        /// the tree. Folder paths are processed in case-insensitive order first, so empty folders
        /// are included and siblings are appended in sorted order. Templates are then sorted by
        /// path and each one is attached to the node for its parent path, which EnsureFolderPath
        /// creates if needed.
        /// </summary>
        private SpotfireFolder BuildHierarchyFromPaths(LibraryItem rootFolderItem, IEnumerable<LibraryItem> dxpItems, Dictionary<string, LibraryItem> folderItemsByPath, Dictionary<int, string> projectLookup, Dictionary<(int ProjectId, int ReportId), string> reportLookup, bool getNamesFromLiveDesign, List<SpotfireFolder> errorToGetNameFromFolders)
        {
            var root = new SpotfireFolder
            {
                Id = rootFolderItem.Id.ToString(),
                Title = rootFolderItem.Title,
                Description = rootFolderItem.Description,
                Path = rootFolderItem.Path,
                Created = rootFolderItem.Created,
                LastModified = rootFolderItem.LastModified
            };

            var folderCache = new Dictionary<string, SpotfireFolder>(StringComparer.OrdinalIgnoreCase)
            {
                [root.Path] = root
            };

            // When no folder map is given, only templates sitting directly in the root folder can
            // be placed; any deeper parent makes EnsureFolderPath throw.
            if (folderItemsByPath != null)
            {
                foreach (var folderItemPath in folderItemsByPath.Keys
                             .Where(folderItemPath => !string.Equals(folderItemPath, root.Path, StringComparison.OrdinalIgnoreCase))
                             .OrderBy(folderItemPath => folderItemPath, StringComparer.OrdinalIgnoreCase))
                {
                    EnsureFolderPath(folderItemPath, root, folderCache, folderItemsByPath, projectLookup, reportLookup, getNamesFromLiveDesign, errorToGetNameFromFolders);
                }
            }

            foreach (var item in dxpItems.OrderBy(x => x.Path))
            {
                var folderPath = GetParentPath(item.Path);
                var parentFolder = EnsureFolderPath(folderPath, root, folderCache, folderItemsByPath, projectLookup, reportLookup, getNamesFromLiveDesign, errorToGetNameFromFolders);
                var accessibility = DetermineTemplateAccessibility(parentFolder, folderPath, projectLookup);
                var template = new SpotfireTemplate
                {
                    Id = item.Id.ToString(),
                    Title = item.Title,
                    Description = item.Description,
                    Path = item.Path,
                    Accessibility = accessibility,
                    Created = item.Created,
                    LastModified = item.LastModified
                };

                parentFolder.Templates.Add(template);
            }

            return root;
        }

        /// <summary>
        /// Returns the accessibility derived from the folder path alone.
        /// </summary>
        private TemplateAccessibility DetermineTemplateAccessibility(SpotfireFolder parentFolder, string folderPath, Dictionary<int, string> projectLookup)
        {
            return DetermineTemplateAccessibilityFromFolderPath(folderPath);
        }

        /// <summary>
        /// Scans segments from the deepest upward, and the nearest matching folder decides. A
        /// LiveReport folder gives LiveReport; a project folder gives Global when its id is 0 and
        /// Project otherwise. So a report folder inside project 0 is LiveReport, while a template
        /// placed directly in project 0's folder is Global. An empty path, or one with no matching
        /// segment, defaults to LiveReport.
        /// </summary>
        private TemplateAccessibility DetermineTemplateAccessibilityFromFolderPath(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return TemplateAccessibility.LiveReport;
            }

            var segments = folderPath.Split('/').Where(s => !string.IsNullOrEmpty(s)).ToList();
            for (var index = segments.Count - 1; index >= 0; index--)
            {
                var segment = segments[index];

                if (LiveReportFolderRegex.Match(segment).Success)
                {
                    return TemplateAccessibility.LiveReport;
                }

                var projectMatch = ProjectFolderRegex.Match(segment);
                if (projectMatch.Success && int.TryParse(projectMatch.Groups["id"].Value, out var projectId))
                {
                    if (projectId == 0)
                    {
                        return TemplateAccessibility.Global;
                    }
                    return TemplateAccessibility.Project;
                }
            }

            return TemplateAccessibility.LiveReport;
        }

        #region OpenTemplate

        /// <summary>
        /// Password and API token are read on the calling thread before any work is queued. The id
        /// must parse as a GUID and name an existing library item, or an exception is raised,
        /// caught, reported and logged, and false is returned. True means only that opening was
        /// queued on the application thread; errors thrown by the queued work occur after this
        /// method has returned, outside this try.
        /// </summary>
        public bool OpenTemplate(string selectedTemplateId, LiveDesignLoginInput loginInfo)
        {
            var app = this.GetService<AnalysisApplication>();
            var threadService = app.GetService<ApplicationThread>();
            var progressService = this.GetService<ProgressService>();
            var password = GetPassword(loginInfo);
            var apiToken = GetApiToken(loginInfo);

            try
            {
                var libraryManager = app.GetService<LibraryManager>();

                if (Guid.TryParse(selectedTemplateId, out var selectedTemplateIdGuid) && libraryManager.TryGetItem(selectedTemplateIdGuid, out var documentToLoad, LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties))
                {
                    threadService.InvokeAsynchronously(new ApplicationInvocation(() =>
                    {
                        progressService.ExecuteWithProgress("Opening template document", $"Opening template document {documentToLoad.Title} with id {documentToLoad.Id}", () => OpenDocument(app, documentToLoad, true));

                        // After the document opens, each data table that is related to LiveDesign
                        // is refreshed in turn under its own progress message; nothing is
                        // refreshed if no document is loaded.
                        if (app?.Document == null) return;

                        foreach (var dataTable in app.Document.Data.Tables)
                        {
                            if (dataTable.IsLiveDesignRelatedDataTable())
                            {
                                progressService.ExecuteWithProgress("LiveDesign Connector", $"Refreshing DataTable {dataTable.Name}", () =>
                                    RefreshDataTableSourceView(loginInfo, dataTable, password, apiToken, app, false));
                            }
                        }
                    }));

                    return true;
                }

                throw new Exception("Document not found with the given ID. " + selectedTemplateId);
            }
            catch (Exception e)
            {
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, "An error occurred during open template document", e.ToString());
                Logger.Error($"An error occurred during open template document: {e}");
            }

            return false;
        }

        #endregion

        #region SaveTemplate

        /// <summary>
        /// Converts the request into a save model and full library path, then passes success and
        /// failure callbacks to the save. Success notifies Spotfire and queues a
        /// notify-and-redirect action to "/" for this session; failure queues a notify action.
        /// Exceptions are reported to the user and rethrown.
        /// </summary>
        public bool SaveAsNewTemplate(SaveTemplateRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            var prefs = GetPreferences();
            // Declared outside the try so the callbacks can read it; the failure callback uses a
            // null-conditional access on it.
            SaveAsTemplateModel model = null;
            var result = false;
            try
            {
                model = ConvertToSaveAsTemplateModel(request, app, prefs, out var saveFullPath);

                result = app.SaveTemplateForGadget(model,
                    () =>
                    {
                        app.Notify(NotificationLevel.Info, "Document saved as LiveDesign Connector template", $"Document {saveFullPath} has been saved.", $"Document {saveFullPath} has been successfully saved in Spotfire library");
                        LiveDesignConnectorEventHub.EnqueueOnStartAction(new NotifyAndRedirectAction(true, $"{model.TemplateName} saved.", "/"), _sessionId);
                    },
                    () =>
                    {
                        LiveDesignConnectorEventHub.EnqueueOnStartAction(new NotifyAction(false, $"Document {model?.TemplateName} not saved. Check Spotfire notifications"), _sessionId);
                    },
                    "LiveDesign Connector Error");
            }
            catch (Exception e)
            {
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, "An error occurred during save current document as template", e.ToString());
                throw;
            }

            return result;
        }


        /// <summary>
        /// Builds a minimal save model with the project and report ids as strings, solely to ask
        /// the application for the default template name; errors are reported and rethrown.
        /// </summary>
        public string GetDefaultTemplateName(SaveTemplateRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            try
            {
                var model = new SaveAsTemplateModel
                {
                    Application = app,
                    ProjectId = request.ProjectId.ToString(),
                    ReportId = request.ReportId.ToString()
                };

                return app.GetGadgetTemplateName(model);
            }
            catch (Exception e)
            {
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, "An error occurred when getting default template name for current export", e.ToString());
                throw;
            }
        }
        #endregion

        #region GetCurrentExportedLiveReportDataTable

        /// <summary>
        /// When DataTableId parses as a GUID the export is looked up by table id, otherwise by
        /// table name. Returns null when no export is found; errors are reported to the user and
        /// rethrown.
        /// </summary>
        public ExportMetadata GetCurrentExportedLiveReport(GetCurrentExportedLiveReportRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            try
            {
                var exportMetadata = Guid.TryParse(request.DataTableId, out var id)
                            ? app.GetCurrentExportedLiveReport(request.LoginInfo, id)
                            : app.GetCurrentExportedLiveReport(request.LoginInfo, request.DataTableName);
                if (exportMetadata != null)
                {
                    return exportMetadata;
                }

                return null;
            }
            catch (Exception e)
            {
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, "An error occurred when getting current export", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Uses the same id-or-name lookup as GetCurrentExportedLiveReport and returns its result
        /// directly.
        /// </summary>
        public ExportMetadata GetCurrentLiveReportExportMetadata(GetCurrentExportedLiveReportRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            try
            {
                return Guid.TryParse(request.DataTableId, out var id)
                    ? app.GetCurrentExportedLiveReport(request.LoginInfo, id)
                    : app.GetCurrentExportedLiveReport(request.LoginInfo, request.DataTableName);
            }
            catch (Exception e)
            {
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, "An error occurred when getting current export", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Copies the search options from the request into a query. The type filter lists replace
        /// the query's own values only when they are non-null and non-empty, so an empty list keeps
        /// those values. Failures are logged and reported, and an empty list is returned instead of
        /// rethrowing.
        /// </summary>
        public List<ColumnFolderNode> GetColumnFolderNodes(GetColumnFolderNodeRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            try
            {
                var liveDesignModel = new LiveDesignModel("");

                var queryParams = new ColumnFolderNodeSearchRequest
                {
                    FullTextSearch = request.FullTextSearch,
                    ParentId = request.ParentId,
                    ExcludeCreate = request.ExcludeCreate,
                    ExcludeClusteringModels = request.ExcludeClusteringModels,
                    ExcludeParameterizableModels = request.ExcludeParameterizableModels,
                    ExcludeAddAll = request.ExcludeAddAll
                };
                queryParams.AddableColumnTypes = request.AddableColumnTypes != null && request.AddableColumnTypes.Any() ? request.AddableColumnTypes : queryParams.AddableColumnTypes;
                queryParams.DisplayColumnTypes = request.DisplayColumnTypes != null && request.DisplayColumnTypes.Any() ? request.DisplayColumnTypes : queryParams.DisplayColumnTypes;
                queryParams.ValueTypes = request.ValueTypes != null && request.ValueTypes.Any() ? request.ValueTypes : queryParams.ValueTypes;
                var password = GetPassword(request.LoginInfo);
                var apiToken = GetApiToken(request.LoginInfo);
                var getColumnFolderNodes = liveDesignModel.GetColumnFolderNodes(queryParams, request.LoginInfo.ServerUrl, request.ProjectId, request.LoginInfo.Username, password, string.Empty, apiToken);
                return getColumnFolderNodes.Result.Results;

            }
            catch (Exception e)
            {
                var message = $"Error while getting ColumnFolderNodes with request {request}";
                Logger.Error(message, e);
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, message, e.ToString());
            }
            return new List<ColumnFolderNode>();
        }


        /// <summary>
        /// Reports whether the current document is ready to be saved as a LiveDesign gadget
        /// template; errors are reported and rethrown.
        /// </summary>
        public bool GetCanSaveAsTemplate()
        {
            var app = this.GetService<AnalysisApplication>();
            try
            {
                return app.CheckGadgetReady();
            }
            catch (Exception e)
            {
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, "An error occurred when checking if document can be save as LiveDesign gadget template", e.ToString());
                throw;
            }
        }

        #endregion GetCurrentExportedLiveReportDataTable
    }
}
