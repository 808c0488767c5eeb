/*
 * Contract for remote workers: the host sets each worker's logger through this property.
 */
namespace Seltezo.Framework.Workers.Isolated
{
    public interface ICrossDomainWorker
    {
        ICustomLogger Logger { get; set; }
    }
}
