using System.Collections.Concurrent;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// Manages the communication between the process data step and the PanningStateAndSelectionStateManager
    /// </summary>
    public static class LockImportingMolecule
    {
        /// <summary>
        /// Guards only the creation of per-user lock objects, not the state itself.
        /// </summary>
        private static readonly object LockImportingMoleculeLock = new object();


        /// <summary>
        /// Username to "import disabled" flag; an entry is created on first read with the value
        /// false.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> DisabledImportingStateByUser =
            new ConcurrentDictionary<string, bool>();
        private static readonly ConcurrentDictionary<string, object> LockImportingStateByUser =
            new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Get the state by username.
        /// </summary>
        /// <param name="username">The Username.</param>
        /// <returns>True if the user can automatically import the molecule.</returns>
        public static bool ReadDisabledImportingState(string username)
        {
            // An unknown user gets entries with the default false added, so later writes have a
            // current value to compare against.
            if (DisabledImportingStateByUser.TryGetValue(username, out var state))
            {
                return state;
            }

            lock (LockImportingMoleculeLock)
            {
                LockImportingStateByUser.TryAdd(username, new object());
            }
            DisabledImportingStateByUser.TryAdd(username, false);

            return false;
        }

        /// <summary>
        /// Write the state by username.
        /// </summary>
        /// <param name="username">The Username.</param>
        /// <param name="value">Is the user can automatically import the molecule.</param>
        /// <returns>True if the state value was successfully changed.</returns>
        public static bool WriteDisabledImportingState(string username, bool value)
        {
            // Check, lock, then check again, so that concurrent callers end up sharing a single
            // lock object per user.
            if (!LockImportingStateByUser.TryGetValue(username, out var syncRoot))
            {
                lock (LockImportingMoleculeLock)
                {
                    if (!LockImportingStateByUser.TryGetValue(username, out syncRoot))
                    {
                        syncRoot = new object();
                        LockImportingStateByUser.TryAdd(username, syncRoot);
                    }
                }
            }

            // A user that has never been read has no state entry, so the write is ignored and
            // false is returned. A write of the value already stored also returns false.
            if (DisabledImportingStateByUser.TryGetValue(username, out var currentValue) &&
                currentValue != value)
            {
                lock (syncRoot)
                {
                    if (DisabledImportingStateByUser.TryGetValue(username, out currentValue) &&
                        currentValue != value)
                    {
                        // A compare-and-swap under the per-user lock, so the change applies only
                        // if no other writer got there first.
                        return DisabledImportingStateByUser.TryUpdate(username, value, currentValue);
                    }
                }
            }

            return false;
        }
    }
}
