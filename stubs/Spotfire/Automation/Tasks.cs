// Stands in for the host's automation services API: add-ins that register tasks, a task with its
// title and description, the application a task runs in, and the outcome of a run.
using System.Collections.Generic;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Automation.Framework;

namespace Spotfire.Dxp.Automation.Extension
{
    public abstract class RegisterTasksAddIn : AddIn
    {
        public abstract void RegisterTasks(TaskRegistrar registrar);
    }

    public sealed class TaskRegistrar
    {
        internal readonly List<Task> Tasks = new List<Task>();

        public void Register(Task task)
        {
            Tasks.Add(task);
        }
    }
}

namespace Spotfire.Dxp.Automation.Framework
{
    public abstract class Task
    {
        protected Task(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public string Title { get; }

        public string Description { get; }

        internal TaskExecutionStatus Execute(TaskExecutionContext context)
        {
            return ExecuteCore(context);
        }

        protected abstract TaskExecutionStatus ExecuteCore(TaskExecutionContext context);
    }

    public sealed class TaskExecutionContext
    {
        internal TaskExecutionContext(AnalysisApplication application)
        {
            Application = application;
        }

        public AnalysisApplication Application { get; }
    }

    public sealed class TaskExecutionStatus
    {
        public TaskExecutionStatus(bool success)
            : this(success, null)
        {
        }

        public TaskExecutionStatus(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; }

        public string Message { get; }
    }
}

namespace Spotfire.Dxp.Application.Extension
{
    internal sealed partial class ExtensionRegistry
    {
        internal readonly Spotfire.Dxp.Automation.Extension.TaskRegistrar Tasks = new Spotfire.Dxp.Automation.Extension.TaskRegistrar();
    }
}
