/*
 * Response shapes for an async task search: a list of results, each with an id, a status, two
 * epoch-millisecond timestamps and a result URL. Status goes through the description-based enum
 * converter, and the timestamps go through EpochDateConverter, so they arrive as local DateTime
 * values.
 */
using System;
using System.Collections.Generic;
using Seltezo.LiveDesign.Client.LiveDesignColumn;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class AsyncTaskSearchResponse
    {
        public AsyncTaskSearchResponse()
        {
            Results = new List<AsyncTaskSearchResult>();
        }
        
        /// <summary>
        /// A public field rather than a property, but Newtonsoft still reads it through the
        /// JsonProperty name "results".
        /// </summary>
        [JsonProperty("results")]
        public List<AsyncTaskSearchResult> Results;
    }
    
    public class AsyncTaskSearchResult
    {
        public AsyncTaskSearchResult()
        {
            // These defaults stand only when the JSON lacks the timestamp keys. Any value that is
            // present replaces them with the converted local time.
            CreatedAt = DateTime.Now;
            UpdatedAt = DateTime.Now;
        }
        
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("status")]
        [JsonConverter(typeof(LiveDesignEnumConverter<AsyncTaskStatusTypes>))]
        public AsyncTaskStatusTypes Status { get; set; }
        
        [JsonProperty("created_at")]
        [JsonConverter(typeof(EpochDateConverter))]
        public DateTime CreatedAt { get; set; }
        
        [JsonProperty("updated_at")]
        [JsonConverter(typeof(EpochDateConverter))]
        public DateTime UpdatedAt { get; set; }
        
        [JsonProperty("result_url")]
        public string ResultUrl { get; set; }
    }
}
