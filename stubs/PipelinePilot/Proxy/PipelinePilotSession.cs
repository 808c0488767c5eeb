// Stand-in for com.scitegic.proxy.PipelinePilotSession: the signed-in session and its user attributes,
// read from the workflow server stand-in.
using Newtonsoft.Json.Linq;

namespace com.scitegic.proxy
{
    public class PipelinePilotSession
    {
        private readonly PipelinePilotServer m_server;
        private JObject m_info;

        public string SessionID { get; }
        public string User => GetAttribute("username");
        internal string UserDataFolderName => (string)m_info["userDataFolder"];

        internal PipelinePilotSession(PipelinePilotServer server, string sessionId)
        {
            m_server = server;
            SessionID = sessionId;
        }

        /// <summary>
        /// Asks the server whether the session is still open, and refreshes the attributes.
        /// </summary>
        public bool GetSessionInfo()
        {
            try
            {
                m_info = JObject.Parse(m_server.Send("GET", "/auth/session"));
                return true;
            }
            catch (PipelinePilotException)
            {
                return false;
            }
        }

        public string GetAttribute(string name)
        {
            return (string)m_info?["attributes"]?[name];
        }
    }
}
