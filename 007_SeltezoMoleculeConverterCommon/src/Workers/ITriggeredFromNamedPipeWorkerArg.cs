/*
 * Worker contract naming process, notification and heartbeat pipes, plus heartbeat check and alert
 * periods in seconds.
 */
namespace Seltezo.MoleculeConverter.Common.Workers
{
	public interface ITriggeredFromNamedPipeWorkerArg : IWorkerArg
	{
		string ProcessNamedPipe { get; set; }
		string NotificationPipe { get; set; }
		string HeartBeatPipe { get; set; }
		int HeartBeatCheckPeriodInSeconds { get; set; }
		int HeartBeatAlertPeriodInSeconds { get; set; }
	}
}
