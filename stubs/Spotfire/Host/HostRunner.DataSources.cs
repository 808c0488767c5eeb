// Stands in for the host program: a table added from a registered data source. The source is
// connected with prompting, its prompts are shown with their registered views (modal dialogs,
// so a display is needed), and the rows of its query become the table.
using System;
using System.Linq;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;

namespace SpotfireHost
{
    public sealed partial class HostRunner
    {
        private void AddData(string typeId, string tableName)
        {
            Type type;
            if (!m_registry.DataSources.DataSources.TryGetValue(typeId, out type))
            {
                m_out.WriteLine("no data source " + typeId);
                return;
            }
            if (Application.Document == null)
                Application.OpenNew();
            DataTableCollection tables = Application.Document.Data.Tables;
            DataTable table = tables.Add(tables.CreateUniqueName(tableName ?? typeId.Split('.').Last()), (DataSource)Activator.CreateInstance(type), DataSourcePromptMode.Always);
            m_out.WriteLine("table " + table.Name + ": " + table.RowCount + " rows, " + table.Columns.Count() + " columns");
        }
    }
}
