// Stands in for the host's automation services: runs a registered automation task the way a job
// step does, with the task's properties set from NAME=VALUE words.
using System.Linq;
using Spotfire.Dxp.Automation.Framework;

namespace SpotfireHost
{
    public sealed partial class HostRunner
    {
        /// <summary>
        /// task "TITLE" [NAME=VALUE ...]
        /// </summary>
        private void RunTask(string[] words)
        {
            Task task = m_registry.Tasks.Tasks.FirstOrDefault(t => t.Title == words[1]);
            if (task == null)
            {
                m_out.WriteLine("no task " + words[1]);
                return;
            }
            foreach (string setting in words.Skip(2))
            {
                int equals = setting.IndexOf('=');
                task.GetType().GetProperty(setting.Substring(0, equals)).SetValue(task, setting.Substring(equals + 1));
            }
            TaskExecutionStatus status = task.Execute(new TaskExecutionContext(Application));
            m_out.WriteLine("task " + task.Title + (status.Success ? " succeeded" : " failed: " + status.Message));
        }
    }
}
