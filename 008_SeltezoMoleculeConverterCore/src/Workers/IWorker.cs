/*
 * Worker contract: Process runs a conversion from JSON argument strings or typed argument objects,
 * all optional, using the reader, writer and notifier properties that Factory.CreateWorker fills
 * in after resolving the worker.
 */
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Workers;
using System.Threading.Tasks;

namespace Seltezo.MoleculeConverter.Core.Workers
{
    public interface IWorker : System.IDisposable
    {
        Task Process(string inputArgs = null, string outputArgs = null, string workerArgs = null);
        Task Process(IReaderInputArg input = null, IWriterOutputArg output = null, IWorkerArg worker = null);
        INotifier Notifier { get; set; }
        Inputs.IMoleculesReader MoleculesReader { get; set; }
        Outputs.IMoleculesWriter MoleculesWriter { get; set; }

        void CreateArgFile();
    }
}
