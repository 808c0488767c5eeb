using System.Collections.Concurrent;
using Spotfire.Dxp.Application.Extension;

namespace MashupWebPanel.Core.Utils
{
    /// <summary>
    /// The type identifiers of the web panels, by name, for reading saved documents back.
    /// </summary>
    public static class TypeIdentifierRegistryService
    {
        private static readonly ConcurrentDictionary<string, CustomTypeIdentifier> TypeIdentifiers = new ConcurrentDictionary<string, CustomTypeIdentifier>();

        public static void RegisterTypeIdentifier(string name, CustomTypeIdentifier typeIdentifier)
        {
            TypeIdentifiers[name] = typeIdentifier;
        }

        internal static CustomTypeIdentifier GetTypeIdentifier(string name)
        {
            return TypeIdentifiers.TryGetValue(name, out CustomTypeIdentifier typeIdentifier) ? typeIdentifier : null;
        }
    }
}
