using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Directory.Search
{
    /// <summary>
    /// Has no JsonProperty attributes, so Results binds to a "Results" key using Newtonsoft's
    /// default, case-insensitive name matching.
    /// </summary>
    public class LiveDesignReportSearchResult
    {
        /// <summary>
        /// The reports that have been found
        /// </summary>
        public List<LiveReport> Results { get; set; }

        public LiveDesignReportSearchResult()
        {
            Results = new List<LiveReport>();
        }
    }
}
