// Stands in for the host API: how a table's data was produced. A table loaded from a data source
// has one data source operation holding that source (its data flow) and the loading behaviour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spotfire.Dxp.Data.DataOperations
{
    public enum DataLoadingBehavior
    {
        Default,
        Immediate,
        Automatic,
        AlwaysNew,
        StoredData,
        PreserveLoadedData,
        AutomaticRefreshIfNeeded,
        AutomaticRefreshOrNotifyIfNeeded,
        AlwaysLoadDataWhenDocumentOpens
    }

    public sealed class ImportContext
    {
        internal ImportContext(IServiceProvider services)
        {
            Services = services;
        }

        internal IServiceProvider Services { get; }
    }

    public sealed class DataFlow
    {
        internal DataFlow(DataSource dataSource)
        {
            DataSource = dataSource;
        }

        public DataSource DataSource { get; }
    }

    public sealed class DataFlowBuilder
    {
        private readonly DataSource m_dataSource;

        public DataFlowBuilder(DataSource dataSource, ImportContext importContext)
        {
            m_dataSource = dataSource;
        }

        public DataFlow Build()
        {
            return new DataFlow(m_dataSource);
        }
    }

    public abstract class DataOperation
    {
        internal DataOperation()
        {
        }

        public DataLoadingBehavior DataLoadingBehavior { get; set; }

        public bool CanSetDataLoadingBehavior(DataLoadingBehavior behavior)
        {
            // Always true in this stub, whereas the host answers for each operation and can refuse
            // a behaviour.
            return true;
        }
    }

    public sealed class DataSourceOperation : DataOperation
    {
        /// <summary>
        /// When the data was last loaded.
        /// </summary>
        private sealed class Producer
        {
            public DateTime DataLoadTimeStamp { get; set; }
        }

        private readonly Producer producer = new Producer();
        private DataFlow m_dataFlow;

        internal DataSourceOperation(DataTable table, DataFlow dataFlow)
        {
            Table = table;
            m_dataFlow = dataFlow;
        }

        internal DataTable Table { get; }

        public DataFlow GetDataFlow()
        {
            return m_dataFlow;
        }

        /// <summary>
        /// Takes the new source and loads the table from it.
        /// </summary>
        public void ReplaceDataFlow(DataFlow dataFlow)
        {
            m_dataFlow = dataFlow;
            Table.LoadFrom(this, DataSourcePromptMode.IfNeeded);
        }

        internal void Loaded()
        {
            producer.DataLoadTimeStamp = DateTime.Now;
        }
    }

    public sealed class SourceView
    {
        private readonly List<DataOperation> m_operations;

        internal SourceView(IEnumerable<DataOperation> operations)
        {
            m_operations = operations.ToList();
        }

        public IEnumerable<T> GetAllOperations<T>() where T : DataOperation
        {
            return m_operations.OfType<T>();
        }
    }
}
