/*
 * Logger contract: four level methods, a debug switch, and an event carrying each message.
 */
using System;

namespace Seltezo.MoleculeConverter.Common
{
	public interface ICustomLogger
	{
		bool IsDebugEnabled { get; set; }
		event EventHandler<LogMessageArg> OnLogMessage;
		void Debug(string message);
		void Info(string message);
		void Warn(string message);
		void Error(string message);
	}
}
