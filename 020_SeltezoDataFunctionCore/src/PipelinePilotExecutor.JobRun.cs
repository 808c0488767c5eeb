using System;
using Spotfire.Dxp.Data.DataFunctions;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataFunctionCore
{
    public sealed partial class PipelinePilotExecutor
    {
        /// <summary>
        /// Runs the job and waits for its end, checking for a cancel at each poll; a cancel
        /// releases the job, any other failure ends in LogError.
        /// </summary>
        private void StartAndWaitJob(DataFunctionInvocation p_invocation, PipelineClient p_client, PipelineJob p_job)
        {
            try
            {
                p_client.StartAndWaitJob(p_job, () =>
                {
                    ProgressService.CurrentProgress.TryReportProgress();
                    ProgressService.CurrentProgress.CheckCancel();
                });
            }
            catch (CanceledException)
            {
                p_job.ReleaseJob();
                throw;
            }
            catch (Exception ex)
            {
                LogError($"Data function {p_invocation.DataFunctionDefinition.FunctionName} protocol run failed", ex);
            }
        }
    }
}
