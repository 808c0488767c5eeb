/*
 * Minimal server user: numeric id, username and admin flag.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Users;

public class LiveDesignUser
{
  [JsonProperty("id")]
  public int Id { get; set; }

  [JsonProperty("username")]
  public string Username { get; set; }

  [JsonProperty("is_admin")]
  public bool IsAdmin { get; set; }
}
