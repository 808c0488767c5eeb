/*
 * Data classes for a computational model and the requests around it, serialized through Newtonsoft
 * attributes. They cover the model definition with its commands, returns and template variables, a
 * model run, and a request to delete model results. The model nests another model under
 * "as_merged". The delete response inherits every request field and adds request, task and entity
 * ids.
 */
using System;
using System.Collections.Generic;
using Seltezo.LiveDesign.Client.Tasks;
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Seltezo.LiveDesign.Client.ComputationalModels;

public class ComputationalModel
{
    /// <summary>
    /// Starting all four lists empty lets a new model serialize them as empty arrays and lets
    /// callers add to them without null checks. A response that sends an explicit null still
    /// overwrites them.
    /// </summary>
    public ComputationalModel()
    {
        Commands = new List<ComputationalModelCommand>();
        Returns = new List<ComputationalModelReturn>();
        TemplateVars = new List<TemplateVar>();
        ProjectIds = new List<int>();
    }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("commands")]
    public List<ComputationalModelCommand> Commands { get; set; }

    /// <summary>
    /// Maps the single "id" key as a string, while Parent holds an int.
    /// </summary>
    [JsonProperty("id")]
    public string Ids { get; set; }

    [JsonProperty("parent")]
    public int Parent { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("archived")]
    public bool Archived { get; set; }

    [JsonProperty("published")]
    public string Published { get; set; }

    [JsonProperty("user")]
    public string User { get; set; }

    [JsonProperty("created_at")]
    [JsonConverter(typeof(EpochDateConverter))]
    public DateTime CreatedAt { get; set; }

    [JsonProperty("updated_at")]
    [JsonConverter(typeof(EpochDateConverter))]
    public DateTime UpdatedAt { get; set; }

    [JsonProperty("folder")]
    public string Folder { get; set; }

    [JsonProperty("returns")]
    public List<ComputationalModelReturn> Returns { get; set; }

    [JsonProperty("template_vars")]
    public List<TemplateVar> TemplateVars { get; set; }

    [JsonProperty("batch_size")]
    public BatchSize BatchSize { get; set; }

    [JsonProperty("command_type")]
    public ComputationalModelCommandType CommandType { get; set; }

    [JsonProperty("command_queue")]
    public ComputationalModelCommandQueue CommandQueue { get; set; }

    [JsonProperty("project_ids")]
    public List<int> ProjectIds { get; set; }

    [JsonProperty("automatic_rerun")]
    public ComputationalModelAutomaticRerun AutomaticRerun { get; set; }

    /// <summary>
    /// Holds a second model of the same type, so a response can nest models as deep as its JSON
    /// goes.
    /// </summary>
    [JsonProperty("as_merged")]
    public ComputationalModel AsMerged { get; set; }
}

/// <summary>
/// AutomaticRerun, CommandQueue and CommandType share one shape, a "tag" string and a "value"
/// string, yet stay separate types.
/// </summary>
public class ComputationalModelAutomaticRerun
{
    [JsonProperty("tag")]
    public string Tag { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}

public class ComputationalModelCommand
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("command")]
    public string Command { get; set; }

    [JsonProperty("driver_id")]
    public string DriverId { get; set; }
}

public class ComputationalModelCommandQueue
{
    [JsonProperty("tag")]
    public string Tag { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}

public class ComputationalModelCommandType
{
    [JsonProperty("tag")]
    public string Tag { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}

/// <summary>
/// One value a model returns. Precision and IsRequiresAttachmentType default to 0 and false when
/// their keys are missing.
/// </summary>
public class ComputationalModelReturn
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("tag")]
    public string Tag { get; set; }

    [JsonProperty("precision")]
    public int Precision { get; set; }

    [JsonProperty("units")]
    public string Units { get; set; }

    [JsonProperty("display_name")]
    public string DisplayName { get; set; }

    [JsonProperty("type")]
    public string ReturnType { get; set; }

    [JsonProperty("addable_column_id")]
    public string AddableColumnId { get; set; }

    [JsonProperty("is_requires_attachment_type")]
    public bool IsRequiresAttachmentType { get; set; }

}

/// <summary>
/// EntityIds starts empty; the other ids stay null until they are set or read from JSON.
/// </summary>
public class ModelRun
{
    public ModelRun()
    {
        EntityIds = new List<string>();
    }

    [JsonProperty("entity_ids")]
    public List<string> EntityIds { get; set; }

    [JsonProperty("column_id")]
    public string ColumnId { get; set; }

    [JsonProperty("live_report_id")]
    public string LiveReportId { get; set; }

    [JsonProperty("request_id")]
    public string RequestId { get; set; }

    [JsonProperty("task_id")]
    public string TaskId { get; set; }
}

public class ModelTarget
{
    [JsonProperty("column_id")]
    public string ColumnId { get; set; }
}

/// <summary>
/// "optional" and "is_optional" are read into two separate flags, so one may be true while the
/// other stays false.
/// </summary>
public class TemplateVar
{
    [JsonProperty("optional")]
    public bool Optional { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }

    /// <summary>
    /// Unlike its siblings, this property name is lower-case; the JSON key comes from the attribute
    /// either way.
    /// </summary>
    [JsonProperty("tag")]
    public string tag { get; set; }

    [JsonProperty("type")]
    public string TemplateVarType { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("is_optional")]
    public bool IsOptional { get; set; }

    [JsonProperty("optional_parameter_name")]
    public string OptionalParameterName { get; set; }

}

/// <summary>
/// The constructor starts both id lists empty, so callers can add entity and report ids directly.
/// </summary>
public class ModelDeleteResultsEntityTarget
{
    public ModelDeleteResultsEntityTarget()
    {
        EntityIds = new List<string>();
        LiveReportIds = new List<string>();
    }

    [JsonProperty("entity_ids")]
    public List<string> EntityIds { get; set; }

    [JsonProperty("live_report_ids")]
    public List<string> LiveReportIds { get; set; }

    [JsonProperty("failed_only")]
    public bool FailedOnly { get; set; }
}

/// <summary>
/// No constructor creates ModelTarget or EntityTarget, so both stay null until the caller assigns
/// them.
/// </summary>
public class ModelDeleteResultsRequest
{
    [JsonProperty("model_target")]
    public ModelTarget ModelTarget { get; set; }

    [JsonProperty("entity_target")]
    public ModelDeleteResultsEntityTarget EntityTarget { get; set; }

    [JsonProperty("rerun_model_immediately")]
    public bool RerunModelImmediately { get; set; }
}

/// <summary>
/// Deserializing a response also fills the inherited model_target, entity_target and
/// rerun_model_immediately fields when the JSON carries them.
/// </summary>
public class ModelDeleteResultsResponse : ModelDeleteResultsRequest
{
    [JsonProperty("request_id")]
    public string RequestId { get; set; }

    [JsonProperty("task_id")]
    public string TaskId { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }
}
