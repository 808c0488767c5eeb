// Stands in for the host API: the table cell a cell tool runs on.
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Data;

namespace Spotfire.Dxp.Application.Tools
{
    public sealed class TablePlotCellContext
    {
        internal TablePlotCellContext(TablePlot tablePlot, TableColumn tableColumn, DataValue dataValue)
        {
            TablePlot = tablePlot;
            TableColumn = tableColumn;
            DataValue = dataValue;
        }

        public TablePlot TablePlot { get; }

        public TableColumn TableColumn { get; }

        public DataValue DataValue { get; }
    }
}
