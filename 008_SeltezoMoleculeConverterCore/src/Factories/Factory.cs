/*
 * Builds the converter's readers, writers, column generators, notifiers and workers by contract
 * name from a MEF container whose catalog starts with this assembly and can be widened with
 * AddCatalog. CreateWorker assembles a whole pipeline: it resolves one notifier, hands it to the
 * reader, writer and worker it also resolves, and plugs the reader and writer into the worker. The
 * single-part Create methods report a failed lookup through a notifier before rethrowing. The List
 * methods enumerate the contract names available for each part type. Instance hands out one lazily
 * built shared Factory.
 */
using System.ComponentModel.Composition.Hosting;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Core.Inputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using Seltezo.MoleculeConverter.Core.Outputs.ColumnGenerators;
using Seltezo.MoleculeConverter.Core.Workers;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;

namespace Seltezo.MoleculeConverter.Core.Factories
{

    public class Factory
    {
        /// <summary>
        /// Guards the lazy creation in Instance so two threads can't each build a Factory.
        /// </summary>
        private static readonly object SingletonLock = new object();
        private static Factory _instance;
        private readonly CompositionContainer _container;
        /// <summary>
        /// Full names of assemblies whose catalogs are already in the container, so AddCatalog adds
        /// each at most once; seeded with this assembly.
        /// </summary>
        private readonly HashSet<string> _alreadAddedAssembly;

        public static Factory Instance
        {
            get
            {
                lock (SingletonLock)
                {
                    if (_instance == null)
                    {
                        _instance = new Factory();
                    }
                }
                return _instance;
            }
        }

        public Factory()
        {
            // An AggregateCatalog lets AddCatalog append more assemblies to this same container
            // later; AddCatalog does nothing unless the catalog is of this type.
            var catalog = new AggregateCatalog();
            var assembly = typeof (Factory).Assembly;
            catalog.Catalogs.Add(new AssemblyCatalog(assembly));

            _container = new CompositionContainer(catalog);

            _alreadAddedAssembly = new HashSet<string>() { assembly.FullName };
        }

        /// <summary>
        /// Null or whitespace reader and writer names throw ArgumentNullException, while blank
        /// worker and notifier names fall back to the defaults. Each GetExportedValue throws if no
        /// export, or more than one, carries the given contract name.
        /// </summary>
        public IWorker CreateWorker(string moleculesReaderType, string moleculesWriterType, string workerType = "AutomaticFromFiles", string notifierType = "Console")
        {
            if (string.IsNullOrWhiteSpace(moleculesReaderType))
            {
                throw new ArgumentNullException(nameof(moleculesReaderType));
            }

            if (string.IsNullOrWhiteSpace(moleculesWriterType))
            {
                throw new ArgumentNullException(nameof(moleculesWriterType));
            }

            workerType = string.IsNullOrWhiteSpace(workerType) ? "AutomaticFromFiles" : workerType;
            notifierType = string.IsNullOrWhiteSpace(notifierType) ? "Console" : notifierType;

            // One notifier instance is shared by the reader, writer and worker, so all three
            // report to the same sink.
            var notifier = _container.GetExportedValue<INotifier>(notifierType);
            var moleculesReader = _container.GetExportedValue<IMoleculesReader>(moleculesReaderType);
            moleculesReader.Notifier = notifier;
            var moleculesWriter = _container.GetExportedValue<IMoleculesWriter>(moleculesWriterType);
            moleculesWriter.Notifier = notifier;
            // The worker gets its reader and writer only through these setters, after all parts
            // are resolved.
            var result = _container.GetExportedValue<IWorker>(workerType);
            result.Notifier = notifier;
            result.MoleculesReader = moleculesReader;
            result.MoleculesWriter = moleculesWriter;

            return result;

        }

