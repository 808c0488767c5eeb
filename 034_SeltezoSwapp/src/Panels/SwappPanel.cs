/*
 * Shows the SWAPP web application in a web panel. Each time the page is served, GetPreferences
 * takes the base preferences and replaces BaseUrl with the URL read from the current SWAPP
 * preference, so a changed preference applies on the next load. After a document opens, the panel
 * is shown on the active page.
 */
using System;
using System.Runtime.Serialization;
using MashupWebPanel.Core.Presenters;
using MashupWebPanel.Core.Views.Data;
using Seltezo.Swapp.Preferences;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.Swapp.Panels
{
    /// <summary>
    /// The web panel showing the SWAPP web application of the SWAPP preference.
    /// </summary>
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class SwappPanel : ConnectorWebPanel
    {
        public SwappPanel()
        {
        }

        /// <summary>
        /// Called when a saved document holding this panel is read back; the base restores its
        /// state.
        /// </summary>
        protected SwappPanel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override WebPanelPreferences GetPreferences()
        {
            WebPanelPreferences preferences = base.GetPreferences();
            // The preference is fetched on every call rather than cached, so the latest saved
            // value is used.
            preferences.BaseUrl = GetService<PreferenceManager>().GetPreference<SwappPreference>().SwappUrl;
            return preferences;
        }

        protected override void DisplayPanelAfterOpenDocument(AnalysisApplication app)
        {
            ShowOnActivePage<SwappPanel>(app);
        }
    }
}
