/*
 * User record read from "id", "username" and "is_admin". A missing is_admin stays false.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LiveDesignUser
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("is_admin")]
        public bool IsAdmin { get; set; }
    }
}
