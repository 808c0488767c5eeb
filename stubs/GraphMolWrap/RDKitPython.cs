// Stand-in for the native RDKit library that GraphMolWrap wraps: one long-lived /usr/bin/python3 process
// runs GraphMolWrap.py (Debian's python3-rdkit) and holds the molecules, suppliers, writers and drawers
// by handle; every call is one JSON line each way.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphMolWrap
{
    internal static class RDKitPython
    {
        private const string PythonPath = "/usr/bin/python3";
        private static readonly object Gate = new object();
        private static readonly ConcurrentQueue<int> Released = new ConcurrentQueue<int>();
        private static readonly JsonSerializerSettings AsciiOnly = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };
        private static StreamWriter _input;
        private static StreamReader _output;

        internal static JArray Step(string name, params object[] args) => new JArray(name, new JArray(args.Select(ToJson)));

        internal static JArray Attribute(string name) => new JArray(name);

        internal static JToken Call(RDKitObject target, string name, params object[] args) => Run(target, null, Step(name, args));

        internal static JToken Run(RDKitObject target, object value, params JArray[] chain)
        {
            JObject request = new JObject { ["c"] = new JArray(chain) };
            if (target != null) request["o"] = target.Handle;
            if (value != null) request["v"] = ToJson(value);

            // All calls from every thread take turns through this one lock and one process, so,
            // unlike the native wrapper, calls on different objects never run at the same time.
            lock (Gate)
            {
                if (_input == null) Start();
                JArray released = new JArray();
                while (Released.TryDequeue(out int handle)) released.Add(handle);
                request["free"] = released;

                _input.WriteLine(JsonConvert.SerializeObject(request, AsciiOnly));
                _input.Flush();
                string line = _output.ReadLine() ?? throw new ApplicationException("The RDKit helper process has ended.");

                using (JsonTextReader reader = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None })
                {
                    JObject answer = JObject.Load(reader);
                    if (answer["e"] != null) throw new ApplicationException((string)answer["e"]);
                    return answer["r"];
                }
            }
        }

        /// <summary>
        /// Disposing or finalizing only queues the handle, and the helper drops the object when the
        /// next call sends the free list. The wrapper's Dispose instead frees the native object at
        /// once.
        /// </summary>
        internal static void Release(int handle) => Released.Enqueue(handle);

        internal static bool IsNull(JToken token) => token == null || token.Type == JTokenType.Null;

        private static void Start()
        {
            string script = Path.Combine(Path.GetDirectoryName(typeof(RDKitPython).Assembly.Location), "GraphMolWrap.py");
            ProcessStartInfo startInfo = new ProcessStartInfo(PythonPath, "\"" + script + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = new UTF8Encoding(false)
            };
            Process process = Process.Start(startInfo);
            _input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false));
            _output = process.StandardOutput;
        }

        private static JToken ToJson(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case RDKitObject held:
                    return new JObject { ["$h"] = held.Handle };
                case Bond.BondType bondType:
                    return new JObject { ["$e"] = "BondType", ["v"] = (int)bondType };
                case DrawColour colour:
                    return new JArray(colour.r, colour.g, colour.b, colour.a);
                case IDictionary map:
                    JObject json = new JObject();
                    foreach (DictionaryEntry entry in map) json[entry.Key.ToString()] = ToJson(entry.Value);
                    return json;
                case string text:
                    return new JValue(text);
                case IEnumerable items:
                    return new JArray(items.Cast<object>().Select(ToJson));
                default:
                    return JToken.FromObject(value);
            }
        }
    }

    /// <summary>
    /// An RDKit object living in the helper process; disposing or collecting it lets the helper drop it.
    /// </summary>
    public abstract class RDKitObject : IDisposable
    {
        internal readonly int Handle;

        internal RDKitObject(JToken created)
        {
            Handle = (int)created["$h"];
        }

        ~RDKitObject()
        {
            RDKitPython.Release(Handle);
        }

        public virtual void Dispose()
        {
            RDKitPython.Release(Handle);
            GC.SuppressFinalize(this);
        }
    }
}
