// Stands in for the host API: an add-in's executor of data functions, registered under the type id
// that data function definitions name as their ServiceType.
using System.Collections.Generic;
using System.Linq;
using Spotfire.Dxp.Data.DataFunctions;
using Spotfire.Dxp.Data.Import;

namespace Spotfire.Dxp.Application.Extension
{
    public abstract class CustomDataFunctionExecutor
    {
        protected CustomDataFunctionExecutor()
        {
        }

        protected virtual DataFunctionNameHandling GetNameHandlingCore()
        {
            return DataFunctionNameHandling.UseLegacyNameMatching;
        }

        /// <summary>
        /// The prompt models the host shows before the run.
        /// </summary>
        protected virtual IEnumerable<object> GetPromptRequestsCore(ImportContext importContext, DataFunctionDefinition functionDefinition)
        {
            return Enumerable.Empty<object>();
        }

        /// <summary>
        /// Runs the function; each model yielded is shown before the run goes on.
        /// </summary>
        protected abstract IEnumerable<object> ExecuteFunctionCore(DataFunctionInvocation invocation);

        internal IEnumerable<object> GetPromptRequests(ImportContext importContext, DataFunctionDefinition functionDefinition)
        {
            return GetPromptRequestsCore(importContext, functionDefinition);
        }

        internal IEnumerable<object> Execute(DataFunctionInvocation invocation)
        {
            return ExecuteFunctionCore(invocation);
        }
    }
}
