/*
 * Reads molecules from a LiveDesign LiveReport by exporting the report to an SDF file, renaming
 * its properties from the report's column metadata, and parsing the file with RDKit's
 * SDMolSupplier. The JSON overload deserializes the arguments and hands them to the typed
 * overload. The typed overload validates them, including a live server connection check, then
 * exports and reads the file, and deletes it in a finally block. Progress is raised in batches
 * through RaiseOnProgressEvent, and info, warning and error messages go both to the log and to
 * Notifier. MEF exports the reader under the IMoleculesReader contract and the name LiveDesign,
 * with a new instance for each import.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common.Utils;
using Seltezo.Framework.Path;
using GraphMolWrap;
using log4net;
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.Directory;

namespace Seltezo.MoleculeConverter.Core.Inputs
{
	/// <summary>
	/// Reader for Live Design reports
	/// </summary>
	[Export(typeof(IMoleculesReader))]
	[Export("LiveDesign", typeof(IMoleculesReader))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class LiveDesignReader : MoleculesReader
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignReader));

		#region MoleculesReader implementation

		/// <summary>
		/// Entry point for a JSON argument string: rejects blank input, deserializes it into
		/// LiveDesignReaderInputArg and hands it to the typed overload. Malformed JSON makes
		/// JsonConvert throw, while the JSON literal null deserializes to null and is caught by the
		/// check below.
		/// </summary>
		public override async Task<List<ROMol>> ReadMolecules(string argumentsJsonStringified)
		{
			string infoMsg = "Starting reading molecules from LiveDesign";
			Logger.Debug(infoMsg);
			Notifier.NotifyInfo(infoMsg);
			if (string.IsNullOrWhiteSpace(argumentsJsonStringified))
			{
				var ex = new ArgumentNullException("argumentsJsonStringified must not be empty and a SdfReaderInputArg serialized");
				Logger.Error("Argument is null or empty", ex);
				throw ex;
			}
			
			var args = JsonConvert.DeserializeObject<LiveDesignReaderInputArg>(argumentsJsonStringified);
			if (args == null)
			{
				var ex = new ArgumentException("Argument file for reader " + argumentsJsonStringified + " is not a valid SdfReaderInputArg. Please correct.");
				Logger.Error("Argument is not of right type", ex);
				throw ex;
			}

			Notifier.NotifyInfo($"Reading molecules from LiveReport {args.LiveReportId}");
			return await ReadMolecules(args);
		}

		/// <summary>
		/// The argument must be a LiveDesignReaderInputArg; any other IReaderInputArg, or null,
		/// fails the as-cast and raises ArgumentException.
		/// </summary>
		public override async Task<List<ROMol>> ReadMolecules(IReaderInputArg input)
		{
			var inputArgs = input as LiveDesignReaderInputArg;
			if (inputArgs == null)
			{
				var ex = new ArgumentException("Input is not of type LiveDesignReaderInputArg");
				Logger.Error("Argument is not of expected type", ex);
				throw ex;
			}

			var molecules = new List<ROMol>();
			Logger.Debug("Getting export path for temporary sdf file from LiveDesign export");
			// Get path to export sdf file
			string exportSdfFilePath = !string.IsNullOrWhiteSpace(inputArgs.SdfFilePath)
				? inputArgs.SdfFilePath
				: TempPathUtils.GetTempFileNameWithExtension("sdf");
			// A leftover file at the target path is removed first, so the existence check after
			// the export succeeds only if the export wrote the file. The same path is deleted
			// again in the finally block, even when the caller supplied SdfFilePath.
			if (File.Exists(exportSdfFilePath))
			{
				File.Delete(exportSdfFilePath);
			}

			Logger.Debug("File will be exported to " + exportSdfFilePath);

			// Test that args are valid
			if (inputArgs.TryValidate(out var validationError))
			{
				// Reached only when TryValidate returns true. TryValidate can itself throw
				// ApplicationException from its connection check, and that exception leaves this
				// method before any export or cleanup.
				try
				{
					Logger.Debug("Creating the LiveDesignModel to do the export");
					// Create the model
					var liveDesignModel = new LiveDesignModel("");

					// Export the livereport into a temporary file
					Logger.Debug($"Exporting LiveReport {inputArgs.LiveReportId} from server {inputArgs.LiveDesignServerUrl}");
					// Exports the report as SDF to exportSdfFilePath with the caller's
					// credentials, timeout and hidden row and column flags; no cancellation token
					// is passed through.
					await liveDesignModel.ExportLiveDesignReport(
						reportId: inputArgs.LiveReportId.ToString(),
						filePath: exportSdfFilePath,
						liveDesignServerUrl: inputArgs.LiveDesignServerUrl,
						login: inputArgs.LiveDesignLogin,
						password: inputArgs.LiveDesignPassword,
						jSessionId: inputArgs.LiveDesignSessionId,
						apiToken: inputArgs.LiveDesignApiToken,
						exportAllHiddenColumns: inputArgs.ExportAllColumns,
						exportAllHiddenRows: inputArgs.ExportAllRows,
						exportTimeOut: inputArgs.ExportTimeOut,
						default(CancellationToken));

					// Process the temporary file
					if (File.Exists(exportSdfFilePath))
					{
						var sdFile = new SdfFile(exportSdfFilePath);
						Logger.Debug("File " + exportSdfFilePath + " as been exported");

						// A count of zero only produces a warning, and the method then returns an
						// empty list rather than throwing.
						int totalMolecules = sdFile.GetMoleculesCount();
						Logger.Debug($"Nb of molecules : {totalMolecules}");

						if (totalMolecules <= 0)
						{
							var message = "No molecule in SDF file " + exportSdfFilePath + " after export";
							Logger.Warn(message);
							Notifier.NotifyWarning(message);
						}
						else
						{
							// Since we update the columns names, we need to do a double sdf parsing to read  each molecule
							// Thus, read the report metadata to get the column names
							var liveReport = await liveDesignModel.GetLiveReportMetadata(inputArgs.LiveReportId, inputArgs.LiveDesignServerUrl, inputArgs.LiveDesignLogin, inputArgs.LiveDesignPassword, inputArgs.LiveDesignSessionId, inputArgs.LiveDesignApiToken, 360000, default(CancellationToken));
							// Both metadata calls use a fixed 360000 ms timeout instead of
							// ExportTimeOut. Descriptors are matched to report columns by parsing
							// AddableColumnId as an int; a non-numeric id makes int.Parse throw,
							// and the catch below logs and rethrows it. Only descriptors whose id
							// is in the report's Columns map contribute a name, and those names go
							// to Sanitize together with ExtraCharactersToEscape before the file is
							// opened again for parsing.
							List<LiveDesignColumnDescriptor> columnDescriptors = await liveDesignModel.GetLiveReportColumnDescriptors(inputArgs.LiveReportId, inputArgs.LiveDesignServerUrl, inputArgs.LiveDesignLogin, inputArgs.LiveDesignPassword, inputArgs.LiveDesignSessionId, inputArgs.LiveDesignApiToken, 360000, default(CancellationToken));

							// Sanitize the properties names
							sdFile.Sanitize(columnDescriptors
								.Where(cd => liveReport.Metadata.Columns.ContainsKey(int.Parse(cd.AddableColumnId)))
								.Select(cd =>
								{
									var column = liveReport.Metadata.Columns[int.Parse(cd.AddableColumnId)];
									return liveDesignModel.GetExportedColumnName(column, cd);
								}).ToList<string>(),
								inputArgs.ExtraCharactersToEscape
								);

							using (var reader = new SDMolSupplier(exportSdfFilePath))
							{
								int nbDone = 0;
								int nextStep = 0;
								// Progress is raised every nStep molecules, where nStep is one
								// tenth of the total clamped to between 1 and 10. For 5 molecules
								// 5/10 is 0, so nStep is 1; for 50 it is 5; for 250 it is 25,
								// capped to 10.
								int nStep = Math.Min(10, Math.Max(1, totalMolecules / 10));
								while (!reader.atEnd())
								{
									var mol = reader.next();
									// Records that RDKit cannot parse come back null and are
									// dropped, but they still count toward nbDone in the progress
									// events.
									if (mol != null)
									{
										molecules.Add(mol);
									}

									nbDone += 1;
									nextStep += 1;
									if (nextStep >= nStep)
									{
										RaiseOnProgressEvent(new ProgressEventArg()
										{
											StepLabel = $"Read Molecules from Report {inputArgs.LiveReportId}",
											Total = totalMolecules,
											Done = nbDone
										});
										nextStep = 0;
									}
								}

								// Raises one last progress event when the final batch was smaller
								// than nStep, so Done reaches the number of records read.
								if (nextStep > 0)
								{
									RaiseOnProgressEvent(new ProgressEventArg()
									{
										StepLabel = $"Read Molecules from Report {inputArgs.LiveReportId}",
										Total = totalMolecules,
										Done = nbDone
									});
								}
							}

							Logger.Debug($"Read {totalMolecules} molecules.");
						}
					}
					else
					{
						var message = $"{exportSdfFilePath} does not exist after export";
						Logger.Warn(message);
						Notifier.NotifyWarning(message);
					}
				}
				catch (Exception ex)
				{
					var errorMessage = "An error occured during reading of " + exportSdfFilePath;
					Logger.Error(errorMessage, ex);
					Notifier.NotifyError(errorMessage, ex);
					// throw; keeps the original stack trace, and the finally block still runs and
					// deletes the export file.
					throw;
				}
				finally
				{
					// Cleanup
					if (File.Exists(exportSdfFilePath))
					{
						// A failed delete is only reported as a warning, so it does not replace
						// the result or an exception already in flight.
						try
						{
							Logger.Debug("$Deleting file " + exportSdfFilePath + " after reading.");
							File.Delete(exportSdfFilePath);
						}
						catch (Exception ex)
						{
							var errorMessage = "Error while deleting temporary file " + exportSdfFilePath;
							Logger.Warn(errorMessage, ex);
							Notifier.NotifyWarning(errorMessage, ex);
						}
					}
				}
			}
			else
			{
				var message = "Input args is invalid. No Molecules Read";
				Logger.Error(message, validationError);
				Notifier.NotifyError(message, validationError);
				// The exception built by TryValidate is thrown as it is. validationError is
				// non-null here because every path in LiveDesignReaderInputArg.TryValidate that
				// returns false also assigns it.
				throw validationError;
			}
			
			string finishMessage = $"Finish reading {molecules.Count} molecules from LiveReport {inputArgs.LiveReportId}";
			Logger.Debug(finishMessage);
			Notifier.NotifyInfo(finishMessage);
			return molecules;
		}

		/// <summary>
		/// Writes a default-valued LiveDesignReaderInputArg as indented JSON to DefaultArgFile to
		/// serve as a template; File.WriteAllText overwrites any existing file.
		/// </summary>
		public override void CreateArgFile()
		{
			var args = new LiveDesignReaderInputArg();
			// Dump inputArgs as a json file
			File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(args, Formatting.Indented));
		}

		#endregion
	}
}
