/*
 * Holds a library listing of projects together with the server it came from, the cache time and
 * whether it was served from cache. Projects starts as an empty list.
 */
using System;
using System.Collections.Generic;
using Seltezo.LiveDesign.Client.Directory;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class LiveDesignLibraryCacheResult
    {
        public DateTime CacheDate { get; set; }
        public bool IsFromCache { get; set; }
        public List<LiveDesignProject> Projects { get; set; } = new List<LiveDesignProject>();
        public string ServerUrl { get; set; }
    }
}
