/*
 * Shows the web panel at an address kept in the analysis document itself. NavigateUrl writes the
 * address into a string document property, creating that property the first time. GetPreferences
 * later reads it back over the base preferences' BaseUrl, so the next page load shows it. Once a
 * document opens, the panel is shown on the active page.
 */
using System;
using System.Runtime.Serialization;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Views.Data;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data;

namespace MashupWebPanel.Core.Presenters
{
    /// <summary>
    /// The web panel showing the address it was navigated to (kept in the document property named
    /// by MashupWebPanelUrlPropertyName), else the web application of the web panel preference.
    /// </summary>
    [Serializable]
    public class MashupWebPanelPresenter : ConnectorWebPanel
    {
        public MashupWebPanelPresenter()
        {
        }

        /// <summary>
        /// Needed for deserialization of the [Serializable] panel; the base restores its own state
        /// from info.
        /// </summary>
        protected MashupWebPanelPresenter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public void NavigateUrl(string url)
        {
            DataPropertyRegistry properties = GetService<Document>().Data.Properties;
            // On the first navigation the property does not exist yet and is created with the
            // default attributes; later calls only overwrite its value.
            if (!properties.TryGetProperty(DataPropertyClass.Document, MashupWebPanelApplicationContext.MashupWebPanelUrlPropertyName, out DataProperty property))
            {
                property = DataProperty.CreateCustomPrototype(MashupWebPanelApplicationContext.MashupWebPanelUrlPropertyName, DataType.String, DataProperty.DefaultAttributes);
                properties.AddProperty(DataPropertyClass.Document, property);
            }
            property.Value = url;
        }

        public override WebPanelPreferences GetPreferences()
        {
            WebPanelPreferences preferences = base.GetPreferences();
            // With no such property, the base's BaseUrl stays as it is; a property whose value is
            // null sets BaseUrl to null.
            if (GetService<Document>().Data.Properties.TryGetProperty(DataPropertyClass.Document, MashupWebPanelApplicationContext.MashupWebPanelUrlPropertyName, out DataProperty property))
                preferences.BaseUrl = (string)property.Value;
            return preferences;
        }

        protected override void DisplayPanelAfterOpenDocument(AnalysisApplication app)
        {
            ShowOnActivePage<MashupWebPanelPresenter>(app);
        }
    }
}
