/*
 * Connects the panel's web content to IdeationPanel through named routes. Each route handler takes
 * a JSON request string, deserializes it, calls the panel and returns the serialized result. When
 * the model or the request is missing, or anything throws, the handler returns the JSON literal
 * false instead.
 */
using Seltezo.Ideation.Data;
using Seltezo.Ideation.Panels;
using log4net;
using MashupWebPanel.Core.Presenters;
using MashupWebPanel.Core.Views;
using MashupWebPanel.Core.Views.Data;
using Newtonsoft.Json;
using Spotfire.Dxp.Application.Extension;
using System;

namespace Seltezo.Ideation.Views
{
    public class IdeationPanelView : ConnectorWebPanelView
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IdeationPanelView));
        /// <summary>
        /// Maps CustomPanelView for panels of type TPanel to IdeationPanelView. Registration errors
        /// are logged as warnings instead of propagating.
        /// </summary>
        public static void Register<TPanel>(AddIn.ViewRegistrar registrar) where TPanel : ConnectorWebPanel
        {
            try
            {
                registrar.Register(typeof(CustomPanelView), typeof(TPanel), typeof(IdeationPanelView));
            }
            catch (Exception ex)
            {
                Logger.Warn(string.Format("Error while registering ${0} for panel of type ${1}. It may have already been registered.", typeof(ConnectorWebPanelView), typeof(TPanel)), ex);
            }
        }

        public IdeationPanelView(IdeationPanel model) : base(model)
        {
            // Routes must already be set by the base constructor; otherwise the two handlers below
            // could not be attached.
            if (this.Routes == null)
                throw new NullReferenceException("Routes property is null");

            const string routeName = "exportDataTableDataToSdf";
            Routes[routeName] = this.GetDataTableAsSdf;
            Routes["getDataTableMetadata"] = this.GetDataTableMetadata;
        }

        protected virtual string GetDataTableMetadata(string arg)
        {
            try
            {
                // The model must be an IdeationPanel because GetDataTableMetadata is declared
                // there; any other model type yields false.
                var model = this.Model as IdeationPanel;
                var request = JsonConvert.DeserializeObject<GetDataTableMetadataRequest>(arg);

                if (model != null && request!= null)
                    return JsonConvert.SerializeObject(model.GetDataTableMetadata(request));
            }
            catch (Exception e)
            {
                Logger.Error("Error when getting SDF string decoded", e);
            }
            return JsonConvert.False;
        }

        protected virtual string GetDataTableAsSdf(string arg)
        {
            try
            {
                var model = this.Model;
                var request = JsonConvert.DeserializeObject<GetDataTableDataSdfRequest>(arg);

                // The SDF text is serialized as a JSON string, so the caller receives it quoted
                // and escaped.
                if (model != null && request!=null)
                    return JsonConvert.SerializeObject(model.GetDataTableDataAsSdf(request));
            }
            catch (Exception e)
            {
                Logger.Error("Error when getting SDF string decoded", e);
            }
            return JsonConvert.False;
        }
    }
}
