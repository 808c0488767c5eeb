/*
 * Tracks, per Spotfire analysis application and per open document, the LiveDesign-related data
 * tables, the pages and any 3D viewer panels, and reacts when they change. When an application
 * instance is created it hooks document-changed, closing and exiting events. On each document
 * change it builds a fresh DocumentStateManager on the application thread and attaches property
 * triggers to the table collection, to each LiveDesign table's Refreshing flag, to the page
 * collection and to each page's panels. A finished table refresh queues a tag import from the
 * LiveDesign report metadata and a redraw of the active page's LiveDesign renderers, and metadata
 * failures become user notifications. When the document is switched or closed, or no page shows a
 * visible 3D viewer panel, a purge flag is written for the current user, and closing or exiting
 * disposes the matching state managers held in two concurrent dictionaries keyed by application.
 */
using Seltezo.DataSource.LiveDesign.ThreedViewer;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.LiveReportDetails;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.DataOperations;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PanelCollection = Spotfire.Dxp.Application.PanelCollection;
using System.Collections.Concurrent;

namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// Derives from CustomApplicationEventHandler; OnApplicationInstanceCreated is the entry point
    /// from which every other handler here is attached.
    /// </summary>
    public class LiveDesignDataSourceApplicationEventHandler : CustomApplicationEventHandler
    {
        /// <summary>
        /// Holds one AnalysisApplicationStateManager per application instance, added at creation
        /// and removed and disposed on exit; it holds the per-document managers that the event
        /// handlers look up.
        /// </summary>
        private ConcurrentDictionary<AnalysisApplication, AnalysisApplicationStateManager> _analysisApplicationStateManagerByApplication =
                new ConcurrentDictionary<AnalysisApplication, AnalysisApplicationStateManager>();

        /// <summary>
        /// Holds the last document seen per application, seeded at instance creation;
        /// HandleNewDocumentOpened compares against it to detect a switch, and DocumentClosing
        /// drops the entry.
        /// </summary>
        private ConcurrentDictionary<AnalysisApplication, Document> _previousDocumentOpened =
                new ConcurrentDictionary<AnalysisApplication, Document>();
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignDataSourceApplicationEventHandler));

        /// <summary>
        /// Attaches the three application-level handlers and seeds both dictionaries; TryAdd leaves
        /// an existing entry untouched if the same application arrives twice.
        /// </summary>
        protected override void OnApplicationInstanceCreated(AnalysisApplication application)
        {
            base.OnApplicationInstanceCreated(application);
            application.DocumentClosing += Application_DocumentClosing;
            application.DocumentChanged += Application_DocumentChanged;
            application.Exiting += Application_Exiting;
            // application.Document may still be null here; a later DocumentChanged with a real
            // document then differs from null, counts as a switch and triggers a purge.
            _previousDocumentOpened.TryAdd(application, application.Document);
            _analysisApplicationStateManagerByApplication.TryAdd(application, new AnalysisApplicationStateManager());
            LiveDesignDataSourceContext.GetPreferences(application);
        }

        /// <summary>
        /// Detaches the handlers attached at creation, then removes and disposes the application's
        /// state manager; a second Exiting for the same application finds no entry and disposes
        /// nothing.
        /// </summary>
        private void Application_Exiting(object sender, AnalysisApplicationExitingEventArgs e)
        {
            AnalysisApplication currentApplication = sender as AnalysisApplication;
            if (currentApplication != null)
            {
                currentApplication.Exiting -= Application_Exiting;
                currentApplication.DocumentClosing -= Application_DocumentClosing;
                currentApplication.DocumentChanged -= Application_DocumentChanged;
                if (this._analysisApplicationStateManagerByApplication.TryRemove(currentApplication, out var toRemove))
                {
                    toRemove.Dispose();
                }
            }
        }

        /// <summary>
        /// Rebuilds all per-document tracking whenever the application's document changes. The work
        /// is handed to the application thread, and the outer and inner try blocks log errors from
        /// the dispatch and from the work itself, so neither escapes the event.
        /// </summary>
        protected void Application_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            try
            {
                AnalysisApplication currentApplication = sender as AnalysisApplication;
                if (currentApplication != null && _analysisApplicationStateManagerByApplication.TryGetValue(currentApplication, out var analysisApplicationStateManager))
                {
                    // If no ApplicationThread service is available, the null-conditional call
                    // skips the whole rebuild.
                    currentApplication.GetService<ApplicationThread>()?.Invoke(delegate
                    {
                        try
                        {
                            if (currentApplication.Document != null)
                            {
                                // Runs before table ids are collected and before the new handlers
                                // are attached, so tables removed here are never recorded or
                                // subscribed.
                                RemoveToDeleteTable(currentApplication.Document);
                                HandleNewDocumentOpened(currentApplication);
                                // A new DocumentStateManager is passed for the current document
                                // and then read back through TryGetValue, so the steps below work
                                // on whichever manager the dictionary now holds.
                                analysisApplicationStateManager.AddOrUpdate(currentApplication.Document, new DocumentStateManager());
                                if (analysisApplicationStateManager.DocumentStateManagersByDocument.TryGetValue(currentApplication.Document, out var documentStateManager))
                                {
                                    // Tracked table ids are emptied so
                                    // HandleSubscriptionForTheDataTables can refill them. The
                                    // fresh EventManager must be set before the table and
                                    // page-collection subscriptions, which add their handlers to
                                    // it.
                                    documentStateManager.LivedesignTablesStates.Clear();
                                    documentStateManager.EventManager = new ExternalEventManager();
                                    HandleSubscriptionForTheDataTables(currentApplication, documentStateManager);
                                    HandleSubscriptionOnTheNewPages(currentApplication, documentStateManager);
                                    // Existing pages are handled after the page-collection trigger
                                    // is in place; each page gets its own PageStateManager, whose
                                    // EventManager carries that page's handlers.
                                    HandleSuscriptionOnExistingPages(currentApplication, documentStateManager);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error while executing Application_DocumentChanged  on opening document", ex);
                        }
                        return;
                    });
                }
            }
            catch (Exception e1)
            {
                Logger.Error("Error on DocumentChanged", e1);
            }
        }

        /// <summary>
        /// Gives every page already in the document a PageStateManager, creating one when missing,
        /// and subscribes to its panels; with no pages nothing happens.
        /// </summary>
        private void HandleSuscriptionOnExistingPages(AnalysisApplication currentApplication, DocumentStateManager documentStateManager)
        {
            if (currentApplication.Document != null && currentApplication.Document.Pages != null && currentApplication.Document.Pages.Count > 0)
            {
                foreach (var page in currentApplication.Document.Pages)
                {
                    if (!documentStateManager.PageStateManagersByPage.TryGetValue(page.Id, out var pageStateManager))
                    {
                        pageStateManager = documentStateManager.AddPageStateManagerForAPage(page.Id);
                    }

                    SubscribeOnAllPanelsOfAPage(currentApplication, pageStateManager, page);
                }
            }
        }

        /// <summary>
        /// Removes the closing document's manager from the application's state. Only when that
        /// removal succeeds are the 3D viewer state purged, the previous-document record removed
        /// and the manager disposed. Errors are logged, not rethrown.
        /// </summary>
        private void Application_DocumentClosing(object sender, ClosingEventArgs<Document> e)
        {
            Logger.Debug("Application_DocumentClosing executing");
            try
            {
                AnalysisApplication analysisApplication = sender as AnalysisApplication;
                if (analysisApplication != null && analysisApplication.Document != null)
                {
                    if (_analysisApplicationStateManagerByApplication.TryGetValue(analysisApplication, out var analysisApplicationStateManager)
                        && analysisApplicationStateManager.DocumentStateManagersByDocument.TryRemove(analysisApplication.Document, out var documentStateManager))
                    {
                        PurgeThreedViewerState(analysisApplication);
                        // Once this entry is gone, HandleNewDocumentOpened finds nothing for the
                        // application and neither purges nor updates, as TryUpdate only replaces
                        // an existing value.
                        _previousDocumentOpened.TryRemove(analysisApplication, out var previousDocument);
                        documentStateManager.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while disposing EventManager", ex);
            }
        }

        /// <summary>
        /// Detects a switch to another document by comparing with the recorded one. On a switch,
        /// the record moves to the new document and the 3D viewer state is purged; seeing the same
        /// document object again changes nothing.
        /// </summary>
        private void HandleNewDocumentOpened(AnalysisApplication currentApplication)
        {
            if (_previousDocumentOpened.TryGetValue(currentApplication, out var previousDocument)
                && previousDocument != currentApplication.Document)
            {
                // TryUpdate replaces the value only if it still equals previousDocument, so a
                // change made in between is not overwritten.
                _previousDocumentOpened.TryUpdate(currentApplication, currentApplication.Document, previousDocument);
                PurgeThreedViewerState(currentApplication);
            }
        }

        /// <summary>
        /// Sets up table tracking for the current document. A trigger on the table collection's
        /// Items reruns the diff in SubscribeOnDataTableCollectionChanged. Each LiveDesign-related
        /// table is recorded and watched for refreshes, and tables in Immediate or Automatic mode
        /// are processed at once, as if a refresh had just finished.
        /// </summary>
        private void HandleSubscriptionForTheDataTables(AnalysisApplication currentApplication, DocumentStateManager documentStateManager)
        {
            if (currentApplication.Document?.Data != null && currentApplication.Document.Data.Tables != null)
            {
                Trigger dataTableCollectionTrigger =
                    Trigger.CreatePropertyTrigger(currentApplication.Document.Data.Tables, DataTableCollection.PropertyNames.Items);
                documentStateManager.EventManager.AddEventHandler(
                    externalEventHandler: delegate
                    {
                        SubscribeOnDataTableCollectionChanged(currentApplication);
                    },
                    triggers: dataTableCollectionTrigger);

                foreach (DataTable table in currentApplication.Document.Data.Tables.Where(t => t.IsLiveDesignRelatedDataTable()))
                {
                    documentStateManager.LivedesignTablesStates.Add(table.Id);
                    SubscribeToDataTableRefreshing(table, currentApplication, documentStateManager);
                    DataLoadingBehavior refreshMode = table.GetLiveDesignDataFlowRefreshMode();
                    // A table in any other mode waits for its next finished refresh before tags
                    // are imported or renderers redrawn.
                    if (refreshMode == DataLoadingBehavior.Immediate || refreshMode == DataLoadingBehavior.Automatic)
                    {
                        OnDataTableRefreshed(table, currentApplication);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one ExternalEventManager per table id in the document manager and adds to it a
        /// handler on the table's Refreshing property. The trigger fires on each change of
        /// Refreshing; the handler acts only when it reads false, so the change at the start of a
        /// refresh is ignored.
        /// </summary>
        private void SubscribeToDataTableRefreshing(DataTable dataTable, AnalysisApplication application, DocumentStateManager documentStateManager)
        {
            try
            {
                Trigger dataTableTrigger = Trigger.CreatePropertyTrigger(dataTable, DataTable.PropertyNames.Refreshing);

                if (!documentStateManager.ExternalEventManagersByDataTable.ContainsKey(dataTable.Id))
                {
                    documentStateManager.ExternalEventManagersByDataTable.Add(dataTable.Id, new ExternalEventManager());
                }

                documentStateManager.ExternalEventManagersByDataTable[dataTable.Id].AddEventHandler(
                    externalEventHandler: delegate
                    {
                        if (!dataTable.Refreshing)
                        {
                            OnDataTableRefreshed(dataTable, application);
                        }
                    },
                    triggers: dataTableTrigger);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while subscribing to DataTableRefreshing for datatable " + dataTable.Name, ex);
            }
        }

        /// <summary>
        /// Queues the post-refresh work on the application thread and returns at once. Nothing
        /// happens if the license check fails; otherwise tags may be imported, and the active
        /// page's LiveDesign renderers are redrawn. Any error inside is logged, not thrown.
        /// </summary>
        private void OnDataTableRefreshed(DataTable dataTable, AnalysisApplication currentApplication)
        {
            ApplicationThread applicationThread = currentApplication.GetService<ApplicationThread>();
            ProgressService progressService = currentApplication.GetService<ProgressService>();
            applicationThread.InvokeAsynchronously(delegate
            {
                try
                {
                    if (!LiveDesignDataSourceContext.CheckLicense(currentApplication, true))
                    {
                        return;
                    }

                    // Tag import runs only when NeedsTagsRefresh(5) reports true and the data
                    // source has ConvertFreeformToTags set; otherwise only the redraw below
                    // happens.
                    if (dataTable.NeedsTagsRefresh(5))
                    {
                        LiveDesignDataSource dataSource = dataTable.GetLiveDesignDataSource();
                        if (dataSource != null && dataSource.ConvertFreeformToTags)
                        {
                            // The import runs inside ExecuteWithProgress, which shows the given
                            // title and description while the delegate runs.
                            progressService.ExecuteWithProgress("Importing Freeform as Tags", "Importing Freeform as Tags",
                            delegate
                            {
                                if (currentApplication.Document != null)
                                {
                                    // Connector document properties are created before the import
                                    // and skipped when no document is open.
                                    currentApplication.Document.CreateLiveDesignConnectorDocumentProperties();
                                }
                                LiveDesignModel model = new LiveDesignModel("");
                                LiveDesignReport liveDesignReportMetadata = null;
                                try
                                {
                                    // The metadata call is made blocking by reading .Result. A
                                    // non-numeric LiveDesignReport makes int.Parse throw here,
                                    // before any request is sent.
                                    liveDesignReportMetadata = model.GetLiveReportMetadata(
                                        int.Parse(dataSource.LiveDesignReport), dataSource.LiveDesignServerUrl,
                                        dataSource.LiveDesignLogin, dataSource.LiveDesignPassword,
                                        dataSource.LiveDesignSession, dataSource.LiveDesignApiToken, 360000,
                                        CancellationToken.None).Result;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error while getting metadata for datatable " + dataTable.Name, ex);
                                    // A failure from the awaited task arrives wrapped in an
                                    // AggregateException, so its inner exception is passed on; a
                                    // FormatException from int.Parse has no inner exception and is
                                    // passed as it is.
                                    HandleExceptionsOnRefresh(currentApplication, ex.InnerException ?? ex, dataSource);
                                }
                                // After any failure above the metadata stays null and the import
                                // is skipped, but the redraw below still runs.
                                if (liveDesignReportMetadata != null)
                                {
                                    dataTable.ImportLiveDesignTags(
                                        liveDesignReportMetadata.ProjectId,
                                        liveDesignReportMetadata.Id, currentApplication,
                                        dataSource.LiveDesignServerUrl, dataSource.LiveDesignLogin,
                                        dataSource.LiveDesignPassword,
                                        dataSource.LiveDesignSession, dataSource.LiveDesignApiToken);
                                }
                            });
                        }
                    }

                    if (currentApplication.Document != null)
                    {
                        // The redraw runs whether or not tags were imported, as long as a document
                        // is open.
                        currentApplication.Document.ActivePageReference.ForceRedrawOfLiveDesignRenderers(currentApplication);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error while refreshing tags for datatable " + dataTable.Name, ex);
                }
            });

        }

        /// <summary>
        /// Turns a metadata failure into a user notification and an error log entry, choosing the
        /// wording by a case-insensitive substring search of the message. For example, a message
        /// containing "403 (forbidden)" in any casing takes the permission branch. One containing
        /// "bad request" takes the branch that asks the user to check that the LiveReport still
        /// exists, and anything else gets the generic text. The full exception text goes into the
        /// notification details.
        /// </summary>
        private static void HandleExceptionsOnRefresh(AnalysisApplication currentApplication, Exception currentException, LiveDesignDataSource dataSource)
        {
            if (currentException.Message.ToLower().Contains("403 (Forbidden)".ToLower()))
            {
                // The data source name is appended with a leading space only when it is non-empty,
                // so an unnamed source ends the sentence with "data source.".
                string info = "You do not have sufficient permissions to access the data of this LiveReport: " + dataSource.LiveDesignReport +
                              ". Error while importing data from the data source" +
                              (String.IsNullOrEmpty(dataSource.Name) ? "" : " " + dataSource.Name) +
                              ".";
                currentApplication.Notify(NotificationLevel.Error,
                                    "Permission error while importing data from LiveDesign",
                                    info, currentException.ToString());
                // The log entry adds the server URL and login to the user-facing text.
                Logger.Error(
                    $"Permission error while importing data from LiveDesign {info} {dataSource.LiveDesignServerUrl} with the login {dataSource.LiveDesignLogin} for the report {dataSource.LiveDesignReport} from the data source{(String.IsNullOrEmpty(dataSource.Name) ? "" : " " + dataSource.Name)}.", currentException);
            }
            else
            {
                if (currentException.Message.ToLower().Contains("Bad Request".ToLower()))
                {
                    string info =
                                $"Error while accessing the data of this LiveReport: {dataSource.LiveDesignReport}. Error while importing data from the data source{(String.IsNullOrEmpty(dataSource.Name) ? "" : " " + dataSource.Name)}. Check that the LiveReport still exists on the LiveDesign server.";

                    currentApplication.Notify(NotificationLevel.Error, "Error while importing data from LiveDesign",
                                        info, currentException.ToString());
                    Logger.Error(
                        $"Error while importing data from LiveDesign {info} {dataSource.LiveDesignServerUrl} with the login {dataSource.LiveDesignLogin}for the report {dataSource.LiveDesignReport} from the data source{(String.IsNullOrEmpty(dataSource.Name) ? "" : " " + dataSource.Name)}.",
                        currentException);
                }
                else
                {
                    string info =
                                $"Error while accessing the data of this LiveReport: {dataSource.LiveDesignReport}. Error while importing data from the data source{(String.IsNullOrEmpty(dataSource.Name) ? "" : " " + dataSource.Name)}.";

                    currentApplication.Notify(NotificationLevel.Error, "Error while importing data from LiveDesign",
                                        info, currentException.ToString());
                    Logger.Error(
                        $"Error while importing data from LiveDesign {info} {dataSource.LiveDesignServerUrl} with the login {dataSource.LiveDesignLogin}for the report {dataSource.LiveDesignReport} from the data source{(String.IsNullOrEmpty(dataSource.Name) ? "" : " " + dataSource.Name)}.",
                        currentException);
                }
            }
        }

        /// <summary>
        /// Re-syncs the per-table subscriptions with the current collection on the application
        /// thread. For example, recorded ids [A, B] and current ids [B, C] dispose A's refresh
        /// manager, subscribe C and process it at once, and record [B, C]. Nothing happens if there
        /// is no document or no state for it.
        /// </summary>
        private void SubscribeOnDataTableCollectionChanged(AnalysisApplication currentApplication)
        {
            currentApplication.GetService<ApplicationThread>().Invoke(delegate
            {
                try
                {
                    if (currentApplication.Document != null && currentApplication.Document.Data != null && currentApplication.Document.Data.Tables != null
                        && _analysisApplicationStateManagerByApplication.TryGetValue(currentApplication, out var analysisApplicationStateManager)
                        && analysisApplicationStateManager.DocumentStateManagersByDocument.TryGetValue(currentApplication.Document, out var documentStateManager))
                    {
                        List<Guid> newTableStates =
                            currentApplication.Document.Data.Tables.Where(t => t.IsLiveDesignRelatedDataTable())
                                    .Select(dt => dt.Id).ToList();

                        List<Guid> addTables = newTableStates.Except(documentStateManager.LivedesignTablesStates).ToList();

                        foreach (Guid id in documentStateManager.LivedesignTablesStates.Except(newTableStates).ToList())
                        {
                            // Disposing a removed table's manager ends its refresh handlers; ids
                            // without a manager are skipped.
                            if (documentStateManager.ExternalEventManagersByDataTable.TryGetValue(id, out var externalEventManager))
                            {
                                documentStateManager.ExternalEventManagersByDataTable.Remove(id);
                                externalEventManager.Dispose();
                            }
                        }

                        foreach (Guid guid in addTables)
                        {
                            // Each added id came from this collection moments earlier, so the
                            // lookup by id finds the table.
                            var currentTable = currentApplication.Document.Data.Tables[guid];
                            if (currentTable.IsLiveDesignRelatedDataTable())
                            {
                                SubscribeToDataTableRefreshing(currentTable, currentApplication, documentStateManager);
                                OnDataTableRefreshed(currentTable, currentApplication);
                            }
                        }

                        // The recorded list is replaced last, so the next trigger diffs against
                        // this state.
                        documentStateManager.LivedesignTablesStates = newTableStates;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error while subscribing to DataTableCollectionChanged", ex);
                }
                return;
            });
        }

        /// <summary>
        /// Removes each table whose name is listed in
        /// LiveDesignDataSourceContext.WorkaroundToDeleteTables and skips names not present. The
        /// whole loop sits in one try, so an error stops the remaining removals and is logged as a
        /// warning that names every listed table.
        /// </summary>
        private void RemoveToDeleteTable(Document currentDocument)
        {
            try
            {
                foreach (string s in LiveDesignDataSourceContext.WorkaroundToDeleteTables)
                {
                    if (currentDocument != null && currentDocument.Data.Tables.TryGetValue(s, out var dataTable))
                    {
                        currentDocument.Data.Tables.Remove(dataTable);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Error while removing data table(s) : " + String.Join(",", LiveDesignDataSourceContext.WorkaroundToDeleteTables), exception);
            }
        }

        /// <summary>
        /// Adds a handler on the page collection's Items to the document-level EventManager, so
        /// adding or deleting a page runs OnNumberOfPagesChanged.
        /// </summary>
        private void HandleSubscriptionOnTheNewPages(AnalysisApplication currentApplication, DocumentStateManager documentStateManager)
        {
            if (currentApplication.Document != null && currentApplication.Document.Pages != null)
            {
                Trigger datatableCollectionTrigger = Trigger.CreatePropertyTrigger(currentApplication.Document.Pages,
                    DocumentNodeListBase<Page>.PropertyNames.Items);
                documentStateManager.EventManager.AddEventHandler(
                    externalEventHandler: delegate
                    {
                        OnNumberOfPagesChanged(currentApplication, documentStateManager);
                    },
                    triggers: datatableCollectionTrigger);
            }
        }

        /// <summary>
        /// Reconciles per-page managers after the page collection changes. New page ids without a
        /// manager get one plus a panel subscription, and ids no longer present have their managers
        /// removed and disposed. Afterwards the viewer state is purged if no remaining page shows a
        /// visible 3D viewer panel, which covers deleting the last such page.
        /// </summary>
        private void OnNumberOfPagesChanged(AnalysisApplication currentApplication, DocumentStateManager documentStateManager)
        {
            PageCollection currentPages = currentApplication.Document.Pages;
            // The diff is taken against PageStates, not against the keys of
            // PageStateManagersByPage.
            List<Guid> pageStates = documentStateManager.PageStates;
            // For example, recorded [P1, P2] and current [P2, P3] give added [P3] and removed
            // [P1].
            List<Guid> pagesAdded = currentPages.Select(p => p.Id).Except(pageStates).ToList();
            List<Guid> pagesRemoved = pageStates.Except(currentPages.Select(p => p.Id)).ToList();
            PageStateManager pageStateManager;
            foreach (Guid guid in pagesAdded)
            {
                if (!documentStateManager.PageStateManagersByPage.TryGetValue(guid, out pageStateManager))
                {
                    pageStateManager = documentStateManager.AddPageStateManagerForAPage(guid);
                    // The manager is created even if TryGetPage no longer finds the page; only the
                    // panel subscription is skipped then.
                    if (currentPages.TryGetPage(guid, out Page newPage))
                    {
                        SubscribeOnAllPanelsOfAPage(currentApplication, pageStateManager, newPage);
                    }
                }
            }

            foreach (Guid pageRemoved in pagesRemoved)
            {
                documentStateManager.RemoveAndDisposePageStateManager(pageRemoved);
            }

            if (!CheckVisibilityOfThreedPanelOnAllPages(currentApplication))
            {
                PurgeThreedViewerState(currentApplication);
            }
        }

        /// <summary>
        /// Watches the page's panel collection through the page manager's EventManager. When the
        /// page holds a 3D viewer panel, it also hides that panel and subscribes to its visibility.
        /// The hide is queued asynchronously and happens even when the visibility subscription
        /// already exists, so each call hides the panel again.
        /// </summary>
        private void SubscribeOnAllPanelsOfAPage(AnalysisApplication currentApplication, PageStateManager pageStateManager, Page page)
        {
            Trigger panelsOfPageTrigger = Trigger.CreatePropertyTrigger(page.Panels, PanelCollection.PropertyNames.Items);
            pageStateManager.EventManager.AddEventHandler(
                    externalEventHandler: delegate
                    {
                        OnPagesPanelsChanged(currentApplication, pageStateManager);
                    },
                    triggers: panelsOfPageTrigger);
            var applicationThread = currentApplication.GetService<ApplicationThread>();

            ThreedViewerCustomPanel threedViewerCustomPanel;
            page.Panels.TryGetPanel(out threedViewerCustomPanel);
            if (threedViewerCustomPanel != null)
            {
                applicationThread.InvokeAsynchronously(delegate
                {
                    threedViewerCustomPanel.Visible = false;
                });

                // VisibilityEventSubscribedOnThreedPanels keeps a panel from getting a second
                // visibility handler.
                if (pageStateManager.VisibilityEventSubscribedOnThreedPanels.Contains(threedViewerCustomPanel))
                {
                    return;
                }
                Trigger visibilityOfThreedViewerPanelTrigger =
                    Trigger.CreatePropertyTrigger(threedViewerCustomPanel, Panel.PropertyNames.Visible);
                // Visibility handlers are grouped in one ExternalEventManager per panel TypeId, so
                // 3D viewer panels sharing a TypeId on a page share one manager.
                if (!pageStateManager.ExternalEventManagersByPanel.TryGetValue(threedViewerCustomPanel.TypeId, out var panelNamedEventManager))
                {
                    panelNamedEventManager = new ExternalEventManager();
                    pageStateManager.ExternalEventManagersByPanel.Add(threedViewerCustomPanel.TypeId, panelNamedEventManager);
                }
                panelNamedEventManager.AddEventHandler(
                            externalEventHandler: delegate
                            {
                                OnThreedPanelVisibilityChanged(currentApplication);
                            }, triggers: visibilityOfThreedViewerPanelTrigger);
                pageStateManager.VisibilityEventSubscribedOnThreedPanels.Add(threedViewerCustomPanel);
            }
        }

        /// <summary>
        /// Runs when a page's panels change and adds the visibility subscription for a 3D viewer
        /// panel missing from the given page manager's set. The panel is looked up on the active
        /// page, and, unlike SubscribeOnAllPanelsOfAPage, this method does not hide it.
        /// </summary>
        private void OnPagesPanelsChanged(AnalysisApplication currentApplication, PageStateManager pageStateManager)
        {
            if (currentApplication != null && currentApplication.Document != null && currentApplication.Document.ActivePageReference != null)
            {
                currentApplication.Document.ActivePageReference.Panels.TryGetPanel(out ThreedViewerCustomPanel threedViewerCustomPanel);

                if (threedViewerCustomPanel != null)
                {
                    if (pageStateManager.VisibilityEventSubscribedOnThreedPanels.Contains(threedViewerCustomPanel))
                    {
                        return;
                    }

                    Trigger visibilityOfThreedViewerPanelTrigger =
                        Trigger.CreatePropertyTrigger(threedViewerCustomPanel, Panel.PropertyNames.Visible);
                    if (!pageStateManager.ExternalEventManagersByPanel.TryGetValue(threedViewerCustomPanel.TypeId, out var panelNamedEventManager))
                    {
                        panelNamedEventManager = new ExternalEventManager();
                        pageStateManager.ExternalEventManagersByPanel.Add(threedViewerCustomPanel.TypeId, panelNamedEventManager);
                    }
                    panelNamedEventManager.AddEventHandler(
                                externalEventHandler: delegate
                                {
                                    OnThreedPanelVisibilityChanged(currentApplication);
                                }, triggers: visibilityOfThreedViewerPanelTrigger);
                    pageStateManager.VisibilityEventSubscribedOnThreedPanels.Add(threedViewerCustomPanel);
                }
            }
        }

        /// <summary>
        /// Purges only if the active page's 3D viewer panel exists and is now hidden, and no page
        /// in the document still shows one.
        /// </summary>
        private void OnThreedPanelVisibilityChanged(AnalysisApplication currentAnalysisApplication)
        {
            currentAnalysisApplication.Document.ActivePageReference.Panels.TryGetPanel(out ThreedViewerCustomPanel threedViewerCustomPanel);

            if (threedViewerCustomPanel != null && !threedViewerCustomPanel.Visible && !CheckVisibilityOfThreedPanelOnAllPages(currentAnalysisApplication))
            {
                PurgeThreedViewerState(currentAnalysisApplication);
            }
        }

        /// <summary>
        /// Purging means writing true for the current username through
        /// LockPurgeThreedViewerState.WritePurgeThreedViewerState; every purge in this class goes
        /// through here.
        /// </summary>
        private static void PurgeThreedViewerState(AnalysisApplication currentAnalysisApplication)
        {
            LockPurgeThreedViewerState.WritePurgeThreedViewerState(
                currentAnalysisApplication.GetService<UserContext>().Username,
                true);
        }

        /// <summary>
        /// Returns true as soon as any page holds a visible 3D viewer panel, and false otherwise,
        /// including for a document with no pages.
        /// </summary>
        private bool CheckVisibilityOfThreedPanelOnAllPages(AnalysisApplication currentAnalysisApplication)
        {
            foreach (Page page in currentAnalysisApplication.Document.Pages)
            {
                page.Panels.TryGetPanel(out ThreedViewerCustomPanel threedViewerCustomPanel);
                if (threedViewerCustomPanel != null && threedViewerCustomPanel.Visible)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
