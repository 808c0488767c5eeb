using System.Collections.Generic;
using Seltezo.DataFunctionCore;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataFunctionCore.Method
{
    public class ApplicationHandler : CustomApplicationEventHandler
    {
        public ApplicationHandler(List<PipelinePilotMethodProcessor> p_processors)
        {
            m_processors = p_processors;
        }
        /// <summary>
        /// Gives each processor the application and current server URL and session when an
        /// application starts.
        /// </summary>
        protected override void OnApplicationInstanceCreated(AnalysisApplication p_application)
        {
            // If overwritten, the base method must be called manually. It is recommended that the base method is first in the overridden logic.
            base.OnApplicationInstanceCreated(p_application);

            //Initialize the data.
            var dataFunctionConnectorPreference = p_application.GetService<PreferenceManager>().GetPreference<DataFunctionConnectorPreference>();

            foreach (PipelinePilotMethodProcessor v_processor in m_processors)
            {
                //Session is set here.
                v_processor.AnalysisApplication = p_application;
                v_processor.BaseURLServer = dataFunctionConnectorPreference.BaseURLServer;
                v_processor.SessionID = dataFunctionConnectorPreference.SessionID;

                if (v_processor.HasFailedWithNullAnalysis)
                {   //Message to show that this kind of file is not able to refreshed its calculations.
                    // Processors that failed without an analysis get a notification asking the
                    // user to refresh.
                    p_application.GetService<NotificationService>().AddErrorNotification(
                        "Pipeline Pilot Calculation failed", "Please refresh the data to fill in the Pipeline Pilot calculated column(s).",
                        "The Pipeline Pilot protocol used by the calculated column cannot be called when the Spotfire Analyst client is opened at the same time as the DXP file.");
                }
            }

            // Later session changes are pushed to every processor, so their session stays in step
            // with the preference.
            dataFunctionConnectorPreference.SessionChangeEvent += L_preference_SessionChangeEvent;
        }

        private void L_preference_SessionChangeEvent(object sender, SessionChangeEventArgs e)
        {
            foreach (PipelinePilotMethodProcessor v_processor in m_processors)
            {
                v_processor.SessionID = e.SessionID;
            }
        }

        private List<PipelinePilotMethodProcessor> m_processors;
    }
}
