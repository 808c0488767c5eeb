/*
 * Backs the LiveDesign connector panel with an SSO check, server URL choice, start-action lookup,
 * 3D viewer opening, template and save-request building, data table editing and counting, and
 * Spotfire library search. Private helpers turn incoming request objects into import or
 * save-as-template models, and they save login preferences. Most document and library work runs on
 * the Spotfire ApplicationThread. Invoke blocks until the work is done, so values captured in the
 * lambda can be read afterwards. InvokeAsynchronously only queues the work, so the caller returns
 * before it runs. Failures are either logged, shown as a notification, or turned into a
 * ModificationResponseStatusDTO.
 */
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.ThreedViewer;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.LiveDesign.Client;
using log4net;
using Newtonsoft.Json;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Import;
using Spotfire.Dxp.Data.Import.Excel;
using Spotfire.Dxp.Data.Import.Text;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.Services;
using Spotfire.Dxp.Framework.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Spotfire.Dxp.Framework.ApplicationModel.Settings;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    public partial class LiveDesignConnectorCustomPanel : CustomPanel
    {

        #region Discovery

        /// <summary>
        /// Checks SSO against the given server URL, or against GetActiveServerUrl when the argument
        /// is null, empty or whitespace. Any exception is logged and shown to the user as an error
        /// notification, and the method then returns false, so a false result can mean either that
        /// SSO is off or that the check failed.
        /// </summary>
        public bool GetSsoEnabled(string serverUrl)
        {
            try
            {
                serverUrl = string.IsNullOrWhiteSpace(serverUrl) ? GetActiveServerUrl() : serverUrl;
                return new LiveDesignModel("").IsSsoEnabled(serverUrl);
            }
            catch (Exception e)
            {
                Logger.Error("Error while checking SSO enabled", e);
                AnalysisApplicationExtension.Notify(this.GetService<AnalysisApplication>(), NotificationLevel.Error, LiveDesignConnectorErrorTitle , "Error while checking SSO enabled", e.ToString());

            }
            return false;
        }

        #endregion


        #region User configuration

        /// <summary>
        /// Reads the password from the login input; SaveUserPreferences and the import model
        /// builder both read it this way.
        /// </summary>
        private static string? GetPassword(LiveDesignLoginInput loginInfo)
        {
            return loginInfo.GetPassword();
        }

        /// <summary>
        /// Reads the API token from the login input, in the same way as GetPassword does for the
        /// password.
        /// </summary>
        private static string? GetApiToken(LiveDesignLoginInput loginInfo)
        {
            return loginInfo.GetApiToken();
        }

        /// <summary>
        /// Saves the login details to the connector preferences. It does nothing when there is no
        /// AnalysisApplication or no preferences object. The password and token are read on the
        /// calling thread before the work is queued. The work itself runs asynchronously on the
        /// application thread, so the preferences may not be written yet when this method returns.
        /// </summary>
        private void SaveUserPreferences(LiveDesignLoginInput loginInfo)
        {
            if (this.GetService<AnalysisApplication>() != null)
            {
                ApplicationThread applicationThread = this.GetService<ApplicationThread>();
                var preferences = GetPreferences();
                if (preferences != null)
                {
                    var password = GetPassword(loginInfo);
                    var apiToken = GetApiToken(loginInfo);

                    // Server, login and both save flags are written and saved first; only then are
                    // the password and token assigned and saved again. A secret whose save flag is
                    // off is also handed to the matching session setter, so it is still available
                    // for the current session.
                    Action changeUserPreferences = () =>
                    {
                        preferences.LatestServerUsed = loginInfo.ServerUrl;
                        preferences.Login = loginInfo.Username;
                        preferences.SavePassword = loginInfo.SavePassword;
                        preferences.SaveApiToken = loginInfo.SaveApiToken;
                        preferences.Save();
                        preferences.Password = password;
                        preferences.ApiToken = apiToken;
                        preferences.Save();
                        if (!preferences.SavePassword)
                        {
                            preferences.SetPasswordForSession(password);
                        }

                        if (!preferences.SaveApiToken)
                        {
                            preferences.SetApiTokenForSession(apiToken);
                        }

                    };

                    // Without an ApplicationThread the queued change is never run and the
                    // preferences stay as they were.
                    if (applicationThread != null)
                    {
                        applicationThread.InvokeAsynchronously(() => changeUserPreferences.Invoke());
                    }
                }
            }
        }

        #endregion

        #region Document edition

        /// <summary>
        /// Switches to another template only when the request does not target the current one,
        /// ApplyToTemplateId parses as a GUID, and the library finds that item. For example, a
        /// request with ApplyInCurrentTemplate false and an id that is not a GUID leaves the open
        /// document untouched. The new document is opened with the connector panel kept open.
        /// </summary>
        private void PrepareDocumentForImport(LiveDesignImportRequest importRequest)
        {
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            LibraryManager lm = this.GetService<LibraryManager>();
            if (!importRequest.ApplyInCurrentTemplate && Guid.TryParse(importRequest.ApplyToTemplateId, out var templateId) &&
                lm.TryGetItem(templateId, out var targetTemplate,LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties))
            {
                OpenDocument(app, targetTemplate, true);
            }
        }

        /// <summary>
        /// Opens the library item with auto-configuration and auto-created filters. When
        /// keepPanelOpened is true, every page gets a connector panel if it lacks one. Only the
        /// panel on the active page is made visible.
        /// </summary>
        private static void OpenDocument(AnalysisApplication app, LibraryItem? documentToLoad, bool keepPanelOpened)
        {
            app.Open(documentToLoad, new DocumentOpenSettings { AutoConfigure = true, AutoCreateFilters = true });
            // auto create filters do not work for new pages / new visualisations, so we need to reset the panel for rendering
            if (keepPanelOpened)
            {
                foreach (var p in app.Document.Pages)
                {
                    if (!p.Panels.TryGetPanel(LiveDesignDataSourceTypeIdentifier.LiveDesignConnectorCustomPanel, out var panel))
                    {
                        panel = p.Panels.AddNew<LiveDesignConnectorCustomPanel>();
                    }

                    // Pages are compared with the active page reference, so panels on the other
                    // pages stay in whatever visibility they were added with.
                    if (p.Equals(app.Document.ActivePageReference))
                    {
                        panel.Visible = true;
                    }
                }

                // With no active page, the first page's connector panel, which the loop above made
                // sure exists, is shown instead.
                if (app.Document.ActivePageReference == null &&
                    app.Document.Pages[0].Panels.TryGetPanel(LiveDesignDataSourceTypeIdentifier.LiveDesignConnectorCustomPanel, out var panel2))
                {
                    panel2.Visible = true;
                }
            }
        }

        /// <summary>
        /// Adapts an edit request into an import request and delegates to the overload below.
        /// DataTableName becomes the import's DestinationDataTable, so the re-import writes into
        /// the table being edited. Because of this, EditDataTable can reuse the normal import path.
        /// </summary>
        private static ImportLiveDesignReportModel CreateImportLiveDesignReportModel(
            EditLiveDesignDataTableRequest editLiveDesignDataTableRequest, LiveDesignDataSourcePreferences preferences,
            AnalysisApplication app)
        {
            var _ = editLiveDesignDataTableRequest.DataTableName;
            return CreateImportLiveDesignReportModel(new LiveDesignImportRequest
            {
                LoginInput = editLiveDesignDataTableRequest.LoginInput,
                ProjectId = editLiveDesignDataTableRequest.ProjectId,
                ReportId = editLiveDesignDataTableRequest.ReportId,
                ProjectName = editLiveDesignDataTableRequest.ProjectName,
                ReportName = editLiveDesignDataTableRequest.ReportName,
                GenerateMolFile = editLiveDesignDataTableRequest.GenerateMolFile,
                GeneratePNG = editLiveDesignDataTableRequest.GeneratePNG,
                GenerateSmiles = editLiveDesignDataTableRequest.GenerateSmiles,
                GenerateInChi = editLiveDesignDataTableRequest.GenerateInChi,
                GenerateLiveReportImage = editLiveDesignDataTableRequest.GenerateLiveReportImage,
                DestinationDataTable = editLiveDesignDataTableRequest.DataTableName,
                ConvertFreeformToTags = editLiveDesignDataTableRequest.ConvertFreeformToTags,
                ExportAllColumns = editLiveDesignDataTableRequest.ExportAllColumns,
                ExportAllRows = editLiveDesignDataTableRequest.ExportAllRows,
                CreateTablePlot = editLiveDesignDataTableRequest.CreateTablePlot,
            }, preferences, app);
        }

        /// <summary>
        /// Builds the import model from the request. Credentials come from the login input through
        /// GetPassword and GetApiToken. The numeric ProjectId and ReportId are converted to
        /// strings. All generation and export flags are copied one to one.
        /// </summary>
        private static ImportLiveDesignReportModel CreateImportLiveDesignReportModel(LiveDesignImportRequest importRequest,
            LiveDesignDataSourcePreferences preferences,  AnalysisApplication app)
        {
            var password = GetPassword(importRequest.LoginInput);
            var apiToken = GetApiToken(importRequest.LoginInput);
            return new ImportLiveDesignReportModel(app)
            {
                LiveDesignServerUrl = importRequest.LoginInput.ServerUrl,
                Login = importRequest.LoginInput.Username,
                Password = password,
                ApiToken = apiToken,
                SavePassword = importRequest.LoginInput.SavePassword,
                Application = app,
                ProjectId = importRequest.ProjectId.ToString(),
                ReportId = importRequest.ReportId.ToString(),
                ProjectName = importRequest.ProjectName,
                ReportName = importRequest.ReportName,
                GenerateMolFile = importRequest.GenerateMolFile,
                GeneratePNG = importRequest.GeneratePNG,
                GenerateSmiles = importRequest.GenerateSmiles,
                GenerateInChi = importRequest.GenerateInChi,
                GenerateLiveReportImage = importRequest.GenerateLiveReportImage,
                ConvertFreeformToTags = importRequest.ConvertFreeformToTags,
                DestinationDataTable = importRequest.DestinationDataTable,
                ExportAllColumns = importRequest.ExportAllColumns,
                ExportAllRows = importRequest.ExportAllRows,
                CreateTablePlot = importRequest.CreateTablePlot,
            };
        }

        /// <summary>
        /// Builds the save-as-template model and reports two progress subtasks around the work. It
        /// also returns the full library path through saveFullPath. That path joins the default
        /// library path, the template path and the template name, each trimmed of slashes, and
        /// starts with a slash. Example: DefaultLibraryPath "/LD/Templates/", Path "proj/",
        /// TemplateName "MyTpl" gives "/LD/Templates/proj/MyTpl".
        /// </summary>
        private static SaveAsTemplateModel ConvertToSaveAsTemplateModel(SaveTemplateRequest request, AnalysisApplication app,
            LiveDesignDataSourcePreferences preferences, out string saveFullPath)
        {
            ProgressService.CurrentProgress.ExecuteSubtask("Preparing save parameters");
            var saveAsModels = new SaveAsTemplateModel()
            {
                Application = app,
                ProjectId = request.ProjectId.ToString(),
                ReportId = request.ReportId.ToString(),
                TemplatePath = request.Path,
                TemplateName = request.TemplateName,
                TemplateDescription = request.TemplateDescription,
                ClearData = request.ClearData
            };
            var generalDirConfig = preferences.DefaultLibraryPath.Trim('/');
            saveFullPath ="/" + generalDirConfig.Trim('/') + "/" + saveAsModels.TemplatePath.Trim('/') + "/" + saveAsModels.TemplateName.Trim('/');
            ProgressService.CurrentProgress.ExecuteSubtask("Save parameters ready.");
            return saveAsModels;
        }

        #endregion

        #region Communication with Visualization

        /// <summary>
        /// Asks the event hub for the start action queued for this panel's session id, so each
        /// panel session reads only its own pending action.
        /// </summary>
        public ConnectorAction GetActionOnStart()
        {
            return LiveDesignConnectorEventHub.DequeueOnStartAction(this._sessionId);
        }


        /// <summary>
        /// Runs synchronously on the application thread. If the active page has no 3D viewer panel,
        /// one is added, and the panel is then made visible if it is hidden.
        /// </summary>
        public void OpenThreedViewer()
        {
            var app = this.GetService<AnalysisApplication>();
            this.GetService<ApplicationThread>().Invoke(() =>
            {

                if (!app.Document.ActivePageReference.Panels.TryGetPanel<ThreedViewerCustomPanel>(out var panel))
                {
                    panel = app.Document.ActivePageReference.Panels.AddNew<ThreedViewerCustomPanel>();
                }
                if (!panel.Visible)
                {
                    panel.Visible = true;
                }

            });
        }

        /// <summary>
        /// Uses the last server the user logged into only in debug mode and only when that value is
        /// not blank. Otherwise it uses the configured LiveDesign server URL. For example, with
        /// debug mode off, LatestServerUsed is ignored even when it is set.
        /// </summary>
        public string GetActiveServerUrl()
        {
            var advancedPreferences = GetAdvancedPreferences();
            var connectorPreference = GetPreferences();
            if (advancedPreferences.IsDebugMode && !string.IsNullOrWhiteSpace(connectorPreference.LatestServerUsed))
            {
                return connectorPreference.LatestServerUsed;
            }
            return connectorPreference.LiveDesignServerUrl;
        }

        #endregion

        #region Template information

        /// <summary>
        /// Returns the request's Path as given. GetSaveRequestFromCurrentTemplate fills it relative
        /// to the default library path.
        /// </summary>
        public string GetTemplatePath(SaveTemplateRequest request)
        {
            return request.Path;
        }

        /// <summary>
        /// Rebuilds a save request from the open document. The current template is looked up first,
        /// outside the application thread. Everything else runs synchronously on that thread. If
        /// the document has no LiveReport data source for the template, the request comes back with
        /// default values. If it has one, the report id is parsed with int.Parse, which throws for
        /// non-numeric text, and the project id is fetched from the LiveReport metadata on the
        /// server.
        /// </summary>
        public SaveTemplateRequest GetSaveRequestFromCurrentTemplate(LiveDesignLoginInput loginInfo)
        {

            var template = GetCurrentTemplate(loginInfo);

            var request = new SaveTemplateRequest();
            var preferences = GetPreferences();


            var app = this.GetService<AnalysisApplication>();
            this.GetService<ApplicationThread>().Invoke(() =>
            {
                var lm = this.GetService<LibraryManager>();
                if (app.Document.TryGetLiveReportDataSourceForTemplate(app, out LiveDesignDataSource? liveReport))
                {
                    request.ReportId = int.Parse(liveReport.LiveDesignReport);
                    var liveReportMetadata = GetLiveReportMetadata(new GetLiveReportMetadataRequest() { LoginInput = loginInfo, LiveReportId = liveReport.LiveDesignReport });
                    request.ProjectId = liveReportMetadata.ProjectId;
                    if (template != null)
                    {
                        request.TemplateName = template.Title;
                        request.TemplateDescription = template.Description;
                        // Every occurrence of the default library path is removed before the
                        // slashes are trimmed. For example, FolderPath "/LD/Templates/proj" with
                        // default "/LD/Templates" becomes "/proj" and then "proj", which matches
                        // the Path format expected by ConvertToSaveAsTemplateModel.
                        request.Path = template.FolderPath.Replace(preferences.DefaultLibraryPath, string.Empty).Trim('/');
                        request.TemplateAccessibility =
                            app.DocumentMetadata.LibraryItemUsedBySave.GetTemplateAccessibility(lm);
                        // The parent folder of the saved library item can replace the project id
                        // taken from the metadata.
                        var parent = app.DocumentMetadata.LibraryItemUsedBySave.GetParent(lm);
                        if (parent != null)
                        {
                            // The id from whichever folder check matches, global or project,
                            // overrides ProjectId. A parent that is neither keeps the metadata
                            // value.
                            if (parent.IsGlobalFolder(out var id) || parent.IsProjectFolder(out id))
                            {
                                request.ProjectId = id;
                            }
                        }
                    }
                }
            });

            return request;
        }

        #endregion

        #region Events
        /// <summary>
        /// Calls the base handlers first. It then registers a handler that fires whenever this
        /// panel's Visible property changes. The handler queues, without waiting, the creation of
        /// the connector's document properties, and it skips this when no document is loaded.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            var panelVisibilityTrigger = Trigger.CreatePropertyTrigger(this, Panel.PropertyNames.Visible);

            eventManager.AddEventHandler((node, name) =>
            {
                AnalysisApplication app = node.GetService<AnalysisApplication>();
                node.GetService<ApplicationThread>().InvokeAsynchronously(() =>
                {
                    if (app.Document != null)
                    {
                        app.Document.CreateLiveDesignConnectorDocumentProperties();
                    }
                });
            }, panelVisibilityTrigger);
        }
        #endregion

        #region Data table

        /// <summary>
        /// Returns false when the table has no LiveDesign data source, so such a table is always
        /// re-imported. Otherwise it compares only the five structure and image generation flags.
        /// Changing only other options, such as ExportAllRows or ConvertFreeformToTags, does not
        /// make this return false.
        /// </summary>
        private bool AreColumnsToGenerateTheSame(DataTable dataTableToUpdate,
            EditLiveDesignDataTableRequest editLiveDesignDataTableRequest)
        {
            var liveDesignDataSource = dataTableToUpdate.GetLiveDesignDataSource();
            if (liveDesignDataSource == null)
            {
                return false;
            }

            return liveDesignDataSource.GenerateSmiles == editLiveDesignDataTableRequest.GenerateSmiles
                && liveDesignDataSource.GenerateInChi == editLiveDesignDataTableRequest.GenerateInChi
                && liveDesignDataSource.GenerateMolFile == editLiveDesignDataTableRequest.GenerateMolFile
                && liveDesignDataSource.GenerateLiveReportImage == editLiveDesignDataTableRequest.GenerateLiveReportImage
                && liveDesignDataSource.GeneratePNG == editLiveDesignDataTableRequest.GeneratePNG;
        }

        /// <summary>
        /// Edits a LiveReport-backed table inside a progress dialog on the application thread.
        /// Exceptions thrown inside are stored and rethrown after Invoke returns, so the catch
        /// blocks below see them on the calling thread. A cancelled progress or prompt is reported
        /// as an OK, unchanged result. A LibraryException becomes an error carrying its message.
        /// Any other exception reaches the caller.
        /// </summary>
        public ModificationResponseStatusDTO EditDataTable(EditLiveDesignDataTableRequest editLiveDesignDataTableRequest)
        {
            var app = this.GetService<AnalysisApplication>();
            var thread = this.GetService<ApplicationThread>();
            var ps = app.GetService<ProgressService>();
            var responseStatus = new ModificationResponseStatusDTO();

            try
            {
                var preferences = GetPreferences();

                Exception? exceptionDuringProcess = null;
                thread.Invoke(() =>
                    {
                        ps.ExecuteWithProgress("Editing data table " + editLiveDesignDataTableRequest.DataTableName,
                            "Editing data table " + editLiveDesignDataTableRequest.DataTableName, () =>
                            {
                                try
                                {
                                    var needToFetch = false;
                                    DataTable? dataTableToUpdate;
                                    // Looks the table up by its GUID first. If the id does not
                                    // parse or is not in the document, it falls back to the table
                                    // name, and null means neither matched.
                                    if (Guid.TryParse(editLiveDesignDataTableRequest.DataTableId, out var id) && app.Document.Data.Tables.Contains(id))
                                    {
                                        dataTableToUpdate =
                                             app.Document.Data.Tables[id];
                                    }
                                    else
                                    {
                                        dataTableToUpdate =
                                         app.Document.Data.Tables.Contains(editLiveDesignDataTableRequest.DataTableName) ?
                                             app.Document.Data.Tables[
                                             editLiveDesignDataTableRequest.DataTableName]
                                         : null;
                                    }
                                    
                                    if (dataTableToUpdate != null)
                                    {
                                        // A table without a LiveDesign data source counts as
                                        // needing a new report. The id is compared as text with the request's
                                        // ReportId.
                                        var needNewReport = dataTableToUpdate.GetLiveDesignDataSource()?
                                            .LiveDesignReport != editLiveDesignDataTableRequest.ReportId.ToString();
                                        var isSameColumnsToGenerate = AreColumnsToGenerateTheSame(dataTableToUpdate,
                                            editLiveDesignDataTableRequest);

                                        // A re-import happens when the report differs or any
                                        // generation flag differs. For example, the same report
                                        // with GenerateSmiles toggled is re-imported into the same
                                        // table. A successful import marks the result as changed.
                                        if (needNewReport || !isSameColumnsToGenerate)
                                        {
                                            var editHandlerModel =
                                                CreateImportLiveDesignReportModel(editLiveDesignDataTableRequest,
                                                    preferences, app);
                                            if (app.ImportLiveDesignReport(editHandlerModel))
                                            {
                                                needToFetch = true;
                                            }
                                            else
                                            {
                                                responseStatus.IsOk = false;
                                                responseStatus.ModificationStatus = ModificationStatus.ERROR;
                                                responseStatus.ErrorMessage =
                                                    "An error occured when importing the Livereport " +
                                                    editLiveDesignDataTableRequest.ReportName +
                                                    " in the data table " + editLiveDesignDataTableRequest.DataTableName +
                                                    ".";
                                                responseStatus.ObjectId = editLiveDesignDataTableRequest.ReportId.ToString();
                                                // This return leaves only the progress lambda.
                                                // EditDataTable then returns the error status that
                                                // was filled in just above.
                                                return;
                                            }
                                        }

                                        // The table is renamed only when the new name is not blank
                                        // and differs from the current one. A rename alone is
                                        // enough to give a SUCCESS status.
                                        if (!string.IsNullOrWhiteSpace(editLiveDesignDataTableRequest.NewDataTableName) &&
                                            editLiveDesignDataTableRequest.NewDataTableName !=
                                            editLiveDesignDataTableRequest.DataTableName)
                                        {
                                            dataTableToUpdate.Name = editLiveDesignDataTableRequest.NewDataTableName;
                                            needToFetch = true;
                                        }

                                        responseStatus.IsOk = true;
                                        // For example, the same report, the same flags and no new
                                        // name give UNCHANGED, while a re-import or a rename gives
                                        // SUCCESS.
                                        responseStatus.ModificationStatus = needToFetch ? ModificationStatus.SUCCESS : ModificationStatus.UNCHANGED;
                                        responseStatus.ObjectId = editLiveDesignDataTableRequest.ReportId.ToString();
                                    }
                                    else
                                    {
                                        // When no table matches by id or name, an error is
                                        // reported. ObjectId still carries the report id, as it
                                        // does in every branch.
                                        responseStatus.IsOk = false;
                                        responseStatus.ModificationStatus = ModificationStatus.ERROR;
                                        responseStatus.ErrorMessage = "The data table with name " +
                                                                       editLiveDesignDataTableRequest.DataTableName +
                                                                       " does not exist.";
                                        responseStatus.ObjectId = editLiveDesignDataTableRequest.ReportId.ToString();
                                    }
                                }
                                catch (Exception e)
                                {
                                    exceptionDuringProcess = e;
                                }
                            });
                    }
                );
                // Moves the failure out of the application-thread lambda so that the typed catch
                // blocks below can sort it.
                if (exceptionDuringProcess != null)
                {
                    throw exceptionDuringProcess;
                }
            }
            catch (ProgressCanceledException e)
            {
                responseStatus.IsOk = true;
                responseStatus.ModificationStatus = ModificationStatus.UNCHANGED;
                responseStatus.ObjectId = editLiveDesignDataTableRequest.ReportId.ToString();
            }
            catch (PromptCanceledException e)
            {
                responseStatus.IsOk = true;
                responseStatus.ModificationStatus = ModificationStatus.UNCHANGED;
                responseStatus.ObjectId = editLiveDesignDataTableRequest.ReportId.ToString();
            }
            catch (LibraryException e)
            {
                responseStatus.IsOk = false;
                responseStatus.ModificationStatus = ModificationStatus.ERROR;
                responseStatus.ErrorMessage = e.Message;
                responseStatus.ObjectId = editLiveDesignDataTableRequest.ReportId.ToString();
            }
            return responseStatus;
        }

        /// <summary>
        /// Counts tables synchronously on the application thread. It returns 0 when no document is
        /// open. It returns -1 when a document exists but its Data or Tables is null, so callers
        /// can tell an empty document from a missing table list.
        /// </summary>
        public int GetNbOfDataTables()
        {
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            ApplicationThread thread = this.GetService<ApplicationThread>();
            int nbOfDataTables = -1;
            thread.Invoke(() =>
            {
                if (app.Document == null)
                {
                    nbOfDataTables = 0;
                }
                else if(app.Document?.Data?.Tables != null)
                {
                    nbOfDataTables = app.Document.Data.Tables.Count;
                }
            });
            return nbOfDataTables;
        }


        #endregion

        #region spotfire Library

        /// <summary>
        /// Has two modes. A non-blank text query runs a library search and maps every hit.
        /// Otherwise a single item is looked up by GUID or by path and returned only if its type
        /// matches the requested type. Any exception is logged, not rethrown, and the method
        /// returns whatever list it has built.
        /// </summary>
        public List<SpotfireItem> SearchSpotfireLibrary(SpotfireLibrarySearchRequest request)
        {
            var items = new List<SpotfireItem>();
            try
            {
                var lm = this.GetService<LibraryManager>();
                if (! string.IsNullOrWhiteSpace(request.SpotfireSearchQuery))
                {
                    var foundItems = lm.Search(request.SpotfireSearchQuery,
                        LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
                    items.AddRange(foundItems.Select(item => new SpotfireItem()
                    {
                        Id = item.Id.ToString(),
                        Title = item.Title,
                        Description = item.Description,
                        Path = item.Path,
                        Accessibility = (TemplateAccessibility)(item.IsTemplateLibraryItem(lm) ? (int)item.GetTemplateAccessibility(lm) : 3),
                        Created = item.Created,
                        LastModified = item.LastModified,
                        ItemType = GetLibraryItemType(item.ItemType),
                    }));
                }
                else
                {
                    // The single-item lookup needs a SearchedType plus either an id or a path.
                    // Without them the result is an empty list.
                    if (request.SearchedType.HasValue && (!string.IsNullOrWhiteSpace(request.SearchedId) || !string.IsNullOrWhiteSpace(request.SearchedPath)))
                    {
                        // Only the path lookup uses this type, and any requested type other than
                        // Folder is looked up as an Analysis.
                        var type = request.SearchedType == SpotfireLibraryItemType.Folder ? LibraryItemType.Folder : LibraryItemType.Analysis;
                        LibraryItem item;
                        // An id that parses as a GUID takes precedence, so the path is used only
                        // when the id is missing or invalid.
                        if (Guid.TryParse(request.SearchedId, out var typeId))
                        {
                            item = lm.GetItem(typeId,
                                              LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
                        }
                        else
                        {
                            item = lm.GetItem(request.SearchedPath,
                                type,
                                LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
                        }
                        if (item != null)
                        {
                            var itemType = GetLibraryItemType(item.ItemType);
                            // Items whose mapped type differs are dropped. For example, asking for
                            // a Folder with the id of an analysis returns an empty list, and
                            // library types mapped to null never match.
                            if (itemType == request.SearchedType)
                            {
                                items.Add(new SpotfireItem()
                                {
                                    Id = item.Id.ToString(),
                                    Title = item.Title,
                                    Description = item.Description,
                                    Path = item.Path,
                                    Accessibility =
                                        (TemplateAccessibility)(item.IsTemplateLibraryItem(lm)
                                            ? (int)item.GetTemplateAccessibility(lm)
                                            : 3),
                                    Created = item.Created,
                                    LastModified = item.LastModified,
                                    ItemType = GetLibraryItemType(item.ItemType),
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while searching in Spotfire library", e);
            }

            return items;
        }

        /// <summary>
        /// Maps library folders to Folder and analyses to Dxp. Every other library item type maps
        /// to null, so ItemType in search results can be null.
        /// </summary>
        private SpotfireLibraryItemType? GetLibraryItemType(LibraryItemType itemItemType)
        {
            if (itemItemType.Equals(LibraryItemType.Folder))
            {
                return SpotfireLibraryItemType.Folder;
            }

            if (itemItemType.Equals(LibraryItemType.Analysis))
            {
                return SpotfireLibraryItemType.Dxp;
            }
            return null;
        }

        #endregion
    }
}
