/*
 * Registers this add-in's extensions with the Spotfire host: two custom panels and their views, a
 * login form view, a data function executor, calculated-column methods, an application event
 * handler, a tool and a preference. One method processor is created with the add-in and handed
 * both to every registered column method and to the application handler, so whatever the handler
 * sets on it is seen by all those methods. Each override calls the base registration before adding
 * its own entries.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Seltezo.DataFunctionCore;
using Seltezo.DataFunctionCore.Method;
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataFunctionPanel
{
    public class DataFunctionsConnectorCustomPanelAddIn : AddIn
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataFunctionsConnectorCustomPanelAddIn));

        /// <summary>
        /// The calculated-column functions take the protocol path and then 1 to this many columns.
        /// </summary>
        private const int MaxMethodParameterCount = 10;

        /// <summary>
        /// Shared by the calculated-column functions; the application handler gives it the server
        /// and session.
        /// </summary>
        private readonly PipelinePilotMethodProcessor m_methodProcessor = new PipelinePilotMethodProcessor();

        protected override void RegisterPanels(PanelRegistrar registrar)
        {
            base.RegisterPanels(registrar);

            registrar.Register<DataFunctionsCustomPanel>(new DataFunctionsCustomPanelFactory());

            LoginPanelFactory loginPanelFactory = new LoginPanelFactory();
            registrar.Register<LoginPanel>(loginPanelFactory);
        }

        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Each call maps a model type to the view type the host shows for it within a view
            // category: both panels use the custom panel view category, while the login model is
            // shown as a Windows Forms form.
            registrar.Register(typeof(CustomPanelView), typeof(DataFunctionsCustomPanel), typeof(DataFunctionsCustomPanelView));
            registrar.Register(typeof(CustomPanelView), typeof(LoginPanel), typeof(LoginPanelView));
            registrar.Register(typeof(Form), typeof(LoginModel), typeof(LoginView));
        }

        protected override void RegisterDataFunctionExecutors(DataFunctionExecutorRegistrar registrar)
        {
            base.RegisterDataFunctionExecutors(registrar);
            // The executor is registered under the identifier taken from TypeIdentifierFactory.
            registrar.Register(TypeIdentifierFactory.PipelinePilotExecutor, new PipelinePilotExecutor());
        }

        protected override void RegisterColumnMethods(ColumnMethodRegistrar registrar)
        {
            base.RegisterColumnMethods(registrar);
            // Each count from 1 to 10 registers numeric, string, date and binary variants, so 40
            // column methods in all; for example, count 3 yields four methods that each take three
            // columns after the protocol path.
            for (int l_count = 1; l_count <= MaxMethodParameterCount; l_count++)
            {
                registrar.Register(new PipelinePilotNumericMethod(l_count, m_methodProcessor));
                registrar.Register(new PipelinePilotStringMethod(l_count, m_methodProcessor));
                registrar.Register(new PipelinePilotDateMethod(l_count, m_methodProcessor));
                registrar.Register(new PipelinePilotBinaryMethod(l_count, m_methodProcessor));
            }
        }

        protected override void RegisterApplicationEventHandlers(ApplicationEventHandlerRegistrar registrar)
        {
            base.RegisterApplicationEventHandlers(registrar);
            // The list holds only the shared processor, the same instance given to every column
            // method above.
            registrar.Register(new ApplicationHandler(new List<PipelinePilotMethodProcessor> { m_methodProcessor }));
        }

        protected override void RegisterTools(ToolRegistrar registrar)
        {
            base.RegisterTools(registrar);
            registrar.Register(new DataFunctionsTool());
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            registrar.Register<Seltezo.DataFunctionCore.DataFunctionConnectorPreference>();
        }

    }
}
