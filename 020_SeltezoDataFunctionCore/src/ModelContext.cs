using Spotfire.Dxp.Application;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// What the connector's models work with: the Pipeline Pilot client, the application and the
    /// preference values.
    /// </summary>
    public class ModelContext
    {
        public ModelContext(PipelineClient p_pipelineClient, AnalysisApplication p_analysisApplication, DataFunctionConnectorPreference.Data p_preferenceData)
        {
            PipelineClient = p_pipelineClient;
            AnalysisApplication = p_analysisApplication;
            PreferenceData = p_preferenceData;
        }

        public PipelineClient PipelineClient { get; }
        public AnalysisApplication AnalysisApplication { get; }
        public DataFunctionConnectorPreference.Data PreferenceData { get; }
    }
}
