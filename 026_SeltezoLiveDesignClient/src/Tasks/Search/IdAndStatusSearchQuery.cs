/*
 * Query for async tasks by id and status, keeping the ids as strings.
 */
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Tasks.Search;

public class IdAndStatusSearchQuery
{
  public IdAndStatusSearchQuery()
  {
    AsyncTaskIds = new List<string>();
  }

  [JsonProperty("async_task_ids")]
  public List<string> AsyncTaskIds { get; set; }

  /// <summary>
  /// Stays null unless it is set; each status is written as its description text.
  /// </summary>
  [JsonProperty("status_types", ItemConverterType = typeof(LiveDesignEnumConverter<AsyncTaskStatusTypes>))]
  public List<AsyncTaskStatusTypes> StatusTypes { get; set; }

  /// <summary>
  /// Stores the id as decimal text and ignores repeats: calling AddTaskId(5) twice leaves ["5"].
  /// </summary>
  public void AddTaskId(int taskId)
  {
    var taskIdString = taskId.ToString();
    if(!AsyncTaskIds.Contains(taskIdString))
      AsyncTaskIds.Add(taskIdString);
  }
}
