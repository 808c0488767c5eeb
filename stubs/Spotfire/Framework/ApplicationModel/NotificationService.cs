// Stands in for the host API: notifications are printed.
using System;

namespace Spotfire.Dxp.Framework.ApplicationModel
{
    public sealed class NotificationService
    {
        public void AddErrorNotification(string title, string summary, string details = "")
        {
            Print("error", title, summary, details);
        }

        public void AddWarningNotification(string title, string summary, string details)
        {
            Print("warning", title, summary, details);
        }

        public void AddInformationNotification(string title, string summary, string details)
        {
            Print("information", title, summary, details);
        }

        private static void Print(string level, string title, string summary, string details)
        {
            Console.WriteLine("[notification " + level + "] " + title + ": " + summary + Environment.NewLine + "  " + details);
        }
    }
}
