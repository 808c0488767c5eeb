/*
 * Base class for molecule writers: subclasses implement writing an ROMol list from either a JSON
 * argument string or an IWriterOutputArg, plus CreateArgFile, while stream output fails unless a
 * subclass overrides it. Progress handlers added through SubscribeToProgressDone are attached to
 * ProgressDone and also recorded, so Dispose can detach exactly those handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Outputs;
using GraphMolWrap;

namespace Seltezo.MoleculeConverter.Core.Outputs
{
    public abstract class MoleculesWriter : IMoleculesWriter, IDisposable
    {
        public static readonly String DefaultArgFile = "OutputFileArg.json";

        public INotifier? Notifier { get; set; }

        public event EventHandler<ProgressEventArg>? ProgressDone;

        protected readonly List<EventHandler<ProgressEventArg>> ProgressSubscribers = [];

        protected Boolean Disposed;

        public abstract Task WriteMolecules(
            List<ROMol> molecules,
            String argumentsJsonStringified
                                           );

        public abstract void CreateArgFile();

        public virtual Task WriteMolecules(
                    List<ROMol>          moleculesRead,
                    IWriterOutputArg output,
                    System.IO.Stream destination)
        {
            // Subclasses that support stream output must override this overload.
            throw new NotSupportedException(
                $"In-memory stream output is not supported by {GetType().Name}.");
        }

        public abstract Task WriteMolecules(
            List<ROMol>          moleculesRead,
            IWriterOutputArg output);

        protected void RaiseOnProgressEvent(ProgressEventArg progressEventArg)
        {
            try
            {
                // Handlers receive a null sender, so they cannot identify the writer from it.
                ProgressDone?.Invoke(null, progressEventArg);
            }
            catch (Exception exception)
            {
                // An exception from any handler is reported through Notifier instead of escaping,
                // so Notifier must be set before progress is raised.
                Notifier!.NotifyError("Error while sending progress", exception);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // Repeated Dispose calls return here and detach nothing further.
            if (Disposed)
            {
                return;
            }

            if (disposing)
            {
                // Walks from the end so each removal leaves unvisited entries in place; a handler
                // subscribed twice is recorded twice and detached twice.
                for (
                    var index = ProgressSubscribers.Count - 1;
                    index >= 0;
                    --index
                   )
                {
                    ProgressDone -= ProgressSubscribers[index];
                    ProgressSubscribers.Remove(ProgressSubscribers[index]);
                }
            }

            Disposed = true;
        }

        public virtual void SubscribeToProgressDone(
            EventHandler<ProgressEventArg>? raiseProgressEvent
                                                   )
        {
            // Null handlers are ignored, so the recorded list holds no nulls.
            if (raiseProgressEvent == null)
            {
                return;
            }

            ProgressSubscribers.Add(raiseProgressEvent);
            ProgressDone += raiseProgressEvent;
        }
    }
}
