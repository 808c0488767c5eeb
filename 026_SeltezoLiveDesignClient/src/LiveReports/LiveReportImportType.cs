/*
 * File formats for a live report import; each name matches its code.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveReports;

public enum LiveReportImportType
{
    [Description("SDF")]
    SDF,
    [Description("CSV")]
    CSV,
}
