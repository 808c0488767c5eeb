namespace Seltezo.MoleculeConverter.Inputs
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Seltezo.MoleculeConverter.Common;
    using Seltezo.MoleculeConverter.Common.Inputs;
    using Seltezo.MoleculeConverter.Common.Notifiers;

    using GraphMolWrap;

    /// <summary>
    /// The base class that every reader in this project should derive from
    /// </summary>
    public abstract class MoleculesReader : IMoleculesReader
    {
        /// <summary>
        /// Temporary file storing arguments for "read" operation. Called by default if argument not given in cli.
        /// </summary>
        public static readonly string DefaultArgFile = "InputFileArgs.json";

        /// <summary>
        /// Gets or sets the notifier which will be in charge of notifying to user information related to error
        /// that can occur during operation of the <see cref="IMoleculesReader"/> instance
        /// </summary>
        public INotifier Notifier { get; set; }

        /// <summary>
        /// Occurs while reader is reading molecules to report progression
        /// </summary>
        public event EventHandler<ProgressEventArg> ProgressDone;

        /// <summary>
        /// Starts reading molecules based on the arguments given in json string based
        /// </summary>
        /// <param name="argumentsJsonStringified"></param>
        /// <returns>list of <see cref="ROMol"/> molecules</returns>
        public abstract Task<List<ROMol>> ReadMolecules(string argumentsJsonStringified);

        /// <summary>
        /// Create the arg file like <see cref="DefaultArgFile"/>
        /// </summary>
        public abstract void CreateArgFile();

        /// <summary>
        /// Starts reading molecules based on the input argument
        /// </summary>
        /// <param name="input">The input args</param>
        /// <returns>list of <see cref="ROMol"/> molecules</returns>
        public abstract Task<List<ROMol>> ReadMolecules(IReaderInputArg input);

        /// <summary>
        /// Report event of progress to subscriber of <see cref="ProgressDone"/>
        /// </summary>
        /// <param name="progressEventArg">the args</param>
        protected void RaiseOnProgressEvent(ProgressEventArg progressEventArg)
        {
            try
            {
                // With no subscribers nothing happens. A subscriber's exception is reported rather
                // than thrown, so reading continues.
                this.ProgressDone?.Invoke(this, progressEventArg);
            }
            catch (Exception ex)
            {
                this.Notifier.NotifyError("Error while sending progress", ex);
            }
        }
    }

    /// <summary>
    /// Input args for any reader
    /// </summary>
    public class ReaderInputArg : IReaderInputArg
    {
        public string ReaderType { get; set; }

        /// <summary>
        /// Verify type and necessary fields are in right state
        /// </summary>
        /// <returns>true if everything's fine, false otherwise</returns>
        public virtual bool TryValidate(out Exception ex)
        {
            // The base always fails, so every concrete argument type has to override this.
            ex = new NotImplementedException("Method must be overriden in derived class");
            return false;
        }
    }
}
