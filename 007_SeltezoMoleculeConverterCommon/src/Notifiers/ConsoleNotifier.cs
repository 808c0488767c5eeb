/*
 * Console notifier exported under "Console" and also as a plain INotifier, with one shared
 * instance per container. Each message gets a timestamp and level, then is printed, in red for
 * errors and yellow for warnings. It is then passed to the base, so NotificationDone handlers
 * receive the formatted text, including any exception text.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Newtonsoft.Json;

namespace Seltezo.MoleculeConverter.Common.Notifiers
{
	[Export("Console", typeof(INotifier))]
	[Export(typeof(INotifier))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class ConsoleNotifier : NotifierBase
	{
		/// <summary>
		/// Captured once at construction and restored after every colored write, so later output
		/// returns to the console's original color.
		/// </summary>
		private readonly ConsoleColor _defaultColor;
		public ConsoleNotifier()
		{
			// save the default color
			_defaultColor = Console.ForegroundColor;
		}
		public override void NotifyInfo(string message)
		{
			var msg = FormatNotification(message, "INFO");
			Console.WriteLine(msg);
			base.NotifyInfo(msg);
		}
		public override void NotifyError(string message, Exception ex = null)
		{
			Console.ForegroundColor = ConsoleColor.Red;
			var msg = FormatNotification(message, "ERROR");
			// Print stack trace when Exception is provided.
			if (ex != null)
				msg += $"\n{ex}\n";
			Console.WriteLine(msg);
			Console.ForegroundColor = _defaultColor;
			base.NotifyError(msg);
		}
		public override void NotifyWarning(string message, Exception ex = null)
		{
			Console.ForegroundColor = ConsoleColor.Yellow;
			var msg = FormatNotification(message, "WARN");
			// Print stack trace when Exception is provided.
			if (ex != null)
				msg += $"\n{ex}\n";
			Console.WriteLine(msg);
			Console.ForegroundColor = _defaultColor;
			// The printed text says WARN, but the base raises NotificationDone with level WARNING.
			base.NotifyWarning(msg);
		}

		public override void CreateArgFile()
		{
			if (File.Exists(NotifierBase.DefaultArgFile))
			{
				File.Delete(NotifierBase.DefaultArgFile);
			}
			// Writes the type as "Console" directly and unindented, instead of using the base
			// lookup of the export name.
			File.WriteAllText(NotifierBase.DefaultArgFile, JsonConvert.SerializeObject(new NotifierArg { NotifierType = "Console" }));

		}
	}
}
