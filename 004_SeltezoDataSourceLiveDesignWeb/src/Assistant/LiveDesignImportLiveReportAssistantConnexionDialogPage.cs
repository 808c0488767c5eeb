/*
 * First page of the import wizard: it shows a connection form prefilled from the shared import
 * model and, on validation, tests the entered credentials against the LiveDesign server. The form
 * comes from ConnexionPage.html beside the assembly and is filled through the base class's token
 * rendering. Validation copies the form fields into the model before testing, so the following
 * page sees them whether or not the test succeeds. Only a successful test saves the login,
 * password and save flag to preferences.
 */
using Seltezo.LiveDesign.Client;
using Spotfire.Dxp.Application.Scripting;
using Spotfire.Dxp.Web.Forms;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Linq;
using System.Collections.Generic;
using Spotfire.Dxp.Framework.ApplicationModel;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.Assistant;
using System.Threading.Tasks;

namespace Seltezo.DataSource.LiveDesign.Web.Assistant
{
    public class LiveDesignImportLiveReportAssistantConnexionDialogPage : HtmlRenderedFromTemplateCustomWizardPage
    {
        /// <summary>
        /// Model instance shared with the report selection page; this page writes the server URL
        /// and credentials into it.
        /// </summary>
        private readonly ImportLiveDesignReportModel _model;

        public LiveDesignImportLiveReportAssistantConnexionDialogPage(ImportLiveDesignReportModel model) : base(
            "Import LiveReport Assistant by Seltezo")
        {
            _model = model;
        }

        protected override void OnGetContentsCore(HtmlTextWriter writer)
        {
            // The path is resolved relative to the folder holding this assembly, so the
            // Assistant\Html folder must ship next to it.
            string sourceFilePath = Path.Combine(Path.GetDirectoryName(typeof(LiveDesignImportLiveReportAssistantConnexionDialogPage).Assembly.Location), "Assistant\\Html\\ConnexionPage.html");
            string referenceTemplate = File.ReadAllText(sourceFilePath);
            Dictionary<string, object> tokens = new Dictionary<string, object>
            {
                {"SERVER_URL", _model.LiveDesignServerUrl },
                {"LOGIN", _model.Login },
                {"PASSWORD", _model.Password },
                {"SAVE_PASSWORD", _model.SavePassword },
            };
            string renderedHtml = RenderTemplate(referenceTemplate, tokens);
            writer.Write(renderedHtml);
        }

        protected override void OnGetScriptsCore(StringBuilder builder)
        {
        }

        protected override void OnLeavePageCore(FormData data)
        {
        }

        protected override bool OnValidatePromptCore(FormData data)
        {
            bool result;
            LiveDesignModel model;
            LiveDesignDataSourcePreferences preferences;

            #region Get fields from html page
            _model.LiveDesignServerUrl = data.GetStringValue("serverUrl");
            _model.Login = data.GetStringValue("login");
            _model.Password = data.GetStringValue("password");
            _model.SavePassword = data.GetBoolValue("savePassword");
            #endregion

            //Test connexion with user credentials
            model = new LiveDesignModel(_model.PythonVersion, LiveDesignDataSourceContext.TempFolder, LiveDesignDataSourceContext.UsePython);
            // An empty string and false are passed as fixed arguments, with 10000 as the last one.
            // The call is waited on synchronously, so a faulted task makes Wait throw out of this
            // method instead of setting ErrorMessage.
            Task<bool> checkConnection = model.CheckConnection(_model.LiveDesignServerUrl, _model.Login, _model.Password, "", _model.LiveDesignVersion, _model.PythonVersion, false, 10000);
            checkConnection.Wait();

            if (!checkConnection.Result)
            {
                ErrorMessage = "Error while connecting to LiveDesign. Check credentials and url.";
            }
            else
            {
                preferences = LiveDesignDataSourceContext.GetPreferences(null);
                // Preference changes are made and saved on the application thread; the server URL
                // is kept only in the model.
                LiveDesignDataSourceContext.GetService<ApplicationThread>(_model.Application).Invoke(delegate
                {
                    preferences.Login = _model.Login;
                    preferences.SavePassword = _model.SavePassword;
                    preferences.Password = _model.Password;
                    preferences.Save();
                });
            }
            result = checkConnection.Result;
            return result;
        }
    }
}
