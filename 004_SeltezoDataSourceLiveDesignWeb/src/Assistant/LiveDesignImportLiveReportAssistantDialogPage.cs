/*
 * Second page of the import wizard: it lists the user's LiveDesign projects, folders and
 * LiveReports and imports the chosen report into the analysis. Content comes from ImportPage.html,
 * filled with the model's import options and parsed with HtmlAgilityPack. A project and folder
 * tree is added under the element with id projects-library, and one table row per LiveReport under
 * the element with id livereports. Validation copies the selected report id and options into the
 * shared model and checks it. Leaving the page runs the import on the application thread, first
 * opening a default empty analysis when no document is open.
 */
using Seltezo.DataSource.LiveDesign.Assistant;
using Seltezo.DataSource.LiveDesign.Report;
using Seltezo.LiveDesign.Client;
using HtmlAgilityPack;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Scripting;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Web.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;

namespace Seltezo.DataSource.LiveDesign.Web.Assistant
{
    public class LiveDesignImportLiveReportAssistantDialogPage : HtmlRenderedFromTemplateCustomWizardPage
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignImportLiveReportAssistantDialogPage));
        /// <summary>
        /// Library item id of the analysis opened when the application has no document; if it
        /// cannot be retrieved, the import ends in an error notification.
        /// </summary>
        private static readonly string DefaultEmptyAnalysisId = "df7b5c3b-935c-4dde-b102-54f44b3b6a6b";
        private readonly ImportLiveDesignReportModel _model;

        public LiveDesignImportLiveReportAssistantDialogPage(ImportLiveDesignReportModel model) : base("Select LiveReport to export")
        {
            _model = model;
        }

        protected override void OnGetContentsCore(HtmlTextWriter writer)
        {
            #region Get folders
            // Uses the server URL and credentials that the connection page stored in the shared
            // model.
            LiveDesignModel liveDesignModel = new LiveDesignModel(_model.PythonVersion, LiveDesignDataSourceContext.TempFolder, LiveDesignDataSourceContext.UsePython);
            // Blocks until the project list is fetched, with 360000 passed as the limit argument;
            // a faulted task makes Wait throw out of content generation. Only the dictionary's
            // values are used and its int keys are ignored.
            Task <Dictionary<int, LiveDesignProject>> listRootFoldersTask = liveDesignModel.GetLiveReports(
                _model.LiveDesignServerUrl,
                _model.Login,
                _model.Password,
                "",
                _model.LiveDesignVersion,
                "",
                360000,
                false);
            listRootFoldersTask.Wait();
            #endregion

            #region fill html page
            string sourceFilePath = Path.Combine(Path.GetDirectoryName(typeof(LiveDesignImportLiveReportAssistantConnexionDialogPage).Assembly.Location), "Assistant\\Html\\ImportPage.html");
            string referenceTemplate = File.ReadAllText(sourceFilePath);
            Dictionary<string, object> tokens = new Dictionary<string, object>
            {
                { "DESTINATION_DATATABLE", _model.DestinationDataTable },
                { "GENERATE_MOLFILE", _model.GenerateMolFile },
                { "GENERATE_PNG", _model.GeneratePNG },
                { "GENERATE_SMILES", _model.GenerateSmiles },
                { "GENERATE_INCHI", _model.GenerateInChi },
                { "GENERATE_LIVEREPORTIMAGE", _model.GenerateLiveReportImage },
            };
            string renderedHtml = RenderTemplate(referenceTemplate, tokens);
            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(renderedHtml);

            // Nothing is written unless this branch runs; once Wait has returned normally, the
            // task has finished, so the whole page is emitted here.
            if (listRootFoldersTask.IsCompleted)
            {
                HtmlNode projectsTreeView = htmlDoc.GetElementbyId("projects-library");
                foreach (var project in listRootFoldersTask.Result.Select(kvp => kvp.Value).ToList())
                {
                    AddProject(project, htmlDoc, projectsTreeView);
                }

            #endregion

                writer.Write(htmlDoc.DocumentNode.InnerHtml);
            }
        }
        /// <summary>
        /// Builds one tree entry per project: an li with class treeview-caret and the project id,
        /// holding a folder-content div with the encoded name and a nested ul that receives the
        /// project's folders. The project's own LiveReports go into the separate reports table, not
        /// the tree, and are tagged only with the project id.
        /// </summary>
        private void AddProject(LiveDesignProject project, HtmlDocument htmlDoc, HtmlNode foldersTreeView)
        {
            HtmlNode fileHtmlNode = htmlDoc.CreateElement("li");
            fileHtmlNode.AddClass("treeview-caret");
            fileHtmlNode.Attributes.Add("data-livedesign-project", project.Id.ToString());
            foldersTreeView.AppendChild(fileHtmlNode);
            HtmlNode div = htmlDoc.CreateElement("div");
            div.AddClass("folder-content");
            fileHtmlNode.AppendChild(div);
            HtmlNode spanFolderName = htmlDoc.CreateElement("div");
            spanFolderName.AddClass("folder-name");
            spanFolderName.InnerHtml = HttpUtility.HtmlEncode(project.Name);
            div.AppendChild(spanFolderName);
            HtmlNode subNode = htmlDoc.CreateElement("ul");
            subNode.AddClass("nested");
            div.AppendChild(subNode);

            foreach (LiveDesignFolder folder in project.Folders)
            {
                AddFolder(folder, project, htmlDoc, subNode);
            }
            foreach (LiveReport liveReport in project.LiveReports)
            {
                AddLiveReport(liveReport, htmlDoc, project);
            }
        }

        /// <summary>
        /// Appends one clickable row to the livereports table, tagged with the report id, the
        /// project id and, when given, the folder id. Example: report 40 in folder 12 of project 5
        /// gets data-livereport-id=40, data-livedesign-project=5 and data-livedesign-folder=12.
        /// </summary>
        private void AddLiveReport(LiveReport liveReport, HtmlDocument htmlDoc, LiveDesignProject project, LiveDesignFolder folder = null)
        {
            // Looked up on every call; the template must contain this id, or AppendChild below
            // throws a NullReferenceException.
            HtmlNode rootLiveReportHtmlNode = htmlDoc.GetElementbyId("livereports");
            HtmlNode liveReportHtmlNode = htmlDoc.CreateElement("tr");
            liveReportHtmlNode.AddClass("livereport");
            liveReportHtmlNode.Attributes.Add("data-livereport-id", liveReport.Id.ToString());
            liveReportHtmlNode.Attributes.Add("data-livedesign-project", project.Id.ToString());
            if (folder != null)
            {
                liveReportHtmlNode.Attributes.Add("data-livedesign-folder", folder.Id.ToString());
            }
            // The handler name must match a function defined by the page script supplied in
            // OnGetScriptsCore.
            liveReportHtmlNode.Attributes.Add("onclick", "onLiveReportSelect(this)");
            rootLiveReportHtmlNode.AppendChild(liveReportHtmlNode);
            // Column widths of 70, 10, 10 and 10 percent fill the row: title, owner, id and last
            // saved date.
            liveReportHtmlNode.AppendChild(AddLiveReportField(liveReport.Title, htmlDoc, 70));
            liveReportHtmlNode.AppendChild(AddLiveReportField(liveReport.Owner, htmlDoc, 10));
            liveReportHtmlNode.AppendChild(AddLiveReportField(liveReport.Id.ToString(), htmlDoc, 10));
            // "g" gives the short date and short time in the current culture.
            liveReportHtmlNode.AppendChild(AddLiveReportField(liveReport.LastSavedDate.ToString("g"), htmlDoc, 10));
        }

        /// <summary>
        /// Creates one table cell with the given percentage width; the value is HTML-encoded, so
        /// titles or owners containing markup show as text.
        /// </summary>
        private HtmlNode AddLiveReportField(string fieldValue, HtmlDocument htmlDoc, int columnWidth = 10)
        {
            HtmlNode result = htmlDoc.CreateElement("td");
            result.AddClass("livereport-field");
            result.Attributes.Add("width", $"{columnWidth}%");
            result.InnerHtml = HttpUtility.HtmlEncode(fieldValue);
            return result;
        }

        /// <summary>
        /// Uses the same entry layout as AddProject and adds the folder id. It recurses into
        /// subfolders through the nested ul, so tree depth follows the server's folder nesting.
        /// Reports in a folder are tagged with that folder's id only, not with its ancestors'.
        /// </summary>
        private void AddFolder(LiveDesignFolder folder, LiveDesignProject project, HtmlDocument htmlDoc, HtmlNode rootNode, LiveDesignFolder parentFolder = null)
        {
            HtmlNode fileHtmlNode = htmlDoc.CreateElement("li");
            fileHtmlNode.AddClass("treeview-caret");
            fileHtmlNode.Attributes.Add("data-livedesign-project", project.Id.ToString());
            fileHtmlNode.Attributes.Add("data-livedesign-folder", folder.Id.ToString());
            HtmlNode div = htmlDoc.CreateElement("div");
            div.AddClass("folder-content");
            fileHtmlNode.AppendChild(div);
            HtmlNode spanFolderName = htmlDoc.CreateElement("div");
            spanFolderName.AddClass("folder-name");
            spanFolderName.InnerHtml = HttpUtility.HtmlEncode(folder.Name);
            div.AppendChild(spanFolderName);
            rootNode.AppendChild(fileHtmlNode);
            HtmlNode subNode = htmlDoc.CreateElement("ul");
            subNode.AddClass("nested");
            div.AppendChild(subNode);

            foreach (LiveDesignFolder sousFolder in folder.Folders)
            {
                AddFolder(sousFolder, project, htmlDoc, subNode, folder);
            }
            foreach (LiveReport lr in folder.LiveReports)
            {
                AddLiveReport(lr, htmlDoc, project, folder);
            }
        }

        protected override void OnGetScriptsCore(StringBuilder builder)
        {
            // Resolves ImportPage.js relative to the assembly folder, like the HTML templates, and
            // appends the whole file to the page scripts.
            string sourceJsFilePath = Path.Combine(Path.GetDirectoryName(typeof(LiveDesignImportLiveReportAssistantConnexionDialogPage).Assembly.Location), "Assistant\\Js\\ImportPage.js");
            string sourceJsCode = File.ReadAllText(sourceJsFilePath);
            builder.Append(sourceJsCode);
        }

        protected override void OnLeavePageCore(FormData data)
        {
            // The importer is built from the shared model, so it imports the report id and options
            // currently stored there.
            LiveDesignToolsHubViewModel importer = new LiveDesignToolsHubViewModel(_model, _model.Application, true, true);
            NotificationService notifier = LiveDesignDataSourceContext.GetService<NotificationService>(_model.Application);
            AnalysisApplication application = LiveDesignDataSourceContext.GetService<AnalysisApplication>(_model.Application);
            LibraryManager fileManager = LiveDesignDataSourceContext.GetService<LibraryManager>(_model.Application);

            // All document work runs on the application thread. Any exception inside, including
            // import failures, is caught below, shown as an error notification and logged, so
            // leaving the page does not throw.
            LiveDesignDataSourceContext.GetService<ApplicationThread>(_model.Application).Invoke(delegate
            {
                try
                {
                    // With no document open, the default empty analysis is opened from the library
                    // and its _todelete table removed if present. A missing or inaccessible item
                    // raises an exception that ends in the error notification.
                    if (application.Document == null)
                    {
                        LibraryItem analysisTemplate;
                        if (fileManager.TryGetItem(Guid.Parse(DefaultEmptyAnalysisId), out analysisTemplate, LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties))
                        {
                            if (analysisTemplate != null)
                            {
                                application.Open(analysisTemplate, new DocumentOpenSettings());
                                if (application.Document.Data.Tables.Contains("_todelete"))
                                {
                                    application.Document.Data.Tables.Remove("_todelete");
                                }
                            }
                            else
                            {
                                throw new ApplicationException("No document opened and Default empty document doesn't exist or is not accessible.");
                            }
                        }
                        else
                        {
                            throw new ApplicationException("No document opened and Default empty document doesn't exist or is not accessible.");
                        }
                    }
                    Task<bool> importTask = importer.ImportLiveReport(false);
                    // Wait rethrows a faulted or canceled import as an AggregateException, which
                    // the catch below reports.
                    importTask.Wait();
                    if (!importTask.IsCompleted)
                    {
                        if (importTask.IsCanceled)
                        {
                            throw new ApplicationException("Import has been canceled");
                        }
                        else if (importTask.IsFaulted && importTask.Exception != null)
                        {
                            throw importTask.Exception;
                        }
                        else
                        {
                            throw new ApplicationException("Unknown exception during import");
                        }
                    }

                    // After the import, each table named in the context's WorkaroundToDeleteTables
                    // list is removed from the document when present; absent names are skipped.
                    foreach(string tableName in LiveDesignDataSourceContext.WorkaroundToDeleteTables)
                    {
                        DataTable tableToDelete;
                        if (application.Document != null && application.Document.Data.Tables.TryGetValue(tableName, out tableToDelete))
                        {
                            application.Document.Data.Tables.Remove(tableToDelete);
                        }
                    }
                }
                catch (Exception ex)
                {
                    string errorMsg = $"An error occured during import of LiveDesign report with ID {_model.ReportId}";
                    notifier.AddErrorNotification("Error during LiveDesign import", errorMsg, ex.ToString());
                    Logger.Error(errorMsg, ex);
                }
            });
        }

        /// <summary>
        /// Copies the selected report id, destination table name and generation flags from the form
        /// into the shared model on the application thread, then checks the model. Returns false
        /// when Validate fails, or when an exception is caught, in which case a notification is
        /// raised and the error is logged.
        /// </summary>
        protected override bool OnValidatePromptCore(FormData data)
        {
            bool isModelOk = false;
            NotificationService notifier = LiveDesignDataSourceContext.GetService<NotificationService>(_model.Application);

            LiveDesignDataSourceContext.GetService<ApplicationThread>(_model.Application).Invoke(delegate
            {
                try
                {
                    _model.ReportId = data.GetStringValue("selected-report-id");
                    _model.DestinationDataTable = data.GetStringValue("destinationDataTable");
                    _model.GenerateMolFile = data.GetBoolValue("generateMolFile");
                    _model.GeneratePNG = data.GetBoolValue("generatePNG");
                    _model.GenerateSmiles = data.GetBoolValue("generateSmiles");
                    _model.GenerateInChi = data.GetBoolValue("generateInChi");
                    _model.GenerateLiveReportImage = data.GetBoolValue("generateLiveReportImage");

                    isModelOk = _model.Validate();
                    if (!isModelOk)
                    {
                        // ErrorMessage starts with a header and gains one line per failing check;
                        // if Validate fails for a reason none of these checks covers, only the
                        // header remains.
                        ErrorMessage = "Model is invalid : \n";
                        // The report id must be non-blank and parse as an int: "" or "abc" adds
                        // the selection message, "1234" does not.
                        if (string.IsNullOrWhiteSpace(_model.ReportId) || !int.TryParse(_model.ReportId, out int liveReportId))
                        {
                            ErrorMessage += "No LiveReport selected. Please select a LiveReport to import\n";
                        }
                        if (string.IsNullOrWhiteSpace(_model.DestinationDataTable))
                        {
                            ErrorMessage += "Destination datatable is empty\n";
                        }
                        if (string.IsNullOrWhiteSpace(_model.Login))
                        {
                            ErrorMessage += "Login empty.\n";
                        }
                        if (string.IsNullOrWhiteSpace(_model.Password))
                        {
                            ErrorMessage += "Password empty.\n";
                        }
                    }
                }
                catch (Exception ex)
                {
                    string errorMsg = $"An error occurred while validating model for LiveReport {_model.ReportId}";
                    notifier.AddErrorNotification("Error during LiveReport import", errorMsg, ex.ToString());
                    Logger.Error(errorMsg, ex);
                }
            });


            return isModelOk;
        }
    }
}
