using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Outputs;
using GraphMolWrap;

namespace Seltezo.MoleculeConverter.Outputs
{
	/// <summary>
	/// Base class for the writers of molecules.
	/// </summary>
	/// <seealso cref="Seltezo.MoleculeConverter.Outputs.IMoleculesWriter" />
	public abstract class MoleculesWriter : IMoleculesWriter
	{
        /// <summary>
        /// Relative name, resolved against the current working directory.
        /// </summary>
        public static readonly string DefaultArgFile = "OutputFileArg.json";

        public INotifier Notifier { get; set; }

        /// <summary>
        /// Writes the specified molecules.
        /// </summary>
        /// <param name="molecules">The molecules.</param>
        /// <param name="argumentsJsonStringified">The output arguments.</param>
        public abstract Task WriteMolecules(List<ROMol> molecules, string argumentsJsonStringified);

        public abstract void CreateArgFile();
        public abstract Task WriteMolecules(List<ROMol> moleculesRead, IWriterOutputArg output);

        /// <summary>
        /// Occurs when [progress done].
        /// </summary>
        public event EventHandler<ProgressEventArg> ProgressDone;

        /// <summary>
        /// A handler that throws is reported through the notifier and does not abort the write.
        /// Notifier must be set, or that report throws.
        /// </summary>
        protected void RaiseOnProgressEvent(ProgressEventArg progressEventArg)
        {
            try
            {
                ProgressDone?.Invoke(this, progressEventArg);
            }
            catch (Exception ex)
            {
                Notifier.NotifyError("Error while sending progress", ex);
            }
        }
    }
}
