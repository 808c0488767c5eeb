/*
 * Serves the data functions panel's web front end and answers its calls. GetResourceCore reads the
 * connector preferences on the application thread and checks the license. With a valid license it
 * returns files from the React folder next to the assembly; without one it returns a short styled
 * page. ReadCore and ModifyCore both look up the called method name in one routing table. Each
 * entry forwards the raw JSON argument string to the panel model, together with the shared
 * ModelContext and, where needed, the current LoginModel. Authenticate replaces that LoginModel,
 * so later authentication-info and logout calls use the latest credentials. Protocol path updates
 * found while paging flow back to the page as "updateProtocolPath" client events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Reflection;
using System.IO;
using System.Text;
using System.Web;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seltezo.DataFunctionCore;
using Seltezo.DataFunctionPanel.DTO;
using Seltezo.DataFunctionCore.Util;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Services;
using Spotfire.Dxp.Framework.Styles;
using ComponentModel = System.ComponentModel;
using log4net;

namespace Seltezo.DataFunctionPanel
{
    public sealed class DataFunctionsCustomPanelView : CustomPanelView<DataFunctionsCustomPanel>
    {
        private DataFunctionsCustomPanel _model;
        /// <summary>
        /// Maps each client method name to a handler that takes the argument string and returns a
        /// string. An exact-name match is needed, and names not listed fall through to the base
        /// view.
        /// </summary>
        private readonly Dictionary<string, Func<string, string>> _router;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataFunctionsCustomPanelView));

        /// <summary>
        /// Created once in the constructor and passed to most model calls, so all handlers share
        /// one context.
        /// </summary>
        private ModelContext ModelContext { get; set; }
        /// <summary>
        /// Starts as the model's login model and is replaced each time Authenticate runs.
        /// </summary>
        private LoginModel LoginModel { get; set; }
        
        public DataFunctionsCustomPanelView(DataFunctionsCustomPanel model) : base(model)
        {
            this.ModelContext = model.CreateModelContext();
            this.LoginModel = model.CreateLoginModel();

            _model = model;

            _router = new Dictionary<string, Func<string, string>>
            {
                {"authenticate", Authenticate},
                {"checkIfDataFunctionExistsById", CheckIfDataFunctionExistsById},
                {"checkIfDataFunctionsExistById", CheckIfDataFunctionsExistById},
                {"checkIfAllDataFunctionsDoNotExistById", CheckIfAllDataFunctionsDoNotExistById},
				{"checkIfDataFunctionExistsByPath", CheckIfDataFunctionExistsByPath},
				{"checkIfDataFunctionIsEqual", CheckIfDataFunctionIsEqual},
				{"checkIfProtocolInputsOutputsAreValid", CheckIfProtocolInputsOutputsAreValid},
				{"logout", Logout},
                {"getAllDataFunctions", GetAllDataFunctions},
                {"getFilteredAndSortedDataFunctions", GetFilteredAndSortedDataFunctions},
                {"getAllFoldersPaths", GetAllFoldersPaths},
                {"getLibraryPathPreference", GetLibraryPathPreference},
                {"getAllPartialDataFunctions", GetAllPartialDataFunctions},
                {"getAllProtocols", GetAllProtocols},
                {"getAuthenticationInfo", GetAuthenticationInfo},
                {"getDataFunctionsByIds", GetDataFunctionsByIds},
                {"getPaginatedDataFunctions", GetPaginatedDataFunctions},
                {"getProtocolByPath", GetProtocolByPath},
                {"getUpdatedProtocolPaths", GetUpdatedProtocolPaths},
                {"getVersion", GetVersion},
                {"getProtocolsHiddenRoot", GetProtocolsHiddenRoot},
                {"createDataFunction", CreateDataFunction},
                {"deleteDataFunctions", DeleteDataFunctions},
                {"editDataFunction", EditDataFunction},
                {"refreshDataFunction", RefreshDataFunction}
            };
        }

        /// <summary>
        /// The path is relative to the panel's web root. An empty or whitespace path, or "reset" in
        /// any case, yields index.html; any other path is read as bytes from the React folder.
        /// </summary>
        protected override HttpContent GetResourceCore(string path, NameValueCollection query, DataFunctionsCustomPanel snapshotNode)
        {
            var analysisApp = this.ModelContext.AnalysisApplication.GetService<AnalysisApplication>();
            var applicationThread = analysisApp.GetService<ApplicationThread>();
            var notificationService = analysisApp.GetService<NotificationService>();
            var preferenceManager = analysisApp.GetService<PreferenceManager>();

            DataFunctionConnectorPreference.Data l_preferenceData = null;
            // The preference data is read right after this call, so the code relies on Invoke
            // finishing before it returns.
            applicationThread.Invoke(delegate
            {
                l_preferenceData = new DataFunctionConnectorPreference.Data(preferenceManager.GetPreference<DataFunctionConnectorPreference>(),analysisApp);
            });
            // The license check decides between serving the React app and the expiry page. No file
            // is read when it fails.
            if (SeltezoDataFunctionLicense.Check(l_preferenceData, notificationService))
            {
                // The React folder sits beside the plugin assembly. The trailing separator makes
                // the root end in a directory separator before it is normalised below.
                var reactIndexPath = Path.Combine(Path.GetDirectoryName(base.GetType().Assembly.Location), "React" + Path.DirectorySeparatorChar);
                Logger.Info("GetType().Assembly.Location:" + base.GetType().Assembly.Location);
                Logger.Info("Path.GetDirectoryName(GetType().Assembly.Location):" + Path.GetDirectoryName(base.GetType().Assembly.Location));
                if (string.IsNullOrWhiteSpace(path) || "reset".Equals(path, StringComparison.CurrentCultureIgnoreCase))
                {
                    return new HttpContent("text/html", File.ReadAllText(Path.Combine(reactIndexPath, "index.html")));
                }
                // Both paths are normalised to full paths so that ".." segments are resolved
                // before the prefix comparison.
                var reactRootPath = Path.GetFullPath(reactIndexPath);
                var resourcePath = Path.GetFullPath(Path.Combine(reactRootPath, path));
                // Any request that resolves outside the React folder, such as "../x.dll", is
                // reported as not found instead of being read.
                if (!resourcePath.StartsWith(reactRootPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new FileNotFoundException("Resource not found.", path);
                }
                // The content type comes from the requested file name, not from the resolved path.
                return new HttpContent(GetContentType(path), File.ReadAllBytes(resourcePath));
            }

            // The expiry page uses the document's visual content style as inline CSS, so it
            // matches the analysis theme.
            var reactNoLicense = new StringBuilder();
            reactNoLicense.AppendLine("<!DOCTYPE html>");
            reactNoLicense.AppendLine("<html>");

            var elementStyle = snapshotNode.Context.GetAncestor<Document>().GetStyle(StyleElement.VisualContent);
            reactNoLicense.AppendFormat("<body style='{0}'>", elementStyle.ToInlineCss());
            reactNoLicense.AppendLine();

            reactNoLicense.AppendLine("<h1>Your license has expired.</h1>");
            reactNoLicense.AppendLine("</body>");
            reactNoLicense.AppendLine("</html>");
            return new HttpContent("text/html", reactNoLicense.ToString());
        }

        private string GetContentType(string path)
        {
            // The file name is lower-cased before the suffix test and the lookup, so "Logo.SVG" is
            // also served as SVG.
            var filename = Path.GetFileName(path).ToLower();

            // https://github.com/dotnet/corefx/issues/21368
            if (filename.EndsWith(".svg"))
            {
                return "image/svg+xml";
            }
            // Any file name other than .svg goes through the framework's MIME table, for example
            // "main.js" or "index.html".
            return MimeMapping.GetMimeMapping(filename);
        }

        //Called when the document is Update the panel, refresh the panel
        //Called forn example when a call back send a response.
        protected override void OnUpdateRequiredCore()
        {
            // Redraws the whole view whenever the model signals a change.
            Invalidate();
        }
        //To have a response to the Address call
        //e.g "window.Spotfire.mod(m).read(?);
        protected override string ReadCore(string method, string args, DataFunctionsCustomPanel snapshotNode)
        {
            Func<string, string> callable;
            // When a method is found, its returned string is the read result. When none is found,
            // the base class handles the call.
            if (_router.TryGetValue(method, out callable))
            {
                return callable(args);
            }
            return base.ReadCore(method, args ,snapshotNode);
        }
        //To have a response to the Address call
        protected override void ModifyCore(string method, string args, DataFunctionsCustomPanel liveNode)
        {
            Func<string, string> callable;
            if (_router.TryGetValue(method, out callable))
            {
                // The handler's return value is discarded here, because modify calls only cause
                // side effects.
                callable(args);
            }
            else
            {
                base.ModifyCore(method, args, liveNode);
            }
        }

        private string Authenticate(string args)
        {
            // args must be a JSON object with "serverUrl", "username" and "password". A missing
            // key makes the indexer return null, and the ToString call then throws.
            var jsonObject = JObject.Parse(args);

            // Code to avoid error if serverUrl contains space
            var serverUrl = jsonObject["serverUrl"].ToString().Trim();

            var username = jsonObject["username"].ToString();
            var password = jsonObject["password"].ToString();

            var savePassword = false;
            // savePassword is optional; a missing key or an empty value leaves it false.
            if (jsonObject.ContainsKey("savePassword") && !string.IsNullOrEmpty(jsonObject["savePassword"].ToString()))
            {
                savePassword = jsonObject["savePassword"].ToObject<bool>();
            }
           
            // The new LoginModel replaces the shared one, so GetAuthenticationInfo and Logout
            // later act on these credentials.
            LoginModel = new LoginModel(username, password, serverUrl);
            LoginModel.SavePassword = savePassword;
            // The model's connection result string is returned unchanged to the page.
            return _model.Connect(ModelContext ,LoginModel);
        }

        private string CheckIfDataFunctionExistsById(string args)
        {
            return _model.CheckIfDataFunctionExistsById(args);
        }
        
        private string CheckIfDataFunctionsExistById(string args)
        {
            return _model.CheckIfDataFunctionsExistById(args);
        }

        private string CheckIfAllDataFunctionsDoNotExistById(string args)
        {
            return _model.CheckIfAllDataFunctionsDoNotExistById(args);
        }

		private string CheckIfDataFunctionExistsByPath(string args)
		{
			return _model.CheckIfDataFunctionExistsByPath(args);
		}

		private string CheckIfDataFunctionIsEqual(string args)
		{
			return _model.CheckIfDataFunctionIsEqual(ModelContext ,args);
		}

		private string CheckIfProtocolInputsOutputsAreValid(string args)
		{
			return _model.CheckIfProtocolInputsOutputsAreValid(ModelContext ,args);
		}

		private string GetAuthenticationInfo(string args)
        {
            // The args string is ignored; the result depends only on the shared context and the
            // current LoginModel.
            return _model.GetAuthenticationInfo(ModelContext, LoginModel);
        }
        private string GetAllProtocols(string args)
        {
            return _model.GetAllProtocolsParsedAsJson(ModelContext);
        }

        private string GetProtocolByPath(string args)
        {
            return _model.GetProtocolByPath(ModelContext, args);
        }

        private string GetPaginatedDataFunctions(string args)
        {
            // UpdateDataFunctions is passed as a property-changed handler, so protocol paths
            // resolved after the page is returned reach the client as events.
            return _model.GetPaginatedDataFunctions(ModelContext, args, UpdateDataFunctions);
        }

        private string GetUpdatedProtocolPaths(string args) 
        {
            return _model.GetUpdatedProtocolPaths(ModelContext,args);
        }

        private string GetLibraryPathPreference(string args) 
        {
            // Wraps the preference in a name/value object, for example {"name":
            // "DefaultLibraryPath", "value": "<path>"}, with indented JSON from JObject.ToString.
            var myObject = new JObject(
                   new JProperty("name", "DefaultLibraryPath"),
                   new JProperty("value", _model.GetLibraryPathPreference(ModelContext)));
            return myObject.ToString();
        }

        private string GetAllFoldersPaths(string args) 
        {
            // Unlike most handlers, this call and GetVersion do not use the ModelContext.
            return _model.GetAllFoldersPaths();
        }

        private string GetAllDataFunctions(string args)
        {
            return _model.GetAllDataFunctionsParsedAsJson(ModelContext);
        }

        private string GetFilteredAndSortedDataFunctions(string args) 
        {
            return _model.GetFilteredAndSortedDataFunctions(ModelContext, args);
        }

        private string GetAllPartialDataFunctions(string args)
        {
            return _model.GetAllPartialDataFunctionsParsedAsJson(ModelContext);
        }

        private string GetDataFunctionsByIds(string args)
        {
            return _model.GetDataFunctionsByIds(ModelContext,args);
        }

        private string GetVersion(string args) 
        {
            return _model.GetVersion();
        }

        private string CreateDataFunction(string args)
        {
			return _model.CreateDataFunction(ModelContext, args);
        }

		private string EditDataFunction(string args)
		{
			return _model.EditDataFunction(ModelContext, args);
		}

		private string GetProtocolsHiddenRoot(string args)
		{
			return _model.GetProtocolsHiddenRoot(args);
		}

		private string DeleteDataFunctions(string args)
        {
            return _model.DeleteDataFunctions(ModelContext, args);
        }

        private string RefreshDataFunction(string args)
        {
            return _model.RefreshDataFunction(ModelContext, args);
        }

        private string Logout(string args)
        {
			var logoutModel = false;
            // Any exception from the model is logged, and the result stays false. The page
            // therefore always receives the JSON literal "true" or "false", never an error.
            try
            {
                logoutModel = _model.Logout(ModelContext, LoginModel);
            }
            catch (Exception e)
            {
                Logger.Error("Error while logout", e);
            }
            return JsonConvert.SerializeObject(logoutModel);
        }
		//Events
		private void UpdateDataFunctions(object sender, ComponentModel.PropertyChangedEventArgs e) 
		{
			// The sender must be a LibraryModelData, or the cast below throws.
			var applicationThread = _model.GetService<ApplicationThread>();
			var libraryModelData = (LibraryModelData)sender;
			ProtocolPathDTO protocolPathDTO = null;
            // While the path still shows the loading placeholder, no event is sent; only resolved
            // paths go to the client.
            if (!libraryModelData.ProtocolPath.Equals(LibraryModelData.LoadingLabel)) 
            {
                protocolPathDTO = new ProtocolPathDTO(libraryModelData.Id, libraryModelData.ProtocolPath);
                // The client event is raised later on the application thread, so this handler
                // returns without waiting for it.
                applicationThread.InvokeAsynchronously(delegate
                {
                    try
                    {
                        if (this != null && protocolPathDTO != null)
                        {
                            // The payload is a serialized ProtocolPathDTO holding the item's Id
                            // and its resolved protocol path.
                            base.InvokeClientEventHandler("updateProtocolPath", JsonConvert.SerializeObject(protocolPathDTO));
                        }
                    }
                    catch (System.Exception error)
                    {
                        // Only the exception message is logged, so a failure to notify the page
                        // never reaches the caller.
                        Logger.Error(error.Message);
                    }
                });
            }
		}
    }
}
