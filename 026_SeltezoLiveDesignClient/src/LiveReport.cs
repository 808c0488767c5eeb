using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represents a LiveReport.
    /// </summary>
    public class LiveReport
    {
        /// <summary>
        /// The id of the LiveReport
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// The title of the LiveReport
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// The owner of the LiveReport
        /// </summary>
        [JsonProperty("owner")]
        public string Owner { get; set; }

        /// <summary>
        /// The raw last saved date of the LiveReport, in milliseconds since 1970-01-01 UTC
        /// </summary>
        [JsonProperty("lastSavedDate")]
        [JsonConverter(typeof(LastSavedDateConverter))]
        public long RawLastSavedDate { get; set; }

        /// <summary>
        /// Alternative JSON name for the raw last saved date.
        /// </summary>
        [JsonProperty("last_saved_date")]
        [JsonConverter(typeof(OtherLastSavedDateConverter))]
        public long OtherRawLastSavedDate { get => RawLastSavedDate; set => RawLastSavedDate = value; }

        /// <summary>
        /// THe last saved date of the LiveReport
        /// </summary>
        [JsonIgnore]
        public DateTime LastSavedDate
        {
            get
            {
                // Unix epoch in UTC. RawLastSavedDate is added as milliseconds, so 1000 gives
                // 1970-01-01 00:00:01 UTC and 0 gives the epoch itself.
                DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                dateTime = dateTime.AddMilliseconds(RawLastSavedDate);
                return dateTime;
            }
        }

        /// <summary>
        /// Indicates if the LiveReport is a template
        /// </summary>
        [JsonProperty("template")]
        public bool Template { get; set; }

        /// <summary>
        /// The LiveReport project ID
        /// </summary>
        [JsonProperty("project_id")]
        public int ProjectId { get; set; }

        /// <summary>
        /// The LiveReport tags
        /// </summary>
        [JsonProperty("tags")]
        public List<string> Tags { get; set; }

        /// <summary>
        /// The LiveReport Metadata
        /// </summary>
        [JsonProperty("metadata")]
        public LiveReportMetadata Metadata { get; set; }

        /// <summary>
        /// Try to get the folder id a live report in the LiveReport tree is placed in
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns>True if a folder id could be determined</returns>
        public bool TryGetFolderId(out int? folderId)
        {
            // Reset up front so a false return always leaves folderId null.
            folderId = null;
            int folderIdTag = 0;
            // The folder id is taken from the first tag that parses as an int; later numeric tags
            // are ignored. Tags must not be null here.
            if (Tags.Any((t) => int.TryParse(t, out folderIdTag)))
            {
                // folderIdTag holds the value parsed by the tag that stopped Any.
                folderId = folderIdTag;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clone this LiveReport
        /// </summary>
        /// <returns></returns>
        public LiveReport Clone()
        {
            // Tags is copied into a new list so edits to the clone's tags do not reach this
            // instance. Tags must not be null.
            return new LiveReport()
            {
                Id = this.Id,
                Title = this.Title,
                Owner = this.Owner,
                RawLastSavedDate = this.RawLastSavedDate,
                ProjectId = this.ProjectId,
                OtherRawLastSavedDate = this.OtherRawLastSavedDate,
                Template = this.Template,
                Tags = new List<string>(this.Tags),
            };
        }

        /// <summary>
        /// Two LiveReports are deemed equal if they have the same id and the same project id and the same name
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            LiveReport other = obj as LiveReport;
            // Title is compared with ordinal, case-sensitive string equality, so reports that
            // differ only in title case are not equal.
            return (other != null) && (other.Id == this.Id) && (other.ProjectId == this.ProjectId) && (other.Title == this.Title);
        }

        /// <summary>
        /// Two LiveReports are deemed equal if they have the same id and the same project id and the same name
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Built from the same three fields Equals uses, so equal reports always hash alike, as
            // hash-based collections require.
            return $"{this.Title}-Id:{this.Id}-ProjectId:{this.ProjectId}".GetHashCode();
        }
    }
}
