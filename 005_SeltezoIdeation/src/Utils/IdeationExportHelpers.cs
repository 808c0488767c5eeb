/*
 * Converts one Spotfire data table into SDF text for the Ideation panel. Inside a progress dialog
 * it writes the table's rows to a temporary sbdf file. It then runs the molecule converter proxy
 * in two synchronous passes, first reading molecules from the sbdf file and then writing them to
 * the sdf file, while progress and notification events are forwarded to the progress service and
 * the log. The resulting file text goes through DecodeUtf8ExceptGreaterThan before it is returned.
 * Callers supply the temp file paths and remain responsible for deleting them.
 */
using Seltezo.Ideation.MoleculeConverter.Common;
using Seltezo.Ideation.MoleculeConverters;
using Seltezo.Ideation.Preferences;
using log4net;
using MashupWebPanel.Core.Views.Data;
using Newtonsoft.Json;
using Spotfire.Dxp.Framework.ApplicationModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Spotfire.Dxp.Data.Export;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Application;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Outputs;

namespace Seltezo.Ideation.Utils
{
    public class IdeationExportHelpers
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IdeationExportHelpers));

        /// <summary>
        /// This method exports the table to a temporary sbdf file, converts it to SDF through the
        /// converter proxy, and returns the file text with escapes decoded. A table name that is not
        /// found throws an ApplicationException.
        /// </summary>
        public static string WriteMoleculesToSdf(
            GetDataTableDataSdfRequest request,
            ProgressService ps,
            AnalysisApplication app,
            string sbdfFile,
            IdeationPreferences ideationPreferences,
            string sdfFile, string tempPath)
        {
            // This value is assigned inside the progress delegate and returned after
            // ExecuteWithProgress comes back. It stays empty unless the final steps of the
            // delegate run.
            string sdfString = string.Empty;

            ps.ExecuteWithProgress("Exporting Table " + request.DataTableName + " to SDF string",
                "Exporting Table " + request.DataTableName + " to SDF string",
                delegate
                {
                    if (app.Document.Data.Tables.TryGetValue(request.DataTableName, out DataTable table))
                    {
                        DataWriter writer = app.Document.Data.CreateDataWriter(DataWriterTypeIdentifiers.SbdfDataWriter);
                        // Keeps every non-binary column plus the structure column, even when the
                        // structure column is binary. For example, with columns ID (integer),
                        // Structure (binary, the structure column) and Image (binary), only ID and
                        // Structure are written.
                        var allsDataColumnNames = table.Columns
                            .Where(c => c.Name == request.StructureColumnName || c.DataType != DataType.Binary)
                            .Select(c => c.Name).ToList();
                        ProgressService.CurrentProgress.ExecuteSubtask("Exporting data to temporary sbdf file " +
                                                                       sbdfFile);
                        using (FileStream fs = File.OpenWrite(sbdfFile))
                        {
                            // An IndexSet of RowCount with all bits set selects every row of the
                            // table.
                            var datasRows = new IndexSet(table.RowCount, true);
                            writer.Write(fs, table, datasRows, allsDataColumnNames);
                        }
                    }
                    else
                    {
                        throw new ApplicationException("Data table " + request.DataTableName + " was not found.");
                    }

                    // A null preference value becomes an empty list, and the same list is given to
                    // both the reader and the writer.
                    var ExtraCharactersToEscapeList =
                        ideationPreferences.ExtraCharactersToEscape != null
                            ? ideationPreferences.ExtraCharactersToEscape.ToList()
                            : new List<char>();
                    // cancellation support
                    ProgressService.CurrentProgress.CheckCancel();
                    var inputReaderOptions = new IdeationSbdfReaderInputArgDto()
                    {
                        SbdfFilePath = sbdfFile, MoleculeColumnName = request.StructureColumnName,
                        ExtraCharactersToEscape = ExtraCharactersToEscapeList
                    };

                    var outputWriterOptions = new SdfWriterOutputArgDto() { SdfFilePath = sdfFile, ExtraCharactersToEscape = ExtraCharactersToEscapeList };
                    var proxy = new IdeationMoleculeConverterProxy(inputReaderOptions, outputWriterOptions, tempPath);
                    var moleculesTreated = 0;
                    object onProgressLockObject = new object();
                    var onProgressHandler = new EventHandler<ProgressEventArg>(delegate(object sender, ProgressEventArg arg)
                    {
                        // The lock makes each handler call read and update moleculesTreated as one
                        // step. Only forward, in-range counts are reported, as the difference from
                        // the last count. For example, Done values of 40 and then 100 report 40
                        // and then 60. A Done lower than the last count, or above RowCount, is
                        // ignored.
                        lock (onProgressLockObject)
                        {
                            if (moleculesTreated <= arg.Done &&
                                moleculesTreated <= arg.Total &&
                                arg.Done <= table.RowCount)
                            {
                                var increment = arg.Done - moleculesTreated;
                                moleculesTreated = arg.Done;
                                ProgressService.CurrentProgress.TryReportProgress(increment);
                            }
                        }
                    });

                    var onNotificationHandler = new EventHandler<NotificationEventArg>(delegate(object sender,
                        NotificationEventArg arg)
                    {
                        // Level matching is exact and case-sensitive. Any level other than ERROR
                        // or WARNING, including null, is logged as info.
                        switch (arg.Level)
                        {
                            case "ERROR":
                                Logger.Error(arg.Message);
                                break;
                            case "WARNING":
                                Logger.Warn(arg.Message);
                                break;
                            default:
                                Logger.Info(arg.Message);
                                break;
                        }
                    });

                    ReadMoleculesResult readMoleculeResult = null;
                    WriteMoleculesResult writeMoleculesResult = null;
                    ProgressService.CurrentProgress.BeginSubtask("Reading molecule(s) from sbdf file", table.RowCount,
                        "{0} molecules read of {1}");


                    readMoleculeResult = proxy.ReadMoleculesSync(360000, onNotificationHandler, onProgressHandler);

                    // A failed read stops the export with the converter's error message before any
                    // sdf writing starts.
                    if (!readMoleculeResult.IsOk)
                    {
                        throw new ApplicationException(readMoleculeResult.ErrorMessage);
                    }

                    // Reset so that the same progress handler counts the write pass from zero
                    // under its own subtask.
                    moleculesTreated = 0;

                    ProgressService.CurrentProgress.BeginSubtask("Writing molecule(s) to sdf file", table.RowCount,
                        "{0} molecules written of {1}");

                    writeMoleculesResult = proxy.WriteMoleculesSync(360000, onNotificationHandler, onProgressHandler);

                    //Cancel operation if the operation has failed
                    if (!writeMoleculesResult.IsOk)
                    {
                        throw new ApplicationException(writeMoleculesResult.ErrorMessage);
                    }

                    // Reads the sdf output of the write pass; deleting that file is left to the
                    // caller.
                    sdfString = File.ReadAllText(sdfFile);
                    sdfString = DecodeUtf8ExceptGreaterThan(sdfString);

                });
            return sdfString;
        }

        public static string DecodeUtf8ExceptGreaterThan(string sdfString)
        {
            if (string.IsNullOrWhiteSpace(sdfString))
            {
                return string.Empty;
            }

            return Regex.Replace(
                sdfString,
                @"\\u([0-9A-Fa-f]{4})",
                match =>
                {
                    int value = Convert.ToInt32(match.Groups[1].Value, 16);

                    if (value == '>')
                        return match.Value;

                    return ((char)value).ToString();
                });
        }
    }
}
