/*
 * Backs the docked Ideation web panel. It reads IdeationPreferences on the Spotfire application
 * thread to hand the base URL, debug flag and temp folder to the web side, and makes sure an
 * Ideation panel is shown on the active page after a document opens. It also answers two data
 * requests: SDF export, which goes through temporary sbdf and sdf files in the configured temp
 * folder that are deleted afterwards, and metadata, which returns the server URL and a document
 * identifier. The application adapter is created once per AdapterInstanceId and then cached in
 * SpotfireApplicationAdapterFactory.
 */
using Seltezo.Ideation.Data;
using Seltezo.Ideation.Preferences;
using log4net;
using MashupWebPanel.Core.Adapters;
using MashupWebPanel.Core.Presenters;
using MashupWebPanel.Core.Utils;
using MashupWebPanel.Core.Views.Data;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;
using Seltezo.Framework.Path;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Spotfire.Dxp.Framework.Services;
using Spotfire.Dxp.Application.Layout;
using MashupWebPanel.Core.Events;
using Seltezo.Ideation.Utils;

namespace Seltezo.Ideation.Panels
{
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class IdeationPanel : ConnectorWebPanel
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IdeationPanel));

        public IdeationPanel() { }
        protected IdeationPanel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Preference reads run inside ApplicationThread.Invoke and are copied into a new
        /// WebPanelPreferences, which is returned once Invoke has come back. A null, empty or
        /// whitespace BaseURL raises an error notification but does not stop the copy, so the blank
        /// value is still returned.
        /// </summary>
        public override WebPanelPreferences GetPreferences()
        {
            var app = this.GetService<AnalysisApplication>();
            var internalContext = this.GetService<ApplicationThread>();
            var pm = this.GetService<PreferenceManager>();
            var preferenceToSerialized = new WebPanelPreferences();
            internalContext.Invoke(delegate
            {
                var preferences = pm.GetPreference<IdeationPreferences>();
                if (string.IsNullOrWhiteSpace(preferences.BaseURL))
                {
                    app.Notify(LogLevel.Error, "Ideation error", "Base Url is empty.",
                        "Base Url is empty. Please contact your Spotfire administrator to correct it.");
                }

                preferenceToSerialized.BaseUrl = preferences.BaseURL;
                preferenceToSerialized.IsDebug = preferences.DebugMode;
                preferenceToSerialized.TempFolder = preferences.TempFolder;
            });
            return preferenceToSerialized;
        }

        protected override void DisplayPanelAfterOpenDocument(AnalysisApplication app)
        {
            // Falls back to the first page when no page is active, so the document must contain at
            // least one page.
            var page = app.Document.ActivePageReference ?? app.Document.Pages[0];
            // Reuses an IdeationPanel already on that page; a new one is added only when none is
            // found, so reopening does not stack duplicates.
            if (!page.Panels.TryGetPanel(out IdeationPanel ideationPanel))
            {
                ideationPanel = page.Panels.AddNew<IdeationPanel>();
            }

            if (!ideationPanel.Visible)
            {
                ideationPanel.Visible = true;
            }
        }

        /// <summary>
        /// GetPreferences is called here only for the temp folder, and it can also raise the blank
        /// base URL notification. IdeationPreferences is read separately on the application thread
        /// because the export needs its escape characters.
        /// </summary>
        public override string GetDataTableDataAsSdf(GetDataTableDataSdfRequest request)
        {
            var app = this.GetService<AnalysisApplication>();
            var internalContext = this.GetService<ApplicationThread>();
            var ps = this.GetService<ProgressService>();
            var pm = this.GetService<PreferenceManager>();
            var preferences = this.GetPreferences();
            IdeationPreferences ideationPreferences = null;
            internalContext.Invoke(delegate
            {
                ideationPreferences = pm.GetPreference<IdeationPreferences>();
            });
            var tempPath = TempPathUtils.ValidateAndGetTempFolder(preferences.TempFolder);
            var sdfString = string.Empty;
            // Both paths are built before the export starts so the finally block can delete them
            // whether or not the export got far enough to create them.
            string sdfFile = Path.Combine(tempPath, TempPathUtils.GetTempFileNameWithExtension("sdf")),
                sbdfFile = Path.Combine(tempPath, TempPathUtils.GetTempFileNameWithExtension("sbdf"));
            try
            {
                internalContext.Invoke(delegate
                    {
                        sdfString = IdeationExportHelpers.WriteMoleculesToSdf(request, ps, app, sbdfFile, ideationPreferences,
                            sdfFile, tempPath);
                    }
                );
            }
            catch (Exception e)
            {
                // The error is logged and rethrown unchanged, and the finally block still removes
                // the temp files.
                Logger.Error("Error while exporting table to SDF string", e);
                throw;
            }
            finally
            {
                // Cleanup failures are only logged as a warning, so they never replace the
                // returned text or an exception already on its way out.
                try
                {
                    if (File.Exists(sbdfFile))
                        File.Delete(sbdfFile);
                    if (File.Exists(sdfFile))
                        File.Delete(sdfFile);
                }
                catch (Exception e)
                {
                    Logger.Warn("Temporary files used for SDF export were not correctly deleted. Please purge the " + tempPath + " manually", e);
                }
            }

            return sdfString;
        }

        protected virtual string DecodeUtf8ExceptGreaterThan(string sdfString)
        {
            if (string.IsNullOrWhiteSpace(sdfString))
            {
                return string.Empty;
            }

            return Regex.Replace(
                sdfString,
                @"\\u([0-9A-Fa-f]{4})",
                match =>
                {
                    int value = Convert.ToInt32(match.Groups[1].Value, 16);

                    if (value == '>')
                        return match.Value;

                    return ((char)value).ToString();
                });
        }

        public DataTableMetadata GetDataTableMetadata(GetDataTableMetadataRequest request)
        {
            var metadata = new DataTableMetadata() { DataTableName = request.DataTableName };
            try
            {
                var app = this.GetService<AnalysisApplication>();
                var internalContext = this.GetService<ApplicationThread>();
                internalContext.Invoke(delegate
                {
                    var ConnectivityService = this.GetService<ConnectivityService>();
                    metadata.Url = ConnectivityService.ServerPublicUri.ToString();
                    // Uses the first available identifier in this order: the library path the
                    // document was opened from, the path of the library item it was saved to, the
                    // local file it was opened from, the local file it was saved to, and otherwise
                    // the text New Document. For example, a file opened from disk and never saved
                    // to the library reports its local file name.
                    metadata.DocumentId =
                        !string.IsNullOrWhiteSpace(app.DocumentMetadata.LoadedFromLibraryPath)
                            ? app.DocumentMetadata.LoadedFromLibraryPath
                            : app.DocumentMetadata.LibraryItemUsedBySave != null
                                ? app.DocumentMetadata.LibraryItemUsedBySave.Path
                                : !string.IsNullOrWhiteSpace(app.DocumentMetadata.LoadedFromFileName)
                                    ? app.DocumentMetadata.LoadedFromFileName
                                    : !string.IsNullOrWhiteSpace(
                                        app.DocumentMetadata.FileNameUsedBySave)
                                        ? app.DocumentMetadata.FileNameUsedBySave
                                        : "New Document";
                });
            }
            catch (Exception e)
            {
                Logger.Error("Error while getting data table metadata", e);
                throw;
            }

            return metadata;
        }

        public override SpotfireApplicationAdapterBase GetSpotfireApplicationAdapter()
        {
            // When the factory has no cached adapter, one is created with the native webview
            // callback strategy and stored. If there is no application or document yet, nothing is
            // created or cached, so a later call tries again.
            if (!SpotfireApplicationAdapterFactory.TryGetAdapter(this.AdapterInstanceId, out var adapter))
            {
                var app = this.GetService<AnalysisApplication>();
                if (app != null && app.Document != null)
                {
                    adapter = new IdeationSpotfireApplicationAdapter(app, CallbackWrapperCreationStrategies.NativeWebview, false);
                    SpotfireApplicationAdapterFactory.SetAdapter(this.AdapterInstanceId, adapter);
                }
            }

            return adapter;
        }
    }
}
