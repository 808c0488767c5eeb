/*
 * Logger that turns each Debug, Info, Warn or Error call into an OnLogMessage event carrying the
 * text and its level, and does nothing when no handler is attached. Because it derives from
 * MarshalByRefObject, code in another application domain can call it through a proxy.
 */
using System;

namespace Seltezo.MoleculeConverter.Common
{
	public class CrossDomainLogger : MarshalByRefObject, ICustomLogger
	{
		public event EventHandler<LogMessageArg> OnLogMessage;
		public bool IsDebugEnabled
		{
			get;
			set;
		}

		public void Debug(string message)
		{
			// Returning early means no event is raised when nobody has subscribed.
			if (OnLogMessage == null)
			{
				return;
			}
			OnLogMessage(this, new LogMessageArg() { LogLevel = LogMessageLevel.Debug, Message = message });
		}

		public void Info(string message)
		{
			if (OnLogMessage == null)
			{
				return;
			}
			OnLogMessage(this, new LogMessageArg() { LogLevel = LogMessageLevel.Info, Message = message });
		}

		public void Warn(string message)
		{
			if (OnLogMessage == null)
			{
				return;
			}
			OnLogMessage(this, new LogMessageArg() { LogLevel = LogMessageLevel.Warning, Message = message });
		}

		public void Error(string message)
		{
			if (OnLogMessage == null)
			{
				return;
			}
			OnLogMessage(this, new LogMessageArg() { LogLevel = LogMessageLevel.Error, Message = message });
		}
	}

}
