/*
 * Writer contract mirroring the reader: writes a list of ROMol molecules from JSON arguments, a
 * typed IWriterOutputArg, or a typed argument plus an explicit destination Stream, reporting
 * through a settable notifier and ProgressDone events.
 */
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Outputs;
using GraphMolWrap;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Seltezo.MoleculeConverter.Core.Outputs
{
    public interface IMoleculesWriter : IDisposable
    {
        INotifier Notifier { get; set; }

        event EventHandler<ProgressEventArg> ProgressDone;

        Task WriteMolecules(List<ROMol> molecules, string argumentsJsonStringified);

        void CreateArgFile();
        Task WriteMolecules(List<ROMol> moleculesRead, IWriterOutputArg output);
        Task WriteMolecules(List<ROMol> moleculesRead, IWriterOutputArg output, Stream destination);
        void SubscribeToProgressDone(EventHandler<ProgressEventArg> onProgress);
    }

}
