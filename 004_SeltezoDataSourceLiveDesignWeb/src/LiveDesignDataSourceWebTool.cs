/*
 * Loads a LiveDesign report into a named data table of the open document, either after prompting
 * or directly. Both entry points read a model stored on the document through DocumentExtensions,
 * check it with Validate, and pass it to ImportToDatatable. ImportToDatatable builds a
 * LiveDesignDataSource, then adds the table or replaces its source. It records the session id for
 * the current user, attaches table properties and tags, and queues a redraw on the application
 * thread. The tool is hidden from menus and is enabled only when the license manager enables the
 * licensed function.
 */
using System;
using System.Collections.Generic;

using log4net;

using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Services;

using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Preferences;
using Spotfire.Dxp.Framework.Authorization;
using System.Collections.Concurrent;
using Spotfire.Dxp.Framework.Preferences;
using Seltezo.DataSource.LiveDesign.Utils;
using ClientAutomationCommon.Core;
using Seltezo.DataSource.LiveDesign.Web.Properties;
using Seltezo.Framework.Path;
using System.Web;

namespace Seltezo.DataSource.LiveDesign.Web
{
    public class LiveDesignDataSourceWebTool : CustomTool<AnalysisApplication>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignDataSourceWebTool));

        /// <summary>
        /// Uses a fixed menu text under the custom "Seltezo" menu category, with the same licensed
        /// function as the other constructor.
        /// </summary>
        public LiveDesignDataSourceWebTool() : base("Create LiveDesign DataSource", LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction,
            MenuCategory.CreateCustom(new string[] { "Seltezo" })
        )
        {
        }

        /// <summary>
        /// Lets a caller choose the menu text while keeping the same license function and category.
        /// </summary>
        public LiveDesignDataSourceWebTool(string menuText) : base(menuText, LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction,
            MenuCategory.CreateCustom(new string[] { "Seltezo" })
        )
        {
        }

        /// <summary>
        /// Declares that the tool supports prompting, so the framework may call
        /// ExecuteAndPromptCore.
        /// </summary>
        protected override bool GetSupportsPromptingCore()
        {
            return true;
        }

        /// <summary>
        /// This is an iterator, so its body runs only as the framework enumerates it. A valid model
        /// yields nothing and is imported in a single pass. An invalid model is yielded once as the
        /// prompt. When enumeration resumes, the import runs with whatever values the prompt left,
        /// and the model is not validated again.
        /// </summary>
        protected override IEnumerable<object> ExecuteAndPromptCore(AnalysisApplication context)
        {
            NotificationService notificationService = context.GetService<NotificationService>();
            Logger.Debug("Executing LiveDesign connector by Seltezo with Prompt");
            Logger.Debug($"Prompt is enabled ? {GetSupportsPromptingCore()}");
            if (context.Document != null)
            {
                // Creates the connector's document properties before the model is read from the
                // document.
                DocumentExtensions.CreateLiveDesignConnectorDocumentProperties(context.Document);
                LiveDesignDataSourceModel model = DocumentExtensions.GetOrCreateLiveDesignDataSourcePromptModel(context.Document);

                if (!model.Validate())
                {
                    Logger.Warn($"Model is not valid : \n {model}");
                    yield return model;
                }
                Logger.Debug($"After prompt model has value : \n {model}");
                ImportToDatatable(context.Document, model);
                Logger.Debug("End Executing with prompt");
            } else
            {
                // With no document, the user only gets a notification. Nothing is thrown and
                // nothing is yielded.
                notificationService.AddErrorNotification("No Document opened", "No document in current context.", "No document seems to be opened in current context. Please open a document");
            }
        }

        /// <summary>
        /// Returns without doing anything when no destination name is set. Only a null name stops
        /// it here; an empty name goes on to the table lookup. Errors inside the try block are
        /// logged and shown to the user and are not rethrown, so callers carry on after a failed
        /// import.
        /// </summary>
        protected void ImportToDatatable(Document context, LiveDesignDataSourceModel model)
        {
            AnalysisApplication app = context.GetService<AnalysisApplication>();
            UserContext userContext = context.GetService<UserContext>();

            if (model.DestinationDataTable == null)
            {
                Logger.Warn("No data table name to export to. Making no export based on it.");
                return;
            }

            Logger.Debug("Creating datasource");
            // The data source is built before the try block, so an exception from this constructor
            // is not caught here. The last four arguments are fixed literals, not values from the
            // model.
            LiveDesignDataSource dataSource = new LiveDesignDataSource(
                model.LiveDesignServerUrl, model.ReportId, model.Login, model.Password, model.JSessionId, model.ApiToken,
                model.GenerateMolFile, model.GeneratePNG, model.GenerateSmiles, model.GenerateInChi, model.GenerateLiveReportImage, model.ConvertFreeformToTags, false, false, true, true
            );
            Logger.Debug("Adding Or updating datatable for user " + userContext?.Username);
            // Used only in the error messages, to show whether the failure came from replacing an
            // existing table or from adding a new one.
            bool updateDatatable = false;
            try
            {
                DataTable dataTable;
                // An existing table with the destination name keeps its identity and only gets the
                // new source. Otherwise a new table is added under that name.
                if (context.Data.Tables.TryGetValue(model.DestinationDataTable, out dataTable))
                {
                    updateDatatable = true;
                    dataTable.ReplaceDataSource(dataSource, app);
                } else
                {
                    dataTable = context.Data.Tables.Add(model.DestinationDataTable, dataSource);
                }

                // The session id is stored per user name and server URL. It is skipped when there
                // is no user context or the user name is blank.
                if (userContext != null && !string.IsNullOrWhiteSpace(userContext.Username))
                {
                    Logger.Debug("Setting session id for LiveDesignDataSourceContext for user " + userContext.Username);
                    LiveDesignDataSourceContext.SetSessionId(userContext.Username, model.LiveDesignServerUrl, model.JSessionId);
                }

                app.SetStoredDataModeForDataSources();
                app.AddDataTableProperties(dataTable, model);
                // int.Parse throws on a null or non-numeric ProjectId or ReportId, for example
                // "12a". The catch below then reports it as an import error, although the table
                // has already been added or replaced by this point.
                dataTable.ImportLiveDesignTags(int.Parse(model.ProjectId), int.Parse(model.ReportId), 
                    app, model.LiveDesignServerUrl, model.Login, model.Password, model.JSessionId, model.ApiToken);

                // The redraw is queued rather than run inline. When it runs, it checks the
                // document and active page again, because either may have changed or closed by
                // then.
                app.GetService<ApplicationThread>().InvokeAsynchronously(new ApplicationInvocation(() =>
                {
                    if (app.Document != null && app.Document.ActivePageReference != null)
                    {
                        app.Document.ActivePageReference.ForceRedrawOfLiveDesignRenderers(app);
                    }
                }));
            }
            catch (Exception e)
            {
                Logger.Error($"Error while importing data in datatable {model.DestinationDataTable}. Update process ? {updateDatatable}", e);
                // Walks the whole inner-exception chain so that each nested cause gets its own log
                // entry.
                Exception inner = e.InnerException;
                while (inner != null)
                {
                    Logger.Error($"{inner.ToString()}");
                    inner = inner.InnerException;
                }
                app.Notify(NotificationLevel.Error, $"Error while importing data", $"Error while importing data in datatable {model.DestinationDataTable}. Update process ? {updateDatatable}", e.ToString());
            }
        }

        /// <summary>
        /// Non-prompting path: an invalid model becomes an ApplicationException instead of a
        /// prompt. The password is masked in the message.
        /// </summary>
        protected override void ExecuteCore(AnalysisApplication context)
        {
            Logger.Debug("Executing without prompt LiveDesign connector by Seltezo");
            if (context != null && context.Document != null)
            {
                LiveDesignDataSourceModel model = DocumentExtensions.GetOrCreateLiveDesignDataSourcePromptModel(context.Document);

                if (!model.Validate())
                {
                    Logger.Error("Model is not valid");
                    throw new ApplicationException("Following Model is not valid :\n"
                        + "serverurl : " + model.LiveDesignServerUrl + " \n"
                        + "reportid : " + model.ReportId + " \n"
                        + "login : " + model.Login + " \n"
                        + "password : *** \n"
                        + "jsessionid : " + model.JSessionId + " \n"
                        + "destination : " + model.DestinationDataTable +
                        $"generate molfile : {model.GenerateMolFile}" +
                        $"generate png : {model.GeneratePNG}" +
                        $"generate smiles : {model.GenerateSmiles}" +
                        $"generate inchi : {model.GenerateInChi}" +
                        $"convertFreeFormToTags : {model.ConvertFreeformToTags}" +
                        $"exportAllColumns : {model.ExportAllColumns}" +
                        $"exportAllRows : {model.ExportAllRows}" +
                        "Please check login/password and or jsessionid if other parameters are ok");
                }

                // ImportToDatatable swallows its own errors and returns early when no destination
                // is set, so the image settings below are saved even when no data was imported.
                ImportToDatatable(context.Document, model);

                Logger.Debug("Settings document properties related to last export");
                context.Document.SaveImportImagesProperties(model);

                Logger.Debug("End Executing without prompt");
            }
            else
            {
                throw new ApplicationException("No document in current context");
            }
        }

        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            return context.GetService<LicenseManager>().IsEnabled(LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction);
        }

        /// <summary>
        /// The tool never appears in menus.
        /// </summary>
        protected override bool IsVisibleCore(AnalysisApplication context)
        {
            return false;
        }
    }
}
