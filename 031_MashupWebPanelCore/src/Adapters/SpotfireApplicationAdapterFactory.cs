/*
 * Maps instance ids to adapters in one process-wide ConcurrentDictionary, so calls from several
 * threads need no lock; TryGetAdapter returns false when nothing was stored for the id.
 */
using System.Collections.Concurrent;

namespace MashupWebPanel.Core.Adapters
{
    /// <summary>
    /// One adapter per panel, keyed by the panel's AdapterInstanceId.
    /// </summary>
    public static class SpotfireApplicationAdapterFactory
    {
        private static readonly ConcurrentDictionary<string, SpotfireApplicationAdapterBase> Adapters = new ConcurrentDictionary<string, SpotfireApplicationAdapterBase>();

        public static bool TryGetAdapter(string adapterInstanceId, out SpotfireApplicationAdapterBase adapter)
        {
            return Adapters.TryGetValue(adapterInstanceId, out adapter);
        }

        public static void SetAdapter(string adapterInstanceId, SpotfireApplicationAdapterBase adapter)
        {
            // The indexer replaces an existing entry for the id rather than keeping the first, and
            // a null id throws ArgumentNullException.
            Adapters[adapterInstanceId] = adapter;
        }
    }
}
