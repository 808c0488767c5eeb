/*
 * Metadata for a column read from JSON, keyed by the server's field names. The enum fields are
 * read from their description strings through converters. The Id is left out of JSON and filled in
 * by the client. Nullable values stay null when the server omits them.
 */
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client.Utils;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    public class LiveDesignColumnMetaData
    {
        /// <summary>
        /// Not sent by the server: the column id is the key of the metadata dictionary and is
        /// copied here by the client.
        /// </summary>
        [JsonIgnore]
        public int? Id { get; set; }

        /// <summary>
        /// Read from the type's description string, not from its name or number.
        /// </summary>
        [JsonProperty("column_type")]
        [JsonConverter(typeof(LiveDesignEnumConverter<AddableColumnType>))]
        public AddableColumnType ColumnType { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("units")]
        public string Units { get; set; }
        
        /// <summary>
        /// This flag and the other bool fields read as false when their keys are absent.
        /// </summary>
        [JsonProperty("supplementary")]
        public bool Supplementary { get; set; }
        
        [JsonProperty("value_type")]
        [JsonConverter(typeof(LiveDesignEnumConverter<LiveDesignValueType>))]
        public LiveDesignValueType ValueType { get; set; }
        
        [JsonProperty("aggregate")]
        public bool Aggregate { get; set; }

        [JsonProperty("clustered")]
        public bool Clustered { get; set; }
        
        /// <summary>
        /// These limits are nullable, so a missing or null bound stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("min_value")]
        public double? MinValue { get; set; }
        
        [JsonProperty("max_value")]
        public double? MaxValue { get; set; }
        
        [JsonProperty("realtime_3d")]
        public bool RealTime3d { get; set; }
        
        [JsonProperty("realtime")]
        public bool RealTime { get; set; }
        
        [JsonProperty("assay_id")]
        public string AssayId { get; set; }
        
        [JsonProperty("published")]
        public bool Published { get; set; }
        
        [JsonProperty("assay_observation_type")]
        public string AssayObservationType { get; set; }
        
        /// <summary>
        /// Uses a nullable converter, so the property can hold null as well as an aggregation type.
        /// </summary>
        [JsonProperty("assay_default_aggregation_type")]
        [JsonConverter(typeof(LiveDesignNullableEnumConverter<CellAggregationType>))]
        public CellAggregationType? CellAggregationType { get; set; }
        
        [JsonProperty("intra_cell_row_key")]
        public string IntraCellRowKey { get; set; }
    }
}
