/*
 * Subscribes to DocumentChanged once for each application instance. On every change with a loaded
 * document, it first removes a workaround data table if one exists. It then ensures that each page
 * holding either a placeholder for the missing analyst web panel or a MashupWebPanelPresenter also
 * has a ConnectorWebPanelForWebPlayer, with visibility copied from that panel. Any exception is
 * logged as a warning.
 */
using System;

using ClientAutomationCommon.Core;
using log4net;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Presenters;
using Spotfire.Dxp.Application;
using System.Reflection;
using Seltezo.WebPanelForWebPlayer.ConnectorWebPanel;

namespace Seltezo.WebPanelForWebPlayer.Events
{
    public class WebPlayerApplicationEventHandler : ApplicationHandler
    {
        // Log initialization
        private static readonly ILog Logger = LogManager.GetLogger(typeof(WebPlayerApplicationEventHandler));

        protected override void OnApplicationInstanceCreated(AnalysisApplication application)
        {
            base.OnApplicationInstanceCreated(application);

            application.DocumentChanged += ApplicationDocumentChanged;
            // Spotfire sometime doesn't save the settings of the Expandable panel when a panel is added with the same CustomTypeIdentifier,
            // So adding the panels in the update mashup panel instead
        }

        private void ApplicationDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // The cast assumes the event is raised by an AnalysisApplication.
            AnalysisApplication app = (AnalysisApplication)sender;
            if (app.Document == null)
            {
                return;
            }
            Document doc = app.Document;
            try
            {
                // The `== true` is needed because the null-conditional yields bool?. A missing
                // table gives false, and no table is removed.
                if(doc?.Data.Tables
                    .TryGetValue(MashupWebPanelApplicationContext.WorkaroundToDeleteTaleName, out var table) == true)
                {
                    doc?.Data.Tables.Remove(table);
                }

                //Same bug that in AnalysisPageHandler workaround to replace expandable panels
                foreach (var page in doc.Pages)
                {
                    // Reuses the page's existing web player panel or adds one, then always sets
                    // visibility. If both a placeholder and a mashup panel exist, the second call
                    // wins: for example, placeholder visible and mashup hidden leaves the panel
                    // hidden.
                    void CreateOrShowWebPlayerPanel(bool visible)
                    {
                        if (!page.Panels.TryGetPanel<ConnectorWebPanelForWebPlayer>(out ConnectorWebPanelForWebPlayer webPlayerPanel))
                        {
                            webPlayerPanel = page.Panels.AddNew<ConnectorWebPanelForWebPlayer>();
                        }
                        webPlayerPanel.Visible = visible;
                    }
                    foreach (var panel in page.Panels)
                    {
                        var panelType = panel.GetType();
                        // The placeholder type and its MissingExtensionName property are matched
                        // by name and read through reflection, with a non-public binding for the
                        // property. If the property is not found, the panel is skipped silently.
                        if (panelType.FullName == "Spotfire.Dxp.Application.PanelStandIn")
                        {
                            PropertyInfo prop = panelType.GetProperty("MissingExtensionName", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (prop != null)
                            {
                                string extName = (string)prop.GetValue(panel);
                                if (!String.IsNullOrWhiteSpace(extName) && extName.Equals("Seltezo.WebPanelForAnalyst.ConnectorWebPanel.ConnectorWebPanelForAnalyst"))
                                {
                                    CreateOrShowWebPlayerPanel(panel.Visible);
                                    // Stops at the first matching placeholder, right after
                                    // page.Panels may have grown, so the loop does not continue
                                    // over the changed collection.
                                    break;
                                }
                            }
                        }
                    }
                    if (page.Panels.TryGetPanel<MashupWebPanelPresenter>(out MashupWebPanelPresenter mashupPanel))
                    {
                        CreateOrShowWebPlayerPanel(mashupPanel.Visible);
                    }
                }
            }
            catch (Exception ex)
            {
                // A single catch surrounds all pages, so an error on one page leaves the later
                // pages unprocessed.
                Logger.Warn("Error while deleting no_table_infinite_loop spotfire issue workaround", ex);
            }

        }

    }
}
