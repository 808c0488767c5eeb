/*
 * Fills an HTML template for a wizard page: each [[KEY]] placeholder is replaced with the
 * HTML-encoded value of its token, then every checked="false" attribute is stripped. Subclasses
 * call RenderTemplate when they build their page content.
 */
using log4net;
using Spotfire.Dxp.Web.Forms;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Seltezo.DataSource.LiveDesign.Web.Assistant
{
    public abstract class HtmlRenderedFromTemplateCustomWizardPage : CustomWizardPromptControlPage
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HtmlRenderedFromTemplateCustomWizardPage));

        protected HtmlRenderedFromTemplateCustomWizardPage(string title) : base(title)
        {
        }

        /// <summary>
        /// A null value becomes an empty string, and placeholders with no matching key stay as they
        /// are. Example: a false token SAVE_PASSWORD turns checked="[[SAVE_PASSWORD]]" into
        /// checked="False", which CleanRendered then removes.
        /// </summary>
        protected string RenderTemplate(string template, Dictionary<string, object> tokens)
        {
            string rendered = template;
            foreach (var token in tokens)
            {
                rendered = rendered.Replace($"[[{token.Key}]]", token.Value != null ? WebUtility.HtmlEncode(token.Value.ToString()) : string.Empty);
            }
            rendered = CleanRendered(rendered);
            return rendered;
        }

        protected string CleanRendered(string renderedDirty)
        {
            string cleanedRender = renderedDirty;
            // If building or applying the pattern throws, the error is logged and the input is
            // returned unchanged.
            try
            {
                Regex regexChecked = new Regex("checked=\"false\"", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                cleanedRender = regexChecked.Replace(cleanedRender, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while cleaning an html template", ex);
            }
            return cleanedRender;
        }
    }
}
