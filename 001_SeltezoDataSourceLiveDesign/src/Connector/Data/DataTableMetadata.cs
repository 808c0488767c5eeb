/*
 * Pairs a data table's name with its Guid id, mapped to the JSON keys "name" and "id".
 */
using System;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    public class DataTableMetadata
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }
    }
}
