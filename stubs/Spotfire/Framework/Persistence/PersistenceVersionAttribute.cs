// Stands in for the host API: the persistence version of a saved type.
using System;

namespace Spotfire.Dxp.Framework.Persistence
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
    public sealed class PersistenceVersionAttribute : Attribute
    {
        public PersistenceVersionAttribute(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public int Major { get; }
        public int Minor { get; }
    }
}
