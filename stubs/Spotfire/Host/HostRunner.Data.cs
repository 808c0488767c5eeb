// Stands in for the host program: data tables opened from SBDF files and printed, their cells
// drawn by a registered value renderer the way a table visualization draws them, and the
// renderer's settings edited in the view the add-in registered for them.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Tools;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Application.Visuals.ValueRenderers;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Import;
using Spotfire.Dxp.Framework.DocumentModel;

namespace SpotfireHost
{
    public sealed partial class HostRunner
    {
        /// <summary>
        /// The size of a table cell a value renderer draws.
        /// </summary>
        private const int CellWidth = 300;
        private const int CellHeight = 200;

        private readonly Dictionary<IValueRendererFactory, ValueRendererSettings> m_rendererSettings = new Dictionary<IValueRendererFactory, ValueRendererSettings>();

        /// <summary>
        /// Words are split at white space; a word in double quotes may hold spaces.
        /// </summary>
        private static string[] Words(string line)
        {
            return Regex.Matches(line, "\"([^\"]*)\"|\\S+").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
        }

        private void OpenData(string file, string tableName)
        {
            if (Application.Document == null)
                Application.OpenNew();
            DataTable table;
            using (Stream stream = File.OpenRead(file))
            using (DataSourceConnection connection = new SbdfFileDataSource(stream).Connect(Application, DataSourcePromptMode.None))
            using (DataRowReader reader = connection.ExecuteQuery2())
                table = DataTable.Create(tableName ?? Path.GetFileNameWithoutExtension(file), reader);
            Application.Document.Data.Tables.Add(table);
            m_out.WriteLine("table " + table.Name + ": " + table.RowCount + " rows, " + table.Columns.Count() + " columns");
        }

        private DataTable FindTable(string name)
        {
            DataTable table = null;
            if (Application.Document == null || !Application.Document.Data.Tables.TryGetValue(name, out table))
                m_out.WriteLine("no table " + name);
            return table;
        }

        /// <summary>
        /// The cell at ROW of COLUMN in the table visualization of TABLE on the active page (made
        /// when the page has none), or null.
        /// </summary>
        private TablePlotCellContext CellContext(string tableName, string columnName, int row)
        {
            DataTable table = FindTable(tableName);
            if (table == null)
                return null;
            VisualCollection visuals = Application.Document.ActivePageReference.Visuals;
            TablePlot plot = visuals.OfType<TablePlot>().FirstOrDefault(p => p.Data.DataTableReference == table);
            if (plot == null)
            {
                plot = visuals.AddNew(VisualTypeIdentifiers.Table).As<TablePlot>();
                plot.Data.DataTableReference = table;
            }
            TableColumn column = plot.TableColumns.FirstOrDefault(c => c.DataColumn.Name == columnName);
            if (column == null)
                m_out.WriteLine("no column " + columnName);
            return column == null ? null : new TablePlotCellContext(plot, column, column.DataColumn.ValueAt(row));
        }

        private void PrintTable(string name)
        {
            DataTable table = FindTable(name);
            if (table == null)
                return;
            foreach (DataColumn column in table.Columns)
                m_out.WriteLine("column " + column.Name + " (" + column.DataType.Name + ")"
                    + string.Concat(column.Properties.Values.Select(p => ", " + p.Key + "=" + p.Value)));
            for (int row = 0; row < table.RowCount; row++)
                m_out.WriteLine(row + ": " + string.Join(" | ", table.Columns.Select(c => Show(c.ValueAt(row).ValidValue))));
        }

        private static string Show(object value)
        {
            if (value is BinaryLargeObject blob)
                return "<" + blob.Length + " bytes>";
            string text = value == null ? "(missing)" : Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\r", "").Replace("\n", "\\n");
            return text.Length > 40 ? text.Substring(0, 40) + "..." : text;
        }

        private IValueRendererFactory FindRenderer(string typeId)
        {
            IValueRendererFactory factory = m_registry.ValueRenderers.Factories.FirstOrDefault(f => f.TypeIdentifier.Name == typeId);
            if (factory == null)
                m_out.WriteLine("no value renderer " + typeId);
            return factory;
        }

        /// <summary>
        /// The renderer's settings, made once and kept in the document.
        /// </summary>
        private ValueRendererSettings RendererSettings(IValueRendererFactory factory)
        {
            if (Application.Document == null)
                Application.OpenNew();
            ValueRendererSettings settings;
            if (!m_rendererSettings.TryGetValue(factory, out settings))
            {
                settings = factory.CreateRendererSettings();
                settings.Parent = Application.Document;
                m_rendererSettings[factory] = settings;
            }
            return settings;
        }

        /// <summary>
        /// Asks the factory whether it renders the column's values, then draws every cell on the
        /// factory's threads; a cell's image is written to OUT-DIR/ROW.png.
        /// </summary>
        private void Render(string tableName, string columnName, string typeId, string outDir)
        {
            DataTable table = FindTable(tableName);
            IValueRendererFactory factory = FindRenderer(typeId);
            DataColumn column = null;
            if (table == null || factory == null)
                return;
            if (!table.Columns.TryGetValue(columnName, out column))
            {
                m_out.WriteLine("no column " + columnName);
                return;
            }
            DataValueProperties properties = new DataValueProperties(column.DataType, column.Properties.ContentType);
            float match = DocumentNode.CreateWith(Application, () => factory.GetRendererMatch(properties));
            if (match <= 0)
            {
                m_out.WriteLine("value renderer " + typeId + " does not render column " + columnName);
                return;
            }
            ValueRendererSettings settings = RendererSettings(factory);
            CustomValueRenderer renderer = factory.CreateRenderer();
            Directory.CreateDirectory(outDir);
            string[] lines = new string[table.RowCount];
            Parallel.For(0, table.RowCount, new ParallelOptions { MaxDegreeOfParallelism = factory.ThreadCount }, row =>
            {
                ValueRendererResult result = new ValueRendererResult();
                renderer.Render(settings, new ValueRendererArgs(column.ValueAt(row), properties, CellWidth, CellHeight), result);
                string file = Path.Combine(outDir, row + ".png");
                result.Image?.Save(file, ImageFormat.Png);
                lines[row] = "row " + row + ": " + (result.Image == null ? "no image" : file) + (result.Tooltip == null ? "" : " (" + result.Tooltip + ")");
            });
            foreach (string line in lines)
                m_out.WriteLine(line);
        }

        /// <summary>
        /// Shows the form registered as the view of the renderer's settings as a dialog; later
        /// renders use the settings as the dialog leaves them.
        /// </summary>
        private void EditRendererSettings(string typeId)
        {
            IValueRendererFactory factory = FindRenderer(typeId);
            if (factory == null)
                return;
            ValueRendererSettings settings = RendererSettings(factory);
            Type viewType;
            if (!m_registry.Views.Views.TryGetValue(Tuple.Create(typeof(Form), settings.GetType()), out viewType))
            {
                m_out.WriteLine("no view registered for " + settings.GetType().FullName);
                return;
            }
            using (Form view = (Form)Activator.CreateInstance(viewType, settings))
                m_out.WriteLine("renderer-settings " + typeId + ": " + view.ShowDialog());
        }
    }
}
