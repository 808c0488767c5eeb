/*
 * Base notifier: each Notify method raises NotificationDone with the message and a level text of
 * INFO, WARNING or ERROR. ConsoleNotifier and PassThroughNotifier call these after adding a
 * timestamp through FormatNotification. CreateArgFile saves a JSON NotifierArg to DefaultArgFile.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel.Composition;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Seltezo.MoleculeConverter.Common.Notifiers
{
	public abstract class NotifierBase : INotifier
	{
		public static readonly string DefaultArgFile = "NotifierFileArg.json";
		/// <summary>
		/// Handlers receive a null sender. A handler that throws is caught and logged to debug
		/// output, so the Notify call returns normally, but any handlers after the failing one are
		/// skipped.
		/// </summary>
		protected virtual void RaiseNotificationDone(string notification, string level)
		{
			try
			{
				NotificationDone?.Invoke(null, new NotificationEventArg
				{
					Level = level,
					Message = notification
				});
			}
			catch (Exception ex)
			{
				Debug.WriteLine($"{GetType()}.RaiseNotificationDone\n{ex}");
			}
		}
		public virtual void NotifyInfo(string message)
		{
			RaiseNotificationDone(message, "INFO");
		}

		public virtual void NotifyError(string message, Exception ex = null)
		{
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
			// The notifier is recorded under the name it is exported by, so it can be created again.
			var notifierType = GetType().GetCustomAttributes<ExportAttribute>().Select(e => e.ContractName).FirstOrDefault(name => name != null);
			// Unnamed exports have a null contract name and are skipped, so PassThroughNotifier
			// records "PassThrough"; with no named export, NotifierType is written as null. The
			// relative path resolves against the working directory.
			File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new NotifierArg { NotifierType = notifierType }, Formatting.Indented), Encoding.UTF8);
		}

		protected virtual string FormatNotification(string message, string level = "INFO")
		{
			var d = DateTime.Now;
			// Uses local time in the current culture's short formats, for example "<date> <time>
			// ERROR Load failed".
			return d.ToShortDateString() + " " + d.ToShortTimeString() + " " + level + " " + message;
		}
	}
}
