// Stands in for the host API: the registrars of an add-in's data function executors (each under
// its type id) and calculated-column functions.
using System.Collections.Generic;

namespace Spotfire.Dxp.Application.Extension
{
    public abstract partial class AddIn
    {
        public sealed class DataFunctionExecutorRegistrar
        {
            /// <summary>
            /// Type id name to executor.
            /// </summary>
            internal readonly Dictionary<string, CustomDataFunctionExecutor> Executors = new Dictionary<string, CustomDataFunctionExecutor>();

            public void Register(CustomTypeIdentifier typeIdentifier, CustomDataFunctionExecutor executor)
            {
                // Registering a second executor under the same type id name replaces the first
                // without error.
                Executors[typeIdentifier.Name] = executor;
            }
        }

        public sealed class ColumnMethodRegistrar
        {
            internal readonly List<IColumnMethod> Methods = new List<IColumnMethod>();

            public void Register<T>(CustomColumnMethod<T> method)
            {
                Methods.Add(method);
            }
        }

        protected virtual void RegisterDataFunctionExecutors(DataFunctionExecutorRegistrar registrar)
        {
        }

        protected virtual void RegisterColumnMethods(ColumnMethodRegistrar registrar)
        {
        }
    }

    internal sealed partial class ExtensionRegistry
    {
        internal readonly AddIn.DataFunctionExecutorRegistrar DataFunctionExecutors = new AddIn.DataFunctionExecutorRegistrar();
        internal readonly AddIn.ColumnMethodRegistrar ColumnMethods = new AddIn.ColumnMethodRegistrar();
    }
}
