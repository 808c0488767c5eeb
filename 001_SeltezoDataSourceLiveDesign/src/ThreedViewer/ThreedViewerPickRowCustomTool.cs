/*
 * Adds a "Send to 3D Viewer" action to table cells whose column is marked with the 3D content
 * type. The action is visible when the column has that type and the license key is not blank. It
 * is enabled only if, in addition, the cell value is valid, the license check passes and no import
 * is already in progress for the user. Running it makes sure a 3D viewer panel is visible, takes
 * the per-user importing lock and raises the hub's update event for that panel's session. The
 * viewer view releases the lock when it finishes; this class releases it only when raising the
 * event fails.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using Seltezo.DataSource.LiveDesign.Connector;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.ThreedViewer.Events;
using Seltezo.DataSource.LiveDesign.Utils;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Tools;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    public class ThreedViewerPickRowCustomTool : CustomTool<TablePlotCellContext>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignConnectorCustomPanel));

        // Need to use concurrent dictionaries because multiple panel may want to know
        // value of this
        private static readonly ConcurrentDictionary<string, bool?> _isLicenseKeyEmptyByUsername = new ConcurrentDictionary<string, bool?>();

        /// <summary>
        /// Users whose first license check failed; once a user is recorded, later checks call
        /// CheckLicense with true instead of false, and this class never removes the entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool?> _wasErrorOnLicenseTriggeredByUsername = new ConcurrentDictionary<string, bool?>();

        /// <summary>
        /// Value of a column's ContentType property that marks it as holding 3D structures;
        /// CheckThreedColumn compares it exactly and case-sensitively.
        /// </summary>
        private const string ThreedContentType = "image/seltezo-livedesign-threed";

        public ThreedViewerPickRowCustomTool() : base("Send to 3D Viewer", LiveDesignDataSourceLicense.Functions.LiveDesignDataSourceLicensedFunction)
        {
        }

        protected override bool GetSupportsPromptingCore()
        {
            return true;
        }

        protected override IEnumerable<object> ExecuteAndPromptCore(TablePlotCellContext context)
        {
            // Because this is an iterator, ExecuteCore runs only when the returned sequence is
            // enumerated, and the sequence is always empty.
            ExecuteCore(context);
            yield break;
        }

        protected override void ExecuteCore(TablePlotCellContext tablePlotCellContext)
        {
            var  customToolStopWatch = new System.Diagnostics.Stopwatch();
            customToolStopWatch.Start();
            // The cell's value, converted to text, is the structure id passed along with the
            // event.
            string threedStructureId = tablePlotCellContext.DataValue.ValidValue.ToString();

            var app = tablePlotCellContext.TablePlot.GetService<AnalysisApplication>();
            var userName = tablePlotCellContext.TablePlot.GetService<UserContext>().Username;
            ThreedViewerCustomPanel liveDesignViewerCustomPanel;
            // Finds the 3D viewer panel on the active page or adds one and makes it visible,
            // before the lock is checked, so the panel appears even when an import is already
            // running.
            app.Document.ActivePageReference.Panels.TryGetPanel(out liveDesignViewerCustomPanel);
            if (liveDesignViewerCustomPanel == null)
            {
                liveDesignViewerCustomPanel = app.Document.ActivePageReference.Panels.AddNew<ThreedViewerCustomPanel>();
            }

            if (!liveDesignViewerCustomPanel.Visible)
            {
                liveDesignViewerCustomPanel.Visible = true;
            }

            // Proceeds only when writing the importing state returns true; otherwise the click
            // does nothing further.
            if (LockImportingMolecule.WriteDisabledImportingState(userName, true))
            {
                try
                {
                    var liveDesignSourcePath = tablePlotCellContext.TablePlot
                        .Data
                        .DataTableReference
                        .GetLiveDesignDataSource()
                        .LiveDesignServerUrl;


                    // Keyed by the panel's SessionId, the same property the view uses when
                    // subscribing, and the handler runs synchronously on this thread.
                    LiveDesignThreedViewerEventHub.RaiseOnUpdateViewerEvent(liveDesignViewerCustomPanel.SessionId,
                        new UpdateViewerResultEventArg(tablePlotCellContext, threedStructureId));
                    customToolStopWatch.Stop();
                    Logger.Debug(
                        $"ThreedViewerPickRowCustomTool All Elapsed Time for raising event: {customToolStopWatch.ElapsedMilliseconds} ms; {customToolStopWatch.Elapsed}");
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                    // Releases the lock only on failure here; on success the viewer view's update
                    // handler releases it.
                    LockImportingMolecule.WriteDisabledImportingState(userName, false);
                }
            }
        }

        protected override bool IsEnabledCore(TablePlotCellContext context)
        {
            // A missing or invalid cell value disables the tool before any other check runs.
            if (context.DataValue == null || !context.DataValue.HasValidValue)
            {
                return false;
            }

            if (!CheckThreedColumn(context))
            {
                return false;
            }

            bool? isLicenseKeyEmpty;
            UserContext userService = context.TablePlot.GetService<UserContext>();
            string userName = userService.Username;

            // Only millisecond since LD license check each time execute a tool is not a good idea
            if (!_isLicenseKeyEmptyByUsername.TryGetValue(userName, out isLicenseKeyEmpty))
            {
                // The license-key test runs once per user on the application thread and is cached;
                // this class never refreshes the cached result.
                context.TablePlot.GetService<ApplicationThread>().Invoke(() => {
                    LiveDesignDataSourcePreferences preferencesService = LiveDesignDataSourceContext.GetPreferences(context.TablePlot);
                    isLicenseKeyEmpty = string.IsNullOrWhiteSpace(preferencesService.License);
                    _isLicenseKeyEmptyByUsername[userName] = isLicenseKeyEmpty;
                });
            }

            // A missing result, because the delegate has not set it, or a blank key disables the
            // tool.
            if (!isLicenseKeyEmpty.HasValue || isLicenseKeyEmpty.Value)
            {
                return false;
            }

            // Only millisecond since LD license check each time execute a tool is not a good idea
            bool? wasErrorOnLicenseTriggered;
            _wasErrorOnLicenseTriggeredByUsername.TryGetValue(userName, out wasErrorOnLicenseTriggered);
            // After a recorded failure every later call re-checks with true; until then the check
            // uses false, and the first failure records the user.
            if (wasErrorOnLicenseTriggered.HasValue && wasErrorOnLicenseTriggered.GetValueOrDefault())
            {
                if (!LiveDesignDataSourceContext.CheckLicense(context.TablePlot, true))
                {
                    return false;
                }
            }
            else
            {
                if (!LiveDesignDataSourceContext.CheckLicense(context.TablePlot, false))
                {
                    _wasErrorOnLicenseTriggeredByUsername.TryAdd(userName, true);
                    return false;
                }
            }

            // While an import holds the lock for this user the tool stays disabled, so a second
            // send cannot start before the viewer view releases it.
            if (LockImportingMolecule.ReadDisabledImportingState(userName))
            {
                return false;
            }

            return true;
        }

        private static bool CheckThreedColumn(TablePlotCellContext context)
        {
            object contentType = context?.TableColumn?.DataColumn?.Properties.GetProperty("ContentType");
            // Any null along the context, column or property chain, or any other content type,
            // returns false.
            if (contentType == null || (contentType != null && contentType.ToString() != ThreedContentType))
            {
                return false;
            }

            return true;
        }

        protected override bool IsVisibleCore(TablePlotCellContext context)
        {
            // Visibility uses only the column type and the cached license-key result, sharing the
            // same per-user cache as IsEnabledCore.
            if (!CheckThreedColumn(context))
            {
                return false;
            }

            bool? isLicenseKeyEmpty;
            UserContext userService = context.TablePlot.GetService<UserContext>();
            string userName = userService.Username;

            // Only millisecond since LD license check each time execute a tool is not a good idea
            if (!_isLicenseKeyEmptyByUsername.TryGetValue(userName, out isLicenseKeyEmpty))
            {
                context.TablePlot.GetService<ApplicationThread>().Invoke(() =>
                {
                    LiveDesignDataSourcePreferences preferencesService = LiveDesignDataSourceContext.GetPreferences(context.TablePlot);
                    isLicenseKeyEmpty = string.IsNullOrWhiteSpace(preferencesService.License);
                    _isLicenseKeyEmptyByUsername[userName] = isLicenseKeyEmpty;
                });
            }

            if (!isLicenseKeyEmpty.HasValue || isLicenseKeyEmpty.Value)
            {
                return false;
            }
            return true;
        }
    }
}
