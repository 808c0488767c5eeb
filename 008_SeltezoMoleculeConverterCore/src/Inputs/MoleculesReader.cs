/*
 * Base for readers that turn input arguments into lists of molecule objects, leaving the reading
 * itself and argument-file creation to subclasses. Progress is reported through one event, and
 * handlers registered with SubscribeToProgressDone are also recorded so that disposal can detach
 * them. Exceptions thrown by handlers are caught and passed to the Notifier rather than reaching
 * the reader.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using GraphMolWrap;
using log4net;
using Seltezo.MoleculeConverter.Common.Notifiers;

namespace Seltezo.MoleculeConverter.Core.Inputs
{
    public abstract class MoleculesReader : IMoleculesReader
    {
        protected bool Disposed;

        public abstract Task<List<ROMol>> ReadMolecules(string argumentsJsonStringified);
        public abstract void CreateArgFile();
        public abstract Task<List<ROMol>> ReadMolecules(IReaderInputArg input);
        public INotifier Notifier { get; set; }

        /// <summary>
        /// Event fired when progress is made
        /// </summary>
        public event System.EventHandler<ProgressEventArg> ProgressDone;

        /// <summary>
        /// The sender is passed as null, and a handler exception is sent to Notifier, so Notifier
        /// must be set by the time a handler can throw.
        /// </summary>
        protected void RaiseOnProgressEvent(ProgressEventArg progressEventArg)
        {
            try
            {
                ProgressDone?.Invoke(null, progressEventArg);
            }
            catch (System.Exception ex)
            {
                Notifier.NotifyError("Error while sending progress", ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return here, so handlers are detached only once.
            if (Disposed)
                return;

            if (disposing)
            {
                // ToArray copies the list because removing from it during the foreach would throw.
                foreach (var progressFn in ProgressSubscribers.ToArray())
                {
                    ProgressDone -= progressFn;
                    ProgressSubscribers.Remove(progressFn);
                }
            }

            Disposed = true;
        }

        /// <summary>
        /// Null handlers are ignored, and handlers attached to ProgressDone directly with += are
        /// not recorded, so they stay attached after disposal.
        /// </summary>
        public virtual void SubscribeToProgressDone(System.EventHandler<ProgressEventArg> raiseProgressEvent)
        {
            if (raiseProgressEvent != null)
            {
                ProgressSubscribers.Add(raiseProgressEvent);
                ProgressDone += raiseProgressEvent;
            }
        }

        public static readonly string DefaultArgFile = "InputFileArgs.json";
        protected readonly List<System.EventHandler<ProgressEventArg>> ProgressSubscribers = new List<System.EventHandler<ProgressEventArg>>();
    }
}
