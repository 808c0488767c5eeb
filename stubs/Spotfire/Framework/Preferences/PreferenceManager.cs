// Stands in for the host API: preferences. Values live in one JSON file per user, keyed by
// "Category/SubCategory" and the property name; a property never stored reads as its default.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spotfire.Dxp.Application.Extension;

namespace Spotfire.Dxp.Framework.Preferences
{
    public enum PreferencePersistenceScope
    {
        User,
        Local,
        UserData,
        Server
    }

    public enum PreferenceUsage
    {
        Default,
        AdminstratorVisible,
        Normal,
        UserAccess,
        SingleUser,
        UserGroup,
        CreateDynamicDataConnections,
        SUBSCRIBE
    }

    public abstract class PreferencePropertyBase
    {
        internal PreferencePropertyBase()
        {
        }
    }

    public abstract class PreferenceProperty : PreferencePropertyBase
    {
        internal PreferenceProperty(string name)
        {
            Name = name;
        }

        internal string Name { get; }
        internal abstract Type ValueType { get; }
        internal abstract object ObjectValue { get; set; }
    }

    public sealed class PreferenceProperty<T> : PreferenceProperty
    {
        /// <summary>
        /// In this stub the version, scope and usage arguments are ignored, so every property is
        /// kept in the one JSON file; in Spotfire the scope decides where a preference value is
        /// persisted.
        /// </summary>
        public PreferenceProperty(string name, string version, PreferencePersistenceScope scope, PreferenceUsage usage, T defaultValue = default(T))
            : base(name)
        {
            Value = defaultValue;
        }

        public T Value { get; set; }

        internal override Type ValueType
        {
            get { return typeof(T); }
        }

        internal override object ObjectValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    public sealed class PreferenceManager
    {
        private readonly ICollection<Type> m_registered;
        private readonly string m_file;
        private readonly Dictionary<Type, CustomPreference> m_preferences = new Dictionary<Type, CustomPreference>();

        internal PreferenceManager(ICollection<Type> registered, string file)
        {
            m_registered = registered;
            m_file = file;
        }

        public bool PreferenceExists<T>() where T : CustomPreference
        {
            return m_registered.Contains(typeof(T));
        }

        public T GetPreference<T>() where T : CustomPreference
        {
            return (T)GetPreference(typeof(T));
        }

        /// <summary>
        /// One preference object per type, read from the file the first time it is asked for.
        /// </summary>
        internal CustomPreference GetPreference(Type type)
        {
            if (!m_registered.Contains(type))
                throw new InvalidOperationException("Preference " + type.FullName + " is not registered.");
            CustomPreference preference;
            lock (m_preferences)
            {
                if (!m_preferences.TryGetValue(type, out preference))
                    m_preferences[type] = preference = Read(type);
            }
            return preference;
        }

        private CustomPreference Read(Type type)
        {
            CustomPreference preference = (CustomPreference)Activator.CreateInstance(type);
            preference.Manager = this;
            JObject stored = Load()[Key(preference)] as JObject;
            foreach (PreferenceProperty property in preference.Properties)
            {
                JToken value;
                if (stored != null && stored.TryGetValue(property.Name, out value))
                    property.ObjectValue = value.ToObject(property.ValueType);
            }
            return preference;
        }

        internal void Save(CustomPreference preference)
        {
            JObject all = Load();
            JObject values = new JObject();
            foreach (PreferenceProperty property in preference.Properties)
                values[property.Name] = property.ObjectValue == null ? JValue.CreateNull() : JToken.FromObject(property.ObjectValue);
            all[Key(preference)] = values;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_file)));
            File.WriteAllText(m_file, all.ToString(Formatting.Indented));
        }

        private JObject Load()
        {
            return File.Exists(m_file) ? JObject.Parse(File.ReadAllText(m_file)) : new JObject();
        }

        private static string Key(CustomPreference preference)
        {
            return preference.Category + "/" + preference.SubCategory;
        }
    }
}
