/*
 * Holds the panel model that the web view calls into. Each public method takes or returns JSON
 * strings and reads or writes Spotfire document properties, where sketches are kept as string
 * values. Document access runs through ApplicationThread.Invoke. The sketcher preference supplies
 * the default molecule and reaction property names, the MarvinJS URL and which sketcher to use. A
 * newly built panel creates both default properties, while a panel loaded from a saved analysis
 * goes through the serialization constructor instead. Errors are logged, shown as a notification,
 * and turned into either an ERROR status or a null result, depending on the method.
 */
using Seltezo.Sketcher.Panel.DTO;
using Seltezo.Sketcher.Panel.Utils;
using Seltezo.Sketcher.Panel.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Services;
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using log4net;
using Spotfire.Dxp.Framework.Persistence;

namespace Seltezo.Sketcher.Panel
{
    /// <summary>
    /// Marks the panel as persisted with the analysis; the private serialization constructor below
    /// is the one used when it is loaded.
    /// </summary>
    [PersistenceVersion(1, 0)]
    [Serializable]
    public sealed class SketcherCustomPanel : CustomPanel
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SketcherCustomPanel));

        /// <summary>
        /// Reads the sketcher preference on the application thread. The lambda assigns a captured
        /// local that is returned after Invoke, so the result depends on Invoke having run the
        /// lambda before it comes back.
        /// </summary>
        public SketcherPreference GetSketcherPreference()
        {
            SketcherPreference preferences = null;
            this.GetService<ApplicationThread>().Invoke(() =>
            {
                preferences = this.GetService<Spotfire.Dxp.Framework.Preferences.PreferenceManager>().GetPreference<SketcherPreference>();
            });

            return preferences;
        }

        /// <summary>
        /// Looked up on each use rather than stored in a field.
        /// </summary>
        private NotificationService Notifier => this.GetService<NotificationService>();

        /// <summary>
        /// Adds a string document property with an empty value when no property of that name
        /// exists, and returns true only in that case. For an existing name nothing changes and
        /// false is returned, which CreateDocProp reports as ALREADY_EXISTS.
        /// </summary>
        private bool CreateAndAddDocProp(string docPropName)
        {
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            ApplicationThread _applicationThread = this.GetService<ApplicationThread>();

            bool isPropertyCreated = false;

            _applicationThread.Invoke(() =>
            {
                DataPropertyRegistry properties = app.Document.Data.Properties;
                if (!properties.ContainsProperty(DataPropertyClass.Document, docPropName))
                {
                    properties.AddProperty(DataPropertyClass.Document,
                        DataProperty.CreateCustomPrototype(docPropName, "", DataType.String, DataProperty.DefaultAttributes));
                    isPropertyCreated = true;
                }
                else
                {
                    isPropertyCreated = false;
                }
            });

            return isPropertyCreated;
        }

        /// <summary>
        /// Ensures both default properties named by the preference exist as empty strings, leaving
        /// existing ones untouched. If both names are equal, the second check finds the property
        /// the first one created and adds nothing.
        /// </summary>
        private void CreateDefaultDocProperty()
        {
            string propertyName = GetSketcherPreference().DefaultMolDocPropName;
            Document document = this.GetService<AnalysisApplication>().Document;
            DataPropertyRegistry registrar = document.Data.Properties;

            if (!registrar.ContainsProperty(DataPropertyClass.Document, propertyName))
            {
                registrar.AddProperty(DataPropertyClass.Document,
                    DataProperty.CreateCustomPrototype(propertyName, "", DataType.String, DataProperty.DefaultAttributes));
            }

            propertyName = GetSketcherPreference().DefaultReactDocPropName;
            registrar = document.Data.Properties;

            if (!registrar.ContainsProperty(DataPropertyClass.Document, propertyName))
            {
                registrar.AddProperty(DataPropertyClass.Document,
                    DataProperty.CreateCustomPrototype(propertyName, "", DataType.String, DataProperty.DefaultAttributes));
            }
        }

        /// <summary>
        /// New panels, built by the factory, create the default properties at once, so the web page
        /// can read and save them without calling createDocProp first.
        /// </summary>
        public SketcherCustomPanel()
        {
            CreateDefaultDocProperty();
        }

        /// <summary>
        /// Deserialization constructor used when a saved analysis is loaded; it does not create
        /// the default properties.
        /// </summary>
        private SketcherCustomPanel(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }

        /// <summary>
        /// Expects a JSON object with a "docProp" entry and uses only its name. Returns a
        /// serialized status: SUCCESS when the property was added, or ALREADY_EXISTS with a message
        /// naming it when it was already present. When parsing or creation throws, the status is
        /// filled in but never serialized, so the caller receives null.
        /// </summary>
        public string CreateDocProp(string args)
        {
            ResponseStatusDTO status = new ResponseStatusDTO();
            string result = null;
            try
            {
                JObject argsJson = JObject.Parse(args);
                DocPropDTO docProp = argsJson["docProp"].ToObject<DocPropDTO>();

                if (this.CreateAndAddDocProp(docProp.Name))
                {
                    status.IsOk = true;
                    status.Status = Seltezo.Sketcher.Panel.DTO.ResponseStatus.SUCCESS;
                }
                else
                {
                    status.IsOk = false;
                    status.Status = Seltezo.Sketcher.Panel.DTO.ResponseStatus.ALREADY_EXISTS;
                    status.Message = "The document property \"" + docProp.Name + "\" already exists on this document";
                }

                result = JsonConvert.SerializeObject(status, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                // Any exception, including one from a malformed args string, ends here: it is
                // logged and shown as a notification.
                status.IsOk = false;

                status.Status = Seltezo.Sketcher.Panel.DTO.ResponseStatus.ERROR;
                status.Message = ex.Message;

                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred during the creation of the document property.", ex.Message);
                _logger.Error(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns the MarvinJS URL from the preference as a JSON string, or null after a
        /// notification if reading it fails.
        /// </summary>
        public string GetMarvinJsUrl()
        {
            string result = null;
            try
            {
                result = JsonConvert.SerializeObject(this.GetSketcherPreference().MarvinUrl, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred while retrieving MarvinJS url.", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reports the version of the assembly that contains the panel's runtime type, serialized
        /// with the shared JSON settings; returns null on failure.
        /// </summary>
        public string GetVersion()
        {
            string result = null;
            try
            {
                result = JsonConvert.SerializeObject(base.GetType().Assembly.GetName().Version, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred while retrieving Seltezo Sketcher version.", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Stores a sketch string in an existing document property named by the request's
        /// DocPropToUse and never creates that property. Unlike the getters, it always returns a
        /// serialized status, even on exceptions, where the message is the exception text.
        /// </summary>
        public string SaveSketch(string args)
        {
            AnalysisApplication service;
            SketchToSaveDTO sketch;
            ResponseStatusDTO status = new ResponseStatusDTO();
            try
            {
                JObject jargs = JObject.Parse(args);
                 sketch = jargs["sketchToSave"].ToObject<SketchToSaveDTO>();

                service = this.GetService<AnalysisApplication>();

                // Document reads and writes happen on the application thread; status is filled
                // inside the lambda and serialized after Invoke returns.
                this.GetService<ApplicationThread>().Invoke(() =>
                {
                    Document document = service.Document;
                    // With no active document nothing is written, and the status carries the error
                    // message.
                    if (document != null)
                    {
                        string name = sketch.DocPropToUse;
                        DataPropertyRegistry properties = document.Data.Properties;
                        if (properties.ContainsProperty(DataPropertyClass.Document, name))
                        {
                            // Overwrites the whole property value; the previous sketch is not
                            // kept.
                            properties.GetProperty(DataPropertyClass.Document, name).Value = sketch.Sketch;
                            status.SetStatusSuccess();
                        }
                        else
                        {
                            status.IsOk = false;
                            status.Status = Seltezo.Sketcher.Panel.DTO.ResponseStatus.ERROR;
                            status.Message = "The document properties does not exists in the document.";
                        }
                    }
                    else
                    {
                        status.IsOk = false;
                        status.Status = Seltezo.Sketcher.Panel.DTO.ResponseStatus.ERROR;
                        status.Message = "No active document found.";
                    }
                });
            }
            catch (Exception ex)
            {
                status.IsOk = false;
                status.Status = Seltezo.Sketcher.Panel.DTO.ResponseStatus.ERROR;
                status.Message = ex.Message;

                _logger.Error(ex);
                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred while saving the sketch into the document property.", ex.Message);
            }
            return JsonConvert.SerializeObject(status, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        /// <summary>
        /// Returns the name only, not the value; GetDefaultMolProperty returns both.
        /// </summary>
        public string GetDefaultMolPropertyName()
        {
            string result = null;
            try
            {
                result = JsonConvert.SerializeObject(this.GetSketcherPreference().DefaultMolDocPropName, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred while retrieving the default document property name.", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Expects a JSON object with a "name" entry. Returns a DocPropDTO with that name, and
        /// fills its Value only when a document property of that name exists. Otherwise Value stays
        /// as the DTO constructor left it, so a missing property is not reported as an error here.
        /// </summary>
        public string GetDocProperty(string args)
        {
            string result = null;
            try
            {
                JObject jArgs = JObject.Parse(args);
                string docPropName = jArgs["name"].ToObject<string>();

                DocPropDTO docProp = new DocPropDTO(docPropName);

                AnalysisApplication service = this.GetService<AnalysisApplication>();
                ApplicationThread _applicationThread = this.GetService<ApplicationThread>();

                ArrayList propertiesNames = new ArrayList();

                _applicationThread.Invoke(() =>
                {
                    Document document = service.Document;
                    if (document != null)
                    {
                        DataPropertyRegistry properties = document.Data.Properties;
                        DataProperty property2 = null;

                        // TryGetProperty handles unknown names without throwing; the value is
                        // converted with ToString, so non-string properties come back as their
                        // text form.
                        if (properties.TryGetProperty(DataPropertyClass.Document, docPropName, out property2))
                        {
                            docProp.Value = property2.Value.ToString();
                        }
                    }
                });

                // Serialized after Invoke returns, using the DTO that was filled inside the
                // lambda.
                result = JsonConvert.SerializeObject(docProp, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred while retrieving the document property.", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Same lookup as GetDocProperty, but the name comes from the DefaultMolDocPropName
        /// preference instead of the request.
        /// </summary>
        public string GetDefaultMolProperty()
        {
            string result = null;
            try
            {
                string defaultPropertyName = this.GetSketcherPreference().DefaultMolDocPropName;
                DocPropDTO docProp = new DocPropDTO(defaultPropertyName);

                AnalysisApplication service = this.GetService<AnalysisApplication>();
                ApplicationThread _applicationThread = this.GetService<ApplicationThread>();

                ArrayList propertiesNames = new ArrayList();

                _applicationThread.Invoke(() =>
                {
                    Document document = service.Document;
                    if (document != null)
                    {
                        DataPropertyRegistry properties = document.Data.Properties;
                        DataProperty property2 = null;

                        if (properties.TryGetProperty(DataPropertyClass.Document, defaultPropertyName, out property2))
                        {
                            docProp.Value = property2.Value.ToString();
                        }
                    }
                });

                result = JsonConvert.SerializeObject(docProp, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred while retrieving the default document property.", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reaction counterpart of GetDefaultMolPropertyName.
        /// </summary>
        public string GetDefaultReactPropertyName()
        {
            string result = null;
            try
            {
                result = JsonConvert.SerializeObject(this.GetSketcherPreference().DefaultReactDocPropName, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred while retrieving the default reaction document property name.", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Reaction counterpart of GetDefaultMolProperty, reading the DefaultReactDocPropName
        /// preference.
        /// </summary>
        public string GetDefaultReactProperty()
        {
            string result = null;
            try
            {
                string defaultPropertyName = this.GetSketcherPreference().DefaultReactDocPropName;
                DocPropDTO docProp = new DocPropDTO(defaultPropertyName);

                AnalysisApplication service = this.GetService<AnalysisApplication>();
                ApplicationThread _applicationThread = this.GetService<ApplicationThread>();

                ArrayList propertiesNames = new ArrayList();

                _applicationThread.Invoke(() =>
                {
                    Document document = service.Document;
                    if (document != null)
                    {
                        DataPropertyRegistry properties = document.Data.Properties;
                        DataProperty property2 = null;

                        if (properties.TryGetProperty(DataPropertyClass.Document, defaultPropertyName, out property2))
                        {
                            docProp.Value = property2.Value.ToString();
                        }
                    }
                });

                result = JsonConvert.SerializeObject(docProp, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred during the recuperation of the default reaction document property.", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Lists the names of document properties that can hold a sketch: those that are
        /// user-editable, user-visible and currently hold a string value. For type "molecule" the
        /// default reaction property is left out, and for "reaction" the default molecule property
        /// is left out. Any other type value yields an empty JSON array.
        /// </summary>
        public string GetDocProperties(string args)
        {
            string result = null;
            try
            {
                JObject jArgs = JObject.Parse(args);
                string propType = jArgs["type"].ToObject<string>();

                AnalysisApplication service = this.GetService<AnalysisApplication>();
                ApplicationThread _applicationThread = this.GetService<ApplicationThread>();

                ArrayList propertiesNames = new ArrayList();

                _applicationThread.Invoke(() =>
                {
                    Document document = service.Document;
                    if (document != null)
                    {
                        foreach (DataProperty property2 in document.Data.Properties.GetProperties(DataPropertyClass.Document))
                        {
                            if (property2.IsUserEditable
                            && property2.IsUserVisible
                            && property2.Value is string)
                            {
                                // Example: with default properties A (molecule) and B (reaction)
                                // and a user property C, "molecule" returns A and C, while
                                // "reaction" returns B and C. Both the type and the names are
                                // compared case-sensitively.
                                if (propType == "molecule" && !property2.Name.Equals(this.GetSketcherPreference().DefaultReactDocPropName))
                                    propertiesNames.Add(property2.Name);
                                else if (propType == "reaction" && !property2.Name.Equals(this.GetSketcherPreference().DefaultMolDocPropName))
                                    propertiesNames.Add(property2.Name);
                            }
                        }
                    }
                });
                // The ArrayList of names serializes as a JSON array of strings, for example
                // ["A","C"].
                result = JsonConvert.SerializeObject(propertiesNames, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred while retrieving the document properties.", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns the preference's sketcher choice as its string form, lower-cased and serialized
        /// as JSON; a value whose string form is "Abc" comes back as "abc".
        /// </summary>
        public string GetSketcherToUse()
        {
            string result = null;
            try
            {
                result = JsonConvert.SerializeObject(this.GetSketcherPreference().SketcherToUse.ToString().ToLower(), JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Notifier.AddErrorNotification(Constants.NotificationTitle, "An error occurred during the recuperation of the SketcherToUse preference.", ex.Message);
            }
            return result;
        }
    }
}
