/*
 * Keeps state for one Spotfire page: a page-wide external event manager created at construction,
 * event managers keyed by panel type, the tracked panel types, and 3D panels whose visibility
 * event is subscribed. Dispose releases every event manager once, then sets the page-wide manager
 * and the map to null.
 */
using System;
using System.Collections.Generic;
using Seltezo.DataSource.LiveDesign.ThreedViewer;
using Spotfire.Dxp.Framework.DocumentModel;

namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// PageStateManager allows to keep track of:
    /// 1) all the external event managers allocated for this Spotfire page
    /// 2) all the panel states of this page
    /// </summary>
    public class PageStateManager : IDisposable
    {
        public ExternalEventManager EventManager { get; set; }
        /// <summary>
        /// Dispose disposes each value, clears the map and then sets it to null, so callers must
        /// not use it afterwards.
        /// </summary>
        public Dictionary<TypeIdentifier, ExternalEventManager> ExternalEventManagersByPanel { get; set; } =
            new Dictionary<TypeIdentifier, ExternalEventManager>();
        public List<TypeIdentifier> PanelStates { get; set; } = new List<TypeIdentifier>();
        public List<ThreedViewerCustomPanel> VisibilityEventSubscribedOnThreedPanels { get; set; } =
            new List<ThreedViewerCustomPanel>();

        private bool _disposed;

        public PageStateManager()
        {
            EventManager = new ExternalEventManager();
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here without touching the members that are already
            // null.
            if (_disposed)
                return;

            if (disposing)
            {
                EventManager?.Dispose();
                EventManager = null;

                foreach (var key in ExternalEventManagersByPanel)
                {
                    key.Value?.Dispose();
                }

                ExternalEventManagersByPanel.Clear();
                ExternalEventManagersByPanel = null;
            }

            _disposed = true;
        }
    }
}
