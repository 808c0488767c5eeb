/*
 * Makes sure the document carries the document properties that the script tools read and write.
 * When an application instance is created, the handler subscribes to its document changes. On each
 * change it creates any missing script, parameter, return and last-error properties, and rewrites
 * a JSON context property that lists the tool type names and the property names to use. Existing
 * properties keep their values, except the context property, which is overwritten each time.
 */
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application;
using System.Web.Script.Serialization;
using Spotfire.Dxp.Data;
using System.Collections.Generic;

namespace ClientAutomationCommon.Core
{
    public class ApplicationHandler : CustomApplicationEventHandler
    {
        protected override void OnApplicationInstanceCreated(AnalysisApplication p_application)
        {
            base.OnApplicationInstanceCreated(p_application);
            // Subscribing here means the properties are checked again on every later document
            // change, not only for a document present now.
            p_application.DocumentChanged += ApplicationDocumentChanged;
        }

        private void ApplicationDocumentChanged(object p_sender, DocumentChangedEventArgs p_event)
        {
            CreateRequiredProperties((AnalysisApplication)p_sender);
        }

        internal void CreateRequiredProperties(AnalysisApplication application)
        {
            // The event can fire with no document loaded, and the property registry is reached
            // only when one exists.
            if (application.Document != null)
            {
                CreateMissingProperty(application, ApplicationContext.ScriptPropertyName);
                CreateMissingProperty(application, ApplicationContext.ParameterPropertyName);
                // The return property starts as an empty JSON object, so it holds a parseable
                // value before any script writes to it.
                CreateMissingProperty(application, ApplicationContext.ReturnPropertyName, "{}");
                CreateMissingProperty(application, ApplicationContext.LastErrorPropertyName);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, string> parameters = new Dictionary<string, string>()
                    {
                        { "executeTool", typeof(PythonTool).FullName },
                        { "saveTool", typeof(SaveTool).FullName },
                        { "scriptPropertyName", ApplicationContext.ScriptPropertyName },
                        { "scriptParametersPropertyName", ApplicationContext.ParameterPropertyName },
                        { "lastErrorPropertyName", ApplicationContext.LastErrorPropertyName },
                        { "returnPropertyName", ApplicationContext.ReturnPropertyName },
                        { "applicationName", ApplicationContext.MenuName }
                    };
                // forceReplace makes this JSON refresh on every document change, so it tracks the
                // current static names, e.g.
                // {"executeTool":"ClientAutomationCommon.Core.PythonTool",...,"applicationName":<MenuName>}.
                CreateMissingProperty(
                    application,
                    ApplicationContext.ApplicationContextPropertyName,
                    serializer.Serialize(parameters),
                    true
                    );
            }
        }

        /// <summary>
        /// A missing property is created as a private string property with a default value and set
        /// to defaultValue. An existing one is left alone unless forceReplace is set, so values
        /// written by scripts or clients survive document changes.
        /// </summary>
        private void CreateMissingProperty(
            AnalysisApplication p_analysisApplication,
            string p_propertyName,
            string defaultValue = "",
            bool forceReplace = false)
        {
            DataPropertyRegistry dataProperties = p_analysisApplication.Document.Data.Properties;
            DataProperty property;
            bool result = dataProperties.TryGetProperty(DataPropertyClass.Document, p_propertyName, out property);
            if (!result)
            {
                property = DataProperty.CreateCustomPrototype(p_propertyName, DataType.String, DataPropertyAttributes.IsPrivate | DataPropertyAttributes.HasDefaultValue);
                property.Value = defaultValue;
                dataProperties.AddProperty(DataPropertyClass.Document, property);
            }
            else
            {
                if (forceReplace)
                {
                    property.Value = defaultValue;
                }
            }
        }
    }
}
