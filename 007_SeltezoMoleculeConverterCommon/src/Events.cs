/*
 * Serializable event payloads, so they can be copied across application-domain boundaries: a log
 * message with its level, a notification with a level text, and progress counts whose step label
 * starts empty rather than null.
 */
using System;

namespace Seltezo.MoleculeConverter.Common
{
	[Serializable]
	public class LogMessageArg
	{
		public string Message { get; set; }
		public LogMessageLevel LogLevel { get; set; }
	};

	[Serializable]
	public class NotificationEventArg : EventArgs
	{
		public string Level { get; set; }
		public string Message { get; set; }
	}

	[Serializable]
	public class ProgressEventArg : EventArgs
	{
		public ProgressEventArg()
		{
			StepLabel = string.Empty;
		}

		public int Total { get; set; }
		public int Done { get; set; }
		public string StepLabel { get; set; }
	}
}
