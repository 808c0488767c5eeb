using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// A tags column of a data table and the freeform column it is synchronized with.
    /// </summary>
    public class TagsCollection
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nameSearched")]
        public string NameSearched { get; set; }

        [JsonProperty("tagValues")]
        public List<string> TagValues { get; set; }

        [JsonProperty("freeformColumnId")]
        public string FreeformColumnId { get; set; }

        [JsonProperty("readOnly")]
        public bool ReadOnly { get; set; }

        [JsonProperty("actionBeforeSynchronization")]
        public ActionBeforeSynchronization ActionBeforeSynchronization { get; set; }

        [JsonProperty("synchronizationResult")]
        public FreeformColumnSynchronizationResult SynchronizationResult { get; set; }
    }

    /// <summary>
    /// What must happen to the freeform column before the tags are synchronized.
    /// </summary>
    public enum ActionBeforeSynchronization
    {
        AlreadySynchronized,
        AddAddToDisplayList,
        RemoveFromDisplayList,
        Create
    }

    /// <summary>
    /// Outcome of the synchronization of one tags column.
    /// </summary>
    public enum FreeformColumnSynchronizationResult
    {
        Success,
        FreeformColumnsExist,
        StopAddingFurtherColumns,
        Error
    }
}
