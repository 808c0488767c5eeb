/*
 * Folder model with nested folders and reports. A parent–child relation is encoded in RawName:
 * everything before the last "__DEBUG__" marker, or the last backslash, names the parent.
 * TryGetParentName derives that parent, and the Name getter uses it to strip the parent part when
 * no label was supplied. LiveDesignProject relies on TryGetParentName to build the tree. Clone
 * copies the whole subtree, and ReportsCount walks it recursively. Sort orders only this folder's
 * own reports and direct subfolders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltezo.LiveDesign.Client.LiveDesignColumn;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LiveDesignFolder
    {
        private string _name;
        
        public LiveDesignFolder()
        {
            Folders = new List<LiveDesignFolder>();
            LiveReports = new List<LiveReport>();
        }
        
        [JsonProperty("id")]
        public int Id { get; set; }
        
        [JsonProperty("project_id")]
        public int ProjectId  { get; set; }
        
        [JsonProperty("name")]
        public string RawName { get; set; }
        
        /// <summary>
        /// The value is read from "label". If no label is present, or it is null or whitespace, the
        /// first read derives the name from RawName and caches it in _name. After that, later
        /// RawName changes no longer affect it.
        /// </summary>
        [JsonProperty("label")]
        public string Name
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_name))
                {

                    if (TryGetParentName(out string parentName))
                    {
                        // For "A__DEBUG__B__DEBUG__C", the parent is "A__DEBUG__B". Removing
                        // "A__DEBUG__B__DEBUG__" leaves "C".
                        Name = RawName.Replace($"{parentName}__DEBUG__", string.Empty);
                    }
                    else
                    {
                        Name = RawName;
                    }
                }
                
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        [JsonProperty("liveReports")]
        public List<LiveReport> LiveReports { get; set; }

        [JsonProperty("folders")]
        public List<LiveDesignFolder> Folders { get; set; }

        /// <summary>
        /// Treats everything before the last __DEBUG__ marker as the parent, e.g. "A__DEBUG__B"
        /// gives "A". Backslashes in a name are split the same way.
        /// </summary>
        public bool TryGetParentName(out string parentName)
        {
            // For "A\B", Replace leaves the string unchanged and Split gives ["A","B"]. The prefix
            // "A\" does not end with the marker, so its last character is dropped, giving "A". For
            // "A__DEBUG__B__DEBUG__C", the prefix keeps every earlier part and the parent is
            // "A__DEBUG__B".
            string[] decomposedNames = RawName.Replace("__DEBUG__", "\\").Split('\\');
            
            if (decomposedNames.Length > 1)
            {
                string prefix = RawName.Substring(0, RawName.Length - decomposedNames[decomposedNames.Length - 1].Length);
                parentName = prefix.EndsWith("__DEBUG__")
                    ? prefix.Substring(0, prefix.Length - "__DEBUG__".Length)
                    : prefix.Substring(0, prefix.Length - 1);
                return true;
            }
            else
            {
                parentName = string.Empty;
                return false;
            }
        }

        public LiveDesignFolder Clone()
        {
            // _name is not copied, so the clone's Name is derived again from RawName on first
            // read. Reports and subfolders are copied deeply through their own Clone methods.
            LiveDesignFolder clone = new LiveDesignFolder
            {
                Id = Id, 
                RawName = RawName,
                ProjectId = ProjectId
            };
            
            foreach (var report in LiveReports)
            {
                clone.LiveReports.Add(report.Clone());
            }

            foreach (var folder in Folders)
            {
                clone.Folders.Add(folder.Clone());
            }

            return clone;
        }

        public int ReportsCount()
        {
            int count = LiveReports.Count;
            foreach (var folder in Folders)
            {
                count += folder.ReportsCount();
            }

            return count;
        }

        /// <summary>
        /// Sorting is one level only. Subfolders keep their own order until Sort is called on them.
        /// </summary>
        public void Sort()
        {
            LiveReports = LiveReports.OrderBy(r => r.Title).ToList();
            Folders = Folders.OrderBy(r => r.Name).ToList();
        }
    }
}
