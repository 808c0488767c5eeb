/*
 * Abstract base for molecule converters that pair a reader with a writer and leave conversion to
 * two subclass Process overloads, one taking string arguments and one taking typed argument
 * objects. It also writes a template worker argument file as JSON and implements the dispose
 * pattern, with cleanup delegated to subclasses.
 */
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Workers;
using Seltezo.MoleculeConverter.Core.Inputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common.Notifiers;

namespace Seltezo.MoleculeConverter.Core.Workers
{
  public abstract class WorkerBase : IWorker
  {
    /// <summary>
    /// Relative path, so it resolves against the process's current working directory.
    /// </summary>
    public static readonly string DefaultArgFile = $"WorkerFileArg.json";

    protected bool _disposed;

    public INotifier Notifier { get; set; }

    public virtual IMoleculesReader MoleculesReader { get; set; }

    public virtual IMoleculesWriter MoleculesWriter { get; set; }

    public abstract Task Process(string inputArgs = null, string outputArgs = null, string workerArgs = null);

    public abstract Task Process(IReaderInputArg input = null, IWriterOutputArg output = null,
      IWorkerArg worker = null);

    public virtual void CreateArgFile()
    {

      if (File.Exists(DefaultArgFile))
      {
        File.Delete(DefaultArgFile);
      }

      // Serializes a default-constructed WorkerArg, so the file holds only default values for the
      // user to edit.
      File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new WorkerArg(), Formatting.Indented), Encoding.UTF8);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Called with true from Dispose; subclasses can check and set _disposed to ignore repeated
    /// calls.
    /// </summary>
    protected abstract void Dispose(bool disposing);
  }
}
