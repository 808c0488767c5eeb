/*
 * Named-pipe worker arguments with defaults. Each pipe name is a fresh GUID string, so separate
 * instances get distinct pipe names unless they are overwritten. WorkerType is
 * "TriggeredFromNamedPipe", with a heartbeat check period of 60 seconds and an alert period of
 * 120.
 */
using System;

namespace Seltezo.MoleculeConverter.Common.Workers
{
	public class TriggeredFromNamedPipeWorkerArgDto : ITriggeredFromNamedPipeWorkerArg
	{
		public TriggeredFromNamedPipeWorkerArgDto()
		{
			ProcessNamedPipe = Guid.NewGuid().ToString();
			NotificationPipe = Guid.NewGuid().ToString();
			HeartBeatPipe = Guid.NewGuid().ToString();
			WorkerType = "TriggeredFromNamedPipe";
			HeartBeatCheckPeriodInSeconds = 60;
			HeartBeatAlertPeriodInSeconds = 120;
		}

		public string WorkerType { get; set; }
		public string ProcessNamedPipe { get; set; }
		public string NotificationPipe { get; set; }
		public string HeartBeatPipe { get; set; }
		public int HeartBeatCheckPeriodInSeconds { get; set; }
		public int HeartBeatAlertPeriodInSeconds { get; set; }
	}
}
