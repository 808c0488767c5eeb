/*
 * Fetches the gadget's config/config.json from the LiveDesign server and finds in it the library
 * item to open as the entry point. DownloadConfiguration returns the raw JSON.
 * TryGetEntryPointDocumentIdOrPath pulls the visualizer's entry point out of that text.
 * IsEntryPointDocument then tests a library item against the value.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Seltezo.DataSource.LiveDesign.Diagnostics;
using Seltezo.LiveDesign.Client;
using Spotfire.Dxp.Framework.Library;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// The configuration of the LiveDesign gadget (its config/config.json) and the entry-point
    /// document it names.
    /// </summary>
    public static class GadgetConfigurationReader
    {
        public static string DownloadConfiguration(string serverUrl, string gadgetUri, string login, string password, string sessionId, string apiToken)
        {
            string url = $"{serverUrl.TrimEnd('/')}/{gadgetUri.Trim('/')}/config/config.json";
            // Blocks on the async call. A non-success status then throws HttpRequestException
            // before the body is read.
            HttpResponseMessage response = new LiveDesignModel().GetAsync(url, HttpCompletionOption.ResponseContentRead, login, password, sessionId, apiToken).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }

        public static bool TryGetEntryPointDocumentIdOrPath(string configuration, out string entryPointDocumentIdOrPath)
        {
            entryPointDocumentIdOrPath = null;
            if (!string.IsNullOrWhiteSpace(configuration))
            {
                // Blank input skips parsing. A missing Visualizer or entry point leaves the output
                // null, and the method returns false whenever the output is blank.
                entryPointDocumentIdOrPath = JsonConvert.DeserializeObject<LiveDesignGadgetConfig>(configuration)?.Visualizer?.EntryPointDocumentIdOrPath;
            }
            return !string.IsNullOrWhiteSpace(entryPointDocumentIdOrPath);
        }

        /// <summary>
        /// The entry point is named by the item's id or by its library path.
        /// </summary>
        public static bool IsEntryPointDocument(LibraryItem item, string entryPointDocumentIdOrPath)
        {
            // A value that parses as a Guid is compared with the item id. Anything else is treated
            // as a path and matched case-insensitively with trailing slashes ignored, so
            // "/Lib/Entry/" matches "/lib/entry".
            return Guid.TryParse(entryPointDocumentIdOrPath, out Guid id)
                ? item.Id == id
                : string.Equals(item.Path.TrimEnd('/'), entryPointDocumentIdOrPath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }
    }
}
