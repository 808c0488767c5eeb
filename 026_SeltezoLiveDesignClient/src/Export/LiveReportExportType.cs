/*
 * Holds the export type strings "SDF" and "CSV" as constants for export requests.
 */
using Seltezo.LiveDesign.Client.Utils;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Export
{
    public class LiveReportExportType
    {
        public const string SDF = "SDF";
        public const string CSV = "CSV";

        public LiveReportExportType() { }
    }
}
