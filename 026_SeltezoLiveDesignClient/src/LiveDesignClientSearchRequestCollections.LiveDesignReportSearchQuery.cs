/*
 * Report search filter. Template and Alias start as null, and Newtonsoft's default settings write
 * them as JSON nulls unless they are set. ProjectIds starts empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LiveDesignReportSearchQuery
    {
        public LiveDesignReportSearchQuery()
        {
            ProjectIds = new List<int>();
            Template = null;
            Alias = null;
        }

        [JsonProperty("template")]
        public string Template { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("project_ids")]
        public List<int> ProjectIds { get; set; }
    }
}
