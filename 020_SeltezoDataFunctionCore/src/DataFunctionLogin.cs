using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// Signs in to the Pipeline Pilot server of the preferences, so that the data functions of
    /// the documents opened next find a session. Failures throw a DataFunctionException.
    /// </summary>
    public class DataFunctionLogin
    {
        public void ProcessLogin(AnalysisApplication p_application, string p_username, string p_password)
        {
            ModelContext l_context = CreateModelContext(p_application);
            new LoginModel(p_username, p_password, l_context.PreferenceData.BaseURLServer).Process(l_context, false);
        }

        public void ProcessLogin(AnalysisApplication p_application, string p_sessionId)
        {
            ModelContext l_context = CreateModelContext(p_application);
            new LoginModel(l_context.PreferenceData).ProcessWithSessionID(l_context, p_sessionId);
        }

        private static ModelContext CreateModelContext(AnalysisApplication p_application)
        {
            DataFunctionConnectorPreference l_preference = p_application.GetService<PreferenceManager>().GetPreference<DataFunctionConnectorPreference>();
            return new ModelContext(new PipelineClient(), p_application, new DataFunctionConnectorPreference.Data(l_preference, p_application));
        }
    }
}
