using log4net;
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataFunctionPanel
{
    public class DataFunctionsConnectorCustomPanelAddIn : AddIn
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataFunctionsConnectorCustomPanelAddIn));

        protected override void RegisterPanels(PanelRegistrar registrar)
        {
            base.RegisterPanels(registrar);

            // Each panel needs a matching view registration in RegisterViews, or the panel has no
            // view to show.
            registrar.Register<DataFunctionsCustomPanel>(new DataFunctionsCustomPanelFactory());

            LoginPanelFactory loginPanelFactory = new LoginPanelFactory();
            registrar.Register<LoginPanel>(loginPanelFactory);
        }

        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Maps the data-functions panel model to its view under the custom panel view type;
            // must pair with the panel registered in RegisterPanels.
            registrar.Register(typeof(CustomPanelView), typeof(DataFunctionsCustomPanel), typeof(DataFunctionsCustomPanelView));
            registrar.Register(typeof(CustomPanelView), typeof(LoginPanel), typeof(LoginPanelView));
        }

        protected override void RegisterTools(ToolRegistrar registrar)
        {
            base.RegisterTools(registrar);
            registrar.Register(new DataFunctionsTool());
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            // Registers the connector preference type by generic argument; it has no instance or
            // factory here.
            registrar.Register<Seltezo.DataFunctionCore.DataFunctionConnectorPreference>();
        }

    }
}
