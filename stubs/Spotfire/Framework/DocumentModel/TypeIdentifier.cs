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

        /// <summary>
        /// Type identifiers are equal when their names are.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TypeIdentifier other && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
    }
}
