// Stand-in for com.scitegic.proxy's Job, JobStatus and JobResult: a protocol run on the workflow
// server stand-in, its status, result files and global results map.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.scitegic.proxy
{
    public class Job
    {
        private readonly PipelinePilotServer m_server;
        private readonly Dictionary<string, string[]> m_inputs = new Dictionary<string, string[]>();
        private string m_jobId;

        public string ProtocolName { get; set; }

        public IEnumerable<string> ErrorMessages
        {
            get
            {
                var errors = GetState()["errors"].ToObject<List<string>>();
                return errors.Count == 0 ? null : errors;
            }
        }

        internal Job(PipelinePilotServer server, string protocolName)
        {
            m_server = server;
            ProtocolName = protocolName;
        }

        public string GetJobId()
        {
            return m_jobId;
        }

        public void SetInputValue(string name, string value)
        {
            m_inputs[name] = new[] { value };
        }

        public void SetInputValue(string name, string[] values)
        {
            m_inputs[name] = values;
        }

        /// <summary>
        /// Sends the protocol and its inputs; throws PipelinePilotException when the server knows no such protocol.
        /// </summary>
        public void run()
        {
            m_jobId = (string)JObject.Parse(m_server.Send("POST", "/jobs",
                JsonConvert.SerializeObject(new { protocol = ProtocolName, inputs = m_inputs })))["id"];
        }

        public JobStatus GetStatus()
        {
            return new JobStatus((string)GetState()["status"]);
        }

        public JobResult GetJobResults2(bool includeAll)
        {
            var state = GetState();
            return new JobResult
            {
                ResultFiles = state["files"].Select(f => m_server.ServerConfig.SSLRoot + "/jobs/" + m_jobId + "/files/" + PipelinePilotServer.Escape((string)f)).ToArray(),
                GlobalResultsMap = ((JObject)state["globals"]).Properties().ToDictionary(p => p.Name, p => (object)p.Value.ToObject<string[]>())
            };
        }

        public void ReleaseJob()
        {
            m_server.Send("DELETE", "/jobs/" + m_jobId);
        }

        private JObject GetState()
        {
            return JObject.Parse(m_server.Send("GET", "/jobs/" + m_jobId));
        }
    }

    public class JobStatus
    {
        private readonly string m_status;

        public bool ExitStatus => m_status != "Running";

        internal JobStatus(string status)
        {
            m_status = status;
        }

        public bool IsError()
        {
            return m_status == "Error";
        }

        public override string ToString()
        {
            return m_status;
        }
    }

    public class JobResult
    {
        public string[] ResultFiles { get; set; }
        public Dictionary<string, object> GlobalResultsMap { get; set; }
    }
}
