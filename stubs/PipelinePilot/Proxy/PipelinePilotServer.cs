// Stand-in for com.scitegic.proxy.PipelinePilotServer, ServerConfig and PipelinePilotException of the
// workflow server's client library. Talks JSON over HTTP to stubs/PipelinePilot/WorkflowServer.
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.scitegic.proxy
{
    public class PipelinePilotException : Exception
    {
        public PipelinePilotException(string message) : base(message)
        {
        }

        public PipelinePilotException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class ServerConfig
    {
        public string SSLRoot { get; }

        public ServerConfig(string root)
        {
            SSLRoot = root;
        }
    }

    public class PipelinePilotServer
    {
        public ServerConfig ServerConfig { get; }
        public PipelinePilotSession Session { get; }
        public ComponentDatabase ComponentDatabase { get; }
        public RemoteFileManager RemoteFileManager { get; }
        public string UserDataFolderName => Session.UserDataFolderName;

        public PipelinePilotServer(string url, string sessionId)
        {
            ServerConfig = new ServerConfig(url.TrimEnd('/'));
            Session = new PipelinePilotSession(this, sessionId);
            if (!Session.GetSessionInfo())
            {
                throw new PipelinePilotException("Session '" + sessionId + "' is not valid on " + url);
            }
            ComponentDatabase = new ComponentDatabase(this);
            RemoteFileManager = new RemoteFileManager(this);
        }

        public PipelinePilotServer(string url, string user, string password)
            : this(url, (string)JObject.Parse(Send(url.TrimEnd('/'), null, "POST", "/auth/login",
                JsonConvert.SerializeObject(new { username = user, password }), null))["sessionId"])
        {
        }

        public Job CreateJob(string pathOrGuid)
        {
            return new Job(this, pathOrGuid);
        }

        internal string Send(string method, string pathAndQuery, string json = null, byte[] data = null)
        {
            return Send(ServerConfig.SSLRoot, Session.SessionID, method, pathAndQuery, json, data);
        }

        internal static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        private static string Send(string root, string sessionId, string method, string pathAndQuery, string json, byte[] data)
        {
            var request = (HttpWebRequest)WebRequest.Create(root + pathAndQuery);
            request.Method = method;
            if (sessionId != null)
            {
                request.Headers.Add("X-Pilot-Session", sessionId);
            }
            try
            {
                byte[] body = json != null ? System.Text.Encoding.UTF8.GetBytes(json) : data;
                if (body != null)
                {
                    request.ContentType = json != null ? "application/json" : "application/octet-stream";
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                string message = ex.Message;
                if (ex.Response != null)
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        message = reader.ReadToEnd();
                    }
                }
                throw new PipelinePilotException(message, ex);
            }
        }
    }
}
