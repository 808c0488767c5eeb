/*
 * Describes a template to save: project, report, name, description, accessibility and path, plus
 * two flags. When no path has been set, Path derives one from the accessibility and the ids.
 * Json.NET reads the getter, so the derived path is the one that gets serialized.
 */
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class SaveTemplateRequest
    {
        [JsonProperty("projectId")]
        public int ProjectId { get; set; }
            
        [JsonProperty("reportId")]
        public int ReportId { get; set; }
            
        [JsonProperty("templateName")]
        public string TemplateName { get; set; }
        
        [JsonProperty("templateDescription")]
        public string TemplateDescription { get; set; }
        
        [JsonProperty("templateAccessibility")]
        public TemplateAccessibility TemplateAccessibility { get; set; }
        
        private string _path;

        [JsonProperty("path")]
        public string Path
        {
            get
            {
                // A null, empty or whitespace path is replaced by a derived one, which is returned
                // but never stored in _path.
                if (string.IsNullOrWhiteSpace(_path))
                {
                    switch (TemplateAccessibility)
                    {
                        case TemplateAccessibility.Global:
                            // Interpolates the literal 0, so a global template always yields
                            // "Project 0", whatever ProjectId holds.
                            return $"Project {0}";
                        case TemplateAccessibility.Project:
                            return $"Project {ProjectId}";
                        case TemplateAccessibility.LiveReport:
                            // With ProjectId 12 and ReportId 345 this gives "Project 12/LiveReport
                            // 345". The default branch returns the same form.
                            return $"Project {ProjectId}/LiveReport {ReportId}";
                        default:
                            return $"Project {ProjectId}/LiveReport {ReportId}";
                    }
                }

                return _path;
            }
            set => _path = value;
        }

        [JsonProperty("forceRequestUsage")]
        public bool ForceRequestUsage { get; set; }
        [JsonProperty("clearData")]
        public bool ClearData { get; set; }
    }
}
