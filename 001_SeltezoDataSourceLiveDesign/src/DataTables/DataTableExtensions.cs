/*
 * Extension methods on Spotfire data tables that detect and swap the LiveDesign source behind a
 * table. Detection checks a stored LiveReportId table property first and otherwise scans the
 * table's source view for a data-source operation fed by a LiveDesignDataSource. Replacement
 * suppresses prompting and notifications on the new source while it is attached. It then turns
 * them back on for every LiveDesign source found in the regenerated source view.
 */
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.DataOperations;
using System.Linq;

namespace Seltezo.DataSource.LiveDesign.DataTables
{
    public static class DataTableExtensions
    {
        public static bool IsLiveDesignRelatedDataTable(this DataTable dataTable, Document currentDocument)
        {
            // A non-blank LiveReportId table property is enough on its own, so the source view is
            // only generated when that property is absent or blank.
            if (!string.IsNullOrWhiteSpace(LiveDesignDataTablePropertiesHelper.GetLiveDesignDataTablePropertyValue(currentDocument, dataTable, "LiveReportId")))
            {
                return true;
            }

            SourceView sourceView = dataTable.GenerateSourceView();

            if (sourceView != null)
            {
                // Any one matching operation suffices; operations without a data flow are skipped
                // rather than counted.
                return sourceView.GetAllOperations<DataSourceOperation>().Any(dso =>
                {
                    var dataFlow = dso.GetDataFlow();
                    return dataFlow != null && dataFlow.DataSource is LiveDesignDataSource;
                });
            }

            return false;
        }

        public static void ReplaceDataSource(this DataTable table, LiveDesignDataSource newDataSource, AnalysisApplication application)
        {
            table.AutoCreateFilters = true;
            // These flags are set before the source is built into a data flow, so attaching it
            // does not open a prompt or raise notifications.
            newDataSource.DisablePrompt = true; 
            newDataSource.IsPromptingAllowed = false;
            newDataSource.DisableNotification = true;
            
            DataSourceOperation op = table.GenerateSourceView().GetAllOperations<DataSourceOperation>().FirstOrDefault(dso =>
              {
                  return dso.GetDataFlow().DataSource is LiveDesignDataSource;
              });

            // When the table already has a LiveDesign operation, only that operation's flow is
            // swapped, leaving the rest of the source view in place; otherwise the whole table
            // data is replaced by the new source.
            if (op != null)
            {
                DataFlow dataFlow = new DataFlowBuilder(newDataSource,application.ImportContext).Build();
                op.ReplaceDataFlow(dataFlow);
            }
            else
            {
                table.ReplaceData(newDataSource);
            }

            // Restore Prompt
            foreach (DataSourceOperation o in table.GenerateSourceView().GetAllOperations<DataSourceOperation>())
            {
                // The source view is generated again because the replacement changed it, and
                // prompting is re-enabled on each LiveDesign source so later reloads can prompt
                // normally.
                LiveDesignDataSource lds = (o.GetDataFlow().DataSource as LiveDesignDataSource);
                if (lds!=null)
                {
                    lds.DisablePrompt = false;
                    lds.IsPromptingAllowed = true;
                    lds.DisableNotification = false;
                }
            }
        }
    }
}
