/*
 * Worker argument contract carrying only the worker type label.
 */
namespace Seltezo.MoleculeConverter.Common.Workers
{
	public interface IWorkerArg
	{
		string WorkerType { get; set; }
	}
}
