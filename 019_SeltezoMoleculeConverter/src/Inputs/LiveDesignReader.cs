/*
 * Reads molecules from a LiveDesign LiveReport by exporting the report to a temporary SDF file,
 * parsing that file with RDKit's SDMolSupplier and then deleting it. The string overload
 * deserializes a LiveDesignReaderInputArg from JSON and hands it to the typed overload. The typed
 * overload validates the arguments, runs the export, counts records to pace progress events and
 * returns the parsed molecules. Progress goes out through the base class's RaiseOnProgressEvent,
 * and status and errors go through Notifier, which both overloads call without a null check, so it
 * must be set before reading. LiveDesignReaderInputArg supplies defaults and validation, and
 * CreateArgFile writes a default instance as an editable template.
 */
namespace Seltezo.MoleculeConverter.Inputs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using Seltezo.Framework.Path;
    using Seltezo.LiveDesign.Client;
    using Seltezo.MoleculeConverter.Common;
    using Seltezo.MoleculeConverter.Common.Inputs;

    using GraphMolWrap;
    using log4net;
    using Newtonsoft.Json;

    using Path = Seltezo.Framework.Path.TempPathUtils;

    /// <summary>
    /// The input reader needed for reading molecules from a LiveDesign report.
    /// </summary>
    [Export(typeof(IMoleculesReader)), Export("LiveDesign", typeof(IMoleculesReader))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LiveDesignReader : MoleculesReader
    {
        /// <summary>
        /// the logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignReader));

        /// <inheritdoc/>
        public override async Task<List<ROMol>> ReadMolecules(string argumentsJsonStringified)
        {
            string compressedBefore = "Starting reading molecules from LiveDesign";
            Logger.Debug(compressedBefore);
            this.Notifier.NotifyInfo(compressedBefore);
            // Null, empty and whitespace-only input are all rejected before any JSON parsing is
            // attempted.
            if (string.IsNullOrWhiteSpace(argumentsJsonStringified))
            {
                ArgumentNullException argEx = new("argumentsJsonStringified must not be empty and a SdfReaderInputArg serialized");
                Logger.Error("Argument is null or empty", argEx);
                throw argEx;
            }

            // Malformed JSON throws from DeserializeObject itself, while the JSON literal null
            // yields null and is turned into the ArgumentException below.
            var args = JsonConvert.DeserializeObject<LiveDesignReaderInputArg>(argumentsJsonStringified);
            if (args == null)
            {
                ArgumentException argEx = new("Argument file for reader " + argumentsJsonStringified + " is not a valid SdfReaderInputArg. Please correct.");
                Logger.Error("Argument is not of right type", argEx);
                throw argEx;
            }
            this.Notifier.NotifyInfo($"Reading molecules from LiveReport {args.ReportId}");
            return await this.ReadMolecules(args);
        }

        /// <inheritdoc/>
        public override async Task<List<ROMol>> ReadMolecules(IReaderInputArg input)
        {
            // The as cast yields null both for a null input and for any other IReaderInputArg
            // type, so both cases end in the same ArgumentException.
            LiveDesignReaderInputArg inputArgs = input as LiveDesignReaderInputArg;
            if (inputArgs == null)
            {
                ArgumentException argEx = new("Input is not of type LiveDesignReaderInputArg");
                Logger.Error("Argument is not of expected type", argEx);
                throw argEx;
            }
            List<ROMol> molecules = new();
            Logger.Debug($"Getting export path for temporary sdf file from LiveDesign export");
            // Path here is the TempPathUtils alias, not System.IO.Path; any file already at that
            // path is removed so the export starts from nothing and stale content is never parsed.
            var tempSdfFilePath = Path.GetTempFileNameWithExtension("sdf");
            if (File.Exists(tempSdfFilePath))
            {
                File.Delete(tempSdfFilePath);
            }

            Logger.Debug($"File will be exported to {tempSdfFilePath}");
            // Validation makes a blocking connection check against the server before the report id
            // is checked; on failure ex carries the first problem found.
            if (inputArgs.TryValidate(out Exception ex))
            {
                try
                {
                    Logger.Debug("Creating the LiveDesignModel to do the export");
                    LiveDesignModel ldModel = new LiveDesignModel(inputArgs.PythonVersion, string.Empty, inputArgs.UsePython);
                    Logger.Debug($"Exporting LiveReport {inputArgs.ReportId} from server {inputArgs.LiveDesignServerUrl}");
                    // Writes the report as SDF into tempSdfFilePath; the report id is passed as
                    // its decimal text, e.g. 1234 becomes "1234".
                    await ldModel.ExportLiveDesignReport(
                        inputArgs.ReportId.ToString(),
                        tempSdfFilePath,
                        inputArgs.LiveDesignServerUrl,
                        inputArgs.LiveDesignLogin,
                        inputArgs.LiveDesignPassword,
                        inputArgs.LiveDesignSessionId,
                        inputArgs.LiveDesignVersion,
                        inputArgs.PythonVersion,
                        inputArgs.ExportTimeOut,
                        false);

                    Logger.Debug($"File {tempSdfFilePath} as been exported");
                    // The whole file is loaded into memory only to count records; the parsing
                    // below reads it again from disk.
                    var sdfFileContent = File.ReadAllText(tempSdfFilePath);

                    Logger.Debug("Getting number of molecules and reading molecules for writing step");
                    // Each SDF record ends with a line starting "$$$$", and Multiline makes ^
                    // match at every line start, so the match count is the record total used for
                    // progress.
                    var regexStartOfMolRecText = new Regex(@"^[$]{4}", RegexOptions.Multiline);
                    int total = regexStartOfMolRecText.Matches(sdfFileContent).Count;

                    Logger.Debug($"Nb of molecules : {total}");
                    using (SDMolSupplier supp = new(tempSdfFilePath))
                    {
                        // Reads all the molecules
                        int done = 0;
                        int countOfEventsRaised = 0;
                        // The progress interval is clamped to 1..10 records: total 7 gives 7/10 =
                        // 0, raised to 1, so every record; total 50 gives 5; total 1000 gives 100,
                        // capped to 10.
                        int nbEventToRaise = Math.Min(10, Math.Max(1, total / 10));
                        while (!supp.atEnd())
                        {
                            var mol = supp.next();
                            // next() returns null for a record RDKit cannot parse; such records
                            // are left out of the result but still counted in done.
                            if (mol != null)
                            {
                                molecules.Add(mol);
                            }
                            done++;
                            countOfEventsRaised++;
                            if (countOfEventsRaised >= nbEventToRaise)
                            {
                                this.RaiseOnProgressEvent(new ProgressEventArg
                                {
                                    StepLabel = $"Read Molecules from Report {inputArgs.ReportId}",
                                    Total = total,
                                    Done = done
                                });
                                countOfEventsRaised = 0;
                            }
                        }

                        // raising a last progress to be sure the step is completed a bit before the ending of the whole task.
                        if (countOfEventsRaised > 0)
                        {
                            this.RaiseOnProgressEvent(new ProgressEventArg
                            {
                                StepLabel = $"Read Molecules from Report {inputArgs.ReportId}",
                                Total = total,
                                Done = done
                            });
                        }
                    }
                    Logger.Debug($"Read {total} molecules.");
                }
                catch (Exception operationEx)
                {
                    // The error is logged and notified, then rethrown with throw; so the caller
                    // sees the original exception and stack, and the finally block still runs.
                    string msg = "An error occured during reading of " + tempSdfFilePath;
                    Logger.Error(msg, operationEx);
                    this.Notifier.NotifyError(msg, operationEx);
                    throw;
                }
                finally
                {
                    // Cleanup runs on success and on failure; a failed delete is only reported as
                    // a warning, so it never replaces the result or an exception already in
                    // flight.
                    if (File.Exists(tempSdfFilePath))
                    {
                        try
                        {
                            Logger.Debug($"$Deleting file {tempSdfFilePath} after reading.");
                            File.Delete(tempSdfFilePath);
                        }
                        catch (Exception ex1)
                        {
                            string msg = "Error while deleting temporary file " + tempSdfFilePath;
                            Logger.Warn(msg, ex1);
                            this.Notifier.NotifyWarning(msg, ex1);
                        }
                    }
                }
            }
            else
            {
                // Reached when TryValidate returns false; ex is the exception it built, which is
                // logged, notified and thrown.
                string msg = "Input args is invalid. No Molecules Read";
                Logger.Error(msg, ex);
                this.Notifier.NotifyError(msg, ex);
                throw ex;
            }
            // Counts molecules actually parsed, which can be fewer than the record total when some
            // records fail to parse.
            string uncompressedAfter = $"Finish reading {molecules.Count} molecules from LiveReport {inputArgs.ReportId}";
            Logger.Debug(uncompressedAfter);
            this.Notifier.NotifyInfo(uncompressedAfter);
            return molecules;
        }

        public override void CreateArgFile()
        {
            // Writes an indented default argument set to DefaultArgFile, replacing any existing
            // file; its empty server URL and ReportId of 0 fail validation until edited.
            File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new LiveDesignReaderInputArg(), Formatting.Indented));
        }
    }

    /// <summary>
    /// Parameters for the LiveDesign Reader
    /// </summary>
    public class LiveDesignReaderInputArg : ReaderInputArg, ILiveDesignReaderInputArg
    {
        /// <summary>
        /// Server URL, login, password and session id start empty and ReportId starts at 0, so
        /// these must be filled in before TryValidate can pass.
        /// </summary>
        public LiveDesignReaderInputArg()
        {
            this.ReaderType = "LiveDesign";
            this.LiveDesignServerUrl = string.Empty;
            this.LiveDesignVersion = "0.0";
            this.LiveDesignSessionId = string.Empty;
            this.LiveDesignLogin = string.Empty;
            this.LiveDesignPassword = string.Empty;
            this.PythonVersion = "3.9";
            this.ExportTimeOut = 360000;
            this.ReportId = 0;
        }

        /// <inheritdoc/>
        public int ReportId { get; set; }

        /// <inheritdoc/>
        public string LiveDesignServerUrl { get; set; }

        /// <inheritdoc/>
        public string LiveDesignSessionId { get; set; }

        /// <inheritdoc/>
        public string LiveDesignLogin { get; set; }

        /// <inheritdoc/>
        public string LiveDesignPassword { get; set; }

        /// <inheritdoc/>
        public string LiveDesignVersion { get; set; }

        public bool UsePython { get; set; }

        public string PythonVersion { get; set; }

        public int ExportTimeOut { get; set; }

        /// <summary>
        /// Each later check is skipped once one fails, so ex describes the first failure in this
        /// order: server URL, version, credentials, live connection, report id.
        /// </summary>
        public override bool TryValidate(out Exception ex)
        {
            var isValid = true;
            ex = null;
            if (string.IsNullOrWhiteSpace(this.LiveDesignServerUrl))
            {
                isValid = false;
                ex = new ArgumentNullException("LiveDesignServerUrl must be not null or empty. Please correct");
            }

            if (isValid && string.IsNullOrWhiteSpace(this.LiveDesignVersion))
            {
                isValid = false;
                ex = new ArgumentNullException("LiveDesignVersion must be not null or empty. Please correct");
            }

            // Credentials pass when a session id is given, or otherwise when both login and
            // password are non-blank.
            if (isValid && string.IsNullOrWhiteSpace(this.LiveDesignSessionId) &&
              (string.IsNullOrWhiteSpace(this.LiveDesignLogin) ||
              string.IsNullOrWhiteSpace(this.LiveDesignPassword)))
            {
                isValid = false;

                // With no session id, a non-blank login means only the password is missing: login
                // "user" with a blank password gives "LiveDesignPassword is empty.", while a blank
                // login gives the login/session message.
                var message = string.IsNullOrWhiteSpace(this.LiveDesignSessionId) && !string.IsNullOrWhiteSpace(this.LiveDesignLogin)
                  ? "LiveDesignPassword is empty."
                  : "LiveDesignLogin is empty and no LiveDesignSessionId. Please add login/password or valid session id";
                ex = new System.Security.Authentication.AuthenticationException(message);
            }
            // The network check runs only after the URL, version and credentials pass; a false
            // result is reported as an authentication failure.
            if (isValid && !this.CheckLiveDesignConnection())
            {
                isValid = false;
                ex = new System.Security.Authentication.AuthenticationException("Error during authentication. Please check login, password or session id");
            }
            // Zero and negative ids are both rejected, so the default of 0 never passes.
            if (isValid && this.ReportId <= 0)
            {
                isValid = false;
                ex = new ArgumentNullException("ReportId is null or empty. Please correct");
            }

            return isValid;
        }

        private bool CheckLiveDesignConnection()
        {
            // A fresh LiveDesignModel runs the asynchronous check, and Wait blocks the calling
            // thread until it finishes, which keeps TryValidate synchronous.
            var ldModel = new LiveDesignModel(this.PythonVersion, string.Empty, false);
            var connectionTask = ldModel.CheckConnection(this.LiveDesignServerUrl, this.LiveDesignLogin,
              this.LiveDesignPassword, this.LiveDesignSessionId, this.LiveDesignVersion, this.PythonVersion, false, 10000);
            connectionTask.Wait();
            if (connectionTask.IsCompleted)
            {
                return connectionTask.Result;
            }
            else if (connectionTask.IsFaulted)
            {
                throw new ApplicationException("Error occurred when trying to connect to LiveDesign. Please check server status or credentials", connectionTask.Exception);
            }
            return false;
        }
    }
}
