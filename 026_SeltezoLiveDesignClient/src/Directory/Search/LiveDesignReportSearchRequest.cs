/*
 * Wraps a report search query in a request whose type the constructor fixes as
 * "LIVE_REPORT_SEARCH". Both properties are get-only, so neither can change after construction.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Directory.Search
{
    public class LiveDesignReportSearchRequest
    {
        public LiveDesignReportSearchRequest(LiveDesignReportSearchQuery query)
        {
            SearchType = "LIVE_REPORT_SEARCH";
            SearchQuery = query;
        }

        [JsonProperty("search_type")]
        public string SearchType { get; }

        [JsonProperty("live_report_search_query")]
        public LiveDesignReportSearchQuery SearchQuery { get; }
    }
}
