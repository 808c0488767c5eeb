/*
 * Runs a two-step conversion: it reads all molecules with the worker's reader, then hands the full
 * list to its writer, reporting counts and elapsed milliseconds through Notifier. One Process
 * overload takes paths to argument files and lets exceptions propagate. The other takes argument
 * objects and reports any exception as an error notification instead. CreateArgFile writes a
 * default worker argument file naming this worker type.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using Newtonsoft.Json;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Outputs;
using Seltezo.MoleculeConverter.Common.Workers;

namespace Seltezo.MoleculeConverter.Core.Workers
{
    /// <summary>
    /// MEF exports the class under the contract name AutomaticFromFiles and under the plain IWorker
    /// contract; NonShared gives each import its own instance.
    /// </summary>
    [Export("AutomaticFromFiles", typeof(IWorker))]
    [Export(typeof(IWorker))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AutomaticFromFilesWorker :WorkerBase
    {
        #region File Method

        /// <summary>
        /// The arguments are paths to files holding the reader and writer arguments; the file
        /// contents are passed on as text. A null path reads the reader's or writer's default arg
        /// file. Unlike the overload below, any exception reaches the caller.
        /// </summary>
        public override async Task Process(string inputArgs, string outputArgs, string workerArgs = "")
        {
            
            Notifier.NotifyInfo("Start Reading Molecules");
            var watch = Stopwatch.StartNew();
            var input = File.ReadAllText(inputArgs ?? Inputs.MoleculesReader.DefaultArgFile);
            var moleculesRead =  await MoleculesReader.ReadMolecules(input);
            watch.Stop();
            
            Notifier.NotifyInfo($"{moleculesRead.Count} Molecule(s) read in {watch.ElapsedMilliseconds} ms. Start writing operation");
            var output = File.ReadAllText(outputArgs ?? Outputs.MoleculesWriter.DefaultArgFile);
            watch = Stopwatch.StartNew();
            // Writing starts only after reading has finished, so the whole molecule list is held
            // in memory between the two steps.
            await MoleculesWriter.WriteMolecules(moleculesRead, output);
            watch.Stop();
            Notifier.NotifyInfo($"{moleculesRead.Count} Molecule(s) written in {watch.ElapsedMilliseconds} ms.");
        }

        #endregion
        
        #region Automatic Mode

        /// <summary>
        /// Arguments go to the reader and writer as given, nulls included. Any exception is
        /// reported through NotifyError and not rethrown, so the returned task completes normally
        /// even when the conversion failed.
        /// </summary>
        public override async Task Process(IReaderInputArg input = null, IWriterOutputArg output = null, IWorkerArg worker = null)
        {
            Notifier.NotifyInfo("Start Reading Molecules");
            var watch = Stopwatch.StartNew();
            try
            {
                var moleculesRead =  await MoleculesReader.ReadMolecules(input);
                watch.Stop();
            
                Notifier.NotifyInfo($"{moleculesRead.Count} Molecule(s) read in {watch.ElapsedMilliseconds} ms. Start writing operation");
                watch = Stopwatch.StartNew();
                await MoleculesWriter.WriteMolecules(moleculesRead, output);
                watch.Stop();
                Notifier.NotifyInfo($"{moleculesRead.Count} Molecule(s) written in {watch.ElapsedMilliseconds} ms.");
            }
            catch (Exception exception)
            {
                Notifier.NotifyError("Error while processing request", exception);
            }
            
        }

        #endregion

        /// <summary>
        /// The WorkerType value matches the export contract name above. Any existing file is
        /// deleted before the JSON is written in UTF-8.
        /// </summary>
        public override void CreateArgFile()
        {
            if (File.Exists(DefaultArgFile))
            {
                File.Delete(DefaultArgFile);
            }
            File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new WorkerArg
            {
                WorkerType = "AutomaticFromFiles"
            }), Encoding.UTF8);
        }
        

        #region Disposable

        /// <summary>
        /// Only marks the instance disposed; a second call returns at the first check, and nothing
        /// is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed) return;

            _disposed = true;
        }

        #endregion
        
        
    }
}
