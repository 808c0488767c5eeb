using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform
{
    /// <summary>
    /// Describes a free-text column definition as exchanged in JSON. The constructor fills the
    /// lists and sets a string value type so a new column serializes with non-null collections.
    /// </summary>
    public class FreeformColumn
    {
        /// <summary>
        /// Instantiates the list containing the user ids with edit access and the list containing the selectable values in case the content of the column is fixed (picklist).
        /// </summary>
        public FreeformColumn()
        {
            EditAccessUsers = new List<int>();
            Values = new List<FreeformColumnPicklistValue>();
            // This default is only the starting value. A payload can still overwrite it with null,
            // because the property is nullable and uses the nullable enum converter.
            ValueType = LiveDesignValueType.String;
        }

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("type"), JsonConverter(typeof(LiveDesignEnumConverter<FreeformColumnDataType>))]
        public FreeformColumnDataType Type { get; set; }
        [JsonProperty("picklist")]
        public bool Picklist { get; set; }
        [JsonProperty("read_only")]
        public bool ReadOnly { get; set; }
        [JsonProperty("edit_access_users")]
        public List<int> EditAccessUsers { get; set; }
        [JsonProperty("values")]
        public List<FreeformColumnPicklistValue> Values { get; set; }
        [JsonProperty("published")]
        public bool Published { get; set; }
        [JsonProperty("project_id")]
        public string ProjectId { get; set; }
        [JsonProperty("live_report_id")]
        public string LiveReportId { get; set; }
        [JsonProperty("value_type"), JsonConverter(typeof(LiveDesignNullableEnumConverter<LiveDesignValueType>))]
        public LiveDesignValueType? ValueType { get; set; }
        [JsonProperty("multiple_values_allowed")]
        public bool MultipleValuesAllowed { get; set; }
        [JsonProperty("column_folder_id")]
        public string ColumnFolderId { get; set; }
        [JsonProperty("creator")]
        public string Creator { get; set; }
        /// <summary>
        /// NullValueHandling.Ignore leaves "active" out of the JSON when it is null, so the server
        /// never receives an explicit null for it.
        /// </summary>
        [JsonProperty("active",NullValueHandling = NullValueHandling.Ignore)]
        public bool? Active { get; set; }

        // Internal properties/methods generated

        /// <summary>
        /// Internal property on the armatic side indicating whether the column already exists. If it doesn't exist, it needs to be created first.
        /// </summary>
        [JsonIgnore]
        public bool Exists
        {
            // An Id of null, empty, non-numeric, zero or negative all count as not existing. For
            // example "17" exists, while "0" and "abc" do not.
            get
            {
                int id;
                if (int.TryParse(Id, out id))
                {
                    return id > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Retrieves the picklist ID from the value.
        /// </summary>
        /// <param name="searchedValue">The value to search in the list of picklists.</param>
        /// <returns>Returns the corresponding picklist ID in case this is defined, otherwise null.</returns>
        public string GetPicklistIdFromValue(string searchedValue)
        {
            // This returns the Id of the first entry whose Value matches exactly, with case
            // counting. If several entries share a value, the later ones are never returned, and
            // no match gives null.
            return Values.Any(v => v.Value == searchedValue) ? Values.First(v => v.Value == searchedValue).Id : null;
        }

        /// <summary>
        /// A tags column is a single-valued TEXT picklist. Multi-valued or free-entry text columns
        /// do not qualify.
        /// </summary>
        public bool IsFreeformTagsColumn()
        {
            return Type == FreeformColumnDataType.COLUMN_TEXT && !MultipleValuesAllowed && Picklist;
        }
    }
}
