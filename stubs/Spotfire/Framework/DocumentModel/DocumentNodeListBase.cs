// Stands in for the host API: a document node holding a list of child nodes; adding or removing
// one is a change of its Items property.
using System.Collections.Generic;

namespace Spotfire.Dxp.Framework.DocumentModel
{
    public abstract class DocumentNodeListBase<T> : DocumentNode, IEnumerable<T> where T : DocumentNode
    {
        private readonly List<T> m_items = new List<T>();

        internal DocumentNodeListBase()
        {
        }

        public new class PropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Items = CreatePropertyName("Items");
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public T this[int index]
        {
            get { return m_items[index]; }
        }

        internal void AddItem(T item)
        {
            item.Parent = this;
            m_items.Add(item);
            OnPropertyChanged(PropertyNames.Items);
        }

        internal bool RemoveItem(T item)
        {
            if (!m_items.Remove(item))
                return false;
            OnPropertyChanged(PropertyNames.Items);
            return true;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
