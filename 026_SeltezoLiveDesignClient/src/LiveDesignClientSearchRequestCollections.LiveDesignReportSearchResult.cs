/*
 * Holds found reports. With no JsonProperty, the key is "Results", which Newtonsoft also matches
 * case-insensitively when reading.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LiveDesignReportSearchResult
    {
        public LiveDesignReportSearchResult()
        {
            Results = new List<LiveReport>();
        }

        public List<LiveReport> Results { get; set; }
    }
}
