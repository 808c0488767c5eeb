using Spotfire.Dxp.Application;

namespace Seltezo.DataSource.LiveDesign.Models
{
    /// <summary>
    /// A model shown by a view: its connection settings, its report and the application it runs in.
    /// </summary>
    public interface ILiveDesignDataSourceModelForView : IBaseLiveDesignDataSourceModel
    {
        AnalysisApplication Application { get; set; }

        ILiveDesignDataSourceModelForView Clone<T>() where T : ILiveDesignDataSourceModelForView, new();
    }
}
