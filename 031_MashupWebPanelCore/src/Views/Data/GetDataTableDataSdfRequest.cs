using Newtonsoft.Json;

namespace MashupWebPanel.Core.Views.Data
{
    /// <summary>
    /// The table to export as SDF and the column holding its structures.
    /// </summary>
    public class GetDataTableDataSdfRequest
    {
        [JsonProperty("dataTableName")]
        public string DataTableName { get; set; }
        [JsonProperty("structureColumnName")]
        public string StructureColumnName { get; set; }
    }
}
