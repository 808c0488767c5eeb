using Newtonsoft.Json;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// A Pipeline Pilot login: the credentials and server a user signs in with. Prompted for by the
    /// data function executor (LoginView) and filled by the login panel's page (JSON).
    /// </summary>
    public class LoginModel
    {
        public LoginModel(DataFunctionConnectorPreference.Data p_preferenceData)
            : this(p_preferenceData.PipelineUserName, p_preferenceData.PipelineUserPassword, p_preferenceData.BaseURLServer)
        {
            SavePassword = p_preferenceData.SavePassword;
        }

        [JsonConstructor]
        public LoginModel(string p_username, string p_password, string p_serverUrl)
        {
            Username = p_username;
            Password = p_password;
            ServerUrl = p_serverUrl;
        }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("serverUrl")]
        public string ServerUrl { get; set; }

        [JsonProperty("savePassword")]
        public bool SavePassword { get; set; }

        public static LoginModel FromJSON(string p_json)
        {
            return JsonConvert.DeserializeObject<LoginModel>(p_json);
        }

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }

        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(Username))
            {
                throw new LoginInvalidException("The username is empty.");
            }
            if (string.IsNullOrWhiteSpace(ServerUrl))
            {
                throw new LoginInvalidException("The Pipeline Pilot server URL is empty.");
            }
        }

        /// <summary>
        /// Signs the context's client in with these credentials and stores the session in the
        /// preferences. A refused login throws a LoginInvalidException, or, when quiet, leaves the
        /// client unauthenticated for the caller to report.
        /// </summary>
        public void Process(ModelContext p_context, bool p_quiet)
        {
            string l_error = p_context.PipelineClient.Login(ServerUrl, Username, Password);
            if (l_error != null || !p_context.PipelineClient.Authenticated)
            {
                if (p_quiet)
                {
                    p_context.PipelineClient.Reset();
                    return;
                }
                throw new LoginInvalidException("Login to " + ServerUrl + " failed: " + l_error);
            }
            p_context.PreferenceData.SaveLogin(ServerUrl, p_context.PipelineClient.SessionID, Username, Password, SavePassword);
        }

        /// <summary>
        /// Signs the context's client in with an existing session of the server and stores it in
        /// the preferences.
        /// </summary>
        public void ProcessWithSessionID(ModelContext p_context, string p_sessionId)
        {
            string l_error = p_context.PipelineClient.Login(ServerUrl, p_sessionId);
            if (l_error != null || !p_context.PipelineClient.Authenticated)
            {
                throw new LoginInvalidException("Login with the session failed: " + l_error);
            }
            p_context.PreferenceData.SaveLogin(ServerUrl, p_sessionId, p_context.PipelineClient.Username, Password, SavePassword);
        }
    }
}
