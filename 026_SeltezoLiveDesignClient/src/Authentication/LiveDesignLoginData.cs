/*
 * Login credentials serialized as a JSON object with "username" and "password" keys; both are set
 * only through the constructor and cannot change afterwards.
 */
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Authentication;

public class LiveDesignLoginData
{
    public LiveDesignLoginData(string username, string password)
    {
        Username = username;
        Password = password;
    }

    [JsonProperty("password")]
    public string Password { get; }

    [JsonProperty("username")]
    public string Username { get; }
}
