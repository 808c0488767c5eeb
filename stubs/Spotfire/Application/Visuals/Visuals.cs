// Stands in for the host API: the visualizations of a page. A table plot shows the columns of a
// data table; the axes and labels of the charts carry the value renderers set on them.
using System.Collections.Generic;
using System.Linq;
using Spotfire.Dxp.Application.Visuals.ValueRenderers;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.DocumentModel;

namespace Spotfire.Dxp.Application.Visuals
{
    public sealed class VisualTypeIdentifier : TypeIdentifier
    {
        internal VisualTypeIdentifier(string name, string displayName)
            : base(name, displayName)
        {
        }
    }

    public static class VisualTypeIdentifiers
    {
        public static readonly VisualTypeIdentifier Table = new VisualTypeIdentifier("Spotfire.Table", "Table");
    }

    public abstract class Visual : DocumentNode
    {
        public string Title { get; set; }

        /// <summary>
        /// The visual seen as T, or null.
        /// </summary>
        public T As<T>() where T : class
        {
            return this as T;
        }
    }

    public sealed class VisualCollection : DocumentNodeListBase<Visual>
    {
        internal VisualCollection()
        {
        }

        public Visual AddNew(VisualTypeIdentifier typeIdentifier)
        {
            Visual visual;
            // Only the table type is built; any other identifier throws NotSupportedException,
            // unlike the host API, whose AddNew also creates the other visualization types it
            // defines.
            if (typeIdentifier == VisualTypeIdentifiers.Table)
                visual = new TablePlot();
            else
                throw new System.NotSupportedException("The stand-in has no visualization " + typeIdentifier.Name + ".");
            visual.Title = typeIdentifier.DisplayName;
            AddItem(visual);
            return visual;
        }
    }

    public abstract class Visualization : Visual
    {
        public VisualizationData Data { get; } = new VisualizationData();
    }

    public sealed class VisualizationData
    {
        public DataTable DataTableReference { get; set; }
    }

    public sealed class TablePlot : Visualization
    {
        internal TablePlot()
        {
        }

        public int RowHeight { get; set; } = 1;

        public bool AutoAddNewColumns { get; set; }

        /// <summary>
        /// Shows the document's active table when no table is set.
        /// </summary>
        public void AutoConfigure()
        {
            Data.DataTableReference = Data.DataTableReference ?? Context.GetAncestor<Document>()?.ActiveDataTableReference;
        }

        /// <summary>
        /// One table column per column of the data table shown.
        /// </summary>
        public IList<TableColumn> TableColumns
        {
            get
            {
                List<TableColumn> columns = Data.DataTableReference?.Columns.Select(c => ColumnFor(c)).ToList() ?? new List<TableColumn>();
                return columns;
            }
        }

        private readonly Dictionary<DataColumn, TableColumn> m_columns = new Dictionary<DataColumn, TableColumn>();

        private TableColumn ColumnFor(DataColumn column)
        {
            TableColumn tableColumn;
            if (!m_columns.TryGetValue(column, out tableColumn))
                m_columns[column] = tableColumn = new TableColumn(column);
            return tableColumn;
        }
    }

    public sealed class TableColumn
    {
        internal TableColumn(DataColumn dataColumn)
        {
            DataColumn = dataColumn;
        }

        public DataColumn DataColumn { get; }

        public ValueRendererSettings ValueRendererSettings { get; set; }
    }

    public sealed class ScaleLabels
    {
        internal ScaleLabels()
        {
        }

        /// <summary>
        /// The value renderers set on the labels, other than the default one.
        /// </summary>
        private List<ValueRendererSettings> AllNonDefaultValueRenderers()
        {
            return m_renderers;
        }

        private readonly List<ValueRendererSettings> m_renderers = new List<ValueRendererSettings>();
    }

    public sealed class ScaleAxis
    {
        internal ScaleAxis()
        {
        }

        public ScaleLabels ScaleLabels { get; } = new ScaleLabels();
    }

    public sealed class CrossTablePlot : Visualization
    {
        internal CrossTablePlot()
        {
        }

        public ScaleLabels ColumnLabels { get; } = new ScaleLabels();
        public ScaleLabels RowLabels { get; } = new ScaleLabels();
    }

    public abstract class AxisVisualization : Visualization
    {
        public ScaleAxis XAxis { get; } = new ScaleAxis();
        public ScaleAxis YAxis { get; } = new ScaleAxis();
    }

    public sealed class BarChart : AxisVisualization
    {
        internal BarChart()
        {
        }
    }

    public sealed class LineChart : AxisVisualization
    {
        internal LineChart()
        {
        }
    }

    public sealed class CombinationChart : AxisVisualization
    {
        internal CombinationChart()
        {
        }
    }

    public sealed class WaterfallChart : AxisVisualization
    {
        internal WaterfallChart()
        {
        }
    }

    public sealed class ScatterPlot : AxisVisualization
    {
        internal ScatterPlot()
        {
        }

        public ValueRendererSettings LabelRenderer { get; set; }
    }
}
