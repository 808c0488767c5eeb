/*
 * Builds the two-page import wizard and gives both pages the same model, so the connection page's
 * server URL and credentials reach the report selection page.
 */
using Seltezo.DataSource.LiveDesign.Assistant;
using Spotfire.Dxp.Web.Forms;

namespace Seltezo.DataSource.LiveDesign.Web.Assistant
{
    public class LiveDesignImportLiveReportAssistantWebDialog : CustomWizardPromptControl
    {
        public LiveDesignImportLiveReportAssistantWebDialog(ImportLiveDesignReportModel model)
        {
            AddPage(new LiveDesignImportLiveReportAssistantConnexionDialogPage(model));
            AddPage(new LiveDesignImportLiveReportAssistantDialogPage(model));
        }
    }
}
