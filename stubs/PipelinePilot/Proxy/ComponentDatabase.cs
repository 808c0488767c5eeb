// Stand-in for com.scitegic.proxy's component database (XMLDB tree, component info, GUID lookup),
// ComponentInfo, ParameterInfo, XmldbItem and the remote file manager, read from the workflow server stand-in.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.scitegic.proxy
{
    public class ComponentDatabase
    {
        private readonly PipelinePilotServer m_server;

        internal ComponentDatabase(PipelinePilotServer server)
        {
            m_server = server;
        }

        public XmldbItem GetXmldbContentsRecursive(string folder)
        {
            return JsonConvert.DeserializeObject<XmldbItem>(m_server.Send("GET", "/xmldb?path=" + PipelinePilotServer.Escape(folder)));
        }

        /// <summary>
        /// Accepts a protocol path or its GUID.
        /// </summary>
        public ComponentInfo GetComponentInfoWithGroups(string pathOrGuid)
        {
            return JsonConvert.DeserializeObject<ComponentInfo>(m_server.Send("GET", "/components?id=" + PipelinePilotServer.Escape(pathOrGuid)));
        }

        public string FindComponentPath(string guid)
        {
            return (string)JObject.Parse(m_server.Send("GET", "/components?id=" + PipelinePilotServer.Escape(guid)))["path"];
        }
    }

    public class ComponentInfo
    {
        public string Description { get; set; }
        public List<ParameterInfo> Parameters { get; set; }
    }

    public class ParameterInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Help { get; set; }
        public bool MultipleSelect { get; set; }
        public bool Required { get; set; }
        public bool Implementation { get; set; }
        [JsonProperty("class")]
        internal string Class { get; set; } = "";

        public string Get_class()
        {
            return Class;
        }
    }

    public class XmldbItem
    {
        public bool IsFolder { get; set; }
        public string Name { get; set; }
        public string FullPath { get; set; }
        public List<XmldbItem> Children { get; set; }
    }

    public class RemoteFileManager
    {
        private readonly PipelinePilotServer m_server;

        internal RemoteFileManager(PipelinePilotServer server)
        {
            m_server = server;
        }

        /// <summary>
        /// Writes the file into the remote folder, replacing a file of the same name.
        /// </summary>
        public void UploadFileForced(string remoteDir, FileInfo file, bool overwrite)
        {
            m_server.Send("POST", "/files?dir=" + PipelinePilotServer.Escape(remoteDir) + "&name=" + PipelinePilotServer.Escape(file.Name),
                null, File.ReadAllBytes(file.FullName));
        }

        public void DeleteFile(string remotePath)
        {
            m_server.Send("DELETE", "/files?path=" + PipelinePilotServer.Escape(remotePath));
        }
    }
}
