/*
 * Runs an IronPython script stored in a document property against the current document, as a tool
 * hidden from menus. The availability check reads the preferences and stores the license result,
 * the debug flag and the notification service in fields. Execution depends on those fields, so the
 * availability check has to run first. RunPython decodes the Base64 script and parses the JSON
 * parameters into a dictionary under jsonParam. It then runs the script and turns error text in
 * the output into an exception, and failures are logged, raised as a notification and stored in
 * the last-error property.
 */
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Scripting;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.License;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using System.IO;

namespace ClientAutomationCommon.Core
{
    public class PythonTool : CustomTool<AnalysisApplication>
    {
        /// <summary>
        /// Refreshed by IsEnabledCore on each availability check and read by the execute methods;
        /// both start false.
        /// </summary>
        protected bool m_debugMode;
        protected bool m_isLicenseOK;
        private NotificationService m_NotificationService;
        protected string m_licenseProjectName;
        /// <summary>
        /// Names of the document properties this instance reads and writes, set once by a
        /// constructor so that a subclass can point at its own properties.
        /// </summary>
        protected string m_scriptPropertyName;
        protected string m_scriptParametersPropertyName;
        protected string m_menuName;
        protected string m_scriptReturnPropertyName;
        protected string m_scriptLastErrorPropertyName;

        private static ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Key under which the parsed client parameters are placed in the dictionary handed to the
        /// script manager.
        /// </summary>
        private static readonly string DICTIONARY_PARAM_KEY = "jsonParam";
        private static readonly string DICTIONARY_OUTPUT_KEY = "output";

        /// <summary>
        /// Registration errors are logged and swallowed, so a repeated registration does not stop
        /// loading.
        /// </summary>
        public static void RegisterTool(Spotfire.Dxp.Application.Extension.AddIn.ToolRegistrar registrar)
        {
            try
            {
                registrar.Register(new PythonTool());
            }
            catch (Exception ex)
            {
                m_logger.Warn("Tool may already be present", ex);
            }
        }

        public PythonTool()
            : base(ApplicationContext.MenuName, License.Functions.seltezoWebPlayerPythonLicense)
        {
            m_logger.Debug(this.GetType().Name + " Constructor");
            m_scriptPropertyName = ApplicationContext.ScriptPropertyName;
            m_scriptParametersPropertyName = ApplicationContext.ParameterPropertyName;
            m_licenseProjectName = ApplicationContext.LicenseProjectName;
            m_menuName = ApplicationContext.MenuName;
            m_scriptReturnPropertyName = ApplicationContext.ReturnPropertyName;
            m_scriptLastErrorPropertyName = ApplicationContext.LastErrorPropertyName;
            m_logger.Debug("Script property name = " + m_scriptPropertyName + ". Script parameters property name : " + m_scriptParametersPropertyName);
            m_logger.Debug("License project name = " + m_licenseProjectName + ". Menu name : " + m_menuName);
            m_debugMode = false;
        }

        /// <summary>
        /// Lets a subclass reuse the execution logic with its own menu name, property names,
        /// license project and licensed function.
        /// </summary>
        protected PythonTool(string menuName, string scriptPropertyName, string scriptParameterPropertyName, string scriptReturnPropertyName, string scriptLastErrorPropertyName, string licenseProjectName, LicensedFunction requiredLicensedFunction)
            : base(menuName, requiredLicensedFunction) 
        {
            m_logger.Debug(this.GetType().Name + " protected constructor call");
            m_scriptPropertyName = scriptPropertyName;
            m_scriptParametersPropertyName = scriptParameterPropertyName;
            m_scriptReturnPropertyName = scriptReturnPropertyName;
            m_scriptLastErrorPropertyName = scriptLastErrorPropertyName;
            m_licenseProjectName = licenseProjectName;
            m_menuName = menuName;
            m_logger.Debug("Script property name = " + m_scriptPropertyName + ". Script parameters property name : " + m_scriptParametersPropertyName);
            m_logger.Debug("License project name = " + m_licenseProjectName + ". Menu name : " + m_menuName);
            m_debugMode = false;
        }

        /// <summary>
        /// Prompting is reported as supported only when the debug preference was true at the last
        /// availability check.
        /// </summary>
        protected override bool GetSupportsPromptingCore()
        {
            m_logger.Debug("PythonTool GetSupportsPromptingCore");
            return m_debugMode;
        }

