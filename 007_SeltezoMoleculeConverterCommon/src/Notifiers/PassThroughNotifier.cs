/*
 * Notifier that prints nothing. It formats each message with a timestamp and level, appends the
 * exception text for errors and warnings, and hands the result to the base to raise
 * NotificationDone. It is exported both as "PassThrough" and unnamed, so the base CreateArgFile
 * records "PassThrough".
 */
using System;
using System.ComponentModel.Composition;
using Newtonsoft.Json;

namespace Seltezo.MoleculeConverter.Common.Notifiers
{
	[Export("PassThrough", typeof(INotifier))]
	[Export(typeof(INotifier))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class PassThroughNotifier : NotifierBase
	{
		public override void NotifyInfo(string message)
		{
			var msg = FormatNotification(message, "INFO");
			base.NotifyInfo(msg);
		}
		public override void NotifyError(string message, Exception ex = null)
		{
			var msg = FormatNotification(message, "ERROR");
			// Print stack trace when Exception is provided.
			if (ex != null)
				msg += $"\n{ex}\n";
			base.NotifyError(msg, ex);
		}
		public override void NotifyWarning(string message, Exception ex = null)
		{
			var msg = FormatNotification(message, "WARNING");
			// Print stack trace when Exception is provided.
			if (ex != null)
				msg += $"\n{ex}\n";
			base.NotifyWarning(msg, ex);
		}
	}
}
