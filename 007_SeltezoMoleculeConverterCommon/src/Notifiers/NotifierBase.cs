using System;
using Newtonsoft.Json;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace Seltezo.MoleculeConverter.Common.Notifiers
{
	public abstract class NotifierBase : INotifier
	{
		/// <summary>
		/// Relative path, so the file lands in the process's current working directory.
		/// </summary>
		public static readonly string DefaultArgFile = "NotifierFileArg.json";
		protected virtual void RaiseNotificationDone(string notification, string level)
		{
			try
			{
				// Raised with a null sender, so handlers cannot tell which notifier fired.
				NotificationDone?.Invoke(null, new NotificationEventArg
				{
					Level = level,
					Message = notification
				});
			}
			catch (Exception ex)
			{
				// A throwing handler is logged and swallowed, so a failed subscriber never stops
				// the notifying code.
				Debug.WriteLine($"{GetType()}.RaiseNotificationDone\n{ex}");
			}
		}
		public virtual void NotifyInfo(string message)
		{
			RaiseNotificationDone(message, "INFO");
		}

		public virtual void NotifyError(string message, Exception ex = null)
		{
			// The exception argument is ignored here; derived classes append it to the message
			// before calling down.
			RaiseNotificationDone(message, "ERROR");
		}

		public virtual void NotifyWarning(string message, Exception ex = null)
		{
			RaiseNotificationDone(message, "WARNING");
		}

		public event EventHandler<NotificationEventArg> NotificationDone;

		public virtual void CreateArgFile()
		{
			if (File.Exists(DefaultArgFile))
			{
				File.Delete(DefaultArgFile);
			}
			File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new NotifierArg(), Formatting.Indented), Encoding.UTF8);
		}

		/// <summary>
		/// Uses local time and culture-dependent short date and time formats, so the text differs
		/// between machines.
		/// </summary>
		protected virtual string FormatNotification(string message, string level = "INFO")
		{
			var d = DateTime.Now;
			return d.ToShortDateString() + " " + d.ToShortTimeString() + " " + level + " " + message;
		}
	}
}
