// Stands in for the host API: a data table loaded from a data source. Loading connects the
// source, shows the prompts its connection holds (through the prompt service) and fills the table
// with the rows of the query; the table keeps the source for later reloads. A table also has
// its own properties, and reports the start and end of a load as changes of Refreshing.
using System;
using System.Collections.Generic;
using System.Linq;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data.DataOperations;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;

namespace Spotfire.Dxp.Data
{
    public sealed partial class DataTable
    {
        private DataSourceOperation m_operation;
        private bool m_refreshing;

        public new sealed class PropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Name = CreatePropertyName("Name");
            public static readonly PropertyName Refreshing = CreatePropertyName("Refreshing");
        }

        public Guid Id { get; } = Guid.NewGuid();

        public DataTableProperties Properties { get; } = new DataTableProperties();

        public bool AutoCreateFilters { get; set; }

        public bool Refreshing
        {
            get { return m_refreshing; }
            internal set
            {
                if (m_refreshing == value)
                    return;
                m_refreshing = value;
                OnPropertyChanged(PropertyNames.Refreshing);
            }
        }

        public SourceView GenerateSourceView()
        {
            return new SourceView(m_operation == null ? new DataOperation[0] : new DataOperation[] { m_operation });
        }

        /// <summary>
        /// Loads the table from the data source, which becomes the table's source.
        /// </summary>
        public void ReplaceData(DataSource dataSource)
        {
            Load(dataSource, DataSourcePromptMode.IfNeeded);
        }

        public void ReloadAllData()
        {
            if (m_operation != null)
                LoadFrom(m_operation, DataSourcePromptMode.None);
        }

        internal void Load(DataSource dataSource, DataSourcePromptMode promptMode)
        {
            LoadFrom(new DataSourceOperation(this, new DataFlowBuilder(dataSource, null).Build()), promptMode);
        }

        internal void LoadFrom(DataSourceOperation operation, DataSourcePromptMode promptMode)
        {
            m_operation = operation;
            bool wasRefreshing = Refreshing;
            Refreshing = true;
            try
            {
                // As the host's import context: the application's services and the document imported into.
                IServiceProvider services = new Import.ImportContext(GetService<AnalysisApplication>());
                Fill(Query(operation.GetDataFlow().DataSource, services, promptMode));
                operation.Loaded();
            }
            finally
            {
                Refreshing = wasRefreshing;
            }
        }

        /// <summary>
        /// Connects the source, shows each prompt model of the connection with its view, then
        /// runs the query.
        /// </summary>
        internal static DataRowReader Query(DataSource dataSource, IServiceProvider services, DataSourcePromptMode promptMode)
        {
            DataSourceConnection connection = dataSource.Connect(services, promptMode);
            PromptService prompts = (PromptService)services.GetService(typeof(PromptService));
            foreach (object model in connection.GetPromptModels())
                prompts.Prompt(model);
            return connection.ExecuteQuery2();
        }

        private void Fill(DataRowReader reader)
        {
            DataTable loaded = Create(Name, reader);
            Columns.Clear();
            foreach (DataColumn column in loaded.Columns)
                Columns.Add(column);
            RowCount = loaded.RowCount;
        }

    }

    public sealed class DataTableProperties
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public bool HasPropertyValue(string name)
        {
            return m_values.ContainsKey(name);
        }

        public object GetProperty(string name)
        {
            object value;
            m_values.TryGetValue(name, out value);
            return value;
        }

        public void SetProperty(string name, object value)
        {
            m_values[name] = value;
        }
    }

    public sealed partial class DataTableCollection
    {
        public DataTable this[Guid id]
        {
            get { return this.First(t => t.Id == id); }
        }

        public DataTable this[string name]
        {
            get { return this.First(t => t.Name == name); }
        }

        public bool Contains(Guid id)
        {
            return this.Any(t => t.Id == id);
        }

        public bool TryGetValue(Guid id, out DataTable table)
        {
            table = this.FirstOrDefault(t => t.Id == id);
            return table != null;
        }

        /// <summary>
        /// A new table loaded from the data source.
        /// </summary>
        public DataTable Add(string name, DataSource dataSource, bool addDataTableVisualization = false)
        {
            return Add(name, dataSource, DataSourcePromptMode.IfNeeded);
        }

        internal DataTable Add(string name, DataSource dataSource, DataSourcePromptMode promptMode)
        {
            if (!IsValidName(name))
                throw new ArgumentException("The document already has a table " + name + ".");
            DataTable table = new DataTable(name) { Parent = this };
            table.Load(dataSource, promptMode);
            AddItem(table);
            return table;
        }

        public bool Remove(DataTable table)
        {
            return RemoveItem(table);
        }

        public bool Contains(string name)
        {
            return this.Any(t => t.Name == name);
        }

        public bool IsValidName(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && !Contains(name);
        }

        public string CreateUniqueName(string name)
        {
            string unique = name;
            for (int i = 2; Contains(unique); i++)
                unique = name + " (" + i + ")";
            return unique;
        }
    }
}
