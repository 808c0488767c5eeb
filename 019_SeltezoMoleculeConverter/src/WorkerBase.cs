/*
 * Abstract base for molecule-conversion workers that exposes a settable notifier, reader and
 * writer, and can write a default JSON argument file. Subclasses implement both Process overloads,
 * one taking raw argument strings and one taking typed argument objects, and supply Dispose(bool),
 * which the public Dispose calls.
 */
using Seltezo.MoleculeConverter.Common.Exceptions;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Workers;
using Seltezo.MoleculeConverter.Inputs;
using Seltezo.MoleculeConverter.Outputs;
using Newtonsoft.Json;
using System.Text;

namespace Seltezo.MoleculeConverter
{
    public abstract class WorkerBase : IWorker, IDisposable
    {
        /// <summary>
        /// Relative path, so it resolves against the process's current working directory.
        /// </summary>
        public static readonly string DefaultArgFile = "WorkerFileArg.json";

        public INotifier Notifier
        {
            get; set;
        }

        public virtual IMoleculesReader MoleculesReader
        {
            get; set;
        }
        public virtual IMoleculesWriter MoleculesWriter
        {
            get; set;
        }

        public virtual void CreateArgFile()
        {
            if (File.Exists(DefaultArgFile))
            {
                File.Delete(DefaultArgFile);
            }

            // Writes an indented JSON form of a default-constructed WorkerArg.
            File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new WorkerArg(), Formatting.Indented), Encoding.UTF8);
        }


        public abstract Task Process(string inputArgs = null, string outputArgs = null, string workerArgs = null);

        public abstract Task Process(IReaderInputArg input = null, IWriterOutputArg output = null, IWorkerArg worker = null);

        /// <summary>
        /// Left for subclasses to set in Dispose(bool); the base never reads or writes it.
        /// </summary>
        protected bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            // Runs after Dispose(true), so a finalizer declared by a subclass will not run again.
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);
    }
}
