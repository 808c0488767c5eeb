// Stands in for the host API: an add-in's handler of application events.
namespace Spotfire.Dxp.Application.Extension
{
    public abstract class CustomApplicationEventHandler
    {
        protected virtual void OnApplicationInstanceCreated(AnalysisApplication application)
        {
        }

        internal void RaiseApplicationInstanceCreated(AnalysisApplication application)
        {
            OnApplicationInstanceCreated(application);
        }
    }
}
