using System.Drawing;
using ClientAutomationCommon.Core;
using MashupWebPanel.Core.Context;
using MashupWebPanel.Core.Presenters;
using MashupWebPanel.Core.Views;
using Spotfire.Dxp.Application.Extension;

namespace MashupWebPanel.Core.Addin
{
    /// <summary>
    /// Base of an analyst add-in with web panels: registers the web panel the add-in's tools
    /// navigate, its view and the web panel preference.
    /// </summary>
    public abstract class WebPanelForAnalystAddInBase : AddIn
    {
        /// <summary>
        /// Icon of the add-in's menu group.
        /// </summary>
        protected Image MenuGroupIcon { get; set; }

        protected override void RegisterPanels(PanelRegistrar registrar)
        {
            base.RegisterPanels(registrar);
            registrar.Register(new MashupWebPanelFactory(MashupWebPanelApplicationContext.GetToolIcon()));
        }

        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            ConnectorWebPanelView.Register<MashupWebPanelPresenter>(registrar);
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            Preference.RegisterPreference(registrar);
        }
    }
}
