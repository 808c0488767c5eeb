using System.Collections.Generic;
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client.LiveDesignColumns;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// Outcome of adding columns to a LiveReport: the columns that could not be added, with why.
    /// </summary>
    public class AddColumnFolderNodeResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("addableColumnsNotTakenIntoAccount")]
        public List<ColumnFolderNodeAndAddableColumn> AddableColumnsNotTakenIntoAccount { get; set; } = new List<ColumnFolderNodeAndAddableColumn>();
    }

    /// <summary>
    /// Outcome of removing columns from a LiveReport.
    /// </summary>
    public class RemoveColumnFolderNodeResponse : AddColumnFolderNodeResponse
    {
    }

    /// <summary>
    /// A column that could not be added or removed, and why.
    /// </summary>
    public class ColumnFolderNodeAndAddableColumn
    {
        [JsonProperty("columnFolderNode")]
        public ColumnFolderNode ColumnFolderNode { get; set; }

        [JsonProperty("error")]
        public ErrorSpecificToColumnFolderNode Error { get; set; }
    }

    public enum ErrorSpecificToColumnFolderNode
    {
        AddableColumnDoesNotExist,
        StopAddingFurtherColumns,
        Failed
    }
}
