using Seltezo.DataSource.LiveDesign.Connector.Args;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.DocumentProperties;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;
using System;
using System.Collections.Generic;
using System.Linq;
using Seltezo.DataSource.LiveDesign.Utils;
using td = Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;
using tcutils = Seltezo.LiveDesign.Client.Basic.Configuration.JsonUtilities;
using System.Net.Http;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.DataSource.LiveDesign.Common;
using System.Windows.Forms;
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.MoleculeConverter.Common.Delivery;
using LDImportSourceType = Seltezo.LiveDesign.Client.LiveDesignColumns.ImportSourceType;
using Seltezo.MoleculeConverter.Common;

#if PREVIEW
using SpotfireColors = Spotfire.Dxp.Application.Visuals.Colors;
using Spotfire.Dxp.Data.Export.Undo;
#else
using SpotfireColors = Spotfire.Dxp.Application.Utility.Colors;
#endif
namespace Seltezo.DataSource.LiveDesign.Connector
{
    public partial class LiveDesignConnectorCustomPanel : CustomPanel
    {
        private void OnPostTagsExportRequested(AnalysisApplication app, ExportTagsRequest request, LiveDesignModel model, string password, string apiToken, ref bool result)
        {
            if (app.Document != null && app.Document.Data != null && app.Document.Data.Tables != null)
            {
                DataTable table;

                if (app.Document.Data.Tables.TryGetValue(request.DataTableName, out table) && table.IsLiveDesignRelatedDataTable())
                {
                    ProgressService.CurrentProgress.ExecuteSubtask("Preparing Synchronization");
                    var dso = table.GetLiveDesignDataSource();

                    var reportId = int.Parse(dso.LiveDesignReport);

                    var metadata = app.GetValueFromWorkerThread(WorkerName, () => model.GetLiveReportMetadata(int.Parse(dso.LiveDesignReport), request.LoginInput.ServerUrl, request.LoginInput.Username, password, string.Empty, apiToken).Result);

                    var columnFolderNodes = app.GetValueFromWorkerThread(WorkerName, () => model.GetColumnFolderNodes(new ColumnFolderNodeSearchRequest
                    {
                        AddableColumnTypes = { AddableColumnType.CHEMISTRY_SUBSTRUCTURE },
                        DisplayColumnTypes = { DisplayColumnType.CHEM_STRUCTURE },
                        ExcludeAddAll = true,
                        ExcludeCreate = true,
                        ExcludeParameterizableModels = true,
                        ExcludeClusteringModels = true,
                        ValueTypes = { Seltezo.LiveDesign.Client.LiveDesignColumns.LiveDesignValueType.STRING },
                    }, request.LoginInput.ServerUrl, 0, request.LoginInput.Username, password, string.Empty, apiToken).Result.Results);

                    var projectFolderNodes = app.GetValueFromWorkerThread(WorkerName, () => model.GetColumnFolderNodes(new ColumnFolderNodeSearchRequest
                    {
                        AddableColumnTypes = { AddableColumnType.CHEMISTRY_SUBSTRUCTURE },
                        DisplayColumnTypes = { DisplayColumnType.CHEM_STRUCTURE },
                        ExcludeAddAll = true,
                        ExcludeCreate = true,
                        ExcludeParameterizableModels = true,
                        ExcludeClusteringModels = true,
                        ValueTypes = { Seltezo.LiveDesign.Client.LiveDesignColumns.LiveDesignValueType.STRING },
                    }, request.LoginInput.ServerUrl, metadata.ProjectId, request.LoginInput.Username, password, string.Empty, apiToken).Result.Results);

                    var freeformColumns = GetExistingReportFreeFormColumns(request, app, model, metadata, reportId, password, apiToken);

                    var liveReportColumnId = app.GetValueFromWorkerThread(WorkerName, () => model.GetIdColumnForLiveReport(reportId, request.LoginInput.ServerUrl, request.LoginInput.Username, password, string.Empty, apiToken).Result);

                    var liveReportColumn = table.Columns.First(c => c.Name == liveReportColumnId.Value.Name);


                    foreach (var tagsCollection in request.TagsToExport)
                    {
                        var tagsColumnName = tagsCollection.Name;
                        ProgressService.CurrentProgress.ExecuteSubtask($"Exporting Tags {tagsColumnName}");
                        ProgressService.CurrentProgress.ExecuteSubtask($"Searching corresponding freeform column for tag column {tagsColumnName} in livereport and/or project");

                        DataColumn tagsDataColumn;

                        if (table.Columns.TryGetValue(tagsColumnName, out tagsDataColumn) && tagsDataColumn.IsTagsColumn())
                        {
                            var tagsColumn = tagsDataColumn.As<TagsColumn>();


                            var tagFreeformColumn = default(td.FreeformColumn);

                            // searching for corresponding existing freeform column in livereport then in project
                            string freeFormColumnId;

                            if (tagsDataColumn.TryGetFreeformColumnId(out freeFormColumnId) && !string.IsNullOrEmpty(freeFormColumnId))
                            {
                                foreach (var c in freeformColumns)
                                {
                                    if (c.Id == freeFormColumnId)
                                    {
                                        ProgressService.CurrentProgress.ExecuteSubtask($"Found corresponding freeform column for tag column {tagsColumnName} in livereport");
                                        tagFreeformColumn = c;
                                        break;
                                    }
                                }

                                if (tagFreeformColumn == null)
                                {
                                    foreach (var projectFolderNode in projectFolderNodes)
                                    {
                                        var existingColumnFolderNode = projectFolderNode.SearchColumnFolderNode(f => f.Id == freeFormColumnId);

                                        if (existingColumnFolderNode != null)
                                        {
                                            app.ExecuteOnWorkerThread(WorkerName, () =>
                                            {
                                                model.AddColumnToLiveReport(reportId, (ColumnFolderNode)existingColumnFolderNode, request.LoginInput.ServerUrl, request.LoginInput.Username, password, string.Empty, apiToken).Wait();
                                            });

                                            freeformColumns = GetExistingReportFreeFormColumns(request, app, model, metadata, reportId, password, apiToken);

                                            tagFreeformColumn = freeformColumns.First(f => f.Id == freeFormColumnId);

                                            ProgressService.CurrentProgress.ExecuteSubtask($"Found corresponding freeform column for tag column {tagsColumnName} in project");

                                            break;
                                        }
                                    }
                                }

                                if (tagFreeformColumn == null)
                                {
                                    foreach (var columnFolderNode in columnFolderNodes)
                                    {
                                        var existingColumnFolderNode = columnFolderNode.SearchColumnFolderNode(f => f.Id == freeFormColumnId);

                                        // if column already exists in project : add it to the livereport
                                        if (existingColumnFolderNode != null)
                                        {
                                            app.ExecuteOnWorkerThread(WorkerName, () =>
                                            {
                                                model.AddColumnToLiveReport(reportId, (ColumnFolderNode)existingColumnFolderNode, request.LoginInput.ServerUrl, request.LoginInput.Username, password, string.Empty, apiToken).Wait();
                                            });

                                            freeformColumns = GetExistingReportFreeFormColumns(request, app, model, metadata, reportId, password, apiToken);

                                            tagFreeformColumn = freeformColumns.First(f => f.Id == freeFormColumnId);

                                            ProgressService.CurrentProgress.ExecuteSubtask($"Found corresponding freeform column for tag column {tagsColumnName} in project");

                                            break;
                                        }
                                    }
                                }
                            }

                            if (tagFreeformColumn == null)
                            {
                                var freeFormName = tagsDataColumn.Name;

                                var freeFormPickValues = (tagsColumn.TagValues.Where(x => !string.IsNullOrEmpty(x)).Select(x => new td.FreeformColumnPicklistValue { Text = x, Value = x })).ToList();

                                ProgressService.CurrentProgress.ExecuteSubtask($"No corresponding freeform column for tag column {tagsColumnName} in livereport and/or project. Creating one.");

                                try
                                {
                                    tagFreeformColumn = app.GetValueFromWorkerThread(WorkerName, () => model.CreateFreeFormColum(freeFormName, reportId, freeFormPickValues, request.LoginInput.ServerUrl, request.LoginInput.Username, password, string.Empty, apiToken).Result);
                                    tagsDataColumn.SetFreeformColumnId(app, tagFreeformColumn.Id);
                                    freeformColumns = GetExistingReportFreeFormColumns(request, app, model, metadata, reportId, password, apiToken);
                                }
                                catch(Exception e)
                                {
                                    NotifyColumnSyncError(app, tagsColumnName, $"The tag column \"{tagsColumnName}\" could not be created in LiveDesign.", e);
                                    continue;
                                }
                            }

                            if (tagFreeformColumn != null)
                            {
                                var originalPicklistValues = tagFreeformColumn.Values.ToList();

                                var freeformPicklistValues = tagsColumn.TagValues.Where(x => !string.IsNullOrEmpty(x) && originalPicklistValues.Where(fp => !string.IsNullOrEmpty(fp.Value)).All(fp => fp.Value != x)).ToList();

                                var existingPicklistValuesToRemove = originalPicklistValues.Where(fp => !string.IsNullOrEmpty(fp.Value) && tagsColumn.TagValues.All(x => string.IsNullOrEmpty(x) || !string.Equals(x, fp.Value, StringComparison.Ordinal))).ToList();

                                var tagsDescription = tagsDataColumn.GetDescription();
                                var shoudUpdateDescription = !string.Equals(tagsDescription ?? string.Empty, tagFreeformColumn.Description ?? string.Empty, StringComparison.Ordinal);

                                var removePicklistValue = new HashSet<string> (originalPicklistValues.Select(fp => fp.Value));

                                if (freeformPicklistValues.Any() || existingPicklistValuesToRemove.Any() || shoudUpdateDescription)
                                {
                                    ProgressService.CurrentProgress.ExecuteSubtask($"Updating picklist and description for \"{tagsColumnName}\".");

                                    var newPicklist = originalPicklistValues.Where(fp => !existingPicklistValuesToRemove.Contains(fp)).ToList();

                                    newPicklist.AddRange(freeformPicklistValues.Select(x => new td.FreeformColumnPicklistValue { Text = x, Value = x }));

                                    tagFreeformColumn.Values = newPicklist;

                                    if (shoudUpdateDescription)
                                    {
                                        tagFreeformColumn.Description = tagsDescription;
                                    }

                                    try
                                    {
                                        tagFreeformColumn = app.GetValueFromWorkerThread(WorkerName, () => model.UpdateFreeFormColum(tagFreeformColumn, request.LoginInput.ServerUrl, request.LoginInput.Username, password, string.Empty, apiToken).Result);

                                        removePicklistValue = new HashSet<string>(tagFreeformColumn.Values.Select(fp => fp.Value));
                                    }
                                    catch(Exception e)
                                    {
                                        tagFreeformColumn.Values = originalPicklistValues;

                                        List<string> errorType = new List<string>();

                                        if (freeformPicklistValues.Any() || existingPicklistValuesToRemove.Any())
                                        {
                                            errorType.Add("picklist");
                                        }

                                        if (shoudUpdateDescription)
                                        {
                                            errorType.Add("description");
                                        }

                                        NotifyColumnSyncError(app, tagsColumnName, $"The {string.Join(" and ", errorType)} for \"{tagsColumnName}\" could not be updated in LiveDesign.", e);
                                        continue;
                                    }     
                                }

                                ProgressService.CurrentProgress.ExecuteSubtask($"Getting existing freeform column values for {tagsColumnName} in LiveReport {metadata.Title}");

                                List<td.Observation> currentValues = null;

                                try
                                {
                                    currentValues = app.GetValueFromWorkerThread(WorkerName, () => model.GetObservationsForFreeFormColumnForLiveReport(tagFreeformColumn.Id, reportId, metadata.ProjectId, request.LoginInput.ServerUrl, request.LoginInput.Username, password, string.Empty, apiToken).Result);
                                }
                                catch(Exception e)
                                {
                                    NotifyColumnSyncError(app, tagsColumnName, $"The current tag values for \"{tagsColumnName}\" could not be read from LiveDesign.", e);
                                    continue;
                                }

                                ProgressService.CurrentProgress.ExecuteSubtask($"Reset existing freeform column values for {tagsColumnName} in LiveReport {metadata.Title}");

                                currentValues.ForEach(v => v.Value = string.Empty);

                                var colCursor = DataValueCursor.CreateFormatted(liveReportColumn);
                                var tagCursor = DataValueCursor.CreateFormatted(tagsDataColumn);

                                ProgressService.CurrentProgress.ExecuteSubtask($"Prepare freeform column values for {tagsColumnName} in LiveReport {metadata.Title}");

                                bool allValueRemoved = true;

                                foreach (var r in table.GetRows(colCursor, tagCursor))
                                {
                                    var searchedEntityId = colCursor.CurrentValue;

                                    var tagValue = tagCursor.CurrentValue;

                                    var observation = currentValues.FirstOrDefault(cv => cv.EntityId == searchedEntityId);

                                    if (observation == null)
                                    {
                                        observation = new td.Observation
                                        {
                                            ProjectId = metadata.ProjectId.ToString(),
                                            AddableColumnId = tagFreeformColumn.Id,
                                            EntityId = searchedEntityId,
                                            LiveReportId = reportId.ToString(),
                                            Value = string.Empty,
                                        };

                                        currentValues.Add(observation);
                                    }

                                    if (string.IsNullOrEmpty(tagValue) || removePicklistValue.Contains(tagValue))
                                    {
                                        observation.Value = tagValue;
                                        allValueRemoved = false;
                                    }
                                }

                                ProgressService.CurrentProgress.ExecuteSubtask($"Update freeform column values for {tagsColumnName} in LiveReport {metadata.Title}");

                                if (!allValueRemoved)
                                {
                                    try
                                    {
                                        app.ExecuteOnWorkerThread(WorkerName, () =>
                                        {
                                            model.UpdateFreeformColumnsForLiveReport(tagFreeformColumn.Id, reportId, metadata.ProjectId, currentValues, request.LoginInput.ServerUrl, request.LoginInput.Username, password, string.Empty, apiToken).Wait();
                                        });
                                    }
                                    catch (Exception e)
                                    {
                                        NotifyColumnSyncError(app, tagsColumnName, $"The tag values for \"{tagsColumnName}\" could not be synchronized in LiveDesign.", e);
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                app.Notify(NotificationLevel.Warning, $"No Export Done for {tagsColumnName}", $"No freeform column found for {tagsColumnName}", $"No freeform column found for tag column {tagsColumnName} in LiveReport {metadata.Title}. No tag will be exported for this column.");
                            }
                        }
                        result = true;
                        ProgressService.CurrentProgress.ExecuteSubtask($"Finish exporting tag {tagsColumnName}");
                    }

                    ProgressService.CurrentProgress.ExecuteSubtask($"All exports done. Now Refreshing LiveReport");

                    app.ExecuteOnWorkerThread(WorkerName, () =>
                    {
                        model.RefreshLiveReport(reportId, request.LoginInput.ServerUrl, request.LoginInput.Username, password, string.Empty, apiToken).Wait();
                    });

                    app.Notify(NotificationLevel.Info, "Tags Synchronization done", $"All selected tags have been pushed from Spotfire to LiveDesign", $"Tags exported : {string.Join(", ", request.TagsToExport.Select(tc => tc.Name))}\nDatatable: {request.DataTableName}");

                }
            }
        }
    }
}
