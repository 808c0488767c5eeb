/*
 * Spotfire add-in that registers a LoginPanel, built by LoginPanelFactory, and binds it to
 * LoginPanelView as its CustomPanelView, so the panel gets both its model and its view.
 */
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.ApplicationModel;


namespace Seltezo.DataFunctionPanel
{
    public class DataFunctionConnectorWebPanelAddIn : AddIn
    {
        protected override void RegisterPanels(PanelRegistrar p_registrar)
        {
            base.RegisterPanels(p_registrar);

            LoginPanelFactory l_loginPanelFactory = new LoginPanelFactory();
            // The registrar builds LoginPanel instances through this factory.
            p_registrar.Register<LoginPanel>(l_loginPanelFactory);
        }

        protected override void RegisterViews(ViewRegistrar p_registrar)
        {
            base.RegisterViews(p_registrar);

            // The arguments are the view kind, then the panel type, then the view class.
            p_registrar.Register(typeof(CustomPanelView), typeof(LoginPanel), typeof(LoginPanelView));

        }
    }
}
