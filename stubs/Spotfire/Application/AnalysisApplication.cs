// Stands in for the host API: the application, its services and the open document.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Preferences;

namespace Spotfire.Dxp.Application
{
    public sealed class DocumentOpenSettings
    {
        public bool AutoConfigure { get; set; }
        public bool AutoCreateFilters { get; set; }
    }

    public sealed class DocumentChangedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs<T> : EventArgs
    {
        internal ClosingEventArgs(T closing)
        {
            Closing = closing;
        }

        public T Closing { get; }
    }

    public sealed class AnalysisApplicationExitingEventArgs : EventArgs
    {
    }

    public sealed partial class AnalysisApplication : IServiceProvider
    {
        private readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        internal AnalysisApplication(ExtensionRegistry registry, string preferencesFile, string libraryFolder)
        {
            Registry = registry;
            m_services[typeof(AnalysisApplication)] = this;
            m_services[typeof(ApplicationThread)] = new ApplicationThread();
            m_services[typeof(NotificationService)] = new NotificationService();
            m_services[typeof(ProgressService)] = new ProgressService();
            m_services[typeof(ConnectivityService)] = new ConnectivityService();
            m_services[typeof(UserContext)] = new UserContext();
            m_services[typeof(PromptService)] = new PromptService(registry);
            m_services[typeof(LicenseManager)] = new LicenseManager();
            m_services[typeof(PreferenceManager)] = new PreferenceManager(registry.Preferences.Types, preferencesFile);
            m_services[typeof(LibraryManager)] = new LibraryManager(libraryFolder);
        }

        internal ExtensionRegistry Registry { get; }

        public Document Document { get; private set; }

        public Spotfire.Dxp.Data.Export.DataWriter CreateDataWriter(Spotfire.Dxp.Data.Export.DataWriterTypeIdentifier typeIdentifier)
        {
            return typeIdentifier.Create();
        }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public event EventHandler<ClosingEventArgs<Document>> DocumentClosing;

        public event EventHandler<AnalysisApplicationExitingEventArgs> Exiting;

        public Spotfire.Dxp.Data.DataOperations.ImportContext ImportContext
        {
            get { return new Spotfire.Dxp.Data.DataOperations.ImportContext(this); }
        }

        public object GetService(Type serviceType)
        {
            object service;
            m_services.TryGetValue(serviceType, out service);
            return service;
        }

        public T GetService<T>() where T : class
        {
            return (T)GetService(typeof(T));
        }

        public void OpenNew()
        {
            m_libraryItem = null;
            SetDocument(new Document(this));
        }

        private LibraryItem m_libraryItem;

        public DocumentMetadata DocumentMetadata
        {
            get { return Document == null ? null : new DocumentMetadata(m_libraryItem, IsDirty); }
        }

        /// <summary>
        /// Writes the document properties, and the pages' panels beside them, back to the library
        /// analysis the document was opened from.
        /// </summary>
        public void Save()
        {
            if (m_libraryItem == null)
                throw new InvalidOperationException("The document has never been saved to the library.");
            Write(m_libraryItem.File);
        }

        private void Write(string file)
        {
            File.WriteAllText(file, PropertiesJson().ToString());
            File.WriteAllText(file + ".panels", PagesJson().ToString());
        }

        /// <summary>
        /// A library analysis file holds the document properties as one JSON object of names and
        /// text values.
        /// </summary>
        public void Open(LibraryItem item, DocumentOpenSettings settings)
        {
            // The settings are never read here, so opening neither configures pages nor creates
            // filters; the host applies the options they hold.
            Document document = new Document(this);
            foreach (JProperty property in JObject.Parse(File.ReadAllText(item.File)).Properties())
            {
                document.Data.Properties.AddProperty(DataPropertyClass.Document,
                    DataProperty.CreateCustomPrototype(property.Name, (string)property.Value, DataType.String, DataProperty.DefaultAttributes));
            }
            OpenPages(document, item.File);
            m_libraryItem = item;
            SetDocument(document);
        }

        private void SetDocument(Document document)
        {
            if (Document != null)
                DocumentClosing?.Invoke(this, new ClosingEventArgs<Document>(Document));
            Document = document;
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs());
        }
    }
}
