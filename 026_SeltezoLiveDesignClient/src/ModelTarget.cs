using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represent a column model target .
    /// </summary>
    public class ModelTarget
    {
        /// <summary>
        /// Gets/Sets a column id
        /// </summary>
        [JsonProperty("column_id")]
        public string ColumnId { get; set; }
    }
}
