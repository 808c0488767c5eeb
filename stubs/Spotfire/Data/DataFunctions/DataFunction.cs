// Stands in for the host API: the data functions of a document and one run of a function. A run
// hands the executor registered for the definition's ServiceType the rows of the document tables
// bound to its inputs, shows the prompt models it yields with their registered views, and puts each
// output into the document as the table named after the output.
using System.Collections.Generic;
using System.Linq;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data.Import;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;

namespace Spotfire.Dxp.Data.DataFunctions
{
    public sealed class DataFunctionCollection : DocumentNodeListBase<DataFunction>
    {
        internal DataFunctionCollection()
        {
        }

        internal DataFunction Add(DataFunctionDefinition definition)
        {
            DataFunction function = new DataFunction(definition);
            AddItem(function);
            return function;
        }
    }

    public sealed class DataFunction : DocumentNode
    {
        internal DataFunction(DataFunctionDefinition definition)
        {
            DataFunctionDefinition = definition;
        }

        public DataFunctionDefinition DataFunctionDefinition { get; }

        /// <summary>
        /// Input parameter name to the document table whose rows it gets.
        /// </summary>
        internal Dictionary<string, string> InputTables { get; } = new Dictionary<string, string>();

        public void Execute()
        {
            Document document = Context.GetAncestor<Document>();
            AnalysisApplication application = document.Application;
            Application.Extension.CustomDataFunctionExecutor executor = application.Registry.DataFunctionExecutors.Executors[DataFunctionDefinition.ServiceType.Name];
            ImportContext context = new ImportContext(application);
            PromptService prompts = application.GetService<PromptService>();
            foreach (object model in executor.GetPromptRequests(context, DataFunctionDefinition))
                prompts.Prompt(model);
            Dictionary<string, DataRowReader> inputs = InputTables.ToDictionary(i => i.Key, i => (DataRowReader)new TableRowReader(document.Data.Tables.First(t => t.Name == i.Value)));
            DataFunctionInvocation invocation = new DataFunctionInvocation(context, DataFunctionDefinition, inputs);
            foreach (object model in executor.Execute(invocation))
                prompts.Prompt(model);
            foreach (KeyValuePair<string, DataRowReader> output in invocation.Outputs)
            {
                DataTable old;
                if (document.Data.Tables.TryGetValue(output.Key, out old))
                    document.Data.Tables.RemoveItem(old);
                document.Data.Tables.Add(DataTable.Create(output.Key, output.Value));
            }
        }
    }

    public sealed class DataFunctionInvocation
    {
        private readonly IDictionary<string, DataRowReader> m_inputs;

        internal DataFunctionInvocation(ImportContext importContext, DataFunctionDefinition definition, IDictionary<string, DataRowReader> inputs)
        {
            ImportContext = importContext;
            DataFunctionDefinition = definition;
            m_inputs = inputs;
        }

        public ImportContext ImportContext { get; }

        public DataFunctionDefinition DataFunctionDefinition { get; }

        internal Dictionary<string, DataRowReader> Outputs { get; } = new Dictionary<string, DataRowReader>();

        public bool TryGetInput(string name, out DataRowReader reader)
        {
            return m_inputs.TryGetValue(name, out reader);
        }

        public void SetOutput(string name, DataRowReader reader)
        {
            Outputs[name] = reader;
        }
    }

    /// <summary>
    /// The rows of a document table, as a row reader.
    /// </summary>
    internal sealed class TableRowReader : DataRowReader
    {
        private readonly DataTable m_table;
        private int m_row = -1;

        internal TableRowReader(DataTable table)
        {
            m_table = table;
        }

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return m_table.Columns.Select(c => new DataRowReaderColumn(c.Name, c.DataType, c.Properties, DataValueCursor.CreateMutableCursor(c.DataType)));
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return new ResultProperties();
        }

        protected override bool MoveNextCore()
        {
            if (++m_row >= m_table.RowCount)
                return false;
            int i = 0;
            foreach (DataColumn column in m_table.Columns)
                Columns[i++].Cursor.SetValue(column.Values[m_row]);
            return true;
        }

        protected override void ResetCore()
        {
            m_row = -1;
        }
    }
}
