/*
 * Notifier contract: info, warning and error messages, an event after each notification, and
 * writing an argument file.
 */
using System;

namespace Seltezo.MoleculeConverter.Common.Notifiers
{
	public interface INotifier
	{
		void NotifyInfo(string message);
		void NotifyError(string message, Exception ex = null);
		void NotifyWarning(string message, Exception ex = null);
		event EventHandler<NotificationEventArg> NotificationDone;
		void CreateArgFile();
	}
}
