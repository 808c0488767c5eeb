using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Contains the result of a Live Report execution. 
    /// </summary>
    public class LiveReportResult : Dictionary<string, LiveReportResultRow>
    {
    }

    /// <summary>
    /// A Live Report is executed in a tabular context. The rows are a dictionary of LiveReportResultColumn with the column id as the key and Live Report Result Column as the value.
    /// </summary>
    public class LiveReportResultRow : Dictionary<string, LiveReportResultColumn>
    {
    }

    /// <summary>
    /// Represents a column and its values inside a Live Report tabular context.
    /// </summary>
    public class LiveReportResultColumn
    {
        /// <summary>
        /// The instance of the LiveReportResultColumn
        /// </summary>
        public LiveReportResultColumn()
        {
            // Lists start empty. When the server response omits "values", "operators" or
            // "statuses", the property keeps an empty list instead of null, so callers can iterate
            // without null checks.
            this.Operators = new List<string>();
            this.Values = new List<string>();
            this.Statuses = new List<LiveReportColumnStatus>();
        }

        /// <summary>
        /// The Cell values for this column
        /// </summary>
        [JsonProperty("values")]
        public List<string> Values { get; set; }

        /// <summary>
        /// Operators applied on this column.
        /// </summary>
        [JsonProperty("operators")]
        public List<string> Operators { get; set; }
        /// <summary>
        /// The Status of this column
        /// </summary>
        [JsonProperty("statuses")]
        public List<LiveReportColumnStatus> Statuses { get; set; }
    }
}
