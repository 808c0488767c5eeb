/*
 * Project model with top-level reports and a flat, id-keyed dictionary of folders. It rebuilds the
 * folder tree from that dictionary by reading each folder's parent name. Setting RawFolders to a
 * non-empty dictionary builds the tree at once; otherwise the Folders getter builds it on first
 * read. Tree nodes are the same instances as the dictionary values, so a change to a folder shows
 * through both. Counting, sorting and equality work on top of that tree and on Id and Name.
 */
using System.Collections.Generic;
using System.Linq;
using Seltezo.LiveDesign.Client.LiveDesignColumn;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client
{
    public class LiveDesignProject
    {
        private Dictionary<int, LiveDesignFolder> _rawFolders;
        private List<LiveDesignFolder> _folders;

        public LiveDesignProject()
        {
            LiveReports = new List<LiveReport>();
            RawFolders = new Dictionary<int, LiveDesignFolder>();
            _folders = new List<LiveDesignFolder>();
        }

        [JsonProperty("id")]
        public int Id { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("liveReports")]
        public List<LiveReport> LiveReports { get; set; }

        [JsonProperty("folders")]
        public Dictionary<int, LiveDesignFolder> RawFolders { 
            get => _rawFolders;
            // The tree is built immediately only for a non-empty value. A null or empty value
            // leaves tree building to the Folders getter.
            set
            {
                _rawFolders = value;
                if (_rawFolders != null && _rawFolders.Any())
                {
                    FillFolders();
                }
            }
        }

        public void FillFolders()
        {
            foreach (var folderPair in RawFolders)
            {
                var folder = folderPair.Value;
                if (folder.TryGetParentName(out var parentName))
                {
                    // Looks for the parent only among folders already placed in _folders, matching
                    // either the raw name or the derived name.
                    var parentFolder = _folders.FirstOrDefault(f => f.RawName == parentName || f.Name == parentName);
                    if (parentFolder == null)
                    {
                        // If the parent is not placed yet, it is taken from the dictionary and
                        // added as a top-level folder. Enumerable.First throws
                        // InvalidOperationException when no folder has that name.
                        parentFolder = RawFolders.First(kvp => kvp.Value.RawName == parentName || kvp.Value.Name == parentName).Value;
                        _folders.Add(parentFolder);
                    }

                    parentFolder.Folders.Add(folder);
                }
                else if (_folders.All(f => f.Id != folder.Id)) 
                {
                    _folders.Add(folder);
                }
            }
        }

        public List<LiveDesignFolder> Folders
        {
            get
            {
                // Builds the tree lazily when raw folders exist but none have been placed yet.
                if (_rawFolders != null && _rawFolders.Any() && !_folders.Any())
                {
                    FillFolders();
                }
                return _folders;
            }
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

        public void Sort()
        {
            LiveReports = LiveReports.OrderBy(r => r.Title).ToList();
            _folders = Folders.OrderBy(f => f.Name).ToList();
            // Rebuilt as a new dictionary filled in key order. Every folder in it then sorts its
            // own reports and direct subfolders, which also covers nested folders listed in the
            // dictionary.
            _rawFolders = _rawFolders.OrderBy(kvp => kvp.Key).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            
            foreach (var folderPair in _rawFolders)
            {
                folderPair.Value.Sort();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is LiveDesignProject dependantPropertyValueDefinition)
            {
                return dependantPropertyValueDefinition.Id == Id
                    && dependantPropertyValueDefinition.Name == Name;
            }

            return false;
        }

        /// <summary>
        /// Uses Id only. Equals also requires an equal Id, so equal projects always produce equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return $"ProjectId:{Id}".GetHashCode();
        }
    }
}
