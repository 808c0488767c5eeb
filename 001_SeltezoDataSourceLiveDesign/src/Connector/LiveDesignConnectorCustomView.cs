/*
 * Bridges the panel's web page to LiveDesignConnectorCustomPanel. GetResourceCore serves the
 * page's HTML. The page's read and modify calls arrive as a method name and a JSON argument
 * string. ReadCore and ModifyCore both look the name up in one route table; each entry
 * deserializes the arguments into a request type, calls a method, and serializes the result to
 * JSON. A modify call runs the same route but discards the JSON, while a read returns it. Names
 * not in the table go to the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.DataSource.LiveDesign.Utils;
using log4net;
using Newtonsoft.Json;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using HttpContent = Spotfire.Dxp.Application.HttpContent;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    /// <summary>
    /// Web view of the LiveDesign Connector panel: serves the panel's page and hands its calls to
    /// the panel's public methods, JSON in and out.
    /// </summary>
    public class LiveDesignConnectorCustomView : CustomPanelView<LiveDesignConnectorCustomPanel>
    {
        /// <summary>
        /// Static log4net logger; in this class only GetLiveDesignTemplates writes to it.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignConnectorCustomView));
        /// <summary>
        /// The panel that every route calls into; it is the same instance passed to the base
        /// constructor.
        /// </summary>
        private readonly LiveDesignConnectorCustomPanel _model;
        /// <summary>
        /// Maps a method name to a handler that takes the raw JSON arguments and returns a JSON
        /// string. Keys use the default comparer, so they are case-sensitive: "GetVersion" would
        /// fall through to the base class. Routes without a result, such as logoutFromLiveDesign
        /// and openThreedViewer, answer "{}" so that a read always gets JSON.
        /// </summary>
        private readonly Dictionary<string, Func<string, string>> _routers;

        public LiveDesignConnectorCustomView(LiveDesignConnectorCustomPanel model) : base(model)
        {
            // Set before the table is built. The lambdas capture this, so they read _model when
            // they run, not when they are created.
            _model = model;
            // ModifyCore and ReadCore share this table: the page reads what it shows and modifies
            // the document, then reads again.
            _routers = new Dictionary<string, Func<string, string>>
            {
                { "getActionOnStart", args => ToJson(_model.GetActionOnStart()) },
                { "getVersion", args => ToJson(_model.GetVersion()) },
                { "getAuthenticationInfo", args => ToJson(_model.GetAuthenticationInfo()) },
                { "authenticate", args => ToJson(_model.Authenticate(From<LiveDesignLoginInput>(args))) },
                { "logoutFromLiveDesign", args => { _model.LogoutFromLiveDesign(); return "{}"; } },
                { "getLiveDesignLibrary", args => { var request = From<GetLibraryRequest>(args); return ToJson(_model.GetLiveDesignLibrary(request.LoginInput, request.ForceRefresh)); } },
                { "getLiveReportMetadata", args => ToJson(_model.GetLiveReportMetadata(From<GetLiveReportMetadataRequest>(args))) },
                { "getColumnFolderNodes", args => ToJson(_model.GetColumnFolderNodes(From<GetColumnFolderNodeRequest>(args))) },
                { "addProjectColumnToLiveReport", args => ToJson(_model.AddProjectColumnToLiveReport(From<ManageProjectColumnRequest>(args))) },
                { "removeProjectColumnFromLiveReport", args => ToJson(_model.RemoveProjectColumnFromLiveReport(From<ManageProjectColumnRequest>(args))) },
                { "runModel", args => ToJson(_model.RunModel(From<RunModelRequest>(args))) },
                { "importReport", args => ToJson(_model.ImportReport(From<LiveDesignImportRequest>(args))) },
                { "refreshDataTable", args => ToJson(_model.RefreshDataTable(From<RefreshDataTableRequest>(args))) },
                { "getLiveDesignRelatedDataTableMetadata", args => ToJson(_model.GetLiveDesignRelatedDataTableMetadata()) },
                { "getTagsForDataTable", args => ToJson(_model.GetTagsForDataTable(From<GetTagsRequest>(args))) },
                { "synchronizeTags", args => ToJson(_model.SynchronizeTags(From<ExportTagsRequest>(args))) },
                { "getLiveDesignTemplates", args => ToJson(GetLiveDesignTemplates(From<GetNamesFromLiveDesignRequest>(args))) },
                { "saveAsNewTemplate", args => ToJson(_model.SaveAsNewTemplate(From<SaveTemplateRequest>(args))) },
                { "openTemplate", args => { var request = From<OpenTemplateRequest>(args); return ToJson(_model.OpenTemplate(request.SelectedTemplateId, request.LoginInfo)); } },
                { "deleteTemplate", args => ToJson(_model.DeleteTemplate(From<SpotfireItem>(args))) },
                { "getCurrentTemplate", args => ToJson(_model.GetCurrentTemplate(From<LiveDesignLoginInput>(args))) },
                { "getCurrentLiveReportExportMetadata", args => ToJson(_model.GetCurrentLiveReportExportMetadata(From<GetCurrentExportedLiveReportRequest>(args))) },
                { "getCanSaveAsTemplate", args => ToJson(_model.GetCanSaveAsTemplate()) },
                { "getCanSave", args => ToJson(_model.GetCanSave()) },
                { "getDefaultExportPreferences", args => ToJson(_model.GetDefaultExportPreferences()) },
                { "getTemplatesForLiveReport", args => ToJson(_model.GetTemplatesForLiveReport(From<LiveDesignImportRequest>(args))) },
                { "isTemplateAlreadyExisting", args => ToJson(_model.IsTemplateAlreadyExisting(From<SaveTemplateRequest>(args))) },
                { "getProjectMetadata", args => ToJson(_model.GetProjectMetadata(From<GetProjectMetadataRequest>(args))) },
                { "deleteFolder", args => ToJson(_model.DeleteFolder(From<SpotfireItem>(args))) },
                { "getSsoEnabled", args => ToJson(_model.GetSsoEnabled(From<LiveDesignLoginInput>(args).ServerUrl)) },
                { "openThreedViewer", args => { _model.OpenThreedViewer(); return "{}"; } },
                { "getSaveRequestFromCurrentTemplate", args => ToJson(_model.GetSaveRequestFromCurrentTemplate(From<LiveDesignLoginInput>(args))) },
                { "editDataTable", args => ToJson(_model.EditDataTable(From<EditLiveDesignDataTableRequest>(args))) },
                { "getNbOfDataTables", args => ToJson(_model.GetNbOfDataTables()) },
                { "searchSpotfireLibrary", args => ToJson(_model.SearchSpotfireLibrary(From<SpotfireLibrarySearchRequest>(args))) },
            };
        }

        /// <summary>
        /// Without a licence the page is the licence error page.
        /// </summary>
        protected override HttpContent GetResourceCore(string path, NameValueCollection query, LiveDesignConnectorCustomPanel snapshotNode)
        {
            // The license is checked on every page request. When the check fails, a generated
            // error page replaces the panel page.
            if (!LiveDesignDataSourceContext.CheckLicense(snapshotNode, out string licenseErrorMessage, true))
            {
                // The error page is built for the document that owns the snapshot node.
                var document = snapshotNode.Context.GetAncestor<Document>();
                return new HttpContent("text/html", LicenseErrorPage.Build(document, "LiveDesign Connector for Spotfire", licenseErrorMessage));
            }

            // The page is read from disk on every request, from
            // Panels/LiveDesignConnector/index.html in the assembly's folder. A missing file makes
            // File.ReadAllText throw.
            return new HttpContent("text/html", File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(LiveDesignConnectorCustomView).Assembly.Location), "Panels", "LiveDesignConnector", "index.html")));
        }

        protected override void ModifyCore(string method, string args, LiveDesignConnectorCustomPanel liveNode)
        {
            // A known method runs its route and discards the JSON result; only the panel method's
            // side effects matter for a modify call.
            if (_routers.TryGetValue(method, out Func<string, string> func))
            {
                func(args);
                return;
            }

            // Names outside the route table get the base class's handling.
            base.ModifyCore(method, args, liveNode);
        }

        protected override string ReadCore(string method, string args, LiveDesignConnectorCustomPanel snapshotNode)
        {
            if (_routers.TryGetValue(method, out Func<string, string> func))
            {
                // The handler's JSON string is the answer the page receives.
                return func(args);
            }

            // Names outside the route table get the base class's handling.
            return base.ReadCore(method, args, snapshotNode);
        }

        /// <summary>
        /// The template tree, or why it could not be built (e.g. no library folder at the default
        /// library path).
        /// </summary>
        private GetLiveDesignTemplatesResponse GetLiveDesignTemplates(GetNamesFromLiveDesignRequest request)
        {
            try
            {
                // The request supplies ShouldFetchNamesFromLiveDesign and ForceRefresh; the second
                // argument is always true on this route.
                return new GetLiveDesignTemplatesResponse { Root = _model.GetLiveDesignTemplates(request.ShouldFetchNamesFromLiveDesign, true, request.ForceRefresh), IsOk = true };
            }
            catch (Exception exception)
            {
                // Any exception becomes IsOk false with only its message for the page, while the
                // full exception goes to the log. No other route in this class is wrapped this
                // way.
                Logger.Error("Error while getting the LiveDesign templates", exception);
                return new GetLiveDesignTemplatesResponse { IsOk = false, ErrorMessage = exception.Message };
            }
        }

        private static T From<T>(string args)
        {
            // Null or blank arguments are parsed as "{}", so handlers get a request object with
            // default values instead of null. For example, getSsoEnabled with no arguments passes
            // a null ServerUrl.
            return JsonConvert.DeserializeObject<T>(string.IsNullOrWhiteSpace(args) ? "{}" : args);
        }

        private static string ToJson(object value)
        {
            // Default Newtonsoft settings apply. Property names come from each type's JsonProperty
            // attributes, and null values are written as null.
            return JsonConvert.SerializeObject(value);
        }
    }
}
