/*
 * Registers a LiveDesign connector diagnostic as a Spotfire tool that is always enabled and
 * supports prompting. The base class receives the fixed tool name, null and a menu category. The
 * bool constructor can instead pick the default category and logs which one it used. Running the
 * tool yields a single LiveDesignConnectorDiagnosticToolModel built from the running
 * AnalysisApplication.
 */
using System.Collections.Generic;
using Spotfire.Dxp.Application;
using log4net;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    public class LiveDesignConnectorDiagnosticTool : BaseLiveDesignTools
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignConnectorDiagnosticTool));

        private const string LiveDesignConnectorDiagnosticToolName = "LiveDesign Connector diagnostic";
        private static readonly string[] LiveDesignConnectorDiagnosticToolPath = new[] { "Seltezo", "Help" };

        /// <summary>
        /// In the Tools menu the tool uses the default category; otherwise it goes under the
        /// Seltezo &gt; Help submenu.
        /// </summary>
        private static MenuCategory GetSeltezoToolsMenuCategory(bool isInToolsMenu = false)
        {
            return isInToolsMenu ? MenuCategory.Default : MenuCategory.CreateCustom(LiveDesignConnectorDiagnosticToolPath);
        }

        /// <summary>
        /// The default constructor places the tool under Seltezo &gt; Help.
        /// </summary>
        public LiveDesignConnectorDiagnosticTool() : base(LiveDesignConnectorDiagnosticToolName, null, GetSeltezoToolsMenuCategory())
        {

        }

        public LiveDesignConnectorDiagnosticTool(bool isInToolsMenu) : base(LiveDesignConnectorDiagnosticToolName, null, GetSeltezoToolsMenuCategory(isInToolsMenu))
        {
            // For false the message reads "... created under Seltezo > Help tools menu", joining
            // the path segments with " > ".
            string msg = isInToolsMenu ? 
                $"LiveDesign Connector diagnostic tool created under Tools menu" : 
                $"LiveDesign Connector diagnostic tool created under {string.Join(" > ", LiveDesignConnectorDiagnosticToolPath)} tools menu";
            Logger.Info(msg);
        }

        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            return true;
        }

        protected override bool GetSupportsPromptingCore()
        {
            return true;
        }

        /// <summary>
        /// Yields lazily: the model is constructed only when the caller enumerates the result, once
        /// per enumeration.
        /// </summary>
        protected override IEnumerable<object> ExecuteAndPromptCore(AnalysisApplication context)
        {
            yield return new LiveDesignConnectorDiagnosticToolModel(context);
        }
    }
}