        /// <summary>
        /// RunPython returns null on success and the exception message on failure, so a message is
        /// yielded only when the script failed, and nothing at all when the license flag is false.
        /// </summary>
        protected override IEnumerable<object> ExecuteAndPromptCore(AnalysisApplication p_context)
        {
            m_logger.Debug("PythonTool ExecuteAndPromptCore");
            if (m_isLicenseOK)
            {
                string output = RunPython(p_context.Document);
                if (output != null)
                {
                    yield return new MessageModel(output);
                }
            }
        }

        protected override void ExecuteCore(AnalysisApplication p_context)
        {
            m_logger.Debug("PythonTool ExecuteCore");
            if (m_isLicenseOK)
            {
                RunPython(p_context.Document);
            }
            else
            {
                m_logger.Error("No valid license. Please contact support@vendor.example");
            }
            m_logger.Debug("PythonTool End ExecuteCore");
        }

        /// <summary>
        /// Always reports enabled, and uses the call to refresh the license flag, the debug flag
        /// and the notification service that the execute methods rely on.
        /// </summary>
        protected override bool IsEnabledCore(AnalysisApplication p_context)
        {
            DoLicenceCheck(p_context);
            SetDebugMode(p_context);
            m_NotificationService = p_context.GetService<NotificationService>();
            return true;
        }

        protected virtual void SetDebugMode(AnalysisApplication p_context)
        {
            Preference preference = p_context.GetService<Spotfire.Dxp.Framework.Preferences.PreferenceManager>().GetPreference<Preference>();
            m_debugMode = preference.DebugMode;
        }

        /// <summary>
        /// The key comes from the Preference read through the preference manager and is checked
        /// against this instance's project name, not the default one.
        /// </summary>
        protected virtual void DoLicenceCheck(AnalysisApplication p_context)
        {
            Preference preference = p_context.GetService<Spotfire.Dxp.Framework.Preferences.PreferenceManager>().GetPreference<Preference>();
            m_isLicenseOK = License.Check(preference.LicenseKey, m_licenseProjectName);
        }

        protected override bool IsVisibleCore(AnalysisApplication p_context)
        {
            return false;
        }

        /// <summary>
        /// The resolver is attached only for this run and detached in finally, so assemblies the
        /// script loads can be found beside this module without leaving the handler installed
        /// afterwards. Returns null on success or the exception message on failure.
        /// </summary>
        private string RunPython(Document p_document)
        {
            string errorMessage = null;
            AppDomain.CurrentDomain.AssemblyResolve += HandleAssemblyResolve;

            try
            {
                m_logger.Debug("executing python");
                // Both reads throw when their property is missing, which lands in the catch below
                // like any script error.
                string script = GetScriptFromProperty(p_document);
                Dictionary<String, Object> parameters = GetParamFromProperty(p_document);
                // The subclass hook runs after jsonParam is added, so it can add entries beside
                // it.
                AddScriptParameters(p_document, parameters);
                Stream output = new MemoryStream();
                m_logger.Debug(script);
                bool executed = false;
                object parametersValue;
                // The transaction overload is used only when the parameters hold an
                // executeInTransaction entry that deserialized as a JSON boolean. For example,
                // {"executeInTransaction": false} passes false to that overload, while a missing
                // key or the string "false" falls back to the overload below.
                if (parameters.TryGetValue(DICTIONARY_PARAM_KEY, out parametersValue))
                {
                    var param = parametersValue as Dictionary<String, Object>;
                    if (param != null)
                    {
                        object executeInTransactionValue;
                        if (param.TryGetValue("executeInTransaction", out executeInTransactionValue))
                        {
                            if (executeInTransactionValue is bool)
                            {
                                bool executeInTransaction = (bool)executeInTransactionValue;
                                p_document.ScriptManager.ExecuteScript(script, ScriptLanguage.IronPython202, parameters, output, executeInTransaction);
                                executed = true;
                            }
                        }
                    }
                }

                if (!executed)
                {
                    p_document.ScriptManager.ExecuteScript(script, ScriptLanguage.IronPython202, parameters, output);
                }

                // Error text written to the captured output is turned into an exception, so it
                // follows the same error path as a thrown failure.
                if (output.CanRead)
                {
                    // Writing left the position at the end, and reading from there would return
                    // nothing.
                    output.Position = 0;
                    string outPutRead = new StreamReader(output).ReadToEnd();
                    if (outPutRead.Contains("SyntaxError") || outPutRead.Contains("Traceback"))
                    {
                        throw new System.ApplicationException(outPutRead);
                    }
                }

            }
            catch (Exception ex)
            {
                // m_NotificationService is the one stored by IsEnabledCore.
                m_logger.Error("Execute Iron Python failed.", ex);
                errorMessage = ex.Message;
                m_NotificationService.AddErrorNotification(m_menuName, "Error occured during the execution of python script", ex.ToString());
                setLastErrorProperties(p_document, ex.ToString());
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= HandleAssemblyResolve;
            }

            m_logger.Debug("PythonTool End RunPython");
            return errorMessage;
        }

