/*
 * Persistable affinity levels ranked Low, Medium and High, with numeric weights 50, 90 and 100.
 */
using Spotfire.Dxp.Framework.Persistence;
using System;

namespace Seltezo.Renderers.Utils
{
    [Serializable]
    [PersistenceVersion(1, 0)]
    public enum ContentTypeAffinity
    {
        Low = 50,
        Medium = 90,
        High = 100
    }
}
