// Stands in for the host API: web prompts. A wizard's pages are served one after another as plain
// HTML forms on 127.0.0.1 (see PromptService); the posted form is handed to the page.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Spotfire.Dxp.Web.Forms
{
    /// <summary>
    /// The kind of view a web prompt model is registered with.
    /// </summary>
    public abstract class PromptControl
    {
    }

    public class CustomWizardPromptControl : PromptControl
    {
        private readonly List<CustomWizardPromptControlPage> m_pages = new List<CustomWizardPromptControlPage>();

        protected void AddPage(CustomWizardPromptControlPage page)
        {
            m_pages.Add(page);
        }

        /// <summary>
        /// Serves each page on the listener until its form is posted and validates; a posted
        /// "cancel" cancels the prompt.
        /// </summary>
        internal void Show(HttpListener listener)
        {
            foreach (CustomWizardPromptControlPage page in m_pages)
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    if (context.Request.HttpMethod != "POST")
                    {
                        Reply(context, page.GetHtml());
                        continue;
                    }
                    FormData data = new FormData(HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()));
                    if (data.GetStringValue("cancel") != null)
                    {
                        Reply(context, "Cancelled.");
                        throw new PromptCanceledException("The prompt " + page.Title + " was cancelled.");
                    }
                    page.ErrorMessage = null;
                    if (!page.ValidatePrompt(data))
                    {
                        Reply(context, page.GetHtml());
                        continue;
                    }
                    page.LeavePage(data);
                    Reply(context, "Done.");
                    break;
                }
            }
        }

        private static void Reply(HttpListenerContext context, string html)
        {
            byte[] body = Encoding.UTF8.GetBytes(html);
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public abstract class CustomWizardPromptControlPage
    {
        protected CustomWizardPromptControlPage(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public string ErrorMessage { get; set; }

        protected abstract void OnGetContentsCore(HtmlTextWriter writer);

        protected abstract void OnGetScriptsCore(StringBuilder builder);

        protected abstract void OnLeavePageCore(FormData data);

        protected abstract bool OnValidatePromptCore(FormData data);

        internal bool ValidatePrompt(FormData data)
        {
            return OnValidatePromptCore(data);
        }

        internal void LeavePage(FormData data)
        {
            OnLeavePageCore(data);
        }

        /// <summary>
        /// The page in the form "promptForm" with an OK and a Cancel button in the footer; inputs
        /// that have only an id are posted under it.
        /// </summary>
        internal string GetHtml()
        {
            StringWriter contents = new StringWriter();
            OnGetContentsCore(new HtmlTextWriter(contents));
            StringBuilder scripts = new StringBuilder();
            OnGetScriptsCore(scripts);
            return "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + HttpUtility.HtmlEncode(Title) + "</title></head><body>\n"
                + "<h3>" + HttpUtility.HtmlEncode(Title) + "</h3>\n"
                + (string.IsNullOrEmpty(ErrorMessage) ? "" : "<p id=\"errorMessage\" style=\"color:red\">" + HttpUtility.HtmlEncode(ErrorMessage) + "</p>\n")
                + "<form id=\"promptForm\" method=\"post\">\n" + contents + "\n"
                + "<div class=\"footer-button-group\"><button type=\"submit\" class=\"sf-element-button\">OK</button>"
                + "<button type=\"submit\" name=\"cancel\" value=\"cancel\" class=\"sf-element-button sfpc-secondary\">Cancel</button></div>\n</form>\n"
                + "<script>\nfor (const input of document.querySelectorAll('#promptForm input[id]:not([name])')) input.name = input.id;\n"
                + scripts + "\n</script>\n</body></html>\n";
        }
    }

    /// <summary>
    /// The posted form: a checked box posts "on", an unchecked one nothing.
    /// </summary>
    public sealed class FormData
    {
        private readonly NameValueCollection m_values;

        internal FormData(NameValueCollection values)
        {
            m_values = values;
        }

        public string GetStringValue(string name)
        {
            return m_values[name];
        }

        public bool GetBoolValue(string name)
        {
            string value = m_values[name];
            bool result;
            return value == "on" || (bool.TryParse(value, out result) && result);
        }
    }
}
