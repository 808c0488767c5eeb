/*
 * Adds a table-plot cell tool that downloads a LiveDesign attachment whose URL is the cell's
 * value. Availability is decided per cell by checking the column content type, parsing the URL
 * into server and attachment id, and consulting a per-user cache of whether the license preference
 * is blank. Execution looks up stored session or API-token credentials for that server, then
 * fetches attachment metadata and the file on worker threads while the calling thread blocks on
 * events with timeouts. The result is yielded as a LiveDesignAttachmentDownloadModel, and once
 * enumeration resumes the tool reports success or failure through application notifications.
 */
using System;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Application.Tools;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using Spotfire.Dxp.Framework.Services;
using System.Collections.Concurrent;
using Seltezo.DataSource.LiveDesign.Utils;

namespace Seltezo.DataSource.LiveDesign.Images {
    /// <summary>
    /// Bound to TablePlotCellContext; the base constructor receives the menu caption and the
    /// licensed function the tool is registered under.
    /// </summary>
    public class LiveDesignAttachmentDownloadTool : CustomTool<TablePlotCellContext> {

        /// <summary>
        /// Process-wide cache shared by all instances and threads, mapping a username to whether
        /// its license preference was blank; once a user has an entry, the availability check does
        /// not read the preference again.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool?> IsLicenseKeyEmptyByUsername = new ConcurrentDictionary<string, bool?>();

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(LiveDesignAttachmentDownloadTool));

        public LiveDesignAttachmentDownloadTool()
            : base("Download LiveDesign attachment", LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction) {
        }

        ///<inheritdoc/>
        protected override bool IsEnabledCore(TablePlotCellContext context) {
            return CheckToolAvailability(context);
        }

        ///<inheritdoc/>
        protected override bool IsVisibleCore(TablePlotCellContext context) {
            return CheckToolAvailability(context);
        }


        /// <summary>
        /// Shared by IsEnabledCore and IsVisibleCore, so visibility and enablement always agree. It
        /// returns true only for a non-null cell value in a column whose content type is the
        /// LiveDesign attachment type and whose text matches the attachment URL pattern, and then
        /// only if the user's license is not known to be blank.
        /// </summary>
        private static bool CheckToolAvailability(TablePlotCellContext context) {
            if (context != null) {
                if (context.DataValue != null && context.TableColumn != null && context.TablePlot != null && context.DataValue.HasValidValue && context.TableColumn.DataColumn.Properties.ContentType == "file/seltezo-livedesign-attachment") {
                    if (context.DataValue.ValidValue != null && !string.IsNullOrWhiteSpace(context.DataValue.ValidValue.ToString())) {
                        var cellValue = context.DataValue.ValidValue.ToString();
                        var regex = new Regex("^(?<serverUrl>http[s]*://.+)/livedesign/.+/attachment/(?<attachmentId>[a-zA-Z0-9-]+)");
                        var match = regex.Match(cellValue);
                        if (match.Success) {

                            //Check License 
                            var userContext = context.TablePlot.GetService<UserContext>();
                            var userName = userContext.Username;

                            bool? isLicenseKeyEmpty;
                            // On a cache miss the preferences are read through
                            // ApplicationThread.Invoke and the blank-or-not result is stored under
                            // the username; a cache hit skips that call entirely.
                            if (!IsLicenseKeyEmptyByUsername.TryGetValue(userName, out isLicenseKeyEmpty)) {
                                var applicationThread = context.TablePlot.GetService<ApplicationThread>();
                                applicationThread.Invoke(() => {
                                    var preferences = LiveDesignDataSourceContext.GetPreferences(context.TablePlot);
                                    isLicenseKeyEmpty = string.IsNullOrWhiteSpace(preferences.License);
                                    IsLicenseKeyEmptyByUsername[userName] = isLicenseKeyEmpty;
                                });
                            }

                            // Null (no entry and nothing assigned) or false counts as available;
                            // only a cached true hides and disables the tool.
                            return isLicenseKeyEmpty == null || isLicenseKeyEmpty != null && !isLicenseKeyEmpty.Value;
                        }
                    }
                }
            }
            return false;
        }



        ///<inheritdoc/>
        protected override bool GetSupportsPromptingCore() {
            // Returning true selects the prompting execution path, ExecuteAndPromptCore below.
            return true;
        }

