/*
 * JSON shapes for computational models returned by a model search. A model aggregates commands,
 * return columns, template variables, several tag/value settings and project ids. It may also nest
 * a merged model of the same type. Its timestamps are epoch milliseconds converted by
 * EpochDateConverter into local DateTime values. Lists start empty in the constructor, while the
 * tag/value settings and AsMerged stay null unless they appear in the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// This class and the next two share the same tag plus string value shape, each under its own
    /// setting key.
    /// </summary>
    public class ComputationalModelAutomaticRerun
    {
        [JsonProperty("tag")]
        public string Tag { get; set; }
        
        [JsonProperty("value")]
        public string Value { get; set; }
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
    /// Same tag/value shape as the classes above, but the value is an integer.
    /// </summary>
    public class BatchSize
    {
        [JsonProperty("tag")]
        public string Tag { get; set; }
        
        [JsonProperty("value")]
        public int Value { get; set; }
    }
    
    /// <summary>
    /// The JSON keys "optional" and "is_optional" map to two separate flags, and both read as false
    /// when absent. The lowercase tag property maps to "tag".
    /// </summary>
    public class TemplateVar
    {
        [JsonProperty("optional")]
        public bool Optional { get; set; }
        
        [JsonProperty("id")]
        public string Id { get; set; }
        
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
    /// One column that a model returns, with its display settings and the id of the matching
    /// addable column.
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
    /// One command line of the model, paired with its driver id.
    /// </summary>
    public class ComputationalModelCommand
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("command")]
        public string Command { get; set; }
        
        [JsonProperty("driver_id")]
        public string DriverId { get; set; }
    }
    
    public class ComputationalModel
    {
        /// <summary>
        /// Lists start empty, so reading them never meets null unless the JSON sets them to null.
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
        /// Holds the model's single "id" value as a string despite the plural name.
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
        
        /// <summary>
        /// Unlike AsyncTaskSearchResult, the timestamps have no default here, so missing keys leave
        /// DateTime's default value.
        /// </summary>
        [JsonProperty("created_at")]
        [JsonConverter(typeof(EpochDateConverter))]
        public System.DateTime CreatedAt { get; set; }
        
        [JsonProperty("updated_at")]
        [JsonConverter(typeof(EpochDateConverter))]
        public System.DateTime UpdatedAt { get; set; }
        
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
        /// Same type nested one level down. It stays null when the key is absent, and any depth is
        /// read the same way.
        /// </summary>
        [JsonProperty("as_merged")]
        public ComputationalModel AsMerged { get; set; }
    }
}
