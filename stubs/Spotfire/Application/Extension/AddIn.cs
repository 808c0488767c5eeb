// Stands in for the host API: the add-in entry point and the registrars its Register* methods
// fill; the host runner reads what was registered from the ExtensionRegistry.
using System;
using System.Collections.Generic;

namespace Spotfire.Dxp.Application.Extension
{
    public abstract class AddIn
    {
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
                Types.Add(typeof(T));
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

        internal void Register(ExtensionRegistry registry)
        {
            RegisterPanels(registry.Panels);
            RegisterViews(registry.Views);
            RegisterTools(registry.Tools);
            RegisterPreferences(registry.Preferences);
            RegisterApplicationEventHandlers(registry.ApplicationEventHandlers);
        }
    }

    internal sealed class ExtensionRegistry
    {
        internal readonly AddIn.PanelRegistrar Panels = new AddIn.PanelRegistrar();
        internal readonly AddIn.ViewRegistrar Views = new AddIn.ViewRegistrar();
        internal readonly AddIn.ToolRegistrar Tools = new AddIn.ToolRegistrar();
        internal readonly AddIn.PreferenceRegistrar Preferences = new AddIn.PreferenceRegistrar();
        internal readonly AddIn.ApplicationEventHandlerRegistrar ApplicationEventHandlers = new AddIn.ApplicationEventHandlerRegistrar();
    }
}
