// Stands in for the host API: handlers of document node property changes. A node reports a change
// of one of its properties with OnPropertyChanged; every live event manager whose trigger names that
// node and property runs its handler at once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spotfire.Dxp.Framework.DocumentModel
{
    public delegate void ExternalEventHandler();

    public delegate void InternalEventHandler(DocumentNode node, PropertyName propertyName);

    public abstract partial class DocumentNode
    {
        private static readonly List<EventManagerBase> LiveManagers = new List<EventManagerBase>();

        /// <summary>
        /// Where a node declares the handlers it keeps for its own life.
        /// </summary>
        protected virtual void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
        }

        /// <summary>
        /// Called by the host once the node is in place (a panel added to a page).
        /// </summary>
        internal void DeclareInternalEventHandlers()
        {
            DeclareInternalEventHandlers(new InternalEventManager());
        }

        internal static void Register(EventManagerBase manager, bool live)
        {
            lock (LiveManagers)
            {
                if (live)
                    LiveManagers.Add(manager);
                else
                    LiveManagers.Remove(manager);
            }
        }

        /// <summary>
        /// Runs the handlers whose trigger names this node and property.
        /// </summary>
        internal void OnPropertyChanged(PropertyName name)
        {
            List<EventManagerBase> managers;
            lock (LiveManagers)
                managers = LiveManagers.ToList();
            foreach (EventManagerBase manager in managers)
                manager.Raise(this, name);
        }
    }

    public abstract class EventManagerBase : IDisposable
    {
        private readonly List<Tuple<Trigger, Action<DocumentNode, PropertyName>>> m_handlers = new List<Tuple<Trigger, Action<DocumentNode, PropertyName>>>();

        internal EventManagerBase()
        {
            DocumentNode.Register(this, true);
        }

        internal void Add(Trigger trigger, Action<DocumentNode, PropertyName> handler)
        {
            lock (m_handlers)
                m_handlers.Add(Tuple.Create(trigger, handler));
        }

        internal void Raise(DocumentNode node, PropertyName name)
        {
            List<Tuple<Trigger, Action<DocumentNode, PropertyName>>> handlers;
            lock (m_handlers)
                handlers = m_handlers.Where(h => h.Item1.Properties.Any(p => p.Item1 == node && p.Item2 == name)).ToList();
            foreach (Tuple<Trigger, Action<DocumentNode, PropertyName>> handler in handlers)
                handler.Item2(node, name);
        }

        public void Dispose()
        {
            DocumentNode.Register(this, false);
        }
    }

    public sealed class ExternalEventManager : EventManagerBase
    {
        public void AddEventHandler(ExternalEventHandler externalEventHandler, params Trigger[] triggers)
        {
            foreach (Trigger trigger in triggers)
                Add(trigger, (node, name) => externalEventHandler());
        }
    }

    public sealed class InternalEventManager : EventManagerBase
    {
        internal InternalEventManager()
        {
        }

        public void AddEventHandler(InternalEventHandler internalEventHandler, params Trigger[] triggers)
        {
            foreach (Trigger trigger in triggers)
                Add(trigger, (node, name) => internalEventHandler(node, name));
        }
    }
}
