/*
 * Contract for a source that loads molecules as a list of RDKit ROMol objects from an argument
 * string or a typed IReaderInputArg, and reports progress through ProgressDone.
 */
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Notifiers;
using GraphMolWrap;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Seltezo.MoleculeConverter.Inputs
{
    public interface IMoleculesReader
    {
        Task<List<ROMol>> ReadMolecules(string argumentsJsonStringified);
        INotifier Notifier { get; set; }

        event EventHandler<ProgressEventArg> ProgressDone;
        void CreateArgFile();
        Task<List<ROMol>> ReadMolecules(IReaderInputArg input);
    }
}
