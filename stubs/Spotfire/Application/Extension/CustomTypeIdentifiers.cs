// Stands in for the host API: type identifiers of registered extensions.
namespace Spotfire.Dxp.Application.Extension
{
    public sealed class CustomTypeIdentifier : Spotfire.Dxp.Framework.DocumentModel.TypeIdentifier
    {
        internal CustomTypeIdentifier(string name, string displayName)
            : base(name, displayName)
        {
        }
    }

    public abstract class CustomTypeIdentifiers
    {
        protected CustomTypeIdentifiers()
        {
        }

        protected static CustomTypeIdentifier CreateTypeIdentifier(string name, string displayName, string description)
        {
            // The description is dropped here.
            return new CustomTypeIdentifier(name, displayName);
        }
    }
}
