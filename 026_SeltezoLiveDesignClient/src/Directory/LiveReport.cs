/*
 * Extends LiveDesignReport for a report listed in a directory. The saved time arrives as
 * milliseconds since the Unix epoch and is also exposed as a UTC DateTime. A folder id can be read
 * from a numeric tag, and ConvertToLiveDesignReport makes a base-type copy through a JSON round
 * trip that uses a custom contract resolver.
 */
using Seltezo.LiveDesign.Client.LiveReportDetails;
using Seltezo.LiveDesign.Client.LiveReports;
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;

namespace Seltezo.LiveDesign.Client.Directory
{
    public class LiveReport : LiveDesignReport
    {
        /// <summary>
        /// The value is kept in the base class's LiveReportLastSavedDate, so both views always
        /// agree.
        /// </summary>
        [JsonProperty("lastSavedDate"), JsonConverter(typeof(LastSavedDateConverter))]
        public long RawLastSavedDate
        {
            get { return LiveReportLastSavedDate; }
            set { LiveReportLastSavedDate = value; }
        }

        /// <summary>
        /// This is another name for RawLastSavedDate, and JsonIgnore keeps it out of JSON output.
        /// </summary>
        [JsonIgnore]
        public long OtherRawLastSavedDate
        {
            get
            {
                return RawLastSavedDate;
            }
            set
            {
                RawLastSavedDate = value;
            }
        }

        [JsonIgnore]
        public DateTime LastSavedDate
        {
            get
            {
                var timeStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Example: 86,400,000 ms gives 1970-01-02 00:00 UTC.
                return timeStart.AddMilliseconds(RawLastSavedDate);
            }
        }

        [JsonProperty("metadata")]
        public LiveReportMetadata Metadata { get; set; }

        public bool TryGetFolderId(out int? folderId)
        {
            folderId = null;
            var folderIdTag = 0;
            // Any stops at the first tag that parses, so folderIdTag holds that tag's value.
            // Example: tags "draft", "42", "7" give 42.
            if (Tags.Any(t => int.TryParse(t, out folderIdTag)))
            {
                folderId = folderIdTag;
                return true;
            }

            return false;
        }

        private static readonly JsonSerializerSettings LiveDesignReportJsonSettings =
            new JsonSerializerSettings { ContractResolver = new LiveDesignReportJsonContractResolver() };

        /// <summary>
        /// Tags goes into a new list, so editing the clone's tags leaves the original alone.
        /// Metadata is not copied.
        /// </summary>
        public LiveReport Clone()
        {
            return new LiveReport
            {
                Id = Id,
                Title = Title,
                Owner = Owner,
                RawLastSavedDate = RawLastSavedDate,
                ProjectId = ProjectId,
                OtherRawLastSavedDate = OtherRawLastSavedDate,
                Template = Template,
                Tags = new System.Collections.Generic.List<string>(Tags),
            };
        }

        public override bool Equals(object obj)
        {
            return obj is LiveReport liveReport &&
                liveReport.Id == Id &&
                liveReport.ProjectId == ProjectId &&
                liveReport.Title == Title;
        }

        public override int GetHashCode()
        {
            // The hash is built from the same three fields that Equals compares.
            return $"{Title}-Id:{Id}-ProjectId:{ProjectId}".GetHashCode();
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public LiveDesignReport ConvertToLiveDesignReport()
        {
            // Serializes with the custom resolver and then reads the result back as the base type.
            return JsonConvert.DeserializeObject<LiveDesignReport>(JsonConvert.SerializeObject(this, LiveDesignReportJsonSettings));
        }
    }
}
