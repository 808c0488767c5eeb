// Stand-in for the LiveDesign server's database: the JSON lists and the structures SDF of a data
// folder, read at start and written back to that folder on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LiveDesignStandIn
{
    public class DataStore
    {
        private readonly string _folder;
        private readonly Dictionary<string, JArray> _lists = new Dictionary<string, JArray>();

        public DataStore(string folder)
        {
            _folder = folder;
            About = JObject.Parse(File.ReadAllText(Path.Combine(folder, "about.json")));
            string sdfPath = Path.Combine(folder, "structures.sdf");
            foreach (string record in File.Exists(sdfPath) ? Records(File.ReadAllText(sdfPath)) : new string[0])
            {
                string molBlock = MolBlock(record);
                if (molBlock != null)
                {
                    Structures[EntityId(molBlock)] = molBlock;
                }
            }
        }

        public JObject About { get; }

        /// <summary>Entity id (the molfile title line) to its molfile.</summary>
        public Dictionary<string, string> Structures { get; } = new Dictionary<string, string>();

        /// <summary>The list stored in &lt;name&gt;.json; a missing file is an empty list.</summary>
        public JArray this[string name]
        {
            get
            {
                if (!_lists.TryGetValue(name, out JArray list))
                {
                    string path = PathOf(name);
                    list = File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
                    _lists[name] = list;
                }
                return list;
            }
        }

        public JObject Find(string name, string id)
        {
            return this[name].Children<JObject>().FirstOrDefault(o => (string)o["id"] == id);
        }

        public string NextId(string name)
        {
            return (this[name].Children<JObject>().Select(o => long.TryParse((string)o["id"], out long id) ? id : 0).DefaultIfEmpty(0).Max() + 1).ToString();
        }

        public void Save(string name)
        {
            File.WriteAllText(PathOf(name), this[name].ToString(Formatting.Indented));
        }

        public void SaveStructures()
        {
            File.WriteAllText(Path.Combine(_folder, "structures.sdf"), string.Concat(Structures.Values.Select(m => m + "\n$$$$\n")));
        }

        public byte[] ReadFile(string subFolder, string fileName)
        {
            string path = Path.Combine(_folder, subFolder, Path.GetFileName(fileName ?? ""));
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>The value stored for an entity in an addable column, or null.</summary>
        public string Observation(string entityId, string columnId)
        {
            return (string)this["observations"].Children<JObject>().FirstOrDefault(o => (string)o["entity_id"] == entityId && (string)o["addable_column_id"] == columnId)?["value"];
        }

        /// <summary>Replaces the value of an entity in a column; an empty value clears it.</summary>
        public void SetObservation(string entityId, string columnId, string value, string projectId = null, string liveReportId = null)
        {
            JArray observations = this["observations"];
            foreach (JObject old in observations.Children<JObject>().Where(o => (string)o["entity_id"] == entityId && (string)o["addable_column_id"] == columnId).ToList())
            {
                old.Remove();
            }
            if (!string.IsNullOrEmpty(value))
            {
                observations.Add(new JObject { ["entity_id"] = entityId, ["addable_column_id"] = columnId, ["value"] = value, ["project_id"] = projectId, ["live_report_id"] = liveReportId });
            }
        }

        /// <summary>The records of an SDF text.</summary>
        public static string[] Records(string sdf)
        {
            return sdf.Replace("\r\n", "\n").Split(new[] { "$$$$\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The entity id of a molfile: its title line.</summary>
        public static string EntityId(string molBlock)
        {
            return molBlock?.Substring(0, molBlock.IndexOf('\n')).Trim();
        }

        /// <summary>The molfile part of an SDF record (up to "M  END"), or null when there is none.</summary>
        public static string MolBlock(string record)
        {
            int end = record.IndexOf("M  END", StringComparison.Ordinal);
            return end < 0 ? null : record.Substring(0, end + 6);
        }

        private string PathOf(string name)
        {
            return Path.Combine(_folder, name + ".json");
        }
    }
}
