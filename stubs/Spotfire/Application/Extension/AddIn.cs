// Stands in for the host API: the add-in entry point and the registrars its Register* methods
// fill; the host runner reads what was registered from the ExtensionRegistry.
using System;
using System.Collections.Generic;

namespace Spotfire.Dxp.Application.Extension
{
    public abstract partial class AddIn
    {
        public sealed class DataSourceRegistrar
        {
            /// <summary>
            /// Data source type by its type identifier's name.
            /// </summary>
            internal readonly Dictionary<string, Type> DataSources = new Dictionary<string, Type>();

            public void Register<T>(CustomTypeIdentifier typeIdentifier, Spotfire.Dxp.Framework.License.LicensedFunction licensedFunction = null) where T : CustomDataSource, new()
            {
                // The licensed function argument is ignored here, so a data source is registered
                // whether or not any licence grants it.
                DataSources[typeIdentifier.Name] = typeof(T);
            }
        }

        public sealed class PanelRegistrar
        {
            internal readonly List<IPanelFactory> Factories = new List<IPanelFactory>();

            public void Register<T>(CustomPanelFactory<T> factory) where T : CustomPanel
            {
                Factories.Add(factory);
            }
        }

        public sealed class ViewRegistrar
        {
            /// <summary>
            /// (kind of view, model type) to view type.
            /// </summary>
            internal readonly Dictionary<Tuple<Type, Type>, Type> Views = new Dictionary<Tuple<Type, Type>, Type>();

            public void Register(Type viewKind, Type modelType, Type viewType)
            {
                // A later registration for the same view kind and model type replaces the earlier
                // view type.
                Views[Tuple.Create(viewKind, modelType)] = viewType;
            }
        }

        public sealed class ToolRegistrar
        {
            internal readonly List<ITool> Tools = new List<ITool>();

            public void Register<T>(CustomTool<T> tool)
            {
                Tools.Add(tool);
            }
        }

        public sealed class PreferenceRegistrar
        {
            internal readonly HashSet<Type> Types = new HashSet<Type>();

            public void Register<T>() where T : CustomPreference, new()
            {
                // The set keeps a preference type only once, however often it is registered.
                Types.Add(typeof(T));
            }
        }

        public sealed class ValueRendererRegistrar
        {
            internal readonly List<IValueRendererFactory> Factories = new List<IValueRendererFactory>();

            public void Register<TRenderer, TSettings>(CustomValueRendererFactory<TRenderer, TSettings> factory)
                where TRenderer : CustomValueRenderer
                where TSettings : CustomValueRendererSettings
            {
                Factories.Add(factory);
            }
        }

        public sealed class ApplicationEventHandlerRegistrar
        {
            internal readonly List<CustomApplicationEventHandler> Handlers = new List<CustomApplicationEventHandler>();

            public void Register(CustomApplicationEventHandler handler)
            {
                Handlers.Add(handler);
            }
        }

        protected virtual void RegisterPanels(PanelRegistrar registrar)
        {
        }

        protected virtual void RegisterViews(ViewRegistrar registrar)
        {
        }

        protected virtual void RegisterTools(ToolRegistrar registrar)
        {
        }

        protected virtual void RegisterPreferences(PreferenceRegistrar registrar)
        {
        }

        protected virtual void RegisterApplicationEventHandlers(ApplicationEventHandlerRegistrar registrar)
        {
        }

        protected virtual void RegisterDataSources(DataSourceRegistrar registrar)
        {
        }

        /// <summary>
        /// Called once the application's services exist.
        /// </summary>
        protected virtual void OnAnalysisServicesRegistered(ServiceProvider serviceProvider)
        {
        }

        internal void RaiseAnalysisServicesRegistered(ServiceProvider serviceProvider)
        {
            OnAnalysisServicesRegistered(serviceProvider);
        }

        protected virtual void RegisterValueRenderers(ValueRendererRegistrar registrar)
        {
        }

        /// <summary>
        /// Each Register* override is called once, in this fixed order, and each fills its own
        /// registrar of the given registry. No licence is checked and duplicate list entries are
        /// kept.
        /// </summary>
        internal void Register(ExtensionRegistry registry)
        {
            RegisterPanels(registry.Panels);
            RegisterViews(registry.Views);
            RegisterTools(registry.Tools);
            RegisterPreferences(registry.Preferences);
            RegisterApplicationEventHandlers(registry.ApplicationEventHandlers);
            RegisterValueRenderers(registry.ValueRenderers);
            RegisterDataSources(registry.DataSources);
            RegisterDataFunctionExecutors(registry.DataFunctionExecutors);
            RegisterColumnMethods(registry.ColumnMethods);
        }
    }

    internal sealed partial class ExtensionRegistry
    {
        internal readonly AddIn.PanelRegistrar Panels = new AddIn.PanelRegistrar();
        internal readonly AddIn.ViewRegistrar Views = new AddIn.ViewRegistrar();
        internal readonly AddIn.ToolRegistrar Tools = new AddIn.ToolRegistrar();
        internal readonly AddIn.PreferenceRegistrar Preferences = new AddIn.PreferenceRegistrar();
        internal readonly AddIn.ApplicationEventHandlerRegistrar ApplicationEventHandlers = new AddIn.ApplicationEventHandlerRegistrar();
        internal readonly AddIn.ValueRendererRegistrar ValueRenderers = new AddIn.ValueRendererRegistrar();
        internal readonly AddIn.DataSourceRegistrar DataSources = new AddIn.DataSourceRegistrar();
    }

    /// <summary>
    /// The application's services, as handed to an add-in.
    /// </summary>
    public sealed class ServiceProvider : IServiceProvider
    {
        private readonly IServiceProvider m_services;

        internal ServiceProvider(IServiceProvider services)
        {
            m_services = services;
        }

        public object GetService(Type serviceType)
        {
            return m_services.GetService(serviceType);
        }
    }
}
