/*
 * Models one folder read from JSON, with its reports and child folders, and works out a display
 * name and a parent name from the raw folder path. TryGetParentName splits RawName on its
 * separators, and the Name getter uses it to strip the parent prefix the first time it is read.
 * Clone, ReportsCount and Sort recurse through Folders, so each of them covers the whole subtree.
 */
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltezo.LiveDesign.Client.Directory
{
    public class LiveDesignFolder
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("project_id")]
        public int ProjectId { get; set; }

        [JsonProperty("name")]
        public string RawName { get; set; }

        private string _name;

        [JsonProperty("label")]
        public string Name
        {
            get
            {
                // A "label" value from JSON is stored as it is and wins. Otherwise the name is
                // worked out on first read and cached through the setter, though a whitespace-only
                // value is worked out again on every read.
                if (string.IsNullOrWhiteSpace(_name))
                {
                    if (TryGetParentName(out var parentName))
                    {
                        // Example: RawName "A__DEBUG__B" has the parent "A", so "A__DEBUG__" is
                        // removed and Name becomes "B".
                        Name = RawName.Replace(parentName + "__DEBUG__", string.Empty);
                    }
                    else
                    {
                        Name = RawName;
                    }
                }

                return _name;
            }
            set { _name = value; }
        }

        [JsonProperty("liveReports")]
        public List<LiveReport> LiveReports { get; set; }

        [JsonProperty("folders")]
        public List<LiveDesignFolder> Folders { get; set; }

        public bool TryGetParentName(out string parentName)
        {
            // "__DEBUG__" and backslash both count as separators. Everything before the last one
            // is the parent. A null RawName throws an exception here.
            var splitNameArray = RawName.Replace("__DEBUG__", "\\")
                .Split(new[] { '\\' });
            if (splitNameArray.Length > 1)
            {
                // The prefix is cut from the original RawName, which works because the last
                // segment holds no separator. Example: "A\B__DEBUG__C" splits into A, B and C, so
                // the prefix is "A\B__DEBUG__".
                string prefix = RawName.Substring(0, RawName.Length - splitNameArray[splitNameArray.Length - 1].Length);
                // A trailing "__DEBUG__" is trimmed whole and a trailing backslash as one
                // character, so the example gives the parent "A\B".
                parentName = prefix.EndsWith("__DEBUG__")
                    ? prefix.Substring(0, prefix.Length - "__DEBUG__".Length)
                    : prefix.Substring(0, prefix.Length - 1);
                return true;
            }

            parentName = string.Empty;
            return false;
        }

        /// <summary>
        /// Both lists start empty, so a folder built in code can be filled, counted or cloned at
        /// once.
        /// </summary>
        public LiveDesignFolder()
        {
            Folders = new List<LiveDesignFolder>();
            LiveReports = new List<LiveReport>();
        }

        /// <summary>
        /// Makes a deep copy of the whole subtree. Name is not copied, so the clone works its name
        /// out again from RawName.
        /// </summary>
        public LiveDesignFolder Clone()
        {
            var folder = new LiveDesignFolder
            {
                Id = Id,
                RawName = RawName,
                ProjectId = ProjectId,
            };

            foreach (var r in LiveReports)
            {
                folder.LiveReports.Add(r.Clone());
            }

            foreach (var f in Folders)
            {
                folder.Folders.Add(f.Clone());
            }

            return folder;
        }

        /// <summary>
        /// Counts reports recursively. Example: two reports here and three in a child folder give
        /// 5.
        /// </summary>
        public int ReportsCount()
        {
            var count = LiveReports.Count;
            foreach (var liveDesignFolder in Folders)
            {
                count += liveDesignFolder.ReportsCount();
            }

            return count;
        }

        /// <summary>
        /// Sorts only this folder's own lists. Ordering by Name triggers the lazy name computation
        /// on each child.
        /// </summary>
        public void Sort()
        {
            LiveReports = LiveReports.OrderBy(r => r.Title).ToList();
            Folders = Folders.OrderBy(r => r.Name).ToList();
        }
    }
}
