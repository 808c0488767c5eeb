/*
 * Query part of an async task search that selects tasks by id and by status.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class IdAndStatusSearchQuery
    {
        public IdAndStatusSearchQuery()
        {
            AsyncTaskIds = new List<string>();
        }
        
        [JsonProperty("async_task_ids")]
        public List<string> AsyncTaskIds { get; set; }
        
        /// <summary>
        /// Each status is written as its description. The list starts as null, unlike AsyncTaskIds,
        /// until a caller assigns it.
        /// </summary>
        [JsonProperty("status_types", ItemConverterType = typeof(LiveDesignEnumConverter<AsyncTaskStatusTypes>))]
        public List<AsyncTaskStatusTypes> StatusTypes { get; set; }

        /// <summary>
        /// The id is stored as its decimal string, for example 42 becomes "42". Adding an id that
        /// is already present changes nothing.
        /// </summary>
        public void AddTaskId(int taskId)
        {
            string taskIdString = taskId.ToString();
            if (!AsyncTaskIds.Contains(taskIdString))
            {
                AsyncTaskIds.Add(taskIdString);
            }
        }
    }
}
