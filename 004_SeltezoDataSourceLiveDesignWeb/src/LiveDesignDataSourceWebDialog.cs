/*
 * Collects LiveDesign connection and import settings through a one-page web form and stores them
 * in the model. OnGetContentsCore renders inputs pre-filled from the model, with every text value
 * attribute-encoded. OnValidatePromptCore reads the submitted values back by input name, calls the
 * model's Validate and keeps the page open on failure or exception. Nothing is read when leaving
 * the page and no script is added, so all model updates happen during validation.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

using Seltezo.DataSource.LiveDesign.Models;

using log4net;

using Spotfire.Dxp.Web.Forms;

namespace Seltezo.DataSource.LiveDesign.Web
{
    public class LiveDesignDataSourceWebDialog
    : CustomWizardPromptControl
    {
        /// <summary>
        /// Wraps a single page that shares the given model.
        /// </summary>
        public LiveDesignDataSourceWebDialog( LiveDesignDataSourceModel model)
        {
            AddPage(new LiveDesignDataSourceWebDialogPage(model));
        }
    }

    public class LiveDesignDataSourceWebDialogPage
    : CustomWizardPromptControlPage
    {
        static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignDataSourceWebDialogPage));

        private LiveDesignDataSourceModel _model;

        /// <summary>
        /// A null model is replaced by a new one, and a blank or whitespace server URL is replaced
        /// by the context default. The form therefore always opens with some URL filled in.
        /// </summary>
        public LiveDesignDataSourceWebDialogPage(LiveDesignDataSourceModel model) : base("LiveDesign DataSource by Seltezo")
        {
            Logger.Debug(model == null ? "No model. Creating one" : string.Format("Model already created : {0}", model));
            _model = model ?? new LiveDesignDataSourceModel();
            if (string.IsNullOrWhiteSpace(_model.LiveDesignServerUrl))
            {
                _model.LiveDesignServerUrl = LiveDesignDataSourceContext.DefaultLiveDesignServerUrl;
            }
        }

        protected override void OnGetContentsCore(HtmlTextWriter writer)
        {
            writer.WriteLine("<table width=\"100%\">");
            // The input names written here are the keys OnValidatePromptCore reads. A renamed
            // input must be renamed in both places, or its value will not reach the model.
            writer.WriteLine("<tr><td width=\"20%\">LiveDesign server url:</td><td width=\"80%\"><input style=\"width:75%;\" type=\"text\" name=\"serverUrl\" value=\"" + HttpUtility.HtmlAttributeEncode(_model.LiveDesignServerUrl) + "\"></td></tr>");
            writer.WriteLine("<tr><td width=\"20%\">LiveDesign Report Id:</td><td width=\"80%\"><input style=\"width:75%;\" type=\"text\" name=\"reportId\" value=\"" + HttpUtility.HtmlAttributeEncode(_model.ReportId) + "\"></td></tr>");
            // The destination table field is shown only when no report id is set. Otherwise its
            // current value is carried in a hidden input so the form still returns it on submit.
            if (string.IsNullOrWhiteSpace(_model.ReportId))
            {
                writer.WriteLine("<tr><td width=\"20%\">Destination DataTable:</td><td width=\"80%\"><input style=\"width:75%;\" type=\"text\" name=\"destinationDataTable\" value=\"" + HttpUtility.HtmlAttributeEncode(_model.DestinationDataTable) + "\"></td></tr>");
            }
            else
            {
                writer.WriteLine("<tr style=\"display: none;\"><td><input type=\"hidden\" name=\"destinationDataTable\" value=\"" + HttpUtility.HtmlAttributeEncode(_model.DestinationDataTable) + "\"></td></tr>");
            }
            writer.WriteLine("<tr><td width=\"20%\">Login:</td><td width=\"80%\"><input style=\"width:75%;\" type=\"text\" name=\"login\" value=\"" + HttpUtility.HtmlAttributeEncode(_model.Login) + "\"></td></tr>");
            writer.WriteLine("<tr><td width=\"20%\">Password:</td> <td width=\"80%\"><input style=\"width:75%;\" type=\"password\" name=\"password\" value=\"" + HttpUtility.HtmlAttributeEncode(_model.Password) + "\"></td></tr>");
            writer.WriteLine("<tr><td width=\"20%\">JSessionId:</td>   <td width=\"80%\"><input style=\"width:75%;\" type=\"text\" name=\"jSessionId\" value=\"" + HttpUtility.HtmlAttributeEncode(_model.JSessionId) + "\"></td></tr>");
            writer.WriteLine("<tr><td width=\"20%\">Api Token:</td>   <td width=\"80%\"><input style=\"width:75%;\" type=\"text\" name=\"apiToken\" value=\"" + HttpUtility.HtmlAttributeEncode(_model.ApiToken) + "\"></td></tr>");
            // Each checkbox gets the checked attribute from its model flag. Its name matches the
            // key that GetBoolValue reads back.
            writer.WriteLine("<tr><td width=\"20%\">Columns to Generate:</td>   <td width=\"80%\" style=\"\"><tr><td style=\"display: flex; justify-content: start; align-items: center; width: 150px;\"><input name=\"generateMolFile\" id=\"generateMolFile\" type=\"checkbox\" " + (_model.GenerateMolFile ? "checked" : "") + "><label for=\"generateMolFile\">MolFile</label></td></tr><tr><td style=\"display: flex; justify-content: start; align-items: center; width: 150px;\"><input name=\"generatePNG\" id=\"generatePNG\" type=\"checkbox\" " + (_model.GeneratePNG ? "checked" : "") + "><label for=\"generatePNG\">PNG</label></td></tr><tr><td style=\"display: flex; justify-content: start; align-items: center; width: 150px;\"><input name=\"generateSmiles\" id=\"generateSmiles\" type=\"checkbox\" " + (_model.GenerateSmiles ? "checked" : "") + "><label for=\"generateSmiles\">Smiles</label></td></tr><tr><td style=\"display: flex; justify-content: start; align-items: center; width: 150px;\"><input name=\"generateInChi\" id=\"generateInChi\" type=\"checkbox\" " + (_model.GenerateInChi ? "checked" : "") + "><label for=\"generateInChi\">InChi</label></td></tr></td></tr>");
            // The exportAllColumns and exportAllRows cells are hidden with display:none, but their
            // checkboxes stay inside the form. Their checked state is still submitted and read
            // back.
            writer.WriteLine("<tr><td width=\"20%\">OtherOptions:</td>   <td width=\"80%\" style=\"\"><tr><td style=\"display: flex; justify-content: start; align-items: center; width: 150px;\"><input name=\"convertFreeformToTags\" id=\"convertFreeformToTags\" type=\"checkbox\" " + (_model.ConvertFreeformToTags ? "checked" : "") + "><label for=\"convertFreeformToTags\">Convert Freeform to Tags</label></td></tr><tr><td style=\"display: none; justify-content: start; align-items: center; width: 150px;\"><input name=\"exportAllColumns\" id=\"exportAllColumns\" type=\"checkbox\" " + (_model.ExportAllColumns ? "checked" : "") + "><label for=\"exportAllColumns\">Import All Columns</label></td></tr><tr><td style=\"display: none; justify-content: start; align-items: center; width: 150px;\"><input name=\"exportAllRows\" id=\"exportAllRows\" type=\"checkbox\" " + (_model.ExportAllRows ? "checked" : "") + "><label for=\"exportAllRows\">Import All Rows</label></td></tr>");
            writer.WriteLine("</table>");
        }

        protected override void OnGetScriptsCore(StringBuilder builder)
        {
        }

        protected override void OnLeavePageCore(FormData data)
        {
        }

        /// <summary>
        /// Every model field is overwritten from the form before Validate runs. A failed validation
        /// still leaves the model holding the submitted values.
        /// </summary>
        protected override bool OnValidatePromptCore(FormData data)
        {
            try
            {
                Logger.Debug("Get model properties from FormData");
                _model.LiveDesignServerUrl = data.GetStringValue("serverUrl");
                _model.ReportId = data.GetStringValue("reportId");
                _model.DestinationDataTable = data.GetStringValue("destinationDataTable");
                _model.Login = data.GetStringValue("login");
                _model.Password = data.GetStringValue("password");
                _model.JSessionId = data.GetStringValue("jSessionId");
                _model.ApiToken = data.GetStringValue("apiToken");
                _model.GenerateMolFile = data.GetBoolValue("generateMolFile");
                _model.GeneratePNG = data.GetBoolValue("generatePNG");
                _model.GenerateSmiles = data.GetBoolValue("generateSmiles");
                _model.GenerateInChi = data.GetBoolValue("generateInChi");
                _model.ConvertFreeformToTags = data.GetBoolValue("convertFreeformToTags");
                _model.ExportAllColumns = data.GetBoolValue("exportAllColumns");
                _model.ExportAllRows = data.GetBoolValue("exportAllRows");
                _model.CreateTablePlot = data.GetBoolValue("createTablePlot");
                Logger.Debug(string.Format("Model to validate :\n {0}", _model));

                // When Validate returns false, a fixed message is set and false keeps the user on
                // the page to correct the values.
                if (!_model.Validate())
                {
                    ErrorMessage = "Model is not valid. Please check.";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception while reading or validating is logged. Its full text, including
                // the stack trace, becomes the page's error message, and the page stays open.
                Logger.Error("Error while validating form for LiveDesign authentication", ex);
                ErrorMessage = ex.ToString();
                return false;
            }
        }
    }
}
