/*
 * Describes one stored attachment as the platform returns it in JSON, mapping each snake_case key
 * onto a property and listing the attachment kinds it can carry. The two timestamps go through
 * EpochDateConverter rather than Newtonsoft's default date handling.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Attachments
{
    public class AttachmentMetadata
    {        
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("file_name")]
        public string FileName { get; set; }

        [JsonProperty("file_type")]
        public AttachmentType FileType { get; set; }

        [JsonProperty("updated_at")]
        [JsonConverter(typeof(EpochDateConverter))]
        public System.DateTime UpdatedAt { get; set; }

        [JsonProperty("created_at")]
        [JsonConverter(typeof(EpochDateConverter))]
        public System.DateTime CreatedAt { get; set; }

        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Both project lists start empty, so a response that omits these keys leaves an empty list
        /// rather than null.
        /// </summary>
        [JsonProperty("projects")]
        public List<int> Projects { get; set; } = new List<int>();

        [JsonProperty("project_id")]
        public List<string> ProjectId { get; set; } = new List<string>();
    }

    /// <summary>
    /// Each Description holds the upper-case code text for its attachment kind.
    /// </summary>
    public enum AttachmentType
    {
        [Description("IMAGE")]
        Image, 
        [Description("ATTACHMENT")]
        Attachment, 
        [Description("GLIDE_GRID_FILE")]
        GlideGridFile, 
        [Description("GLIDE_TARGET")]
        GlideTarget, 
        [Description("GLIDE_REFERENCE")]
        GlideReference, 
        [Description("GLIDE_INPUT")]
        GlideInput,
    }
}
