// Stands in for the host API: the result of a library search, and an item's properties (named
// lists of values), kept beside the item's file in FILE.properties as a JSON object.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Spotfire.Dxp.Framework.Library
{
    public sealed class LibraryItemCollection : IEnumerable<LibraryItem>
    {
        private readonly List<LibraryItem> m_items;

        internal LibraryItemCollection(IEnumerable<LibraryItem> items)
        {
            m_items = items.ToList();
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public LibraryItem this[int index]
        {
            get { return m_items[index]; }
        }

        public IEnumerator<LibraryItem> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed partial class LibraryItem
    {
        public LibraryItemProperties Properties
        {
            get
            {
                string file = File + ".properties";
                return new LibraryItemProperties(System.IO.File.Exists(file) ? JObject.Parse(System.IO.File.ReadAllText(file)) : new JObject());
            }
        }
    }

    public sealed class LibraryItemProperties
    {
        private readonly JObject m_properties;

        internal LibraryItemProperties(JObject properties)
        {
            m_properties = properties;
        }

        public bool TryGetProperty(string name, out LibraryItemProperty property)
        {
            property = m_properties[name] is JArray values ? new LibraryItemProperty(name, values.Select(v => (string)v).ToList()) : null;
            return property != null;
        }
    }

    public sealed class LibraryItemProperty
    {
        private readonly IList<string> m_values;

        internal LibraryItemProperty(string name, IList<string> values)
        {
            Name = name;
            m_values = values;
        }

        public string Name { get; }

        public int Count
        {
            get { return m_values.Count; }
        }

        public string this[int index]
        {
            get { return m_values[index]; }
        }
    }
}