        public void AddCatalog(Assembly assembly)
        {
            // Compared by full name, so the same assembly identity is added once; a null assembly
            // throws here.
            if (!_alreadAddedAssembly.Contains(assembly.FullName))
            {
                if (_container.Catalog is AggregateCatalog aggregateCatalog)
                {
                    aggregateCatalog.Catalogs.Add(new AssemblyCatalog(assembly));
                    _alreadAddedAssembly.Add(assembly.FullName);
                }
            }
        }

        public IMoleculesReader CreateReader(string readerTypeLabel)
        {
            // The default PassThrough notifier is resolved only to report a failed lookup; the
            // original exception is still rethrown to the caller.
            var notifier = CreateNotifier();
            try
            {
                return _container.GetExportedValue<IMoleculesReader>(readerTypeLabel);
            }
            catch (Exception e)
            {
                notifier.NotifyError("Error occured while creating reader with ContractName " + readerTypeLabel, e);
                throw;
            }
        }

        public IMoleculesWriter CreateWriter(string writerTypeLabel)
        {
            var notifier = CreateNotifier();
            try
            {
                return _container.GetExportedValue<IMoleculesWriter>(writerTypeLabel);
            }
            catch (Exception e)
            {
                notifier.NotifyError("Error occured while creating writer with ContractName " + writerTypeLabel, e);
                throw;
            }
        }

        public ISbdfMoleculesColumnGenerator CreateColumnGenerator(string columnGeneratorLabel)
        {
            var notifier = CreateNotifier();
            try
            {
                return _container.GetExportedValue<ISbdfMoleculesColumnGenerator>(columnGeneratorLabel);
            }
            catch (Exception e)
            {
                notifier.NotifyError("Error occured while creating ColumnGenerator with ContractName " + columnGeneratorLabel, e);
                throw;
            }
        }

        public T CreateColumnGenerator<T>(string columnGeneratorLabel) where T : class, ISbdfMoleculesColumnGenerator
        {
            var notifier = CreateNotifier();
            try
            {
                // The as-cast yields null rather than an exception when the export exists but
                // isn't a T.
                return _container.GetExportedValue<ISbdfMoleculesColumnGenerator>(columnGeneratorLabel) as T;
            }
            catch (Exception e)
            {
                notifier.NotifyError("Error occured while creating ColumnGenerator with ContractName " + columnGeneratorLabel, e);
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

        public INotifier CreateNotifier(string notifierLabel = "PassThrough")
        {
            // PassThrough is resolved first so a bad notifierLabel can still be reported; if
            // PassThrough itself can't be resolved, this line throws outside the try.
            var notifier = _container.GetExportedValue<INotifier>("PassThrough");
            try
            {
                return _container.GetExportedValue<INotifier>(notifierLabel);
            }
            catch (Exception e)
            {
                notifier.NotifyError("Error occured while creating Notifier with ContractName " + notifierLabel, e);
                throw;
            }
        }

        public HashSet<string> ListWorkers()
        {
            return ListExportedType<IWorker>();
        }

        /// <summary>
        /// Instantiates every export of T and collects the ContractName of each ExportAttribute on
        /// its concrete type; unnamed exports, such as SdfReader's type-only one, add nothing, and
        /// the set drops duplicates. The result is also printed through the Console notifier.
        /// </summary>
        private HashSet<string> ListExportedType<T>()
        {
            var notifier = _container.GetExportedValue<INotifier>("Console");
            var result = new HashSet<string>();
            foreach (var exportedImport in _container.GetExportedValues<T>())
            {
                foreach (var exportAttribute in exportedImport.GetType().GetCustomAttributes<ExportAttribute>())
                {
                    if (!string.IsNullOrWhiteSpace(exportAttribute.ContractName))
                    {
                        result.Add(exportAttribute.ContractName);
                    }
                }
            }
            notifier.NotifyInfo("List of exported " + typeof(T).Name + " available : \n" + string.Join("\n", result));
            return result;
        }

        public HashSet<string> ListNotifiers()
        {
            return ListExportedType<INotifier>();
        }
    }
}
