// Stands in for the host API: an add-in's preference, a set of preference properties under a
// category, saved through the preference manager. Property names are unique in a preference.
using System.Collections.Generic;
using System.Linq;
using Spotfire.Dxp.Framework.Preferences;

namespace Spotfire.Dxp.Framework.Preferences
{
    public abstract class PreferenceBase
    {
        private readonly Dictionary<string, PreferencePropertyBase> name2PropertyMap = new Dictionary<string, PreferencePropertyBase>();

        internal IEnumerable<PreferenceProperty> Properties
        {
            get { return name2PropertyMap.Values.Cast<PreferenceProperty>(); }
        }

        protected PreferenceProperty<T> AddPreference<T>(PreferenceProperty<T> property)
        {
            name2PropertyMap.Add(property.Name, property);
            return property;
        }
    }
}

namespace Spotfire.Dxp.Application.Extension
{
    public abstract class CustomPreference : PreferenceBase
    {
        internal PreferenceManager Manager;

        public abstract string Category { get; }

        public abstract string SubCategory { get; }

        public void Save()
        {
            Manager.Save(this);
        }
    }
}
