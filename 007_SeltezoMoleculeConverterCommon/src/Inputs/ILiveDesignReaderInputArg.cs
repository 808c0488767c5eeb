namespace Seltezo.MoleculeConverter.Common.Inputs
{
    /// <summary>
    /// Reader settings add the timeout and row and column scope on top of the shared connection
    /// fields.
    /// </summary>
    public interface ILiveDesignReaderInputArg : ILiveDesignArg
    {
        /// <summary>
        /// Define the timeout (in seconds)
        /// If for some reason the query from the converter reach the timeout, the converter will resend the query 
        /// using ExportAllRows parameter to true 
        /// to ensure that he gets the report as expected.
        /// </summary>
        int ExportTimeOut { get; set; }
        /// <summary>
        /// Both scope flags default to false, meaning only the current session's filtered rows and
        /// page-layout columns.
        /// </summary>
        bool ExportAllRows { get; set; }
        bool ExportAllColumns { get; set; }
    }
}
