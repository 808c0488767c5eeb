/*
 * Defines a persistable Spotfire panel type and makes sure it exists and is shown once a document
 * is opened. After opening, the active page is used, or the first page when none is active. An
 * existing panel of this type on that page is reused, otherwise one is added, and then it is made
 * visible. Serialization goes through the base class via the protected constructor.
 */
using MashupWebPanel.Core.Presenters;
using MashupWebPanel.Core.Views;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Persistence;
using System;
using System.Runtime.Serialization;

namespace Seltezo.WebPanelForAnalyst.ConnectorWebPanel
{
    [PersistenceVersion(1, 0)]
    [Serializable]
    public class ConnectorWebPanelForAnalyst : MashupWebPanel.Core.Presenters.ConnectorWebPanel
    {
        #region Constructors

        public ConnectorWebPanelForAnalyst() : base()
        {
        }

        /// <summary>
        /// Lets saved documents rebuild the panel; all stored state is restored by the base
        /// constructor.
        /// </summary>
        protected ConnectorWebPanelForAnalyst(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region Public methods

        protected override void DisplayPanelAfterOpenDocument(AnalysisApplication app)
        {
            Page page = app.Document.ActivePageReference != null ? app.Document.ActivePageReference : app.Document.Pages[0];
            //create a new MWP connector panel if none was found
            if (!page.Panels.TryGetPanel(out ConnectorWebPanelForAnalyst panelMWPP))
            {
                panelMWPP = page.Panels.AddNew<ConnectorWebPanelForAnalyst>();
            }
            if (!panelMWPP.Visible)
            {
                panelMWPP.Visible = true;
            }
        }
        public override TypeIdentifier GetPanelTypeId(string panelNickname)
        {
            return base.GetPanelTypeId(panelNickname);
        }

        #endregion
    }
}
