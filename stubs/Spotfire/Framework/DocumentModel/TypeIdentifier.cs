// Stands in for the host API: the identifier of a registered type (panel, renderer, tool...).
namespace Spotfire.Dxp.Framework.DocumentModel
{
    public class TypeIdentifier
    {
        internal TypeIdentifier(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; }

        public string DisplayName { get; }
    }
}
