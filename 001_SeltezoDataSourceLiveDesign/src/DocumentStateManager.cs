using Spotfire.Dxp.Framework.DocumentModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// Holds one DocumentStateManager per open document and disposes each one when it is replaced
    /// or when this manager is disposed.
    /// </summary>
    public class AnalysisApplicationStateManager
    {
        /// <summary>
        /// Hodl the state of each document opened in Spotfire
        /// </summary>
        public ConcurrentDictionary<Spotfire.Dxp.Application.Document, DocumentStateManager> DocumentStateManagersByDocument { get; set; } = new ConcurrentDictionary<Spotfire.Dxp.Application.Document, DocumentStateManager>();

        public void AddOrUpdate(Spotfire.Dxp.Application.Document document, DocumentStateManager documentStateManager)
        {
            // The replaced manager is disposed before the new one is stored, so the old document's
            // listeners and page states are released.
            if (DocumentStateManagersByDocument.TryRemove(document, out DocumentStateManager oldDocumentStateManager))
            {
                oldDocumentStateManager.Dispose();
            }
            DocumentStateManagersByDocument.TryAdd(document, documentStateManager);
        }
        #region Dispose

        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // A repeated Dispose call returns here, so each held manager is disposed only once.
            if (this._disposed)
                return;

            if (disposing)
            {
                foreach (var documentStateManager in this.DocumentStateManagersByDocument.Values)
                {
                    // Null entries are skipped.
                    documentStateManager?.Dispose();
                }
                DocumentStateManagersByDocument.Clear();
                // The dictionary is null after disposal, so this manager cannot take documents
                // again.
                DocumentStateManagersByDocument = null;
            }

            _disposed = true;
        }
        #endregion

    }

    /// <summary>
    /// Manage the state of the document (define fixed data plot, plots or action in the Spotfire document) 
    /// </summary>
    public class DocumentStateManager : IDisposable
    {
        private bool _disposed = false;

        /// <summary>
        /// Event manager used for reaction visualization
        /// </summary>
        public ExternalEventManager EventManager { get; set; }

        /// <summary>
        /// Contains all the livedesign_table database associated in the document with their Id.
        /// </summary>
        public Dictionary<Guid, ExternalEventManager> ExternalEventManagersByDataTable { get; set; } = new Dictionary<Guid, ExternalEventManager>();

        /// <summary>
        /// Contains the the state manager for document where fixed data plot or action has to be replace by livedesign plots or actions
        /// </summary>
        public List<Guid> LivedesignTablesStates { get; set; } = new List<Guid>();

        /// <summary>
        /// Contains all the page state manager associated in the document
        /// </summary>
        public Dictionary<Guid, PageStateManager> PageStateManagersByPage { get; set; } = new Dictionary<Guid, PageStateManager>();

        /// <summary>
        /// All page state manager associated by their Id
        /// </summary>
        public List<Guid> PageStates { get; set; } = new List<Guid>();
        /// <summary>
        /// Add a state manager associated to a page id
        /// </summary>
        /// <param name="pageId">page id</param>
        /// <returns>return the state manager for the page</returns>
        public PageStateManager AddPageStateManagerForAPage(Guid pageId)
        {
            PageStateManager pageStateManager = new PageStateManager();
            // Dictionary.Add throws on a page id that is already registered, before PageStates is
            // touched, so the two collections stay in step. Remove the old state first to replace
            // it.
            this.PageStateManagersByPage.Add(pageId, pageStateManager);
            this.PageStates.Add(pageId);
            return pageStateManager;
        }

        /// <summary>
        /// Use to remove and dispose a page state associated to a page id if it exists
        /// </summary>
        /// <param name="removedPageId">page id</param>
        public void RemoveAndDisposePageStateManager(Guid removedPageId)
        {
            // Does nothing when the page id is unknown. Otherwise the state is disposed and
            // dropped from both collections.
            if (this.PageStateManagersByPage.TryGetValue(removedPageId, out PageStateManager oldPageStateManager))
            {
                oldPageStateManager.Dispose();
                this.PageStateManagersByPage.Remove(removedPageId);
                this.PageStates.Remove(removedPageId);
            }
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (this._disposed)
                return;

            if (disposing)
            {
                // Releases the document-level listener first, then the per-table listeners, then
                // the page states. The dictionaries are unusable afterwards.
                EventManager?.Dispose();
                EventManager = null;
                foreach (KeyValuePair<Guid, ExternalEventManager> page in this.ExternalEventManagersByDataTable)
                {
                    page.Value?.Dispose();
                }
                ExternalEventManagersByDataTable = null;
                foreach (KeyValuePair<Guid, PageStateManager> page in this.PageStateManagersByPage)
                {
                    page.Value?.Dispose();
                }
                this.PageStateManagersByPage.Clear();
                this.PageStateManagersByPage = null;
            }

            _disposed = true;
        }
        #endregion
    }
}
