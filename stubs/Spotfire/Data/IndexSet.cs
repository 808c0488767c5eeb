// Stands in for the host API: a set of row indices of a data table.
using System.Collections;

namespace Spotfire.Dxp.Data
{
    public sealed class IndexSet
    {
        private readonly BitArray m_indices;

        /// <summary>
        /// Indices 0 to size - 1, all in the set or all out of it.
        /// </summary>
        public IndexSet(int size, bool value)
        {
            m_indices = new BitArray(size, value);
        }

        internal bool Contains(int index)
        {
            return index < m_indices.Length && m_indices[index];
        }
    }
}
