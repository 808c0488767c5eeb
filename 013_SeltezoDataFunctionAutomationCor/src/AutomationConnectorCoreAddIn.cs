/*
 * Adds two automation tasks that log in to Pipeline Pilot, one with a user name and password and
 * one with a session ID, and registers both with the automation framework. Each task checks that
 * its required value is present, then hands it to a new DataFunctionLogin together with the
 * running application. A DataFunctionException from the check or the login becomes a failed status
 * that carries its message.
 */
using Seltezo.DataFunctionCore;
using Spotfire.Dxp.Automation.Extension;
using Spotfire.Dxp.Automation.Framework;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Seltezo.DataFunctionAutomationCore
{
    /// <summary>
    /// The XmlRoot attribute places the serialized task under this namespace.
    /// </summary>
    [XmlRoot(Namespace = "Seltezo.Automation")]
    public class UserLoginTask : Task
    {
        public UserLoginTask() : base("Pipeline Pilot User Login", "Login using user credentials to the Pipeline Pilot before opening document using Pipeline Pilot Data Functions.")
        {
        }

        [Description("The pipeline pilot user name")]
        public string UserName { get; set; }

        [Description("The pipeline pilot password")]
        public string Password { get; set; }
        
        /// <summary>
        /// Passes the url and the stored credentials to the given client and returns its result;
        /// ExecuteCore does not call this method.
        /// </summary>
        public string Login(PipelineClient p_client,string p_url)
        {
          return p_client.Login(p_url, UserName, Password);
        }


        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext p_context)
        {
       
            try
            {
                // A null, empty or whitespace-only name fails before any login is tried; the
                // password is not checked, so an empty one is passed on.
                if(string.IsNullOrWhiteSpace(UserName))
                {
                    throw new DataFunctionException("User name is empty please enter one.");
                }
                DataFunctionLogin l_login = new DataFunctionLogin();
                l_login.ProcessLogin(p_context.Application, UserName, Password);
                return new TaskExecutionStatus(true);
            }
            catch(DataFunctionException e)
            {
                // Only DataFunctionException is turned into a failed status; any other exception
                // leaves ExecuteCore.
                return new TaskExecutionStatus(false, e.Message);

            }

        }

    }

    [XmlRoot(Namespace = "Seltezo.Automation")]
    public class SessionLoginTask : Task
    {
        public SessionLoginTask() : base("Pipeline Pilot Session Login", "Login using a session ID to the Pipeline Pilot before opening document using Pipeline Pilot Data Functions.")
        {
        }

        [Description("The pipeline pilot Session ID")]
        public string SessionID { get; set; }

        public string Login(PipelineClient p_client, string p_url)
        {
            return p_client.Login(p_url, SessionID);
        }
      
        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext p_context)
        {
       
            try
            {
                
                // Same rule as the user name: null or whitespace fails with a message.
                if(string.IsNullOrWhiteSpace(SessionID))
                {
                    throw new DataFunctionException("Session ID is empty please enter one.");
                }
                DataFunctionLogin l_login = new DataFunctionLogin();

                l_login.ProcessLogin(p_context.Application,SessionID);

                return new TaskExecutionStatus(true);
            }
            catch(DataFunctionException e)
            {
                return new TaskExecutionStatus(false, e.Message);

            }

        }

    }

    internal class AutomationConnectorCoreAddIn : RegisterTasksAddIn
    {
        public override void RegisterTasks(TaskRegistrar registrar)
        {
            // Each task is registered as one new instance.
            registrar.Register(new UserLoginTask());
            registrar.Register(new SessionLoginTask());
        }
          
    }
}
