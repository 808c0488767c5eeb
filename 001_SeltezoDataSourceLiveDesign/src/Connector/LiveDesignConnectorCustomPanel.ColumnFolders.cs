/*
 * Panel members that report sign-in failures, redraw LiveDesign renderers, and change the freeform
 * columns and column folder columns of a LiveReport through LiveDesignModel. Each LiveReport
 * operation builds its own model, takes the password and API token from the login input, and
 * parses the LiveReport id to an int. Every server call blocks with Wait or Result, so calls run
 * one after another on the caller's thread. Column additions and removals go through
 * ApplyToLiveReport, which turns a failed node into an entry of the response. Freeform column
 * creation has no catch, so its errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    /// <summary>
    /// Sign-in errors, renderer refresh, and the freeform columns and column folders of a LiveReport
    /// used by the tags synchronization.
    /// </summary>
    public partial class LiveDesignConnectorCustomPanel : CustomPanel
    {
        private void RefreshRenderer(AnalysisApplication app)
        {
            // The whole chain short-circuits when no document is open, so nothing is redrawn and
            // nothing throws.
            app.Document?.ActivePageReference.ForceRedrawOfLiveDesignRenderers(app);
        }

        private void ExtractAuthenticationErrorFromHttpRequestException(HttpRequestException exception)
        {
            var error = "Error while login to LiveDesign. ";
            // The extra sentence is added only when the exception message contains "Unauthorized",
            // matched case-sensitively. Otherwise the user sees only the generic first sentence.
            if (exception.Message.Contains("Unauthorized"))
            {
                error += "Username and/or password is incorrect.";
            }
            Logger.Error(error, exception);
            // The same text is logged and shown; the full exception text goes into the
            // notification details.
            this.GetService<AnalysisApplication>().Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, error, exception.ToString());
        }

        /// <summary>
        /// Generic counterpart of the method above, for failures that are not an
        /// HttpRequestException. It logs and notifies with a fixed message.
        /// </summary>
        private void DisplayAndLogAuthenticationError(Exception exception)
        {
            Logger.Error("An error occurred when authenticating", exception);
            this.GetService<AnalysisApplication>().Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, "An error occurred when authenticating", exception.ToString());
        }

        /// <summary>
        /// Creates a freeform text column named after the request in the LiveReport's project and
        /// adds it to the LiveReport; returns its column descriptor in the report.
        /// </summary>
        private List<LiveDesignColumnDescriptor> CreateNewResultProperties(CreateNewResultPropertiesFreeformColumnRequest request)
        {
            return CreateFreeformColumnsInLiveReport(request.LiveReportId, new[] { request.ColumnName }, request.LoginInput);
        }

        /// <summary>
        /// Removes each freeform column named in the request from the LiveReport and creates it anew;
        /// the descriptors are in the order of the names.
        /// </summary>
        private List<LiveDesignColumnDescriptor> CreateNewResultPropertiesFreeformColumnMassive(RemoveAndCreateResultPropertiesFreeformColumnRequest request)
        {
            // This model serves only the removals; the creation step builds its own model in
            // CreateFreeformColumnsInLiveReport.
            var model = new LiveDesignModel(string.Empty);
            var login = request.LoginInput;
            string password = GetPassword(login);
            string apiToken = GetApiToken(login);
            int reportId = int.Parse(request.LiveReportId);
            // Ids that are not integers are skipped. For example, "12,,abc,15" removes columns 12
            // and 15. FreeformColumnIds must not be null, or Split throws.
            foreach (var id in request.FreeformColumnIds.Split(',').Where(i => int.TryParse(i, out _)))
            {
                // Each removal finishes before the next starts, and all removals finish before any
                // column is created.
                model.RemoveColumnFromLiveReport(reportId, int.Parse(id), login.ServerUrl, login.Username, password, "", apiToken).Wait();
            }
            // Names are split on commas without trimming, so "Tags, Notes" yields "Tags" and "
            // Notes". The removed ids play no part in this step.
            return CreateFreeformColumnsInLiveReport(request.LiveReportId, request.ColumnName.Split(','), login);
        }

        /// <summary>
        /// Creates one text freeform column per name in the report's project, in name order. It
        /// then reads the report's column descriptors once. It returns, per created column, the
        /// descriptor whose AddableColumnId equals the new id, or null when none matches.
        /// </summary>
        private List<LiveDesignColumnDescriptor> CreateFreeformColumnsInLiveReport(string liveReportId, IEnumerable<string> columnNames, LiveDesignLoginInput login)
        {
            var model = new LiveDesignModel(string.Empty);
            string password = GetPassword(login);
            string apiToken = GetApiToken(login);
            int reportId = int.Parse(liveReportId);
            // The report metadata is fetched first because each new column needs the report's
            // project id.
            var report = model.GetLiveReportMetadata(reportId, login.ServerUrl, login.Username, password, "", apiToken).Result;
            // A new column is added to the report by CreateOrUpdateFreeformColumn itself.
            List<string> columnIds = columnNames.Select(name => model.CreateOrUpdateFreeformColumn(new FreeformColumn
            {
                Name = name,
                Type = FreeformColumnDataType.COLUMN_TEXT,
                ProjectId = report.ProjectId.ToString(),
                LiveReportId = liveReportId
            }, login.ServerUrl, login.Username, password, "", apiToken).Result.Id).ToList();
            // The descriptors are read after all creations, so that the columns made in this call
            // can be looked up among them.
            var descriptors = model.GetLiveReportColumnDescriptors(reportId, login.ServerUrl, login.Username, password, "", apiToken).Result;
            return columnIds.Select(id => descriptors.FirstOrDefault(d => d.AddableColumnId == id)).ToList();
        }

        /// <summary>
        /// The column folders whose name matches the searched text.
        /// </summary>
        private ColumnFolderNodeSearchResponse GetColumnFolder(SearchColumnFolderRequest request, bool notifyError)
        {
            var login = request.LoginInput;
            try
            {
                // A ProjectId that is not an integer is sent as project 0.
                return new LiveDesignModel(string.Empty).GetColumnFolderNodes(
                    new ColumnFolderNodeSearchRequest { FullTextSearch = request.SearchString },
                    login.ServerUrl, int.TryParse(request.ProjectId, out int projectId) ? projectId : 0,
                    login.Username, GetPassword(login), "", GetApiToken(login)).Result;
            }
            catch (Exception exception)
            {
                // Any failure is logged and turned into an empty result list, so callers can
                // iterate without a null check. This includes a server error wrapped by Result in
                // an AggregateException. The user is notified only when notifyError is set.
                Logger.Error("Error while searching the column folder " + request.SearchString, exception);
                if (notifyError)
                {
                    this.GetService<AnalysisApplication>().Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle, "Error while searching the column folder " + request.SearchString, exception.ToString());
                }
                return new ColumnFolderNodeSearchResponse { Results = new List<ColumnFolderNode>() };
            }
        }

        private AddColumnFolderNodeResponse AddColumnFolderNode(AddColumnFolderNodeRequest request)
        {
            // Each node's first addable column is added through ApplyToLiveReport; nodes that fail
            // come back in the response.
            return ApplyToLiveReport(request, new AddColumnFolderNodeResponse(),
                (model, reportId, columnId, login) => model.AddColumnToLiveReport(reportId, columnId, login.ServerUrl, login.Username, GetPassword(login), "", GetApiToken(login)));
        }

        private AddColumnFolderNodeResponse AddColumnFolderNodeWithMetadata(AddColumnFolderNodeWithMetadataRequest request)
        {
            // Behaves exactly like AddColumnFolderNode; the derived request type adds no fields.
            return AddColumnFolderNode(request);
        }

        private RemoveColumnFolderNodeResponse RemoveColumnFolderNode(RemoveColumnFolderNodeRequest request)
        {
            // Removal counterpart of AddColumnFolderNode, with the same per-node failure
            // reporting.
            return ApplyToLiveReport(request, new RemoveColumnFolderNodeResponse(),
                (model, reportId, columnId, login) => model.RemoveColumnFromLiveReport(reportId, columnId, login.ServerUrl, login.Username, GetPassword(login), "", GetApiToken(login)));
        }

        /// <summary>
        /// Applies the action to the first addable column of each node; a node whose column is
        /// refused is reported in the response.
        /// </summary>
        private static T ApplyToLiveReport<T>(AddColumnFolderNodeRequest request, T response,
            Func<LiveDesignModel, int, int, LiveDesignLoginInput, Task> action) where T : AddColumnFolderNodeResponse
        {
            var model = new LiveDesignModel(string.Empty);
            // A non-numeric LiveReportId throws here, before any node is handled and outside the
            // per-node catch.
            int reportId = int.Parse(request.LiveReportId);
            // ColumnFolderNodes must not be null. An empty list gives Success true with nothing
            // sent.
            foreach (ColumnFolderNode node in request.ColumnFolderNodes)
            {
                try
                {
                    // Only the first id of AddableColumnsIds is used. A node with no ids, or with
                    // a non-numeric first id, throws here and is reported as Failed, like a server
                    // error. Wait makes the nodes run one at a time in list order.
                    action(model, reportId, int.Parse(node.AddableColumnsIds.First()), request.LoginInput).Wait();
                }
                catch (Exception exception)
                {
                    Logger.Error("Error on column " + node.AddableColumnsIds.FirstOrDefault() + " of LiveReport " + request.LiveReportId, exception);
                    // Every caught error is recorded as Failed; this method sets none of the other
                    // ErrorSpecificToColumnFolderNode values.
                    response.AddableColumnsNotTakenIntoAccount.Add(new ColumnFolderNodeAndAddableColumn { ColumnFolderNode = node, Error = ErrorSpecificToColumnFolderNode.Failed });
                }
            }
            // Success is true only when no node failed. For example, three nodes with one failure
            // give Success false and one entry.
            response.Success = !response.AddableColumnsNotTakenIntoAccount.Any();
            return response;
        }
    }

    /// <summary>
    /// Extension on LiveDesignModel that reorders column folder nodes in memory; its body makes no
    /// server call.
    /// </summary>
    internal static class LiveDesignModelColumnFolderExtensions
    {
        /// <summary>
        /// Keeps the nodes of one parent folder together, folders in the order they first appear.
        /// </summary>
        public static Task<IEnumerable<ColumnFolderNode>> ReorderColumnFolderNodes(this LiveDesignModel model, List<ColumnFolderNode> nodes,
            string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken)
        {
            // GroupBy keeps groups in order of first appearance and keeps each node's order within
            // its group. A null ParentId is grouped as empty. For example, parents A, B, A come
            // out as A, A, B. The result is complete here, so the returned Task is already
            // finished.
            return Task.FromResult(nodes.GroupBy(n => n.ParentId ?? string.Empty).SelectMany(g => g));
        }
    }
}
