/*
 * Runs a Pipeline Pilot protocol as a Spotfire custom data function. Execution is an iterator:
 * under a static lock it reads the connector preferences on the application thread, sets
 * Kernel.RootFolder, checks the license and logs in. If no session authenticates, it either yields
 * a LoginModel for the host to prompt with, or shows the login panel and fails. It then resolves
 * the protocol from the definition's Guid or Path setting, creates a job, sends every input, runs
 * the job and turns each output back into a DataRowReader, with each phase run as a progress
 * subtask. Errors surface through LogError, which logs and then throws InvalidOperationException;
 * GetPromptRequestsCore repeats the login and prompt steps before execution.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Seltezo.DataFunctionCore;
using Seltezo.DataFunctionCore.Extensions;
using Seltezo.DataFunctionCore.Util;
using Newtonsoft.Json;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.DataFunctions;
using Spotfire.Dxp.Data.Export;
using Spotfire.Dxp.Data.Import;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Preferences;
using log4net;

namespace Seltezo.DataFunctionCore
{
    public sealed partial class PipelinePilotExecutor : CustomDataFunctionExecutor
    {
        protected override DataFunctionNameHandling GetNameHandlingCore()
        {
            return DataFunctionNameHandling.UseLegacyNameMatching;
        }
        /// <summary>
        /// Objects yielded here are prompt models for the host. The method yields only when a
        /// LoginModel is needed; results are delivered through SetOutput on the invocation.
        /// </summary>
        protected override IEnumerable<object> ExecuteFunctionCore(DataFunctionInvocation p_invocation)
        {
            AnalysisApplication l_application = p_invocation.ImportContext.GetService<AnalysisApplication>();

            Document l_document = p_invocation.ImportContext.GetService<Document>();
            NotificationService l_notiService = p_invocation.ImportContext.GetService<NotificationService>();
            ApplicationThread l_applicationThread = p_invocation.ImportContext.GetService<ApplicationThread>();
            PreferenceManager l_preferenceManager = p_invocation.ImportContext.GetService<PreferenceManager>();

            DataFunctionConnectorPreference.Data l_preferenceData = null;


            ProgressService l_progressService = p_invocation.ImportContext.GetService<ProgressService>();

            PipelineClient l_client = null;
            LoginModel l_loginModel = null;
            // m_lock is static, so reading preferences, setting Kernel.RootFolder and logging in
            // happen one invocation at a time across all executor instances.
            lock (m_lock)
            {
                l_preferenceData = GetPreferenceData(l_applicationThread, l_preferenceManager, l_application, l_document?.IsAttached ?? false);
                Kernel.RootFolder = l_preferenceData.XMLDBRoot;

                // CheckLicense throws on failure, so no login is attempted without a passing
                // license check.
                CheckLicense(l_preferenceData, l_notiService);
                l_client = new PipelineClient();
                l_client.Login(l_preferenceData);

                
                // A failed login has three outcomes. On Web Player the login panel is shown and
                // execution fails. When prompting is possible, a LoginModel is prepared. Otherwise
                // the panel is shown and execution fails as well.
                if (!l_client.Authenticated)
                {
                    if (Kernel.IsWebPlayer)
                    {
                        // The panel work is posted asynchronously to the application thread, so it
                        // can still run after this call has thrown. It reuses the page's existing
                        // login panel or adds one, and does nothing when there is no active page.
                        l_applicationThread.InvokeAsynchronously(() =>
                        {
                            m_logger.Debug("Trying to display login panel");
                            Panel l_loginPanel = null;
                            Spotfire.Dxp.Application.Page l_active_page = l_application.Document.ActivePageReference;

                            if (l_active_page != null)
                            {
                                m_logger.Debug("Got active page");

                                if (!l_active_page.Panels.TryGetPanel(TypeIdentifierFactory.LoginPanel, out l_loginPanel))
                                {
                                    m_logger.Debug("No active page panel, creating one");

                                    l_loginPanel = l_active_page.Panels.AddNew(TypeIdentifierFactory.LoginPanel);
                                }
                                else
                                {
                                    m_logger.Debug("Login panel already exists");
                                }

                                m_logger.Debug("Setting panel visibility to true");

                                l_loginPanel.Visible = true;
                            }
                            else
                            {
                                m_logger.Debug("No active page reference");
                            }
                        });
                        m_logger.Warn("Cannot show log in windows on Web Player.");
                        // LogError throws here, ending execution with this message for the user.
                        LogError("No valid Pipeline Pilot Session ID found. Please use Seltezo > Pipeline Pilot data functions    and login");
                        yield break;
                    }
                    else if (PromptingAvailable(l_application))
                    {
                        // The login model is shown once the lock has been released.
                        l_loginModel = new LoginModel(l_preferenceData);
                    }
                    else
                    {
                        l_applicationThread.InvokeAsynchronously(() =>
                        {
                            Spotfire.Dxp.Application.Page l_active_page = l_application.Document.ActivePageReference;
                            if (l_active_page != null)
                            {
                                Panel l_loginPanel;

                                if (!l_active_page.Panels.TryGetPanel(TypeIdentifierFactory.LoginPanel, out l_loginPanel))
                                {
                                    l_loginPanel = l_active_page.Panels.AddNew(TypeIdentifierFactory.LoginPanel);
                                }

                                l_loginPanel.Visible = true;
                            }
                        });
                        m_logger.Warn("Cannot show log in windows on Analyst.");
                        LogError("No valid Pipeline Pilot Session ID found. Please use Seltezo > Pipeline Pilot data functions    and login");
                    }
                }
            }


            // After the host has shown the prompt, Process runs under the lock again; its second
            // argument is false here and true in GetPromptRequestsCore.
            if (l_loginModel != null)
            {
                yield return l_loginModel;

                ModelContext modelContext = new ModelContext(l_client, l_application, l_preferenceData);
                lock (m_lock)
                {
                    l_loginModel.Process(modelContext, false);
                }

                // If the session is still not authenticated after the prompt, execution ends
                // through LogError.
                if (!l_client.Authenticated)
                {
                    LogError($"Log in failed.");
                }
            }

            string l_protocolPath = null;
            string l_protocolGuid = null;
            // A Guid setting that still resolves on the server is used as the protocol identifier
            // itself; failing that, the Path setting is used when present. With neither,
            // l_protocolPath stays null and CreateJob receives null.
            if (p_invocation.DataFunctionDefinition.Settings.TryGetValue("Guid", out l_protocolGuid))
            {
                
                if (l_client.CheckProtocolExistsByGuid(l_protocolGuid))
                {
                    l_protocolPath = l_protocolGuid;
                }
                else
                {
                    // Not found by guid but by path, happens with copy/paste of data functions
                    if (p_invocation.DataFunctionDefinition.Settings.TryGetValue("Path", out string path))
                    {
                        l_protocolPath = path;
                    }
                }
            }
            else
            {
                
                // Before version 4.5.0 the data function definition settings only have a path, we take one if we find it
                if (p_invocation.DataFunctionDefinition.Settings.TryGetValue("Path", out string path))
                {
                    l_protocolPath = path;
                }
            }

            // CreateJob throws DataFunctionException when the protocol check fails.
            var currentJob = l_client.CreateJob(l_protocolPath);

            // The subtask step counts are the number of input parameters, 1 for the run, and the
            // number of output parameters; SendParameters and ProcessResults each report one step
            // per parameter.
            ProgressService.CurrentProgress.ExecuteSubtask("Sending input data to Pipeline Pilot", p_invocation.DataFunctionDefinition.InputParameters.Count, "{0} parameter send of {1}", () =>
            {
                SendParameters(p_invocation, l_client, currentJob, l_preferenceData.UseSbdfAsSource);
            });
            
            ProgressService.CurrentProgress.ExecuteSubtask("Launched protocol, waiting for completion", 1, $"The protocol for data function {p_invocation.DataFunctionDefinition.FunctionName} has been launched, waiting for the results...", () =>
            {
                StartAndWaitJob(p_invocation, l_client, currentJob);
            });


            
            ProgressService.CurrentProgress.ExecuteSubtask("Protocol finished, loading data from protocol", p_invocation.DataFunctionDefinition.OutputParameters.Count, "{0} result fetched of {1}", () =>
            {
                ProcessResults(p_invocation, l_client, currentJob);
            });

        }

        /// <summary>
        /// Preferences are read synchronously on the application thread, so l_preferenceData is set
        /// before the method returns. A missing connector preference throws through LogError inside
        /// the delegate, and a missing dev preference is passed on as null.
        /// </summary>
        private DataFunctionConnectorPreference.Data GetPreferenceData(
            ApplicationThread l_applicationThread, PreferenceManager l_preferenceManager, AnalysisApplication l_application,
            bool isAttached
            )
        {
            DataFunctionConnectorPreference.Data l_preferenceData = null;
            l_applicationThread.Invoke(() =>
            {
                if (!l_preferenceManager.PreferenceExists<DataFunctionConnectorPreference>())
                {
                    LogError("Data function preferences not found, error in installation contact your administrator.");
                }

                DataFunctionConnectorPreference l_connectorPreference = l_preferenceManager.GetPreference<DataFunctionConnectorPreference>();

                DataFunctionDevPreference l_devPreference = null; //preference is only accessed if it exists (to avoid errors if the preference was removed
                if (l_preferenceManager.PreferenceExists<DataFunctionDevPreference>())
                {
                    l_devPreference = l_preferenceManager.GetPreference<DataFunctionDevPreference>();
                }

                l_preferenceData = new DataFunctionConnectorPreference.Data(l_connectorPreference, l_application, isAttached, l_devPreference);
            });

            return l_preferenceData;
        }

        /// <summary>
        /// Outside a transaction the prompt service alone decides; inside one, the reflective check
        /// can also allow prompting.
        /// </summary>
        private bool PromptingAvailable(AnalysisApplication application)
        {
            // If the function is invoked by a data function, while refreshing a data function for instance
            var l_PromptingAllowed = application.GetService<PromptService>().IsPromptingAllowed;

            if (IsInTransaction())
            {
                return PromptingAvailableInTransaction(application) || l_PromptingAllowed;
            }
            return l_PromptingAllowed;
        }

        /// <summary>
        /// Reads the framework's non-public ThreadTransactionInfo by reflection. If the current
        /// transaction is evaluating a runtime property, prompting is allowed. If it operates on
        /// the live document, the prompt service decides. In all remaining cases, the answer is
        /// whether a progress operation is running.
        /// </summary>
        private bool PromptingAvailableInTransaction(AnalysisApplication application)
        {
            var promptService = application.GetService<PromptService>();
            // The type is looked up in the assembly that defines PreferenceManager.
            var seltezoDataFunctions = Assembly.GetAssembly(typeof(PreferenceManager));
            var classType = seltezoDataFunctions.GetType("Spotfire.Dxp.Framework.DocumentModel.ThreadTransactionInfo");
            var currentInfoProp = classType.GetProperty("CurrentInfo", BindingFlags.NonPublic | BindingFlags.Static);
            if (currentInfoProp != null)
            {
                var currentInfo = currentInfoProp.GetValue(null);
                if (currentInfo != null)
                {
                    //https://learn.microsoft.com/en-us/dotnet/framework/reflection-and-codedom/reflection
                    //https://learn.microsoft.com/en-us/dotnet/api/system.reflection.propertyinfo
                    var operatesOnLiveProp = classType.GetProperty("OperatesOnLive", BindingFlags.NonPublic | BindingFlags.Instance);
                    var isEvaluatingRuntimeProp = classType.GetProperty("IsEvaluatingRuntimeProperty", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (isEvaluatingRuntimeProp != null)
                    {
                        var value = isEvaluatingRuntimeProp.GetValue(currentInfo);
                        if (value is bool)
                        {
                            var resultEvaluatingRuntimeProperty = (bool)value;
                            if (resultEvaluatingRuntimeProperty)
                                return true;
                        }
                    }
                    if (operatesOnLiveProp != null)
                    {
                        var value = operatesOnLiveProp.GetValue(currentInfo);
                        if (value is bool)
                        {
                            var resultOperatesOnLive = (bool)value;
                            if (resultOperatesOnLive)
                                return promptService.IsPromptingAllowed;
                        }
                    }
                }
            }
            //with a design analysis is not able to refresh
            return application.GetService<ProgressService>().IsInProgress();
        }

        /// <summary>
        /// Reads the non-public static HasOpenTransaction flag by reflection; a missing type or
        /// property, or a value that is not a bool, counts as no open transaction.
        /// </summary>
        private bool IsInTransaction()
        {
            var seltezoDataFunctions = Assembly.GetAssembly(typeof(PreferenceManager));
            var classType = seltezoDataFunctions.GetType("Spotfire.Dxp.Framework.DocumentModel.ThreadTransactionInfo");
            var hasOpenTransactionProp = classType?.GetProperty("HasOpenTransaction", BindingFlags.NonPublic | BindingFlags.Static);
            var value = hasOpenTransactionProp?.GetValue(null);
            if (value is bool)
            {
                return (bool)value;
            }
            return false;
        }
        /// <summary>
        /// Maps each input by parameter type. A table is written to a temp file, uploaded, and
        /// passed as its remote path. A column becomes a list of strings, and any other type
        /// becomes a single string. Cancellation releases the job and rethrows; any other exception
        /// is rethrown by LogError with the function name added.
        /// </summary>
        private void SendParameters(DataFunctionInvocation p_invocation, PipelineClient p_client, PipelineJob p_currentJob, bool p_useSbdfAsSource)
        {
            try
            {
                var l_application = p_invocation.ImportContext.GetService<AnalysisApplication>();

                foreach (InputParameter l_param in p_invocation.DataFunctionDefinition.InputParameters)
                {
                    if (l_param.ParameterType == ParameterType.Table)
                    {

                        DataTableExportWriter l_writer = new DataTableExportWriter();

                        DataRowReader l_dataRowReader;

                        string l_tempFileName;
                        DataWriter l_dataWriter;

                        // GetRandomFileName returns a random name with an extension; stripping the
                        // extension leaves a random stem, giving each table its own name such as
                        // temp_<stem>.sbdf.
                        string l_guid = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
                        // The preference selects SBDF or STDF, and the file extension is kept in
                        // step with the writer type.
                        if (p_useSbdfAsSource)
                        {
                            l_tempFileName = $"temp_{l_guid}.sbdf";

                            l_dataWriter = l_application.CreateDataWriter(DataWriterTypeIdentifiers.SbdfDataWriter);
                        }
                        else
                        {
                            l_tempFileName = $"temp_{l_guid}.stdf";
                            l_dataWriter = l_application.CreateDataWriter(DataWriterTypeIdentifiers.StdfDataWriter);
                        }

                        // A missing optional table is skipped before anything is written; a
                        // missing required one throws, and the catch below rewraps it.
                        if (!p_invocation.TryGetInput(l_param.Name, out l_dataRowReader))
                        {
                            if (l_param.IsOptional)
                            {
                                continue;
                            }
                            throw new InvalidOperationException("Could not find values for parameter: " + l_param.Name);
                        }

                        FileInfo l_tempFile = new FileInfo(l_writer.WriteToTemp(l_dataRowReader, l_dataWriter, l_tempFileName));

                        // UploadFile records the remote path, so StartAndWaitJob deletes the file
                        // from the server later.
                        string l_remoteFilePath = p_client.UploadFile(l_tempFile);
                        p_currentJob.SetParameter(l_param.Name, l_remoteFilePath);
                    }
                    else if (l_param.ParameterType == ParameterType.Column)
                    {
                        List<string> l_values = getArrayValue(p_invocation, l_param.Name, l_param.IsOptional);
                        if (l_values != null) p_currentJob.SetParameter(l_param.Name, l_values);
                    }
                    else
                    {
                        string l_value = getSinglevalue(p_invocation, l_param.Name, l_param.IsOptional);
                        if (l_value != null) p_currentJob.SetParameter(l_param.Name, l_value);
                    }

                    // Progress is reported and cancellation is checked once per parameter, after
                    // that parameter has been set.
                    ProgressService.CurrentProgress.TryReportProgress();
                    ProgressService.CurrentProgress.CheckCancel();
                }
            }
            catch (CanceledException)
            {
                p_currentJob.ReleaseJob();
                throw;
            }
            catch (Exception ex)
            {
                LogError($"Data function {p_invocation.DataFunctionDefinition.FunctionName} fetching job parameters failed", ex);
            }
        }

        /// <summary>
        /// Outputs are read only when the job did not end in error. Each output parameter is built
        /// into a DataRowReader from the job and the document data, then set on the invocation. A
        /// notification follows, worded differently when there are no outputs. Cancellation passes
        /// through unchanged; other failures go through LogError.
        /// </summary>
        private void ProcessResults(DataFunctionInvocation p_invocation, PipelineClient p_pipelineClient, PipelineJob p_currentJob)
        {
            var l_document = p_invocation.ImportContext.GetService<Document>();
            NotificationService l_notiService = p_invocation.ImportContext.GetService<NotificationService>();

            if (!p_currentJob.IsError())
            {
                try
                {
                    foreach (OutputParameter l_outputParam in p_invocation.DataFunctionDefinition.OutputParameters)
                    {
                        DataFunctionOutputParameter l_dfp = new DataFunctionOutputParameter(l_outputParam);

                        DataRowReader l_data = l_dfp.MakeDataRowReader(p_currentJob, l_document.Data, p_pipelineClient);

                        p_invocation.SetOutput(l_outputParam.Name, l_data);
                        ProgressService.CurrentProgress.TryReportProgress();
                        ProgressService.CurrentProgress.CheckCancel();
                    }

                    string l_message;
                    if (p_invocation.DataFunctionDefinition.OutputParameters.Count == 0)
                    {
                        l_message = $"Data function {p_invocation.DataFunctionDefinition.FunctionName} successful";
                    }
                    else
                    {
                        l_message = $"Loaded result data from data function {p_invocation.DataFunctionDefinition.FunctionName}";
                    }
                    l_notiService.AddInformationNotification("Seltezo Pipeline Pilot Data Functions", l_message, "");

                }
                catch (CanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    LogError($"Data function \"{p_invocation.DataFunctionDefinition.FunctionName}\" result fetching failed.", ex);
                }

            }
            else
            {
                // Reports the job status and the protocol's own error message through LogError,
                // which throws.
                string l_errorMessage = p_currentJob.GetErrorMessage();
                LogError($"Data function {p_invocation.DataFunctionDefinition.FunctionName} was not able to generate output data. The status returned was {p_currentJob.Status}. Protocol message : \n {l_errorMessage}");
            }
        }

        /// <summary>
        /// Because LogError always throws, a failed check ends the call with
        /// InvalidOperationException; the method only ever returns true.
        /// </summary>
        private bool CheckLicense(DataFunctionConnectorPreference.Data l_preferenceData, NotificationService l_notiService)
        {
            var result = SeltezoDataFunctionLicense.Check(l_preferenceData, l_notiService);
            if (!result)
            {
                LogError($"Seltezo Pipeline Pilot Data Functions license check failed.");
            }
            return result;
        }

        /// <summary>
        /// Logs the message and exception, then always throws InvalidOperationException. Its text
        /// is the message, followed by a blank line and the exception's message when an exception
        /// is given. Callers rely on this throw to stop execution.
        /// </summary>
        private void LogError(string p_message, Exception p_exception = null)
        {
            m_logger.Error(p_message, p_exception);

            string l_final_message = p_message;
            if (p_exception != null)
            {
                l_final_message += " " + Environment.NewLine + Environment.NewLine + p_exception.Message;
            }

            throw new InvalidOperationException(l_final_message);
        }

        /// <summary>
        /// Reads the first row of a single-column input as a string; a missing optional input gives
        /// null, which SendParameters treats as "do not set".
        /// </summary>
        static string getSinglevalue(DataFunctionInvocation p_invocation, String p_paramName, bool p_optional)
        {
            DataRowReader l_dataRowReader;
            if (!p_invocation.TryGetInput(p_paramName, out l_dataRowReader))
            {
                if (p_optional)
                {
                    return null;
                }
                else
                {
                    throw new InvalidOperationException("Could not find the parameter: " + p_paramName);
                }

            }

            // The check against 1 also rejects an input with zero columns.
            if (l_dataRowReader.Columns.Count != 1)
            {
                throw new InvalidOperationException("The " + p_paramName + " parameter contains more than one argument.");
            }
            DataRowReaderColumn l_titleColumn = l_dataRowReader.Columns[0];
            DataValueCursor l_cursor = l_titleColumn.Cursor;
            if (l_titleColumn == null)
            {
                throw new InvalidOperationException("The " + p_paramName + " parameter input contains a null value");
            }

            if (!l_dataRowReader.MoveNext())
            {
                throw new InvalidOperationException("No rows in result name input.");
            }

            if (!l_cursor.IsCurrentValueValid)
            {
                throw new InvalidOperationException("The " + p_paramName + " parameter input was not valid.");
            }
            return l_cursor.CurrentDataValue.ValidValue.ToString();

        }

        /// <summary>
        /// Returns every row of a single-column input as strings in row order. Invalid values
        /// become empty strings, so positions are kept: rows 1, (empty), 3 give ["1", "", "3"]. An
        /// input with no rows gives an empty list, and a missing optional input gives null.
        /// </summary>
        static List<string> getArrayValue(DataFunctionInvocation p_invocation, String p_paramName, bool p_optional)
        {
            DataRowReader l_dataRowReader;
            List<string> l_results = new List<string>();
            if (!p_invocation.TryGetInput(p_paramName, out l_dataRowReader))
            {
                if (p_optional)
                {
                    return null;
                }
                else
                {
                    throw new InvalidOperationException("Could not find the parameter: " + p_paramName);
                }
            }

            if (l_dataRowReader.Columns.Count != 1)
            {
                throw new InvalidOperationException("The " + p_paramName + " parameter contains more than one column.");
            }
            DataRowReaderColumn l_titleColumn = l_dataRowReader.Columns[0];

            while (l_dataRowReader.MoveNext())
            {
                if (l_titleColumn.Cursor.CurrentDataValue.HasValidValue)
                {
                    l_results.Add(l_titleColumn.Cursor.CurrentDataValue.ValidValue.ToString());
                }
                else //the array can contain null values
                {
                    l_results.Add("");
                }

            }

            return l_results;
        }
        /// <summary>
        /// Runs before execution to offer a login prompt. It reads preferences, sets
        /// Kernel.RootFolder and checks the license like ExecuteFunctionCore, but without taking
        /// m_lock. It yields a LoginModel only when login fails and prompting is available. After
        /// the host returns, Process is called with true, and a login that still fails throws
        /// through LogError.
        /// </summary>
        protected override IEnumerable<object> GetPromptRequestsCore(ImportContext importContext, DataFunctionDefinition functionDefinition)
        {
            ApplicationThread l_applicationThread = importContext.GetService<ApplicationThread>();
            AnalysisApplication app = importContext.GetService<AnalysisApplication>();
            PreferenceManager l_preferenceManager = importContext.GetService<PreferenceManager>();
            NotificationService l_notiService = importContext.GetService<NotificationService>();
            DataFunctionConnectorPreference.Data preferenceData = GetPreferenceData(
                l_applicationThread, l_preferenceManager, app, 
                app.Document?.IsAttached ?? false);

            Kernel.RootFolder = preferenceData.XMLDBRoot;

            if (CheckLicense(preferenceData, l_notiService))
            {
                PipelineClient ppClient = new PipelineClient();
                ppClient.Login(preferenceData);
                if (!ppClient.Authenticated)
                {
                    if (PromptingAvailable(app))
                    {
                        LoginModel loginModel = new LoginModel(preferenceData);

                        yield return loginModel;

                        ModelContext modelContext = new ModelContext(ppClient, app, preferenceData);
                        loginModel.Process(modelContext, true);

                        if (!ppClient.Authenticated)
                        {
                            LogError($"Log in to Pipeline Pilot failed for login {ppClient.Username}.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so every executor instance shares it; it guards the preference, login and
        /// login-processing steps in ExecuteFunctionCore.
        /// </summary>
        private static object m_lock = new object();
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    }
}
