using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;

namespace ClientAutomationCommon.Core
{
    /// <summary>
    /// Creates the document properties the Python tool reads and writes, when missing.
    /// </summary>
    public class InitializeRequiredPropertiesTool : CustomTool<AnalysisApplication>
    {
        public InitializeRequiredPropertiesTool()
            : base("Initialize Required Properties")
        {
        }

        protected override void ExecuteCore(AnalysisApplication p_context)
        {
            new ApplicationHandler().CreateRequiredProperties(p_context);
        }
    }
}
