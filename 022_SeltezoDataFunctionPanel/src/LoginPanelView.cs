/*
 * Serves the login panel's page and handles its calls. Resources come from embedded strings,
 * chosen by exact file name. Login and session-cookie checks are run on the live panel, and each
 * reports back through one client event with an error message or a user name. The page reads its
 * default field values through GetDefaultLoginValue.
 */
using System;
using System.Collections.Specialized;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Newtonsoft.Json;
using Seltezo.DataFunctionCore;
using Seltezo.DataFunctionCore.Util;
using log4net;

namespace Seltezo.DataFunctionPanel
{
    public class LoginPanelView : CustomPanelView<LoginPanel>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LoginPanelView));

        public LoginPanelView(LoginPanel p_panel) : base(p_panel)
        {
        }

        protected override HttpContent GetResourceCore(string p_path, NameValueCollection p_query,
            LoginPanel p_snapshotNode)
        {
            Logger.Debug("Getting file : " + p_path);
            HttpContent httpContent;
            // Only an empty path and the exact names "LoginPage.js" and "LoginPage.css" are
            // served. Any other path, including a different letter case, gets a short HTML
            // "Unknown path ?" reply.
            if (string.IsNullOrEmpty(p_path))
            {
                httpContent = new HttpContent("text/html", Properties.Resources.LoginPageHTML);
            }
            else if ("LoginPage.js".Equals(p_path))
            {
                httpContent = new HttpContent("application/javascript", Properties.Resources.LoginPageJs);
            }
            else if ("LoginPage.css".Equals(p_path))
            {
                httpContent = new HttpContent("text/css", Properties.Resources.LoginPageCss);
            }
            else
            {
                httpContent = new HttpContent("text/html", "Unknown path ?");
            }
            return httpContent;
        }

        protected override void OnUpdateRequiredCore()
        {
        }

        /// <summary>
        /// Only "Login", "CheckCookie" and "Close" are handled. Other method names are ignored, and
        /// the base class is not called.
        /// </summary>
        protected override void ModifyCore(string p_method, string p_args, LoginPanel p_liveNode)
        {
            if ("Login".Equals(p_method))
            {
                // Parsing happens outside the try, so malformed JSON throws instead of becoming a
                // loginProcessEnded error.
                var loginModelToProcess = LoginModel.FromJSON(p_args);
                try
                {
                    p_liveNode.Login(loginModelToProcess);
                    // A null argument tells the page the login succeeded; on failure the argument
                    // is the exception message.
                    base.InvokeClientEventHandler("loginProcessEnded", null);
                }
                catch (Exception pEx)
                {
                    base.InvokeClientEventHandler("loginProcessEnded", pEx.Message);
                }
            }
            else if ("CheckCookie".Equals(p_method))
            {
                try
                {
                    var lUserName = p_liveNode.LoginWithSessionId(p_args);
                    // The page receives {"userName": ...} on success or {"error": ...} on failure
                    // through the same event name.
                    base.InvokeClientEventHandler("checkCookieProcessEnded", JsonConvert.SerializeObject(new { userName = lUserName }));
                }
                catch (Exception pEx)
                {
                    base.InvokeClientEventHandler("checkCookieProcessEnded", JsonConvert.SerializeObject(new { error = pEx.Message }));
                }
            }
            else if ("Close".Equals(p_method))
            {
                p_liveNode.Visible = false;
            }
        }

        /// <summary>
        /// Only "GetDefaultLoginValue" returns data. Any other method yields an empty string. After
        /// a document reload, the returned password is empty.
        /// </summary>
        protected override string ReadCore(string p_method, string p_args, LoginPanel p_snapshotNode)
        {
            var lStringToReturn = "";
            if ("GetDefaultLoginValue".Equals(p_method))
            {
                lStringToReturn = p_snapshotNode.LoginModel.ToJSON();
            }
            return lStringToReturn;
        }
    }
}
