/*
 * Report search body with a fixed "LIVE_REPORT_SEARCH" search type and the query given to the
 * constructor. Both are get-only, so they cannot change after construction.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LiveDesignReportSearchRequest
    {
        public LiveDesignReportSearchRequest(LiveDesignReportSearchQuery query)
        {
            this.SearchType = "LIVE_REPORT_SEARCH";
            this.SearchQuery = query;
        }

        [JsonProperty("search_type")]
        public string SearchType { get; }

        [JsonProperty("live_report_search_query")]
        public LiveDesignReportSearchQuery SearchQuery { get; }
    }
}
