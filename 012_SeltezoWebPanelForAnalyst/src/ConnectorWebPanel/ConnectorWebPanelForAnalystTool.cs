/*
 * Menu tool that starts a new document with the analyst connector panel and is shown only when the
 * client automation DebugMode preference is on. Before handing off to the base behaviour, it asks
 * the user to confirm closing any open document. When that document is marked dirty, the prompt
 * warns about unsaved changes.
 */
using log4net;
using Seltezo.WebPanelForAnalyst.Properties;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Tools;
using MashupWebPanel.Core.Utils;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.Preferences;
using System.Windows.Forms;

namespace Seltezo.WebPanelForAnalyst.ConnectorWebPanel
{
    public class ConnectorWebPanelForAnalystTool : ConnectorWebPanelTool
    {
        private bool? IsVisible { get; set; }
        public ConnectorWebPanelForAnalystTool() : base("New document [Beta]", MashupWebPanelLicense.Functions.seltezoWPLicense
            , "Seltezo", "Help", "Debug")
        { }

        protected override bool IsVisibleCore(AnalysisApplication context)
        {
            // Evaluated once and cached per tool instance.
            if (!IsVisible.HasValue)
            {
                var pref = context.GetService<PreferenceManager>().GetPreference<ClientAutomationCommon.Core.Preference>();
                IsVisible = pref.DebugMode;
            }
            return IsVisible.Value;
        }

        protected override string GetDefaultFilePath(AnalysisApplication app)
        {
            // Falls back to the built-in default start document id when the base finds no path.
            return base.GetDefaultFilePath(app) ?? Constants.DefaultStartDocumentId;
        }

        protected override void ShowPanel(AnalysisApplication context)
        {
            base.ShowTypedPanel<ConnectorWebPanelForAnalyst>(context);
        }

        protected override void ExecuteCore(AnalysisApplication context)
        {
            if (context.Document != null)
            {
                string messageText;
                // Missing metadata is treated as clean, so only the short message is shown.
                if (context.DocumentMetadata != null && context.DocumentMetadata.IsDirty)
                {
                    messageText = "The current document will be closed without being saved.\nIf you want to save it, please click Cancel and save it before to proceed.";
                }
                else
                {
                    messageText = "The current document will be closed";
                }
                // Cancel returns before base.ExecuteCore and leaves the current document
                // untouched; OK continues.
                if (MessageBox.Show(messageText, MashupWebPanelApplicationContext.PopupTitle, MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                {
                    return;
                }
            }
            base.ExecuteCore(context);
        }
    }
}
