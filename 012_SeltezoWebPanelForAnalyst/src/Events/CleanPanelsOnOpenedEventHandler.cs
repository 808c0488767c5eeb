using log4net;
using MashupWebPanel.Core.Presenters;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using System;
using System.Reflection;

namespace Seltezo.WebPanelForAnalyst.Events
{
    public class CleanPanelsOnOpenedEventHandler : CustomApplicationEventHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CleanPanelsOnOpenedEventHandler));

        protected override void OnApplicationInstanceCreated(AnalysisApplication application)
        {
            base.OnApplicationInstanceCreated(application);
            application.DocumentChanged += Application_DocumentChanged;
        }

        private void Application_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            AnalysisApplication app = (AnalysisApplication)sender;
            // Nothing to inspect when no document is loaded.
            if (app.Document == null)
            {
                return;
            }
            var doc = app.Document;

            try
            {

                foreach (var page in doc.Pages)
                {

                    bool pageIsConnectorWebPanelPlaceHolder = false;
                    foreach (var panel in page.Panels)
                    {
                        Type panelType = panel.GetType();
                        if (panelType.FullName == "Spotfire.Dxp.Application.PanelStandIn")
                        {
                            PropertyInfo propInfo = panelType.GetProperty("MissingExtensionName", BindingFlags.NonPublic | BindingFlags.Instance);
                            if (propInfo != null)
                            {
                                string missingExtensionName = propInfo.GetValue(panel) as string;
                                //Hide Client automation panel previous behaviour generating warning due to missing extension.
                                if (!string.IsNullOrWhiteSpace(missingExtensionName) && missingExtensionName.Equals("Seltezo.WebPanelForWebPlayer.ConnectorWebPanel.ConnectorWebPanelForWebPlayer"))
                                {
                                    Logger.Info($"Hiding connector webplayer panel placeholder with missing extension {missingExtensionName}");
                                    // The replacement is shown only if the placeholder was
                                    // visible, so a hidden placeholder stays hidden and gets no
                                    // new panel; break stops at the first match on the page.
                                    pageIsConnectorWebPanelPlaceHolder = panel.Visible;
                                    panel.Visible = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (pageIsConnectorWebPanelPlaceHolder)
                    {

                        // An existing mashup panel on the page is reused rather than adding a
                        // second one.
                        if (!page.Panels.TryGetPanel(out MashupWebPanelPresenter panelMWPP))
                        {
                            //if no panel exists, create a new one
                            panelMWPP = page.Panels.AddNew<MashupWebPanelPresenter>();
                        }
                        if (panelMWPP != null)
                        {
                            panelMWPP.Visible = true;
                        }

                    }
                }
            }
            catch (Exception exc)
            {

                Logger.Warn($"Error while managing webplayer panel visibility", exc);
            }
        }
    }
}
