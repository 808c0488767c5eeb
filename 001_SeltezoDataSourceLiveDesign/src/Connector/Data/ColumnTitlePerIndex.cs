using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// Titles of the columns to create, by their position.
    /// </summary>
    public class ColumnTitlePerIndex
    {
        [JsonProperty("columnTitlePerIndexDictionary")]
        public Dictionary<string, string> ColumnTitlePerIndexDictionary { get; set; } = new Dictionary<string, string>();
    }
}
