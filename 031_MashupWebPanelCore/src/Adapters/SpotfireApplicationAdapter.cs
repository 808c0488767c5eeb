using System.Collections.Generic;
using MashupWebPanel.Core.Events;
using Spotfire.Dxp.Application;

namespace MashupWebPanel.Core.Adapters
{
    public class SpotfireApplicationAdapter : SpotfireApplicationAdapterBase
    {
        public SpotfireApplicationAdapter(AnalysisApplication app, CallbackWrapperCreationStrategies callbackWrapperCreationStrategy, bool isInWinformContext)
        {
            SpotFireApplication = app;
        }

        protected AnalysisApplication SpotFireApplication { get; }

        /// <summary>
        /// The name the add-in's module goes by in the host.
        /// </summary>
        public static string SpotfireModuleLabel { get; set; }

        /// <summary>
        /// Lets a panel add its own entries to the parameters of a script run for its page.
        /// </summary>
        protected virtual void AddScriptParameters(Document document, Dictionary<string, object> jsonParameters)
        {
        }
    }
}
