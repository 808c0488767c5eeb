using Newtonsoft.Json;
using Spotfire.Dxp.Application.Tools;
using System;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    /// <summary>
    /// Event data passed from the pick tool to the viewer view; Message is the exception text or an
    /// empty string.
    /// </summary>
    public class UpdateViewerResultEventArg
    {
        public UpdateViewerResultEventArg()
        {
        }

        public UpdateViewerResultEventArg(TablePlotCellContext tablePlotCellContext, string threedStructureId, Exception exception = null)
        {
            TablePlotCellContext = tablePlotCellContext;
            ThreedStructureId = threedStructureId;
            Message = exception != null ? exception.ToString() : String.Empty;
        }

    /// <summary>
    /// Gets or sets the Visualisation context.
    /// </summary>
    [JsonProperty("tablePlotContext")]
        public TablePlotCellContext TablePlotCellContext { get; set; }

        /// <summary>
        /// Gets or sets the ThreedStructureId.
        /// </summary>
        [JsonProperty("threedStructureId")]
        public string ThreedStructureId { get; set; }

        /// <summary>
        /// Gets or sets the Message.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
