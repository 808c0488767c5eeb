/*
 * Keeps static per-session state for each event argument type T: one event handler per session id
 * and a first-in, first-out queue of pending connector actions. Because the class is a generic
 * static class, each closed type such as LDConnectorEventHandlersContainer<X> has its own
 * dictionaries and lock, so handlers for different argument types never meet. Every public member
 * takes the same lock, so subscribing, raising and queueing for a session are serialized across
 * threads. Actions queued with EnqueueOnStartAction are later pulled one at a time by
 * DequeueOnStartAction until it returns null.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    public static class LDConnectorEventHandlersContainer<T>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignConnectorEventHub));
        private static readonly Dictionary<string, EventHandler<T>> OnEventSubscriberBySession = new Dictionary<string, EventHandler<T>>();
        private static readonly Dictionary<string, Queue<ConnectorAction>> OnStartQueueActionBySession = new Dictionary<string, Queue<ConnectorAction>>();
        private static readonly object ThreadSafeLock = new object();

        public static void SubscribeToEvent(string sessiondId, EventHandler<T> handler)
        {
            lock (ThreadSafeLock)
            {
                // Indexer assignment replaces any earlier handler, so a session holds at most one
                // subscriber rather than a multicast chain.
                OnEventSubscriberBySession[sessiondId] = handler;
            }
        }

        public static void UnSubscribeToEvent(string sessiondId, EventHandler<T> onSaveTemplate)
        {
            lock (ThreadSafeLock)
            {
                if (OnEventSubscriberBySession.TryGetValue(sessiondId, out var val))
                {
                    // Delegate equality compares method and target, so passing a different handler
                    // leaves the current subscriber registered.
                    if (val == onSaveTemplate)
                    {
                        OnEventSubscriberBySession.Remove(sessiondId);
                    }
                }
            }
        }

        public static void RaiseEvent(string sessionId, T arg)
        {
            lock (ThreadSafeLock)
            {
                // The handler runs while the lock is held: other threads block until it returns,
                // while the same thread may call back in because the lock is reentrant.
                try {
                    if (OnEventSubscriberBySession.TryGetValue(sessionId, out var val))
                    {
                        // The sender is always null; exceptions thrown by the handler are logged
                        // below and never reach the caller.
                        val?.Invoke(null, arg);
                    }
                }
                catch(Exception e) 
                {
                    Logger.Error("Error during RaiseEvent for session " + sessionId + " ", e);
                }
            }
        }

        public static void EnqueueOnStartAction(ConnectorAction action, string sessionId)
        {
            lock (ThreadSafeLock)
            {
                var queue = GetOnStartActionSessionQueue(sessionId);
                queue.Enqueue(action);
            }
        }

        /// <summary>
        /// Takes no lock itself, so it must only be called from inside the lock held by its
        /// callers; an unknown session gets a new empty queue stored for it.
        /// </summary>
        private static Queue<ConnectorAction> GetOnStartActionSessionQueue(string sessionId)
        {
            if (!OnStartQueueActionBySession.TryGetValue(sessionId, out var queue))
            {
                queue = new Queue<ConnectorAction>();
                OnStartQueueActionBySession[sessionId] = queue;
            }

            return queue;
        }

        public static ConnectorAction DequeueOnStartAction(string sessionId)
        {
            ConnectorAction action = null;
            lock (ThreadSafeLock)
            {
                // Dequeuing for an unseen session still creates and stores an empty queue, then
                // returns null.
                var queue = GetOnStartActionSessionQueue(sessionId);
                if (queue.Count > 0)
                {
                    action = queue.Dequeue();
                }
            }
            return action;
        }
    }
}
