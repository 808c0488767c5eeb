/*
 * Loads component catalogs from two assemblies beside the executable, then keeps a WinForms
 * message loop running while a one-shot timer parses the arguments on a thread-pool thread. Parsed
 * options pick one of three modes in priority order: listing component types, writing sample args
 * files, or building a worker through Factory and waiting for its Process task. Every path ends
 * with Application.Exit, which tells the message loop to end so Main can return. The Get*Type
 * helpers resolve each option as a registered label, a JSON file path or inline JSON, falling back
 * to a default or null.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommandLine;
using CommandLine.Text;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Common.Workers;
using Seltezo.MoleculeConverter.Core.Factories;
using Seltezo.MoleculeConverter.Core.Inputs;
using Seltezo.MoleculeConverter.Core.Outputs;
using Seltezo.MoleculeConverter.Core.Workers;
using log4net;
using log4net.Config;
using Newtonsoft.Json;

namespace Seltezo.MoleculeConverter
{
    public class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

        public static void Main(string[] args)
        {
            // Configures log4net from the application configuration file, so Logger works from
            // here on.
            XmlConfigurator.Configure();
            Logger.Info("Starting MoleculeConverter application");

            // Exceptions that escape any thread are reported through a fresh Console notifier.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            var _assemblyPath = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            // GetDirectoryName can return null, for example for a root path, and then nothing
            // runs.
            if (_assemblyPath != null)
            {
                // LoadFile needs the full path, so both assemblies must sit next to the
                // executable, otherwise loading throws before the timer exists.
                Factory.Instance.AddCatalog(Assembly.LoadFile(Path.Combine(_assemblyPath, "Seltezo.MoleculeConverter.Common.dll")));
                Factory.Instance.AddCatalog(Assembly.LoadFile(Path.Combine(_assemblyPath, "Seltezo.MoleculeConverter.Core.dll")));

                // Due time 1000 ms and period -1 (Timeout.Infinite) make the callback fire exactly
                // once, after Application.Run has started the loop.
                var startupTimer = new System.Threading.Timer(state =>
                {

                    Parser.Default.ParseArguments<Options>(args)
                          .WithParsed(options =>
                          {
                              try
                              {
                                  // Flags can be combined, and each set flag is handled in the
                                  // fixed order below.
                                  if (options.ListOutputs || options.ListInputs || options.ListWorkers || options.ListNotifiers)
                                  {
                                      if (options.ListInputs)
                                          Factory.Instance.ListInputs();
                                      if (options.ListOutputs)
                                          Factory.Instance.ListOutputs();
                                      if (options.ListWorkers)
                                          Factory.Instance.ListWorkers();
                                      if (options.ListNotifiers)
                                          Factory.Instance.ListNotifiers();
                                      // After return, the outer finally still runs, raising OnExit
                                      // and calling Application.Exit again.
                                      Application.Exit();
                                      return;
                                  }

                                  if (!string.IsNullOrEmpty(options.GenerateInputArgsFor) || !string.IsNullOrEmpty(options.GenerateOutputArgsFor) || !string.IsNullOrEmpty(options.GenerateWorkerArgsFor) || !string.IsNullOrEmpty(options.GenerateNotifierArgsFor))
                                  {
                                      if (!string.IsNullOrEmpty(options.GenerateInputArgsFor))
                                          Factory.Instance.CreateReader(options.GenerateInputArgsFor).CreateArgFile();
                                      if (!string.IsNullOrEmpty(options.GenerateOutputArgsFor))
                                          Factory.Instance.CreateWriter(options.GenerateOutputArgsFor).CreateArgFile();
                                      if (!string.IsNullOrEmpty(options.GenerateWorkerArgsFor))
                                          Factory.Instance.CreateWorker(null, null, options.GenerateWorkerArgsFor, "Console").CreateArgFile();
                                      if (!string.IsNullOrEmpty(options.GenerateNotifierArgsFor))
                                          Factory.Instance.CreateNotifier(options.GenerateNotifierArgsFor).CreateArgFile();
                                      Application.Exit();
                                      return;
                                  }

                                  if (!string.IsNullOrWhiteSpace(options.Input) || !string.IsNullOrWhiteSpace(options.Output) || !string.IsNullOrWhiteSpace(options.Worker) || !string.IsNullOrWhiteSpace(options.Notifier))
                                  {
                                      INotifier consoleNotifier = Factory.Instance.CreateNotifier("Console");
                                      try
                                      {
                                          // Reader and writer types can come back null when an
                                          // option is neither a label, a file nor JSON, and they
                                          // are passed to CreateWorker as they are.
                                          var readerType = GetReaderType(options);
                                          var writerType = GetWriterType(options);
                                          var workerType = GetWorkerType(options);
                                          var notifierType = GetNotifierType(options);

                                          consoleNotifier.NotifyInfo($"Creating worker of type label {workerType} using reader of type label {readerType} and writer of type label {writerType}");
                                          Worker = Factory.Instance.CreateWorker(readerType, writerType, workerType, notifierType);
                                          // The raw option strings, not the resolved types, go to
                                          // Process. Wait blocks this timer thread until the task
                                          // ends, and a failure arrives wrapped in an
                                          // AggregateException caught below.
                                          Worker.Process(options.Input, options.Output, options.Worker).Wait();
                                          consoleNotifier.NotifyInfo("End Processing");
                                      }
                                      catch (Exception ex)
                                      {
                                          consoleNotifier.NotifyError($"Error occured during processing with following args = {string.Join(" ", args)}", ex);
                                      }
                                      finally
                                      {
                                          // Runs whether processing succeeded or failed. The
                                          // return below still passes through the outer finally.
                                          Application.Exit();
                                      }
                                      return;
                                  }

                                  // Reached only when all four Process options are blank. The
                                  // arguments are parsed again so HelpText can build the usage
                                  // text.
                                  var errorNotifier = Factory.Instance.CreateNotifier("Console");
                                  errorNotifier.NotifyWarning("No expected arguments found : if you are using --input, you must add --output. If you are using --output, you must use --input");
                                  errorNotifier.NotifyInfo(HelpText.AutoBuild(Parser.Default.ParseArguments<Options>(args)).ToString());
                              }
                              finally
                              {
                                  // Exceptions from OnExit subscribers are swallowed so that
                                  // Application.Exit below always runs.
                                  try
                                  {
                                      OnExit?.Invoke(null, EventArgs.Empty);
                                  }
                                  catch { }

                                  Application.Exit();
                              }
                          })
                          .WithNotParsed(errors =>
                          {
                              INotifier notifier = Factory.Instance.CreateNotifier("Console");
                              try
                              {
                                  // When --help or a similar request caused the failure, nothing
                                  // is reported here and the help output is left to the parser.
                                  if (!errors.Any(e => e is HelpRequestedError))
                                      foreach (Error error in errors)
                                      {
                                          notifier.NotifyError($"Error when parsing argument. {error}");
                                      }
                              }
                              catch (Exception e)
                              {
                                  notifier.NotifyError("Error when parsing argument.",e);
                              }
                              finally
                              {
                                  Application.Exit();
                              }
                        });

                }, null, 1000, -1);

                Application.Run();
                // Keeps the timer referenced until the loop ends; without it the timer could be
                // collected before it fires.
                GC.KeepAlive(startupTimer);
            }
            else
            {
                Logger.Error("Impossible to get basePath when starting, aborting.");
            }
        }

        /// <summary>
        /// Set only in run mode, and null until a worker has been created.
        /// </summary>
        public static IWorker Worker { get; set; }

        /// <summary>
        /// Resolution order: a registered notifier label is returned as it is; otherwise an
        /// existing file is read as NotifierArg JSON; otherwise the text itself is tried as inline
        /// JSON; failing all three, "Console" is returned. For example, "Console" returns
        /// immediately, while an unregistered plain word falls through to TryGetArg, logs a warning
        /// and yields "Console".
        /// </summary>
        public static string GetNotifierType(Options options)
        {
            if (!Factory.Instance.ListNotifiers().Contains(options.Notifier))
            {
                if (!File.Exists(options.Notifier))
                {
                    if (!TryGetArg<NotifierArg>(options.Notifier, out var notifierArgs))
                    {
                        return "Console";
                    }

                    return notifierArgs.NotifierType;
                }

                // Unlike the inline case, a read error or bad JSON in the file throws, and in run
                // mode it is caught and reported there. A file holding only null gives a null
                // type.
                var notifierArg = JsonConvert.DeserializeObject<NotifierArg>(File.ReadAllText(options.Notifier));
                return notifierArg?.NotifierType;
            }

            return options.Notifier;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Factory.Instance.CreateNotifier("Console").NotifyError("An unhandled error occured", e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Same resolution as GetNotifierType, with "AutomaticFromFiles" as the fallback.
        /// </summary>
        public static string GetWorkerType(Options options)
        {
            if (!Factory.Instance.ListWorkers().Contains(options.Worker))
            {
                if (!File.Exists(options.Worker))
                {
                    if (!TryGetArg<WorkerArg>(options.Worker, out var workerArgs))
                    {
                        return "AutomaticFromFiles";
                    }

                    return workerArgs.WorkerType;
                }

                var workerArg = JsonConvert.DeserializeObject<WorkerArg>(File.ReadAllText(options.Worker));
                return workerArg?.WorkerType;
            }

            return options.Worker;
        }

        /// <summary>
        /// Same resolution as GetNotifierType, except that there is no default and null is returned
        /// when nothing matches.
        /// </summary>
        public static string GetWriterType(Options options)
        {
            if (!Factory.Instance.ListOutputs().Contains(options.Output))
            {
                if (!File.Exists(options.Output))
                {
                    if (!TryGetArg<WriterOutputArg>(options.Output, out var writerArgs))
                    {
                        return null;
                    }

                    return writerArgs.WriterType;
                }

                var writterOutput = JsonConvert.DeserializeObject<WriterOutputArg>(File.ReadAllText(options.Output));
                return writterOutput?.WriterType;
            }

            return options.Output;
        }

        /// <summary>
        /// Same as GetWriterType, applied to the input option, and it also returns null when
        /// nothing matches.
        /// </summary>
        public static string GetReaderType(Options options)
        {
            if (!Factory.Instance.ListInputs().Contains(options.Input))
            {
                if (!File.Exists(options.Input))
                {
                    if (!TryGetArg<ReaderInputArg>(options.Input, out var readerArgs))
                    {
                        return null;
                    }

                    return readerArgs.ReaderType;
                }

                var readerInput = JsonConvert.DeserializeObject<ReaderInputArg>(File.ReadAllText(options.Input));
                return readerInput?.ReaderType;
            }

            return options.Input;
        }

        /// <summary>
        /// Returns false both when deserialization throws and when it yields null, for example for
        /// JSON text "null". Only the throwing case logs a warning, which the callers treat as a
        /// cue to use their fallback.
        /// </summary>
        private static bool TryGetArg<T>(string serializedArg, out T argument) where T : class
        {
            INotifier consoleNotifier = Factory.Instance.CreateNotifier("Console");
            try
            {
                argument = JsonConvert.DeserializeObject<T>(serializedArg);
                return argument != null;
            }
            catch (Exception ex)
            {
                consoleNotifier.NotifyWarning($"arg is not a {typeof(T).Name}. Next : check if it is a file or an export Label", ex);
            }

            argument = null;
            return false;
        }

        /// <summary>
        /// Raised with a null sender once handling of successfully parsed options finishes,
        /// whichever mode ran.
        /// </summary>
        public static event EventHandler OnExit;

        /// <summary>
        /// Any exception from Application.Exit is swallowed.
        /// </summary>
        public static void Exit()
        {
            try
            {
                Application.Exit();
            }
            catch { }
        }

        /// <summary>
        /// Same as Exit.
        /// </summary>
        public static void Stop()
        {
            Exit();
        }
    }
}
