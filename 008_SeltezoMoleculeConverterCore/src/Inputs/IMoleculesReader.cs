/*
 * Reader contract: loads ROMol molecules either from a JSON string of arguments or from a typed
 * argument object, reports through a settable notifier and raises ProgressDone while reading;
 * CreateArgFile writes a template argument file.
 */
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Notifiers;
using GraphMolWrap;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Seltezo.MoleculeConverter.Core.Inputs
{
    public interface IMoleculesReader : System.IDisposable
    {
        Task<List<ROMol>> ReadMolecules(string argumentsJsonStringified);
        INotifier Notifier { get; set; }
        event System.EventHandler<ProgressEventArg> ProgressDone;

        void CreateArgFile();
        Task<List<ROMol>> ReadMolecules(IReaderInputArg input);
        void SubscribeToProgressDone(System.EventHandler<ProgressEventArg> onProgress);
    }

}
