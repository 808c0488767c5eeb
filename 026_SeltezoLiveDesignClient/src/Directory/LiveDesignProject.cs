/*
 * Represents a project read from JSON and rebuilds its folder tree from a flat map of folders
 * keyed by id. Setting RawFolders to a non-empty map runs FillFolders straight away. FillFolders
 * hangs each folder under its parent, found by name, and collects the top-level folders in
 * _folders. The Folders getter runs the fill again when that list is still empty, and ReportsCount
 * and Sort both work over the resulting tree.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Seltezo.LiveDesign.Client.Directory
{
    public class LiveDesignProject
    {
        // Json properties

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("liveReports")]
        public List<LiveReport> LiveReports { get; set; }

        private Dictionary<int, LiveDesignFolder> _rawFolders;

        [JsonProperty("folders")]
        public Dictionary<int, LiveDesignFolder> RawFolders
        {
            get
            {
                return _rawFolders;
            }
            set
            {
                _rawFolders = value;
                // FillFolders reads _folders, so it must not run before that list exists. The
                // constructor's empty map passes this check without filling anything.
                if (_rawFolders != null && _rawFolders.Any())
                {
                    FillFolders();
                }
            }
        }

        /// <summary>
        /// Nothing is cleared first, so the tree depends on this running once per load. The
        /// getter's empty check keeps it to one run.
        /// </summary>
        public void FillFolders()
        {
            foreach (var rawFolder in RawFolders)
            {
                var folder = rawFolder.Value;
                if (folder.TryGetParentName(out string parentName))
                {
                    // Parents are matched by RawName or by their computed Name. The First call
                    // throws an exception if no folder in the map has that name.
                    var parentFolder = _folders.FirstOrDefault(f => f.RawName == parentName || f.Name == parentName);
                    if (parentFolder == null)
                    {
                        parentFolder = RawFolders.First(kvp => kvp.Value.RawName == parentName || kvp.Value.Name == parentName).Value;
                        // A parent that has no parent of its own is a root, so it is added to the
                        // top level here. When the loop reaches that folder later, the Id check
                        // keeps it from being added a second time.
                        if (!parentFolder.TryGetParentName(out _))
                        {
                            _folders.Add(parentFolder);
                        }
                    }

                    // Folders are shared references, so a child added to a parent taken from the
                    // map also shows up in the tree. Example: in {1:"A", 2:"A__DEBUG__B"}, folder
                    // B ends up under A, and A is the only root.
                    parentFolder.Folders.Add(folder);
                }
                else if (_folders.All(f => f.Id != folder.Id))
                {
                    _folders.Add(folder);
                }
            }
        }

        // Directory
        private List<LiveDesignFolder> _folders;

        public List<LiveDesignFolder> Folders
        {
            get
            {
                // Fills the tree lazily when folders are present but no roots have been built yet.
                if (_rawFolders != null && _rawFolders.Any() && !_folders.Any())
                {
                    FillFolders();
                }

                return _folders;
            }
        }

        public LiveDesignProject()
        {
            LiveReports = new List<LiveReport>();
            // This must come before _folders is created. It works only because the map is empty,
            // so FillFolders does not run.
            RawFolders = new Dictionary<int, LiveDesignFolder>();
            _folders = new List<LiveDesignFolder>();
        }

        public int ReportsCount()
        {
            var count = LiveReports.Count;
            // Going through the Folders getter may build the tree first.
            foreach (var liveDesignFolder in Folders)
            {
                count += liveDesignFolder.ReportsCount();
            }

            return count;
        }

        public void Sort()
        {
            LiveReports = LiveReports.OrderBy(r => r.Title).ToList();
            _folders = Folders.OrderBy(f => f.Name).ToList();
            // Every folder in the tree comes from this map, so calling Sort on each entry sorts
            // the lists at every level.
            _rawFolders = _rawFolders.OrderBy(kvp => kvp.Key).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            foreach (var folder in _rawFolders)
            {
                folder.Value.Sort();
            }
        }

        public override bool Equals(object obj)
        {
            return obj is LiveDesignProject liveDesignProject &&
                liveDesignProject.Id == Id &&
                liveDesignProject.Name == Name;
        }

        /// <summary>
        /// The hash uses only Id, which Equals also compares, so equal projects get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return $"ProjectId:{Id}".GetHashCode();
        }
    }
}
