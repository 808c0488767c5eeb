/*
 * Keeps a set of file ids per user name in one process-wide dictionary; the check and add methods
 * create the set on first use and lock it, and clearing removes it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// The 3D structure files each user has already loaded in the 3D viewer.
    /// </summary>
    public static class FilesStateManager
    {
        private static readonly ConcurrentDictionary<string, HashSet<string>> FilesByUser = new ConcurrentDictionary<string, HashSet<string>>();

        public static bool IsFileLoadedInViewer(string username, string fileId)
        {
            // Because of GetOrAdd, even a query leaves an empty set behind for an unknown user.
            var files = FilesByUser.GetOrAdd(username, _ => new HashSet<string>());
            // HashSet has no locking of its own, so each user's set serves as its lock.
            lock (files)
                return files.Contains(fileId);
        }

        public static void AddFileLoadedInViewer(string username, string fileId)
        {
            var files = FilesByUser.GetOrAdd(username, _ => new HashSet<string>());
            lock (files)
                files.Add(fileId);
        }

        public static void ClearFilesLoadedInViewer(string username)
        {
            FilesByUser.TryRemove(username, out _);
        }
    }
}
