/*
 * Deserialization target for a metadata search; without a "results" key, Results stays null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Attachments
{
    public class AttachmentMetadataSearchResponse
    {
        [JsonProperty("results")]
        public List<AttachmentMetadata> Results { get; set; }
    }
}
