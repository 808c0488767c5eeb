/*
 * Converts molecules in one pass: a registered reader loads them and a registered writer outputs
 * them. Each step is timed with a Stopwatch, and its molecule count and elapsed milliseconds are
 * reported through Notifier. The string overload takes paths to JSON argument files and lets
 * exceptions propagate. The typed overload takes argument objects and reports any exception as an
 * error notification instead of throwing. CreateArgFile writes a worker arg file that selects this
 * worker.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Newtonsoft.Json;

namespace Seltezo.MoleculeConverter
{
	/// <summary>
	/// Exported under the name "AutomaticFromFiles", which is the same WorkerType that
	/// CreateArgFile writes. NonShared gives each import a new instance.
	/// </summary>
	[Export(typeof(IWorker)), Export("AutomaticFromFiles", typeof(IWorker)), PartCreationPolicy(CreationPolicy.NonShared)]
	public class AutomaticFromFilesWorker : WorkerBase
	{
		/// <summary>
		/// One-shot run: both arguments are paths to files whose text is the reader and writer
		/// argument JSON, read from disk before each step; a null path reads the reader's or writer's
		/// default arg file. workerArgs is not used.
		/// </summary>
		public override async Task Process(string inputArgs, string outputArgs, string workerArgs = "")
		{
			Notifier.NotifyInfo("Start Reading Molecules");
			Stopwatch watch = Stopwatch.StartNew();
			string inputArgFileContent = System.IO.File.ReadAllText(inputArgs ?? Inputs.MoleculesReader.DefaultArgFile);
			var moleculesRead = await MoleculesReader.ReadMolecules(inputArgFileContent);
			watch.Stop();
			Notifier.NotifyInfo($"{moleculesRead.Count} Molecule(s) read in {watch.ElapsedMilliseconds} ms. Start writing operation");
			// The writer arg file is read only after reading has finished and before the second
			// stopwatch starts. A missing file therefore fails after all molecules are loaded, and
			// the file's read time is left out of the write timing.
			string outArgs = System.IO.File.ReadAllText(outputArgs ?? Outputs.MoleculesWriter.DefaultArgFile);
			watch = Stopwatch.StartNew();
			await MoleculesWriter.WriteMolecules(moleculesRead, outArgs);
			watch.Stop();
			Notifier.NotifyInfo($"{moleculesRead.Count} Molecule(s) written in {watch.ElapsedMilliseconds} ms.");
		}

		public override async Task Process(IReaderInputArg input = null, IWriterOutputArg output = null, Common.Workers.IWorkerArg worker = null)
		{
			Notifier.NotifyInfo("Start Reading Molecules");
			Stopwatch watch = Stopwatch.StartNew();
			try
			{
				// An error in either step lands in the catch below; if reading fails, the writer
				// is never called.
				var moleculesRead = await MoleculesReader.ReadMolecules(input);
				watch.Stop();
				Notifier.NotifyInfo($"{moleculesRead.Count} Molecule(s) read in {watch.ElapsedMilliseconds} ms. Start writing operation");
				watch = Stopwatch.StartNew();
				await MoleculesWriter.WriteMolecules(moleculesRead, output);
				watch.Stop();
				Notifier.NotifyInfo($"{moleculesRead.Count} Molecule(s) written in {watch.ElapsedMilliseconds} ms.");
			}
			catch (Exception ex)
			{
				Notifier.NotifyError("Error while processing request", ex);
			}
		}

        public override void CreateArgFile()
        {
            if (System.IO.File.Exists(WorkerBase.DefaultArgFile))
            {
                System.IO.File.Delete(WorkerBase.DefaultArgFile);
            }
            Common.Workers.WorkerArg arg = new Common.Workers.WorkerArg
            {
                WorkerType = "AutomaticFromFiles"
            };
            System.IO.File.WriteAllText(WorkerBase.DefaultArgFile, JsonConvert.SerializeObject(arg), System.Text.Encoding.UTF8);
        }
        #region Dispose

        /// <summary>
        /// Nothing is held beyond the base state, so disposing only marks the instance as disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        #endregion

    }
}
