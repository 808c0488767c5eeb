/*
 * Builds the converter's components through MEF. A CompositionContainer sits over an
 * AggregateCatalog that starts with this assembly's parts, and AddCatalog can append more
 * assemblies. CreateWorker resolves a notifier, reader, writer and worker by contract name, hands
 * the same notifier reference to all three, then gives the reader and writer to the worker. The
 * single-component Create methods report a failed lookup through the "Console" notifier and
 * rethrow. The List methods instantiate every export of an interface and collect the contract
 * names from the ExportAttribute on each instance's type.
 */
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Workers;
using Seltezo.MoleculeConverter.Inputs;
using Seltezo.MoleculeConverter.Outputs;
using Seltezo.MoleculeConverter.Outputs.ColumnGenerators;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seltezo.MoleculeConverter.Factories
{
    public class Factory
    {
        /// <summary>
        /// Contract name of the worker used when the caller passes null, empty or whitespace.
        /// </summary>
        private const string _automaticWorker = "AutomaticFromFiles";

        private static readonly object SingletonLock = new object();
        private static Factory _instance = null;

        private readonly CompositionContainer _container;
        /// <summary>
        /// Full names of assemblies already in the catalog, so AddCatalog adds each assembly at
        /// most once per Factory.
        /// </summary>
        private readonly HashSet<string> _alreadAddedAssembly;

        public static Factory Instance
        {
            get
            {
                // The lock keeps the null check and the creation together, so concurrent first
                // callers share one instance.
                lock (SingletonLock)
                {
                    if (_instance == null)
                        _instance = new Factory();
                }

                return _instance;
            }
        }

        public Factory()
        {
            // An AggregateCatalog is used because AddCatalog appends to it later through
            // _container.Catalog.
            var aggregateCatalog = new AggregateCatalog();
            var assembly = typeof(Factory).Assembly;
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(assembly));
            _container = new CompositionContainer(aggregateCatalog);

            // Seeded with this assembly, so AddCatalog(typeof(Factory).Assembly) does nothing.
            _alreadAddedAssembly = new HashSet<string>() { assembly.FullName };
        }

        /// <summary>
        /// Reader and writer names are required, and whitespace-only names also throw
        /// ArgumentNullException. Each GetExportedValue call throws if the contract name has no
        /// export, or more than one.
        /// </summary>
        public IWorker CreateWorker(string moleculesReaderType, string moleculesWriterType, string workerType = _automaticWorker, string notifierType = "Console")
        {
            if (string.IsNullOrWhiteSpace(moleculesReaderType))
                throw new ArgumentNullException(nameof(moleculesReaderType));

            if (string.IsNullOrWhiteSpace(moleculesWriterType))
                throw new ArgumentNullException(nameof(moleculesWriterType));

            // For example, a workerType of "  " becomes "AutomaticFromFiles".
            workerType = string.IsNullOrWhiteSpace(workerType) ? _automaticWorker : workerType;
            notifierType = string.IsNullOrWhiteSpace(notifierType) ? "Console" : notifierType;

            var notifier = _container.GetExportedValue<INotifier>(notifierType);
            var input = _container.GetExportedValue<IMoleculesReader>(moleculesReaderType);
            input.Notifier = notifier;
            var output = _container.GetExportedValue<IMoleculesWriter>(moleculesWriterType);
            output.Notifier = notifier;
            // The worker is resolved last and then wired to the reader and writer resolved above.
            var worker = _container.GetExportedValue<IWorker>(workerType);
            worker.Notifier = notifier;
            worker.MoleculesReader = input;
            worker.MoleculesWriter = output;

            return worker;
        }

        public void AddCatalog(Assembly assembly)
        {
            // The assembly must not be null. If the container's catalog is not an
            // AggregateCatalog, nothing is added and the name is not recorded, so a later call
            // tries again.
            if (!_alreadAddedAssembly.Contains(assembly.FullName))
            {
                var aggregateCatalog = _container.Catalog as AggregateCatalog;
                if (aggregateCatalog != null)
                {
                    aggregateCatalog.Catalogs.Add(new AssemblyCatalog(assembly));
                    this._alreadAddedAssembly.Add(assembly.FullName);
                }
            }
        }

        public IMoleculesReader CreateReader(string readerTypeLabel)
        {
            // The console notifier is resolved before the lookup so a failure can be reported;
            // `throw;` then rethrows with the original stack trace.
            var notifier = CreateNotifier("Console");
            try
            {
                return _container.GetExportedValue<IMoleculesReader>(readerTypeLabel);
            }
            catch (Exception e)
            {
                notifier.NotifyError($"Error occured while creating reader with ContractName {readerTypeLabel}", e);
                throw;
            }
        }

        public IMoleculesWriter CreateWriter(string writerTypeLabel)
        {
            var notifier = CreateNotifier("Console");
            try
            {
                return _container.GetExportedValue<IMoleculesWriter>(writerTypeLabel);
            }
            catch (Exception e)
            {
                notifier.NotifyError($"Error occured while creating writer with ContractName {writerTypeLabel}", e);
                throw;
            }
        }

        public ISbdfMoleculesColumnGenerator CreateColumnGenerator(string columnGeneratorLabel)
        {
            var notifier = CreateNotifier("Console");
            try
            {
                return _container.GetExportedValue<ISbdfMoleculesColumnGenerator>(columnGeneratorLabel);
            }
            catch (Exception e)
            {
                notifier.NotifyError($"Error occured while creating ColumnGenerator with ContractName {columnGeneratorLabel}", e);
                throw;
            }
        }

        public T CreateColumnGenerator<T>(string columnGeneratorLabel) where T : class, ISbdfMoleculesColumnGenerator
        {
            var notifier = CreateNotifier("Console");
            try
            {
                // `as T` returns null, without throwing, when the export exists but is not a T.
                return _container.GetExportedValue<ISbdfMoleculesColumnGenerator>(columnGeneratorLabel) as T;
            }
            catch (Exception e)
            {
                notifier.NotifyError($"Error occured while creating ColumnGenerator with ContractName {columnGeneratorLabel}", e);
                throw;
            }
        }

        public HashSet<string> ListInputs()
        {
            return ListExportedType<IMoleculesReader>();
        }

        public HashSet<string> ListOutputs()
        {
            return ListExportedType<IMoleculesWriter>();
        }

        public INotifier CreateNotifier(string notifierLabel = "Console")
        {
            // The "Console" notifier is resolved first so it can report a failed lookup of
            // notifierLabel.
            var consoleNotifier = _container.GetExportedValue<INotifier>("Console");
            try
            {
                return _container.GetExportedValue<INotifier>(notifierLabel);
            }
            catch (Exception e)
            {
                consoleNotifier.NotifyError($"Error occured while creating Notifier with ContractName {notifierLabel}", e);
                throw;
            }
        }

        public HashSet<string> ListWorkers()
        {
            return ListExportedType<IWorker>();
        }

        /// <summary>
        /// Creates an instance of every export under T's default contract and reads the
        /// ExportAttributes on each concrete type. Null or blank contract names are skipped, and
        /// duplicates collapse in the set. For example, a type marked [Export("Sdf")] and
        /// [Export(typeof(IMoleculesReader))] contributes only "Sdf".
        /// </summary>
        private HashSet<string> ListExportedType<T>()
        {
            var notifier = _container.GetExportedValue<INotifier>("Console");

            var exportedValues = _container.GetExportedValues<T>();
            var allContracts = new HashSet<string>();
            foreach (var exportedValue in exportedValues)
            {
                var exportAttributes = exportedValue.GetType().GetCustomAttributes<ExportAttribute>();
                foreach (var exportAttribute in exportAttributes)
                    if (!string.IsNullOrWhiteSpace(exportAttribute.ContractName))
                        allContracts.Add(exportAttribute.ContractName);
            }

            // Logs the names one per line after a header.
            notifier.NotifyInfo($"List of exported {typeof(T).Name} available : \n" + string.Join("\n", allContracts));
            return allContracts;
        }

        public HashSet<string> ListNotifiers()
        {
            return ListExportedType<INotifier>();
        }
    }
}
