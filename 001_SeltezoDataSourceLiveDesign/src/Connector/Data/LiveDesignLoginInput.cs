/*
 * Holds LiveDesign login details as serialized to and from JSON. These are a server URL, a
 * username, and a password or API token, each in plain or encrypted form, with flags for saving
 * them. IsValid checks that enough details are present. GetPassword and GetApiToken first decrypt
 * the encrypted value into the plain property when the plain one is blank. The object keeps the
 * decrypted value, so later calls return it without decrypting again.
 */
using Seltezo.DataSource.LiveDesign.Utils;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    ///  Represents a login information to access LiveDesign API
    /// </summary>
    public class LiveDesignLoginInput
    {
        private string _serverUrl;

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("serverUrl")]
        public string ServerUrl
        {
            get => _serverUrl;
            // Strips every trailing slash, so "host/api//" becomes "host/api". A null value stays
            // null.
            set => _serverUrl = value?.TrimEnd('/');
        }

        [JsonProperty("savePassword")]
        public bool SavePassword { get; set; }

        [JsonProperty("encryptedPassword")]
        public string EncryptedPassword { get; set; }

        [JsonProperty("apiToken")]
        public string ApiToken { get; set; }

        [JsonProperty("encryptedApiToken")]
        public string EncryptedApiToken { get; set; }

        [JsonProperty("isDebugMode")]
        public bool IsDebugMode { get; set; }

        [JsonProperty("refreshRenderer")]
        public bool RefreshRenderer { get; set; }

        [JsonProperty("saveApiToken")]
        public bool SaveApiToken { get; set; }

        /// <summary>
        ///  Returns true if server url, user name and password are set (by at least one means), or if an API token is set, otherwise false
        /// </summary>
        public bool IsValid()
        {
            // Either branch is enough. The first needs a server, a user and a plain or encrypted
            // password. The second needs any token on its own, and it passes even when no server
            // URL is set.
            return ((!string.IsNullOrWhiteSpace(ServerUrl))
                    && (!string.IsNullOrWhiteSpace(Username))
                    && ((!string.IsNullOrWhiteSpace(Password))
                        || (!string.IsNullOrWhiteSpace(EncryptedPassword))))
                   ||
                (!string.IsNullOrWhiteSpace(ApiToken) || !string.IsNullOrWhiteSpace(EncryptedApiToken));
        }

        public void DecryptPassword()
        {
            // Fills Password only when it is blank, so a plain password that is already set is
            // never replaced by the decrypted one.
            if ((string.IsNullOrWhiteSpace(Password))
                && (!string.IsNullOrWhiteSpace(EncryptedPassword)))
            {
                Password = EncryptionHelper.Decrypt(EncryptedPassword);
            }
        }
        
        public void DecryptApiToken()
        {
            if ((string.IsNullOrWhiteSpace(ApiToken))
                && (!string.IsNullOrWhiteSpace(EncryptedApiToken)))
            {
                ApiToken = EncryptionHelper.Decrypt(EncryptedApiToken);
            }
        }

        public string GetPassword()
        {
            DecryptPassword();

            return Password;
        }
        
        public string GetApiToken()
        {
            DecryptApiToken();

            return ApiToken;
        }
    }
}
