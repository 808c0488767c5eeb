/*
 * Builds the JSON body for an attachment metadata search by id.
 */
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Seltezo.LiveDesign.Client.Search;

namespace Seltezo.LiveDesign.Client.Attachments
{
    public class AttachmentIdQuery
    {
        [JsonProperty("attachment_ids")]
        public System.Collections.Generic.List<string> AttachmentIds { get; set; }
    }

    public class AttachmentMetadataSearchRequest
    {
        public AttachmentMetadataSearchRequest()
        {

        }

        /// <summary>
        /// Fills in the query and sets the search type to AttachmentId in one step. The
        /// parameterless constructor sets neither, so SearchType stays at IdStatusType, the enum's
        /// value 0.
        /// </summary>
        public AttachmentMetadataSearchRequest(AttachmentIdQuery attachmentIdQuery) {
            this.AttachmentIdQuery = attachmentIdQuery;
            this.SearchType = SearchType.AttachmentId;
        }

        [JsonProperty("search_type")]
        [JsonConverter(typeof(LiveDesignEnumConverter<SearchType>))]
        public SearchType SearchType { get; set; }

        [JsonProperty("attachment_id_query")]
        public AttachmentIdQuery AttachmentIdQuery { get; set; }
    }
}
