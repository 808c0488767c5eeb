/*
 * Contract for a sink that writes a list of ROMol molecules using an argument string or a typed
 * IWriterOutputArg. It reports progress through ProgressDone and messages through the Notifier
 * that CreateWorker assigns.
 */
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Outputs;
using GraphMolWrap;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Seltezo.MoleculeConverter.Outputs
{
    public interface IMoleculesWriter
    {
        INotifier Notifier { get; set; }

        event EventHandler<ProgressEventArg> ProgressDone;
        Task WriteMolecules(List<ROMol> molecules, string argumentsJsonStringified);
        void CreateArgFile();
        Task WriteMolecules(List<ROMol> moleculesRead, IWriterOutputArg output);
    }
}
