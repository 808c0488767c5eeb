namespace Seltezo.DataSource.LiveDesign.Models
{
    /// <summary>
    /// Connection settings and report of a LiveDesign data source model.
    /// </summary>
    public interface IBaseLiveDesignDataSourceModel
    {
        string Login { get; set; }
        string Password { get; set; }
        bool SavePassword { get; set; }
        string LiveDesignServerUrl { get; set; }
        string ReportId { get; set; }
        string ReportName { get; set; }
        string ProjectId { get; set; }
        string ProjectName { get; set; }
        bool Validate();
    }
}
