namespace Seltezo.DataSource.LiveDesign.Connector.Data
{
    /// <summary>
    /// Who a template is for: every LiveReport, the LiveReports of a project, or one LiveReport.
    /// </summary>
    public enum TemplateAccessibility
    {
        Global,
        Project,
        LiveReport
    }

    /// <summary>
    /// Kind of a library item shown by the connector.
    /// </summary>
    public enum SpotfireLibraryItemType
    {
        Folder,
        Dxp
    }
}
