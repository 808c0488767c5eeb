/*
 * Login credentials serialized as "username" and "password". Both properties are get-only and set
 * in the constructor, so an instance cannot change afterwards.
 */
using Seltezo.LiveDesign.Client.LiveDesignColumn;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LiveDesignLoginData
    {
        public LiveDesignLoginData(string username, string password)
        {
            this.Username = username;
            this.Password = password;
        }

        [JsonProperty("password")]
        public string Password { get; }

        [JsonProperty("username")]
        public string Username { get; }
    }
}
