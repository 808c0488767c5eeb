/*
 * Extends the base prompt model with the extra values the assistant needs: the Python and
 * LiveDesign versions, the save-password choice and the host application. It also tightens
 * validation so that a destination table name is required.
 */
using Seltezo.Framework.PythonBindings;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.SmartSearch;
using Seltezo.MoleculeConverter.Common;
using log4net;
using RDKit;
using Shared.CommonGUI;
using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign.Assistant
{
    public class LiveDesignDataSourcePromptModelForAssistant : LiveDesignDataSourcePromptModel
    {
        public string PythonVersion { get; set; }
        public string LiveDesignVersion { get; set; }
        public bool SavePassword { get; set; }
        public AnalysisApplication Application { get; set; }

        /// <summary>
        /// Short-circuits: if base validation fails, the table check and its log entry are skipped.
        /// </summary>
        public override bool Validate()
        {
            return base.Validate() && ValidateExportDataTable();
        }

        private bool ValidateExportDataTable()
        {
            // Null, empty or whitespace-only names fail, and each failed check is logged as an
            // error.
            var ok = !string.IsNullOrWhiteSpace(DestinationDataTable);
            if (!ok)
            {
                Logger.Error("Export data table has empty value");
            }
            return ok;
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignDataSourcePromptModelForAssistant));
    }
}
