/*
 * Adjusts page layout and renderer state through members the code reaches by reflection.
 * HasLeftDockedPanel reports whether a docked panel sits in the left region, ignoring flyout-only
 * panel types. TrySetLeftPanelWidth writes the left panel width through a non-public field of
 * Page, which is looked up once and cached in static fields. ForceRedrawOfLiveDesignRenderers
 * walks the active page's visuals and stamps the current time on each
 * LiveDesignColumnImageRendererSettings it reaches, including those on axis labels. If a reflected
 * member is missing, the method returns false or does nothing instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Seltezo.DataSource.LiveDesign.Images;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Layout;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Application.Visuals.ValueRenderers;
using Spotfire.Dxp.Framework.DocumentModel;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    public static class PageExtensions
    {
        /// <summary>
        /// Default width (in pixels) of the left panel.
        /// </summary>
        public const int DefaultLeftPanelWidthInPixels = 475;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(PageExtensions));

        // Name of the page property holding the left panel width (in pixels).
        private const string LeftPanelSpanPropertyName = "PanelRegionSpanLeft";

        // Internal backing field of the above property.
        private const string LeftPanelSpanFieldName = "panelRegionSpanLeft";

        // Panel types that must not be considered when looking for a left docked panel.
        private static readonly HashSet<string> FlyoutOnlyPanelTypeIds = new HashSet<string>(StringComparer.Ordinal)
        {
            "Spotfire.DataPanel"
        };

        /// <summary>
        /// The field lookup is cached after the first call, even when it finds nothing, so the
        /// search and its warning happen once per process. The third flag likewise limits the
        /// wrong-type warning to a single log entry.
        /// </summary>
        private static FieldInfo _leftPanelSpanField;
        private static bool _leftPanelSpanFieldResolved;
        private static bool _leftPanelSpanFieldTypeReported;

        /// <summary>
        /// Returns whether the page contains a panel docked on the left.
        /// </summary>
        /// <param name="page">The page.</param>
        public static bool HasLeftDockedPanel(this Page page)
        {
            // A null page reports false instead of throwing.
            if (page == null)
            {
                return false;
            }

            try
            {
                // One matching panel is enough, since Any stops at the first panel that passes
                // IsLeftDockedPanel.
                return page.Panels.Any(IsLeftDockedPanel);
            }
            catch (Exception ex)
            {
                // Better to keep the default width than to break the analysis.
                Logger.Warn(
                    $"Could not inspect the panels of page '{page.Title}' to look for a left-docked panel; " +
                    "assuming there is one so the layout is left untouched.", ex);
                return true;
            }
        }

        /// <summary>
        /// A panel counts only if it has a placement, is docked, sits in the left region, and its
        /// type name is not in FlyoutOnlyPanelTypeIds. A null panel or null placement counts as not
        /// docked.
        /// </summary>
        private static bool IsLeftDockedPanel(Panel panel)
        {
            var placement = panel?.Placement;
            return placement != null &&
                   placement.IsDocked &&
                   placement.Region == PanelRegion.Left &&
                   !FlyoutOnlyPanelTypeIds.Contains(panel.TypeId.Name);
        }

        /// <summary>
        /// Sets the width (in pixels) of the left panel area of the page.
        ///
        /// The setting is not exposed in the Spotfire API, so it is set through
        /// reflection on the page's internal field. If the field cannot be found or has
        /// an unexpected type, the value is simply ignored.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="widthInPixels">New width of the left panel (see <see cref="DefaultLeftPanelWidthInPixels"/>).</param>
        /// <returns>True if the update could be applied, false if unsupported (the default width is then kept).</returns>
        public static bool TrySetLeftPanelWidth(this Page page, int widthInPixels)
        {
            // A null page or a width of zero or less returns false without touching reflection or
            // the page.
            if (page == null || widthInPixels <= 0)
            {
                return false;
            }

            try
            {
                var field = GetLeftPanelSpanField();
                if (field == null)
                {
                    // Already logged by GetLeftPanelSpanField.
                    return false;
                }

                // The field's value must be the UndoableProperty<int> behind PanelRegionSpanLeft.
                // Any other type, or null, returns false and leaves the page unchanged.
                if (!(field.GetValue(page) is UndoableProperty<int> spanProperty))
                {
                    if (!_leftPanelSpanFieldTypeReported)
                    {
                        _leftPanelSpanFieldTypeReported = true;
                        Logger.Warn("Spotfire field Page.panelRegionSpanLeft is not an UndoableProperty<int> " +
                                    "any more; keeping the default panel width.");
                    }
                    return false;
                }

                // The width is written through the property object's Value rather than by
                // replacing the field, so the page keeps the same property instance.
                spanProperty.Value = widthInPixels;
                Logger.Debug($"Left panel width of page '{page.Title}' set to {widthInPixels} px.");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from reading or writing the field is logged and reported as false,
                // so a failed resize does not abort the caller.
                Logger.Warn($"Could not set the left panel width of page '{page.Title}' to " +
                            $"{widthInPixels} px; keeping Spotfire's default panel width.", ex);
                return false;
            }
        }

        private static FieldInfo GetLeftPanelSpanField()
        {
            if (_leftPanelSpanFieldResolved)
            {
                return _leftPanelSpanField;
            }

            // Searches both public and non-public instance fields for the exact backing-field
            // name.
            _leftPanelSpanField = typeof(Page).GetField(
                LeftPanelSpanFieldName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            _leftPanelSpanFieldResolved = true;

            if (_leftPanelSpanField == null)
            {
                Logger.Warn("Spotfire field Page.panelRegionSpanLeft was not found - this Spotfire version " +
                            "is not compatible with the LiveDesign Connector panel sizing; the default " +
                            "panel width will be used.");
            }

            return _leftPanelSpanField;
        }

        public static void ForceRedrawOfLiveDesignRenderers(this Page page, AnalysisApplication app)
        {
            // Visuals come from the document's active page. Each visual is tested against one
            // chart type after another, and As returns null when the type does not match. The
            // first match therefore decides which renderers are touched, and later types are not
            // checked.
            var visuals = app.Document.ActivePageReference.Visuals;
            foreach (var visual in visuals)
            {
                var tablePlot = visual.As<TablePlot>();
                if (tablePlot != null)
                {
                    foreach (var column in tablePlot.TableColumns)
                    {
                        // Only columns whose renderer settings are
                        // LiveDesignColumnImageRendererSettings get LastLoginDate set to the
                        // current local time. Other columns are left as they are.
                        if (column.ValueRendererSettings is LiveDesignColumnImageRendererSettings
                            colSettings) colSettings.LastLoginDate = DateTime.Now;
                    }
                }
                else
                {
                    var crossTablePlot = visual.As<CrossTablePlot>();
                    if (crossTablePlot != null)
                    {
                        // Both the column label axis and the row label axis are passed, so
                        // renderers on either one are updated.
                        ForceRedrawOnLabelAxis(crossTablePlot.ColumnLabels);
                        ForceRedrawOnLabelAxis(crossTablePlot.RowLabels);
                    }
                    else
                    {
                        var barChart = visual.As<BarChart>();
                        if (barChart != null)
                        {
                            ForceRedrawOnLabelAxis(barChart.XAxis.ScaleLabels);
                            ForceRedrawOnLabelAxis(barChart.YAxis.ScaleLabels);
                        }
                        else
                        {
                            var lineChart = visual.As<LineChart>();
                            if (lineChart != null)
                            {
                                ForceRedrawOnLabelAxis(lineChart.XAxis.ScaleLabels);
                                ForceRedrawOnLabelAxis(lineChart.YAxis.ScaleLabels);
                            }
                            else
                            {
                                var combinationChart = visual.As<CombinationChart>();
                                if (combinationChart != null)
                                {
                                    ForceRedrawOnLabelAxis(combinationChart.XAxis.ScaleLabels);
                                    ForceRedrawOnLabelAxis(combinationChart.YAxis.ScaleLabels);
                                }
                                else
                                {
                                    var scatterPlot = visual.As<ScatterPlot>();
                                    if (scatterPlot != null)
                                    {
                                        ForceRedrawOnLabelAxis(scatterPlot.XAxis.ScaleLabels);
                                        ForceRedrawOnLabelAxis(scatterPlot.YAxis.ScaleLabels);

                                        // Scatter plots are the only type here whose own
                                        // LabelRenderer is also checked, in addition to the X and
                                        // Y scale labels.
                                        if (scatterPlot.LabelRenderer is LiveDesignColumnImageRendererSettings
                                                csLabelRenderer)
                                            csLabelRenderer.LastLoginDate = DateTime.Now;
                                    }
                                    else
                                    {
                                        var waterfallChart = visual.As<WaterfallChart>();
                                        if (waterfallChart != null)
                                        {
                                            ForceRedrawOnLabelAxis(waterfallChart.XAxis.ScaleLabels);
                                            ForceRedrawOnLabelAxis(waterfallChart.YAxis.ScaleLabels);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the non-public AllNonDefaultValueRenderers method by reflection on every call.
        /// If the method is missing or does not return a List of ValueRendererSettings, the axis is
        /// left unchanged. Only LiveDesignColumnImageRendererSettings entries in that list get the
        /// current time.
        /// </summary>
        private static void ForceRedrawOnLabelAxis(ScaleLabels labelAxis)
        {
            // hack to use a private method
            var allNonDefaultValueRenderersMethod =
                typeof(ScaleLabels).GetMethod("AllNonDefaultValueRenderers",
                    BindingFlags.NonPublic | BindingFlags.Instance);
            if (allNonDefaultValueRenderersMethod != null)
            {
                if (allNonDefaultValueRenderersMethod.Invoke(labelAxis, null) is
                        List<ValueRendererSettings> allNonDefaultValueRenderers)
                {
                    foreach (var colSettings in allNonDefaultValueRenderers
                                 .OfType<LiveDesignColumnImageRendererSettings>())
                        colSettings.LastLoginDate = DateTime.Now;
                }
            }
        }
    }
}
