namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    /// <summary>
    /// Outcome of a DXP export check.
    /// </summary>
    public class CheckExportResult
    {
        /// <summary>
        /// True if dxp has been exported, false otherwise
        /// </summary>
        public bool ExportDone { get; set; }

        /// <summary>
        /// Exception message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Exported DXP file path
        /// </summary>
        public string ExportFilePath { get; set; }
    }
}
