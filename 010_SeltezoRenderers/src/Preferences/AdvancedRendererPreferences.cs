/*
 * Declares a single preference, the default content type affinity. It is stored with local scope,
 * defaults to Medium and appears under the Advanced subcategory of the category inherited from
 * BaseRendererPreferences.
 */
using Seltezo.Renderers.Utils;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;
using System;

namespace Seltezo.Renderers.Preferences
{
    /// <summary>
    /// Appears under "Seltezo Renderers" &gt; "Advanced". The category comes from
    /// BaseRendererPreferences.
    /// </summary>
    [PersistenceVersion(1, 0)]
    [Serializable]
    public class AdvancedRendererPreferences : BaseRendererPreferences
    {
        public override string SubCategory => "Advanced";

        private readonly PreferenceProperty<ContentTypeAffinity> _defaultContentTypeAffinity;

        public AdvancedRendererPreferences()
        {
            // AddPreference registers the property under the shared Version string and returns it.
            // Keeping it in the field lets the typed accessor below read and write it.
            _defaultContentTypeAffinity = AddPreference(new PreferenceProperty<ContentTypeAffinity>("Default Content Type Affinity", Version,
                PreferencePersistenceScope.Local, PreferenceUsage.Normal, ContentTypeAffinity.Medium));
        }

        /// <summary>
        /// RendererContext and RendererApplicationEventHandler read this value to seed each user's
        /// ContentTypeAffinityContainer.
        /// </summary>
        public ContentTypeAffinity DefaultContentTypeAffinity
        {
            get => _defaultContentTypeAffinity.Value;
            set => _defaultContentTypeAffinity.Value = value;
        }
    }
}
