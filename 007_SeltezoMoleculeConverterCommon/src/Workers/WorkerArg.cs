/*
 * Plain worker argument carrying only the worker type label.
 */
namespace Seltezo.MoleculeConverter.Common.Workers
{
	public class WorkerArg : IWorkerArg
	{
		public string WorkerType { get; set; }
	}
}
