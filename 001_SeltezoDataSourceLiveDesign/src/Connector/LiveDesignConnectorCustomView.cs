using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    /// <summary>
    /// Web view of the LiveDesign Connector panel: serves the panel's page and hands its calls to
    /// the panel's public methods.
    /// </summary>
    public class LiveDesignConnectorCustomView : CustomPanelView<LiveDesignConnectorCustomPanel>
    {
        public LiveDesignConnectorCustomView(LiveDesignConnectorCustomPanel model) : base(model)
        {
        }
    }
}
