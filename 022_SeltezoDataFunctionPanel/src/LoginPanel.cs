/*
 * A docked login panel that holds the Pipeline Pilot server credentials and performs logins for
 * the data functions plugin. It starts from the connector preferences and persists the user name
 * and server URL with the document, while the password is always saved as empty. Each login builds
 * a new model context from the preferences and the current document. After success it re-runs
 * every document data function executed by the Pipeline Pilot service.
 */
using System;
using System.Runtime.Serialization;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;
using Seltezo.DataFunctionCore;

namespace Seltezo.DataFunctionPanel
{
    /// <summary>
    /// Persistence uses the ISerializable pattern: GetObjectData writes three named values, and the
    /// private constructor reads the same keys back.
    /// </summary>
    [Serializable, PersistenceVersion(1,0)]
    public class LoginPanel : CustomPanel
    {

        public LoginModel LoginModel { get; private set; }

        #region Constructor
        public LoginPanel(DataFunctionConnectorPreference.Data p_preferences)
        {
            // The initial credentials and server URL come from the connector preferences.
            LoginModel = new LoginModel(p_preferences.PipelineUserName, p_preferences.PipelineUserPassword,
                p_preferences.BaseURLServer);
        }
        #endregion
        #region DeserializationConstructor
        private LoginPanel(SerializationInfo info, StreamingContext context)
             : base(info, context)
        {
            // Get the persisted values from the info parameter.
            var username = info.GetString("UserName");
            // The password read here is the empty string that GetObjectData wrote, so a reloaded
            // panel has no stored password.
            var password = info.GetString("Password");
            var serverUrl = info.GetString("ServerUrl");
            LoginModel = new LoginModel(username,
                password, serverUrl);
        }
        #endregion

        #region Serialization

        #region GetObjectData
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("UserName", LoginModel.Username);
            // The password is never written into the document; an empty string keeps the
            // "Password" key present for the deserialization constructor.
            info.AddValue("Password", string.Empty);
            info.AddValue("ServerUrl", LoginModel.ServerUrl);

            base.GetObjectData(info, context);
        }
        #endregion

        #endregion
        /// <summary>
        /// Validation runs before any context is built, so invalid input fails without creating a
        /// client. The false argument to Process is passed through unchanged.
        /// </summary>
        public void Login(LoginModel p_loginModel)
        {
            p_loginModel.Validate();
            var modelContext = MakeModelContext();
            p_loginModel.Process(modelContext , false);
            // Runs only when Process returns without throwing.
            RefreshDataFunction();// to maintain the list of data function after a new login
        }

        /// <summary>
        /// Logs in with an existing session id on the panel's own LoginModel. It returns the user
        /// name the new client reports, which LoginPanelView sends to the page.
        /// </summary>
        public string LoginWithSessionId(string p_sessionId)
        {
            var modelContext = MakeModelContext();
            LoginModel.ProcessWithSessionID(modelContext, p_sessionId);
            RefreshDataFunction();// to maintain the list of data function after a new login

            return modelContext.PipelineClient.Username;
        }

        /// <summary>
        /// Each call creates a new PipelineClient, so every login gets a separate client. It throws
        /// when the connector preference is not registered. The document's attached state is passed
        /// into the preference data.
        /// </summary>
        private ModelContext MakeModelContext()
        {
            var pipeClient = new PipelineClient();
            var analysisApplication = Context.GetService<AnalysisApplication>();
            var lPreferenceService = Context.GetService<PreferenceManager>();
            var currentDocument = Context.GetService<Document>();
            if (!lPreferenceService.PreferenceExists<DataFunctionConnectorPreference>())
            {
                throw new Exception("DataFunctionConnectorPreference do not exists.");
            }
            var preferenceData = new DataFunctionConnectorPreference.Data(
                lPreferenceService.GetPreference<DataFunctionConnectorPreference>(),analysisApplication, currentDocument.IsAttached);
            return new ModelContext(pipeClient,analysisApplication,preferenceData);
        }

        private void RefreshDataFunction()
        {
            var document = Context.GetService<Document>();
            // Only data functions whose definition uses the Pipeline Pilot executor service are
            // re-executed. All other data functions are left as they are.
            foreach (var lFunction in document.Data.DataFunctions)
            {
                if (lFunction.DataFunctionDefinition.ServiceType.Equals(TypeIdentifierFactory.PipelinePilotExecutor))
                {
                    lFunction.Execute();
                }
            }
        }
    }
}
