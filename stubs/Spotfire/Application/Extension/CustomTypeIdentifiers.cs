// Stands in for the host API: type identifiers of registered extensions.
namespace Spotfire.Dxp.Application.Extension
{
    public sealed class CustomTypeIdentifier
    {
        internal CustomTypeIdentifier(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        internal string Name { get; }
        internal string DisplayName { get; }
    }

    public abstract class CustomTypeIdentifiers
    {
        protected CustomTypeIdentifiers()
        {
        }

        protected static CustomTypeIdentifier CreateTypeIdentifier(string name, string displayName, string description)
        {
            return new CustomTypeIdentifier(name, displayName);
        }
    }
}