        /// <summary>
        /// Lets a subclass add its own variables to those the script sees.
        /// </summary>
        protected virtual void AddScriptParameters(Document p_document, Dictionary<string, object> p_parameters)
        {
        }

        /// <summary>
        /// The property holds the script as Base64 of its UTF-8 bytes. A value that is not valid
        /// Base64 makes FromBase64String throw, which RunPython reports like any other failure.
        /// </summary>
        private string GetScriptFromProperty(Document p_document)
        {
            DataProperty scriptBase64;
            if (p_document.Data.Properties.TryGetProperty(DataPropertyClass.Document, m_scriptPropertyName, out scriptBase64))
            {
                string scriptBase64Value = scriptBase64.Value.ToString();
                return Encoding.UTF8.GetString(Convert.FromBase64String(scriptBase64Value));
            }
            throw new Exception("Script property " + m_scriptPropertyName + " not found");
        }

        /// <summary>
        /// Parses the parameters property as JSON. A result that is not a JSON object, such as a
        /// top-level array or number, is replaced by an empty dictionary, so jsonParam always holds
        /// a dictionary. Example: {"a":1} gives { jsonParam: { a: 1 } }.
        /// </summary>
        private Dictionary<String, Object> GetParamFromProperty(Document p_document)
        {
            DataProperty scriptParameters;
            if (p_document.Data.Properties.TryGetProperty(DataPropertyClass.Document, m_scriptParametersPropertyName, out scriptParameters))
            {
                Dictionary<String, Object> parameters = new Dictionary<String, Object>();
                JavaScriptSerializer jSerialise = new JavaScriptSerializer();
                Object pPar = jSerialise.DeserializeObject(scriptParameters.Value.ToString());
                if (pPar == null || !(pPar is Dictionary<String, Object>))
                {
                    pPar = new Dictionary<String, Object>();
                }
                parameters.Add(DICTIONARY_PARAM_KEY, pPar);
                return parameters;
            }
            throw new Exception("Parameters property not found");
        }

        /// <summary>
        /// Stores the error text as a JSON string literal, quotes and escapes included, so a client
        /// can parse it. The property is created with default attributes when it is absent.
        /// </summary>
        private void setLastErrorProperties(Document p_document, String p_errorAsString)
        {
            JavaScriptSerializer jSerialise = new JavaScriptSerializer();
            String jsonText = jSerialise.Serialize(p_errorAsString);
            DataProperty scriptLastError;
            if (!p_document.Data.Properties.TryGetProperty(DataPropertyClass.Document, m_scriptLastErrorPropertyName, out scriptLastError))
            {
                scriptLastError = DataProperty.CreateCustomPrototype(
                    m_scriptLastErrorPropertyName,
                    DataType.String,
                    DataProperty.DefaultAttributes);
                p_document.Data.Properties.AddProperty(DataPropertyClass.Document, scriptLastError);
            }
            scriptLastError.Value = jsonText;
        }

        /// <summary>
        /// First returns an already-loaded assembly whose full name matches exactly. Otherwise it
        /// looks for a DLL beside this module, taking the simple name before the first comma and
        /// lower-casing it, so "Foo.Bar, Culture=neutral" becomes foo.bar.dll. Returning null
        /// leaves the load unresolved.
        /// </summary>
        private Assembly HandleAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
            if (assembly != null)
            {
                return assembly;
            }
            string dllName = string.Empty;
            // A name that already ends in .dll is used as it is, with its case kept.
            if (args.Name.EndsWith(".dll"))
            {
                dllName = args.Name;
            }
            else
            {
                dllName = args.Name.Split(',')[0] + ".dll";
                dllName = dllName.ToLower();
            }
            String assemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), dllName);
            if (!File.Exists(assemblyPath))
            {
                m_logger.Debug("Assembly " + assemblyPath + " not in the module path. Exiting.");
                return null;
            }
            m_logger.Debug("Trying to load assembly from " + assemblyPath);
            return Assembly.Load(AssemblyName.GetAssemblyName(assemblyPath));
        }
    }
}
