/*
 * Contract for a disposable worker that runs a conversion with its assigned reader and writer.
 * Both Process overloads take optional arguments, as raw strings or as typed objects.
 * Factory.CreateWorker sets Notifier, MoleculesReader and MoleculesWriter before returning the
 * worker.
 */
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Workers;
using Seltezo.MoleculeConverter.Inputs;
using Seltezo.MoleculeConverter.Outputs;
using GraphMolWrap;
using log4net.Appender;
using System;
using System.Threading.Tasks;

namespace Seltezo.MoleculeConverter
{
    public interface IWorker : IDisposable
    {
        Task Process(string inputArgs = null, string outputArgs = null, string workerArgs = null);
        Task Process(IReaderInputArg input = null, IWriterOutputArg output = null, IWorkerArg worker = null);
        INotifier Notifier { get; set; }
        IMoleculesReader MoleculesReader { get; set; }
        IMoleculesWriter MoleculesWriter { get; set; }
        void CreateArgFile();
    }
}
