/*
 * Connects the pick-row tool to the 3D viewer view through static per-session tables that are
 * shared across the whole process. Each session id maps to at most one update handler. The tool
 * raises that handler synchronously with a null sender. The view subscribes its handler on
 * construction and removes it on dispose. A second table keeps a first-in, first-out queue of
 * connector actions for each session; the view fills it with viewer updates, and
 * DequeueOnStartAction drains it one action at a time.
 */
using System;
using System.Collections.Concurrent;
using Seltezo.DataSource.LiveDesign.Connector;
using log4net;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer.Events
{
    public static class LiveDesignThreedViewerEventHub
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignConnectorEventHub));

        private static readonly ConcurrentDictionary<string, EventHandler<UpdateViewerResultEventArg>> OnUpdateViewerSubscriberBySession = new ConcurrentDictionary<string, EventHandler<UpdateViewerResultEventArg>>();

        private static readonly ConcurrentDictionary<string, ConcurrentQueue<ConnectorAction>> OnStartQueueActionBySession = new ConcurrentDictionary<string, ConcurrentQueue<ConnectorAction>>();

        private static readonly object ThreadSafeLock = new object();

        public static void SubscribeToOnUpdateViewerEvent(string sessiondId, EventHandler<UpdateViewerResultEventArg> handler)
        {
            // Assigning by key replaces any handler already stored for the session, so only the
            // latest subscriber is called.
            OnUpdateViewerSubscriberBySession[sessiondId] = handler;
        }

        public static void UnSubscribeToOnUpdateViewerEvent(string sessiondId, EventHandler<UpdateViewerResultEventArg> onUpdateViewer)
        {
            // Removes the entry only when it still holds this same handler. Delegate equality
            // compares target and method, so a new method-group delegate for the same instance
            // method matches, while a handler stored later by another subscriber is kept.
            if (OnUpdateViewerSubscriberBySession.TryGetValue(sessiondId, out var value) && value == onUpdateViewer)
            {
                OnUpdateViewerSubscriberBySession.TryRemove(sessiondId, out var _);
            }
        }

        public static void RaiseOnUpdateViewerEvent(string sessionId, UpdateViewerResultEventArg arg)
        {
            // Handler exceptions are logged and swallowed, so the raising tool never sees them; a
            // session with no subscriber is ignored.
            try
            {
                if (OnUpdateViewerSubscriberBySession.TryGetValue(sessionId, out var eventHandler) && eventHandler != null)
                {
                    eventHandler.Invoke(null, arg);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Error during RaiseOnUpdateViewerEvent for session {sessionId} ", e);
            }
        }

        public static void EnqueueOnStartAction(ConnectorAction action, string sessionId)
        {
            var sessionQueue = GetOnStartActionSessionQueue(sessionId);
            sessionQueue.Enqueue(action);
        }

        private static ConcurrentQueue<ConnectorAction> GetOnStartActionSessionQueue(string sessionId)
        {
            // All callers for a session receive the same stored queue.
            return OnStartQueueActionBySession.GetOrAdd(sessionId, _ => new ConcurrentQueue<ConnectorAction>());
        }

        public static ConnectorAction DequeueOnStartAction(string sessionId)
        {
            ConnectorAction result = null;
            var sessionQueue = GetOnStartActionSessionQueue(sessionId);
            // An empty queue yields null, and the queue for the session is still created by this
            // call.
            if (sessionQueue.Count > 0)
            {
                sessionQueue.TryDequeue(out result);
            }

            return result;
        }
    }
}
