/*
 * Filter for a report search, sent with snake_case field names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seltezo.LiveDesign.Client.Directory.Search
{
    public class LiveDesignReportSearchQuery
    {
        /// <summary>
        /// Project ids start as an empty list, and template and alias start as null. TitleNeedle is
        /// left at its default.
        /// </summary>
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

        [JsonProperty("title_needle")]
        public string TitleNeedle { get; set; }
    }
}