        ///<inheritdoc/>
        protected override IEnumerable<object> ExecuteAndPromptCore(TablePlotCellContext context) {
            var app = context.TablePlot.GetService<AnalysisApplication>();
            // A runtime type name ending in RichAnalysisApplication, compared case-insensitively,
            // sets isAnalyst, which lifts the size cap applied in the download loop.
            var isAnalyst = app.GetType().ToString().ToLower().EndsWith("richanalysisapplication");
            var userContext = context.TablePlot.GetService<UserContext>();
            var saveModel = new LiveDesignAttachmentDownloadModel();
            // The same client instance serves both the metadata call and the file request.
            var model = new Seltezo.LiveDesign.Client.LiveDesignModel("");

            string sessionId = string.Empty;

            string apiToken = string.Empty;

            var applicationThread = context.TablePlot.GetService<ApplicationThread>();

            // Both limits come from the advanced configuration preferences: a timeout in seconds,
            // converted to milliseconds (30 gives 30000), and a size cap in megabytes.
            var preferences = LiveDesignDataSourceContext.GetPreferences<Preferences.AdvancedConfigurationPreferences>(app);
            int downloadTimeoutInMs = preferences.DownloadAttachmentTimeoutInSeconds * 1000;
            int maximumSizeForDirectDownloadInMegaBytes = preferences.MaximumAttachmentSizeInMegaBytesForDownloadThroughLiveDesignUrl;

            Progress progress = ProgressService.CurrentProgress;
            // Passed to each of the three subtasks started below: metadata, download and writing.
            var steps = 3;

            // When the cell has no usable value or there is no user context, only the warning at
            // the end is raised.
            if (context != null && context.DataValue != null && context.DataValue.HasValidValue && context.DataValue.ValidValue != null && userContext != null) {

                var attachmentUrl = context.DataValue.ValidValue.ToString();
                // Same pattern as the availability check; a non-matching value ends the method
                // without any notification.
                var regex = new Regex("^(?<serverUrl>http[s]*://.+)/livedesign/.+/attachment/(?<attachmentId>[a-zA-Z0-9-]+)");
                var match = regex.Match(attachmentUrl);
                if (match.Success) {
                    var serverUrl = match.Groups["serverUrl"].Value;
                    var attachmentId = match.Groups["attachmentId"].Value;
                    // Credentials are looked up by username and the server part of the URL, so a
                    // stored login for a different LiveDesign server does not apply.
                    sessionId = LiveDesignDataSourceContext.GetSessionId(userContext.Username, serverUrl);
                    apiToken = LiveDesignDataSourceContext.GetApiToken(userContext.Username, serverUrl);

                    // Either a session id or an API token is enough; both are passed to every
                    // request, and with neither the user is told to authenticate.
                    if (!string.IsNullOrWhiteSpace(sessionId) || !string.IsNullOrWhiteSpace(apiToken)) {
                        Seltezo.LiveDesign.Client.Attachments.AttachmentMetadata attachmentMetadata = null;
                        if(!string.IsNullOrEmpty(attachmentId)) {

                            // The metadata request runs on a worker thread while this thread waits
                            // on the event; the finally block sets it whether the call succeeded
                            // or threw, so the wait ends as soon as the worker finishes.
                            ManualResetEvent getAttachmentMetadata = new ManualResetEvent(false);
                            Exception getMetadataException = null;

                            progress.BeginSubtask("Getting attachment metadata", steps, "Getting LiveDesign attachment metadata for id " + attachmentId);
                            applicationThread.ExecuteOnWorkerThread("GetAttachmentMetadata", () => {
                                try {

                                    // Blocks the worker on .Result; any failure is captured in
                                    // getMetadataException for the waiting thread to report.
                                    attachmentMetadata = model.GetAttachmentMetadata(attachmentId, serverUrl, String.Empty, String.Empty, sessionId, apiToken, 2500).Result;
                                }
                                catch (Exception ex) {
                                    Logger.Error("Error getting LiveDesign attachment metadata", ex);
                                    getMetadataException = ex;
                                }
                                finally {
                                    getAttachmentMetadata.Set();
                                }
                            });

                            // Waits at most 5 seconds; if no exception is recorded and
                            // attachmentMetadata is still null, the download step below is skipped
                            // and the method ends without a notification.
                            getAttachmentMetadata.WaitOne(5000);

                            if (getMetadataException != null) {
                                if (app != null) {
                                    app.Notify(NotificationLevel.Error, "Seltezo - Error downloading LiveDesign attachment", "There was an error when downloading LiveDesign attachment", getMetadataException.ToString());
                                }
                                Logger.Error("Error downloading LiveDesign attachment", getMetadataException);
                                // Ends the enumeration, so nothing is yielded and no later step
                                // runs.
                                yield break;
                            }
                        }

                        progress.CheckCancel();
                     
                        if (attachmentMetadata != null) {

                          
                            // GetFullPath later keeps only the last path segment of this name.
                            saveModel.FileName = attachmentMetadata.FileName;

                            Exception downloadError=null;

                            ManualResetEvent downloadEvent = new ManualResetEvent(false);
                            // This flag and downloadError are written by the worker and read here
                            // only after the event wait; a null response leaves both unset, which
                            // leads to the unknown-error notification further down.
                            bool downloadSuccessfull = false;
                            progress.BeginSubtask("Downloading attachment", steps, "Downloading LiveDesign attachment " + attachmentMetadata.Id);

                            Stopwatch sw = Stopwatch.StartNew();
                            applicationThread.ExecuteOnWorkerThread("DownloadLiveDesignAttachment", () => {
                                try {
                                    // ResponseHeadersRead completes once headers arrive, so the
                                    // body is read incrementally from the stream below instead of
                                    // being buffered by the request.
                                    var response = model.GetAsync(attachmentUrl, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, String.Empty, String.Empty, sessionId,apiToken,downloadTimeoutInMs).Result;
                                    if (response == null) {
                                        return;
                                    }
                                    if (response.IsSuccessStatusCode) {
                                        var stream = response.Content.ReadAsStreamAsync().Result;
                                        bool downloadedThroughLiveDesignServer = false;
                                        using (System.IO.MemoryStream memstream = new System.IO.MemoryStream()) {
                                            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream)) {
                                                // Reads 1 MiB chunks into memory until Read returns
                                                // 0 or the cap is passed. Example with a 10 MB cap
                                                // outside the analyst client: the limit is 10485760
                                                // bytes; after ten full chunks the length equals it
                                                // exactly, and the eleventh pushes it to 11534336,
                                                // ending the loop with the over-limit flag set.
                                                byte[] buf = new byte[1024 * 1024];
                                                int count = 0;

                                                do {
                                                    count = reader.Read(buf, 0, buf.Length);
                                                    memstream.Write(buf, 0, count);
                                                    // the size limit only applies outside the analyst client
                                                    if (!isAnalyst && memstream.Length > maximumSizeForDirectDownloadInMegaBytes * 1024 * 1024) { // to many bytes stop here and use livedesign server directly instead
                                                        downloadedThroughLiveDesignServer = true;
                                                        break;
                                                    }
                                                }
                                                while (!downloadedThroughLiveDesignServer && count > 0);
                                                

                                                // Under the cap the whole body becomes
                                                // DownloadedFile; over it the buffered bytes are
                                                // dropped, DownloadedFile is cleared and DownloadUrl
                                                // holds the attachment URL instead.
                                                if (!downloadedThroughLiveDesignServer) {
                                                    saveModel.DownloadedFile = memstream.ToArray();
                                                }
                                                else {
                                                    saveModel.DownloadedFile = null;
                                                    saveModel.DownloadUrl = attachmentUrl;
                                                }
                                            }
                                        }

                                        // Set for any success status, including the over-limit
                                        // case where no bytes are kept.
                                        downloadSuccessfull = true;
                                    }
                                    else {


                                        // The reason phrase, or "Unknown Error" when blank, is
                                        // notified here and also wrapped into downloadError, so
                                        // the user also gets the failure notification raised after
                                        // the wait.
                                        var erroMessage = !string.IsNullOrWhiteSpace(response.ReasonPhrase) ? response.ReasonPhrase : "Unknown Error";
                                        downloadError = new ApplicationException("Error while downloading attachment: " + erroMessage);

                                        if (app != null) {
                                            app.Notify(NotificationLevel.Error, "Seltezo - Error downloading LiveDesign attachment", "There was an error when downloading LiveDesign attachment", erroMessage);
                                        }
                                        Logger.Error("Error downloading LiveDesign attachment", downloadError);
                                    }
                                }
                                catch (Exception ex) {
                                    if (app != null) {
                                        app.Notify(NotificationLevel.Error, "Seltezo - Error downloading LiveDesign attachment", "There was an error when downloading LiveDesign attachment", ex.ToString());
                                    }
                                    Logger.Error("Error downloading LiveDesign attachment", ex);

                                    downloadError = ex;
                                }
                                finally {
                                    downloadEvent.Set();
                                }
                            });
                        
                            // With a 30-second preference, downloadTimeoutInMs is 30000 and the
                            // wait allows 31000 ms; signaled is false only if the worker has not
                            // reached its finally block by then.
                            var realTimeout = downloadTimeoutInMs + 1000;
                            // http request already include a timeout but give another second just in case
                            // we don't want to keep a dead thread on spotfire server when the livedesign server doesn't respond
                            var signaled = downloadEvent.WaitOne(realTimeout);


                            progress.CheckCancel();
                         
                            sw.Stop();
                            Logger.Debug(string.Format("Download stop after {0} ms. Signaled ? {1}. Real timout: {2} ms ({3} ms + 1s).", sw.ElapsedMilliseconds, signaled, realTimeout, downloadTimeoutInMs));
                            
                            // Picks the most specific message: thread timeout when unsignaled,
                            // request timeout when the stored error is a TaskCanceledException,
                            // otherwise the error text.
                            if (!signaled || downloadError != null) {
                                if (!signaled) {
                                    app.Notify(NotificationLevel.Error, "Seltezo - LiveDesign attachment download thread timed out", "Download LiveDesign attachment thread timed out.", string.Format("Download attachment timeout. Exceed  {0} ms ({1} ms + 1s) for attachment {2}.", realTimeout, downloadTimeoutInMs, attachmentId));
                                }
                                else if (downloadError != null) {
                                    if (downloadError is System.Threading.Tasks.TaskCanceledException) { // request timeout
                                        app.Notify(NotificationLevel.Error, "Seltezo - LiveDesign attachment download request timed out", "Download LiveDesign attachment request timed out.", string.Format("Download attachment timeout. Exceed  {0} ms for attachment {1}.", downloadTimeoutInMs, attachmentId));
                                    }
                                    else {
                                        app.Notify(NotificationLevel.Error, "Seltezo - LiveDesign attachment download failed", "Download LiveDesign attachment failed.", string.Format("Download attachment failed  with following error: {0}", downloadError));
                                    }
                                }
                                else {
                                    app.Notify(NotificationLevel.Error, "Seltezo - LiveDesign attachment failed", "LiveDesign attachment with id " + attachmentId + "  failed to be downloaded", "LiveDesign attachment with id " + attachmentId + "  failed to be downloaded with unknown error. Please check Spotfire log for more details.");
                                }
                            }
                            else {
                                // Third subtask; success still depends on downloadSuccessfull,
                                // since a null response sets neither the flag nor an error.
                                progress.BeginSubtask("Writing downloaded file", steps, "Writing downloaded file for attachment " + attachmentMetadata.Id);

                                if (downloadSuccessfull) {
                                    // Execution pauses here until the consumer requests the next
                                    // item, then resumes and reads SavedFile, ErrorMessage and
                                    // IsDownloadedThroughLiveDesignServer from this same model
                                    // instance.
                                    yield return saveModel;
                                    // The save counts as done when the model reports a server-side
                                    // download or a non-blank SavedFile; otherwise ErrorMessage,
                                    // if any, is appended to the failure text.
                                    if (saveModel.IsDownloadedThroughLiveDesignServer || !string.IsNullOrWhiteSpace(saveModel.SavedFile)) {

                                        if (saveModel.IsDownloadedThroughLiveDesignServer) {
                                            app.Notify(NotificationLevel.Info, "Seltezo - LiveDesign attachment downloaded", "LiveDesign attachment downloaded successfully", "LiveDesign attachment has been downloaded using LiveDesign attachment URL because it has exceed the maximum authorized size in Spotfire Webplayer context. " + saveModel.DownloadUrl);
                                        }
                                        else {
                                            app.Notify(NotificationLevel.Info, "Seltezo - LiveDesign attachment downloaded", "LiveDesign attachment downloaded successfully: " + saveModel.SavedFile, saveModel.SavedFile);
                                        }
                                    }
                                    else {
                                        var error = "LiveDesign attachment failed to be saved";
                                        if (!string.IsNullOrWhiteSpace(saveModel.ErrorMessage)) {
                                            error += ":\n" + saveModel.ErrorMessage;
                                        }

                                        if (!error.ToLower().Contains("aborterror")) { // ignore abort error, happen when user cancel the save dialog
                                            app.Notify(NotificationLevel.Error, "Seltezo - LiveDesign attachment failed to be saved locally", "LiveDesign attachment with id " + attachmentId + "  failed to be saved locally", error);
                                        }
                                    }
                                }
                                else {
                                    app.Notify(NotificationLevel.Error, "Seltezo - LiveDesign attachment failed", "LiveDesign attachment with id " + attachmentId + "  failed to be downloaded", "LiveDesign attachment with id " + attachmentId + "  failed to be downloaded with unknown error. Please check Spotfire log for more details");
                                }
                            }
                        }
                    }
                    else {
                        // Reached when neither a session id nor an API token exists for this user
                        // and server.
                        if (app != null) {
                            app.Notify(NotificationLevel.Error, "Seltezo - Error downloading LiveDesign attachment", "No LiveDesign Authentication found", "LiveDesign attachment not downloaded. Authenticate to LiveDesign through Seltezo > LiveDesign Connector");
                        }
                        Logger.Error("Error downloading LiveDesign attachment: no LiveDesign authentication found");
                    }
                }
            }
            else {
                // Also reached when userContext is null, even if the cell holds a value.
                app.Notify(NotificationLevel.Warning, "Seltezo - Warning downloading LiveDesign attachment", "No LiveDesign attachment found", "No LiveDesign attachment found in the current cell");
            }
        }
    }
}
