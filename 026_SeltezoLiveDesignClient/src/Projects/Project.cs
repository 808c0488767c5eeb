/*
 * Serialisable project with identity, description, active state, default template, restriction and
 * style-keeping flags, alternate id, therapeutic area and lead. Description and AlternateId
 * default to empty strings, so they serialise as "" rather than null when unset.
 */
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Projects;

public class Project
{
  [JsonProperty("id")] public string Id { get; set; }

  [JsonProperty("name")] public string Name { get; set; }

  [JsonProperty("description")] public string Description { get; set; } = string.Empty;

  /// <summary>
  /// The active state is an enum written and read as its description text.
  /// </summary>
  [JsonProperty("active")]
  [JsonConverter(typeof(LiveDesignEnumConverter<ProjectActiveState>))]
  public ProjectActiveState Active { get; set; }

  [JsonProperty("default_template_id")] public string DefaultTemplateId { get; set; }
  
  [JsonProperty("restricted")]
  public bool Restricted { get; set; }
  
  [JsonProperty("keep_styles")]
  public bool KeepStyles { get; set; }
  
  [JsonProperty("alternate_id")]
  public string AlternateId { get; set; } = string.Empty;
  
  [JsonProperty("therapeutic_area")]
  public string TherapeuticArea { get; set; }
  
  [JsonProperty("project_lead")]
  public string ProjectLead { get; set; }
}
