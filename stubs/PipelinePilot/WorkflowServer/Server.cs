// Stand-in for the workflow server (HTTP on 127.0.0.1): sign-in and sessions, the XMLDB tree of
// protocols, component info, uploads and deletes in a per-user folder, jobs with result files and a
// global results map, and the /xinfo/api/v1/... and /auth/p/wservice/...?wsdl answers. All from a
// data folder:
//   users.json                    [{username, password, domain, userlabel, email}]
//   xmldb/<folders>/<name>.json   a protocol {guid, description, parameters[], results[], run{op, from, to}},
//                                 op "copy", "rowsum" or "sum" (see RunJob)
//   sessions/, userdata/<user>/, jobs/<id>/   written while it runs
// The client library stand-in (com.scitegic.proxy) talks to it in plain JSON.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkflowServer
{
    public class Server
    {
        private class HttpError : Exception
        {
            public int Status { get; }

            public HttpError(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        private class JobState
        {
            public string Status = "Running";
            public List<string> Errors = new List<string>();
            public List<string> Files = new List<string>();
            public Dictionary<string, string[]> Globals = new Dictionary<string, string[]>();
        }

        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_dataDir;
        private readonly ConcurrentDictionary<string, JobState> m_jobs = new ConcurrentDictionary<string, JobState>();

        private string XmldbDir => Path.Combine(m_dataDir, "xmldb");

        public Server(int port, string dataDir)
        {
            m_dataDir = Path.GetFullPath(dataDir);
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(() =>
            {
                while (m_listener.IsListening)
                {
                    try
                    {
                        var context = m_listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Handle(context));
                    }
                    catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                    {
                        // Stop closed the listener (under Mono IsListening may still be true here).
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            string contentType = "application/json";
            byte[] body;
            try
            {
                body = Route(context.Request, ref contentType);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = ex is HttpError error ? error.Status : 500;
                contentType = "text/plain";
                body = Encoding.UTF8.GetBytes(ex.Message);
            }
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private byte[] Route(HttpListenerRequest request, ref string contentType)
        {
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            string method = request.HttpMethod;
            if (method == "POST" && path == "/auth/login")
            {
                return Json(Login(ReadJson(request)));
            }

            string user = SessionUser(request.Headers["X-Pilot-Session"]);
            if (path == "/auth/session")
            {
                var attributes = (JObject)Users().First(u => (string)u["username"] == user);
                attributes.Remove("password");
                return Json(new JObject { ["attributes"] = attributes, ["userDataFolder"] = UserFolder(user) });
            }
            if (path == "/xmldb")
            {
                string folder = Path.Combine(XmldbDir, (request.QueryString["path"] ?? "").Trim('/'));
                if (!Directory.Exists(folder))
                {
                    throw new HttpError(404, "XMLDB folder '" + request.QueryString["path"] + "' not found");
                }
                return Json(XmldbItem(folder));
            }
            if (path == "/components")
            {
                return Json(FindProtocol(request.QueryString["id"]));
            }
            if (path == "/files" && method == "POST")
            {
                string file = InUserFolder(user, Path.Combine(request.QueryString["dir"], request.QueryString["name"]));
                using (var stream = File.Create(file))
                {
                    request.InputStream.CopyTo(stream);
                }
                return Json(new JObject { ["path"] = file });
            }
            if (path == "/files" && method == "DELETE")
            {
                File.Delete(InUserFolder(user, request.QueryString["path"]));
                return Json(new JObject());
            }
            if (path.StartsWith("/xinfo/api/v1/"))
            {
                string id = path.Substring("/xinfo/api/v1/".Length);
                var protocol = FindProtocol(id.StartsWith("ws/") ? "Protocols/" + id.Substring(3) : id);
                return Json(new JObject
                {
                    ["id"] = new JObject
                    {
                        ["name"] = ((string)protocol["path"]).Split('/').Last(),
                        ["path"] = protocol["path"],
                        ["guid"] = protocol["guid"],
                        ["summary"] = protocol["description"]
                    }
                });
            }
            if (path.StartsWith("/auth/p/wservice/"))
            {
                contentType = "text/xml";
                return Encoding.UTF8.GetBytes(Wsdl(FindProtocol("Protocols/" + path.Substring("/auth/p/wservice/".Length))));
            }
            if (path == "/jobs" && method == "POST")
            {
                var body = ReadJson(request);
                var protocol = FindProtocol((string)body["protocol"]);
                var inputs = body["inputs"].ToObject<Dictionary<string, string[]>>();
                string id = Guid.NewGuid().ToString("N");
                m_jobs[id] = new JobState();
                ThreadPool.QueueUserWorkItem(_ => m_jobs[id] = RunJob(user, protocol, inputs, Path.Combine(m_dataDir, "jobs", id)));
                return Json(new JObject { ["id"] = id });
            }
            if (path.StartsWith("/jobs/"))
            {
                string[] parts = path.Substring("/jobs/".Length).Split(new[] { '/' }, 3);
                if (!m_jobs.TryGetValue(parts[0], out JobState job))
                {
                    throw new HttpError(404, "Job '" + parts[0] + "' not found");
                }
                string jobDir = Path.Combine(m_dataDir, "jobs", parts[0]);
                if (parts.Length == 3 && parts[1] == "files")
                {
                    string file = Path.Combine(jobDir, Path.GetFileName(parts[2]));
                    if (!File.Exists(file))
                    {
                        throw new HttpError(404, "Result file '" + parts[2] + "' not found");
                    }
                    contentType = "application/octet-stream";
                    return File.ReadAllBytes(file);
                }
                if (method == "DELETE")
                {
                    m_jobs.TryRemove(parts[0], out job);
                    if (Directory.Exists(jobDir))
                    {
                        Directory.Delete(jobDir, true);
                    }
                    return Json(new JObject());
                }
                return Json(JObject.FromObject(new { status = job.Status, errors = job.Errors, files = job.Files, globals = job.Globals }));
            }
            throw new HttpError(404, "Nothing at " + method + " " + path);
        }

        private JArray Users()
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(m_dataDir, "users.json")));
        }

        private JObject Login(JObject credentials)
        {
            var user = Users().FirstOrDefault(u => (string)u["username"] == (string)credentials["username"]
                && (string)u["password"] == (string)credentials["password"]);
            if (user == null)
            {
                throw new HttpError(401, "Invalid user name or password");
            }
            string sessionId = Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(m_dataDir, "sessions")).FullName, sessionId), (string)user["username"]);
            return new JObject { ["sessionId"] = sessionId };
        }

        private string SessionUser(string sessionId)
        {
            string file = Path.Combine(m_dataDir, "sessions", Path.GetFileName(sessionId ?? ""));
            if (!File.Exists(file))
            {
                throw new HttpError(401, "Not signed in");
            }
            return File.ReadAllText(file);
        }

        private string UserFolder(string user)
        {
            return Directory.CreateDirectory(Path.Combine(m_dataDir, "userdata", user)).FullName;
        }

        private string InUserFolder(string user, string path)
        {
            string file = Path.GetFullPath(path);
            if (!file.StartsWith(UserFolder(user) + Path.DirectorySeparatorChar))
            {
                throw new HttpError(403, "'" + path + "' is outside the folder of " + user);
            }
            return file;
        }

        private string XmldbPath(string fullName)
        {
            return fullName.Substring(XmldbDir.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }

        private JObject XmldbItem(string fullName)
        {
            var item = new JObject { ["isFolder"] = Directory.Exists(fullName), ["name"] = Path.GetFileName(fullName), ["fullPath"] = XmldbPath(fullName) };
            if (Directory.Exists(fullName))
            {
                item["children"] = new JArray(Directory.GetDirectories(fullName)
                    .Concat(Directory.GetFiles(fullName, "*.json").Select(f => f.Substring(0, f.Length - ".json".Length)))
                    .OrderBy(n => n, StringComparer.Ordinal).Select(XmldbItem));
            }
            return item;
        }

        /// <summary>
        /// Finds a protocol definition by its XMLDB path or its GUID.
        /// </summary>
        private JObject FindProtocol(string pathOrGuid)
        {
            foreach (string file in Directory.EnumerateFiles(XmldbDir, "*.json", SearchOption.AllDirectories))
            {
                string path = XmldbPath(file.Substring(0, file.Length - ".json".Length));
                var protocol = JObject.Parse(File.ReadAllText(file));
                if (path == pathOrGuid || string.Equals((string)protocol["guid"], pathOrGuid, StringComparison.OrdinalIgnoreCase))
                {
                    protocol["path"] = path;
                    return protocol;
                }
            }
            throw new HttpError(404, "Protocol '" + pathOrGuid + "' not found");
        }

        /// <summary>
        /// The web service description of a protocol: its results as the ExecuteResponse sequence.
        /// </summary>
        private static string Wsdl(JObject protocol)
        {
            XNamespace wsdl = "http://schemas.xmlsoap.org/wsdl/";
            XNamespace xs = "http://www.w3.org/2001/XMLSchema";
            string target = "urn:workflow:" + protocol["guid"];
            return new XElement(wsdl + "definitions", new XAttribute("targetNamespace", target), new XAttribute(XNamespace.Xmlns + "xs", xs.NamespaceName),
                new XElement(wsdl + "types",
                    new XElement(xs + "schema", new XAttribute("targetNamespace", target), new XAttribute("elementFormDefault", "qualified"),
                        new XElement(xs + "element", new XAttribute("name", "ExecuteResponse"),
                            new XElement(xs + "complexType",
                                new XElement(xs + "sequence", protocol["results"].Select(r =>
                                    new XElement(xs + "element", new XAttribute("name", (string)r["name"]), new XAttribute("type", "xs:" + r["type"]))))))))).ToString();
        }

        /// <summary>
        /// Runs a protocol on its inputs: "copy" returns the uploaded file named by its "from"
        /// parameter as the result file "to"; "rowsum" returns the row sums of that uploaded SBDF
        /// table as the result table "to"; "sum" puts the sum of the "from" values in the global
        /// result "to". A missing required parameter or a failing step ends the job in error.
        /// </summary>
        private JobState RunJob(string user, JObject protocol, Dictionary<string, string[]> inputs, string jobDir)
        {
            var job = new JobState();
            try
            {
                foreach (var parameter in protocol["parameters"].Where(p => (bool?)p["required"] == true && !inputs.ContainsKey((string)p["name"])))
                {
                    job.Errors.Add("Parameter '" + parameter["name"] + "' is required");
                }
                if (job.Errors.Count == 0)
                {
                    var run = protocol["run"];
                    string[] values = inputs[(string)run["from"]];
                    Directory.CreateDirectory(jobDir);
                    switch ((string)run["op"])
                    {
                        case "copy":
                            string source = InUserFolder(user, values[0]);
                            string name = run["to"] + Path.GetExtension(source);
                            File.Copy(source, Path.Combine(jobDir, name));
                            job.Files.Add(name);
                            break;
                        case "rowsum":
                            string sumName = run["to"] + ".sbdf";
                            RowSum.Compute(InUserFolder(user, values[0]), Path.Combine(jobDir, sumName));
                            job.Files.Add(sumName);
                            break;
                        case "sum":
                            job.Globals[(string)run["to"]] = new[] { values.Sum(v => double.Parse(v, CultureInfo.InvariantCulture)).ToString("R", CultureInfo.InvariantCulture) };
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                job.Errors.Add(ex.Message);
            }
            job.Status = job.Errors.Count == 0 ? "Finished" : "Error";
            return job;
        }

        private static JObject ReadJson(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        private static byte[] Json(JToken token)
        {
            return Encoding.UTF8.GetBytes(token.ToString(Formatting.None));
        }
    }
}
