/*
 * Sends one message two ways at once, to the log4net logger and as a notification in the
 * application, with the level choosing between warning and error.
 */
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace MashupWebPanel.Core.Utils
{
    public enum LogLevel
    {
        Error,
        Warning
    }

    public static class NotificationExtensions
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NotificationExtensions));

        /// <summary>
        /// Logs the message and shows it as a notification of the application.
        /// </summary>
        public static void Notify(this AnalysisApplication app, LogLevel level, string title, string summary, string details)
        {
            // Only Warning takes this branch; Error and any other value, even a cast integer, fall
            // through to the error path.
            if (level == LogLevel.Warning)
            {
                // The log line joins title and details, e.g. "Import: file missing", and leaves
                // the summary out.
                Logger.Warn(title + ": " + details);
                app.GetService<NotificationService>().AddWarningNotification(title, summary, details);
                return;
            }
            Logger.Error(title + ": " + details);
            app.GetService<NotificationService>().AddErrorNotification(title, summary, details);
        }
    }
}
