/*
 * Supplies the Ideation panel's application adapter, which adds the configured temp folder to the
 * parameters passed to the panel script.
 */
using System.Collections.Generic;
using Seltezo.Ideation.Preferences;
using MashupWebPanel.Core.Adapters;
using MashupWebPanel.Core.Events;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.Ideation.Panels
{
    public class IdeationSpotfireApplicationAdapter : SpotfireApplicationAdapter
    {
        public IdeationSpotfireApplicationAdapter(AnalysisApplication app, CallbackWrapperCreationStrategies connectorWebPanelView, bool isInWinformContext) : base(app, connectorWebPanelView, isInWinformContext)
        {
        }
        /// <summary>
        /// The preference is read through ApplicationThread.Invoke. Dictionary.Add throws
        /// ArgumentException if jsonParameters already holds a tempFolder key.
        /// </summary>
        protected override void AddScriptParameters(Spotfire.Dxp.Application.Document document, Dictionary<string, object> jsonParameters)
        {
            var internalContext = this.SpotFireApplication.GetService<ApplicationThread>();
            var pm = this.SpotFireApplication.GetService<PreferenceManager>();
            internalContext.Invoke(delegate
                {
                    var preferences = pm.GetPreference<IdeationPreferences>();
                    jsonParameters.Add(@"tempFolder", preferences.TempFolder);
                }
            );
        }
    }
}
