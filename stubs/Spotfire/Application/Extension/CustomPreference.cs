// Stands in for the host API: an add-in's preference, a set of preference properties under a
// category, saved through the preference manager.
using System.Collections.Generic;
using Spotfire.Dxp.Framework.Preferences;

namespace Spotfire.Dxp.Application.Extension
{
    public abstract class CustomPreference
    {
        private readonly List<PreferenceProperty> m_properties = new List<PreferenceProperty>();

        internal PreferenceManager Manager;

        internal IEnumerable<PreferenceProperty> Properties
        {
            get { return m_properties; }
        }

        public abstract string Category { get; }

        public abstract string SubCategory { get; }

        protected PreferenceProperty<T> AddPreference<T>(PreferenceProperty<T> property)
        {
            m_properties.Add(property);
            return property;
        }

        public void Save()
        {
            Manager.Save(this);
        }
    }
}
