/*
 * Request body that carries a list of query strings under "query"; the list starts empty so
 * callers can append to it without checking for null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class AddableColumnSearchQuery
    {
        public AddableColumnSearchQuery()
        {
            Query = new List<string>();
        }

        [JsonProperty("query")]
        public List<string> Query { get; set; }
    }
}
