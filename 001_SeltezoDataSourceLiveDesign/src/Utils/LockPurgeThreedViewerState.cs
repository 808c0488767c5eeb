using System.Collections.Concurrent;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// Manages the communication between the process data step and the FilesStateManager
    /// </summary>
    public class LockPurgeThreedViewerState
    {
        /// <summary>
        /// Username to "purge 3D viewer on page load" flag, created as false on the first read.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> PurgeThreedViewerStateByUser =
            new ConcurrentDictionary<string, bool>();

        private static readonly ConcurrentDictionary<string, object> LockPurgeThreedViewerStateByUser =
            new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Get the state by username.
        /// </summary>
        /// <param name="username">The Username.</param>
        /// <returns>True if the user can automatically delete the content of the 3D viewer when the page has been loaded.</returns>
        public static bool ReadPurgeThreedViewerState(string username)
        {
            if (PurgeThreedViewerStateByUser.TryGetValue(username, out var state)) 
                return state;
            
            // The dictionary instance itself serves as the creation lock here, instead of a
            // separate object.
            lock (LockPurgeThreedViewerStateByUser)
            {
                LockPurgeThreedViewerStateByUser.TryAdd(username, new object());
            }
            PurgeThreedViewerStateByUser.TryAdd(username, false);
            return false;
        }

        /// <summary>
        /// Write the state by username.
        /// </summary>
        /// <param name="username">The Username.</param>
        /// <param name="value">Is the content of the 3D viewer has to reset when the page has been loaded for this user.</param>
        /// <returns>True if the state value was successfully changed.</returns>
        public static bool WritePurgeThreedViewerState(string username, bool value)
        {
            if (!LockPurgeThreedViewerStateByUser.TryGetValue(username, out var syncRoot))
            {
                lock (LockPurgeThreedViewerStateByUser)
                {
                    if (!LockPurgeThreedViewerStateByUser.TryGetValue(username, out syncRoot))
                    {
                        syncRoot = new object();
                        LockPurgeThreedViewerStateByUser.TryAdd(username, syncRoot);
                    }
                }
            }

            // As for importing: the write has no effect until the state has been read once for the
            // user, and unchanged values return false.
            if (PurgeThreedViewerStateByUser.TryGetValue(username, out var currentValue) &&
                currentValue != value)
            {
                lock (syncRoot)
                {
                    if (PurgeThreedViewerStateByUser.TryGetValue(username, out currentValue) &&
                        currentValue != value)
                    {
                        var result = PurgeThreedViewerStateByUser.TryUpdate(username, value, currentValue);

                        // Loaded viewer files are cleared only when purging is newly switched on
                        // and the update succeeded, and this happens while the per-user lock is
                        // held.
                        if (value && result)
                        {
                            FilesStateManager.ClearFilesLoadedInViewer(username);
                        }

                        return result;
                    }
                }
            }
            return false;
        }
    }
}
