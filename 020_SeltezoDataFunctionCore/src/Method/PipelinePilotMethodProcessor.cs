/*
 * Runs a remote protocol for one calculated column: it reads the protocol path from the first
 * argument, logs in with BaseURLServer and SessionID, writes the remaining argument columns to a
 * temporary SBDF file and uploads it, then starts a job. The job's first result is read back as a
 * one-column SBDF table whose values are appended to the caller's ColumnBuilder.
 * AnalysisApplication, BaseURLServer and SessionID are read on each run, so they should be set
 * before Process. Exceptions from these steps are caught in Process and become a notification and
 * a log entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seltezo.DataFunction.Web.PipelineDataFunction;
using Seltezo.DataFunctionCore.Util;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Columns;
using Spotfire.Dxp.Data.Export;
using Spotfire.Dxp.Data.Formats.Sbdf;
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataFunctionCore.Method
{
    public class PipelinePilotMethodProcessor
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(PipelinePilotMethodProcessor));
        public AnalysisApplication AnalysisApplication { get; set; }
        public string BaseURLServer { get; set; }
        public string SessionID { get; set; }
        /// <summary>
        /// Set when an error or warning had to be reported while AnalysisApplication was null, so
        /// no notification could be shown.
        /// </summary>
        public bool HasFailedWithNullAnalysis { get; set; }

        public PipelinePilotMethodProcessor()
        {
            HasFailedWithNullAnalysis = false;
        }

        /// <summary>
        /// Steps run strictly in order because each feeds the next: the protocol name, a logged-in
        /// client, the server name of the uploaded file, then the finished job.
        /// </summary>
        public void Process<T>(ColumnBuilder<T> p_columnBuilder, IList<IDataColumn> p_arguments, DataType p_resultDataType, List<SbdfValueType> p_expectedSbdfValueTypes)
        {
            try
            {
                string ppProtocolName = GetProtocolNameFromArguments(p_arguments);

                PipelineClient client = InitializeClient();

                string fileUploadName = UploadFile(client, p_arguments.Skip(1));

                // Source tells the protocol which uploaded file holds the inputs; ExpectedTypeName
                // passes the name of the requested result DataType.
                Dictionary<string, string> ppParameters = new Dictionary<string, string>
                {
                    {"Source", fileUploadName},
                    {"ExpectedTypeName", p_resultDataType.Name}
                };

                PipelineJob currentJob = CallProtocol(client, ppProtocolName, ppParameters);

                ReadResults(currentJob, p_columnBuilder, p_expectedSbdfValueTypes, client);
            }
            catch (Exception e)
            {
                // The exception is not rethrown: the caller returns normally and the column keeps
                // whatever items were added before the failure.
                LogError(e);
            }
        }
        private string GetProtocolNameFromArguments(IList<IDataColumn> p_arguments)
        {
            // Only the first row is read, so the protocol path is taken from row 0 even if later
            // rows hold other values.
            DataValueCursor<string> dataValueCursor = DataValueCursor.CreateFormatted(p_arguments[0]);

            string protocolName = "";

            using (DataRowCursor rowCursor = new DataRowCursor(Enumerable.Range(0, 1), dataValueCursor))
            {
                rowCursor.MoveNext();
                protocolName = dataValueCursor.CurrentValue;
            }

            return protocolName;
        }

        private PipelineClient InitializeClient()
        {
            PipelineClient client = new PipelineClient();
            string result = client.Login(BaseURLServer, SessionID);
            // Login returns null on success; any other value is an error message and becomes the
            // thrown exception's text.
            if (result != null)
            {
                throw new Exception(result);
            }
            return client;
        }

        private string UploadFile(PipelineClient p_client, IEnumerable<IDataColumn> p_dataColumnList)
        {
            // The name is callPP plus a timestamp down to ten-thousandths of a second and .sbdf,
            // which keeps names from calls at different instants apart.
            string fileName = "callPP" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".sbdf";
            MethodDataRowReader dataRowReader = new MethodDataRowReader(p_dataColumnList);
            DataTableExportWriter sbdfWritter = new DataTableExportWriter();
            // Needs AnalysisApplication; when it is null this line throws, and Process reports the
            // error through LogError with HasFailedWithNullAnalysis set.
            var transferDataWriter = AnalysisApplication.CreateDataWriter(DataWriterTypeIdentifiers.SbdfDataWriter);
            FileInfo fileInfo= new FileInfo(sbdfWritter.WriteToTemp(dataRowReader, transferDataWriter, fileName));
            string fileNameOnServer = p_client.UploadFile(fileInfo);
            // The local temp file is removed once uploaded; only the server-side name is kept and
            // returned for the Source parameter.
            fileInfo.Delete();
            return fileNameOnServer;
        }

        private PipelineJob CallProtocol(PipelineClient p_client, string p_protocolName, Dictionary<string, string> p_ppParameters)
        {
            PipelineJob currentJob = p_client.CreateJob(p_protocolName);

            foreach (var parameterName in p_ppParameters.Keys)
            {
                currentJob.SetParameter(parameterName, p_ppParameters[parameterName]);
            }

            p_client.StartAndWaitJob(currentJob, () => { });

            if (currentJob.IsError())
            {
                throw new Exception(currentJob.GetErrorMessage());
            }

            return currentJob;
        }

        private void ReadResults<T>(PipelineJob p_currentJob, ColumnBuilder<T> p_columnBuilder, List<SbdfValueType> p_expectedSbdfValueTypes, PipelineClient p_pipelineClient)
        {
            using (Stream inputFileStream = Kernel.CreateStreamFromFile(p_currentJob.GetFirstResultURI(), p_pipelineClient))
            using (BinaryReader sbdfReader = new BinaryReader(inputFileStream))
            {
                // Initialize reader
                SbdfFileHeader.Read(sbdfReader);
                SbdfTableMetadata tableMetadata = SbdfTableMetadata.Read(sbdfReader);
                using (SbdfTableReader tableReader = new SbdfTableReader(sbdfReader, tableMetadata))
                {
                    // The result file must have exactly one column; zero or several columns are
                    // rejected before any value is read.
                    if (tableMetadata.Columns.Count != 1)
                    {
                        throw new Exception(
                            "Unexpected number of columns, we expect only one column. Please keep the desired property before writing into sbdf.");
                    }
                    SbdfValueType resultColumnDataType = tableMetadata.Columns[0].DataType;
                    if (!p_expectedSbdfValueTypes.Contains(resultColumnDataType))
                    {
                        throw new Exception(
                            "Current result column is of type " + resultColumnDataType.TypeId +
                            ". Must be of one of those types " +
                            string.Join(",", p_expectedSbdfValueTypes.Select(v => v.TypeId.ToString())));
                    }

                    bool hasInvalidItems = false;
                    // Each returned value becomes one item in the builder, in file order; the
                    // count follows the file, not the input row count.
                    foreach (object dataValue in tableReader.Values)
                    {
                        // For binary results raw byte arrays are wrapped in a BinaryLargeObject,
                        // since the builder needs that type rather than byte[].
                        if (typeof(T) == typeof(BinaryLargeObject))
                        {
                            var value = dataValue as byte[];
                            if (value != null)
                            {
                                object binary = BinaryLargeObject.Create(new MemoryStream(value));
                                p_columnBuilder.AddItem((T)binary);
                                continue;
                            }
                        }

                        // A null or differently typed value fails this test and is added as an
                        // invalid item instead of aborting the column.
                        if (dataValue is T)
                        {
                            T value = (T)dataValue;
                            p_columnBuilder.AddItem(value);
                        }
                        else
                        {
                            p_columnBuilder.AddInvalidItem();
                            hasInvalidItems = true;
                        }
                    }

                    if (hasInvalidItems)
                    {
                        LogWarn("Some values are invalid");
                    }
                }
            }
        }

        private void LogError(Exception p_exception)
        {
            // With an application the error shows as a notification carrying message and stack
            // trace; the log entry is written in both cases.
            if (AnalysisApplication != null)
            {
                AnalysisApplication.GetService<NotificationService>().AddErrorNotification("Calculation failed", p_exception.Message, p_exception.StackTrace);
            }
            else
            {
                HasFailedWithNullAnalysis = true; //So we don't test AnalysisApplication later
            }
            m_logger.Error(p_exception);
        }

        private void LogWarn(string p_message, string p_details = "")
        {
            if (AnalysisApplication != null)
            {
                AnalysisApplication.GetService<NotificationService>().AddWarningNotification("Calculation Warning", p_message, p_details);
            }
            else
            {
                HasFailedWithNullAnalysis = true; //So we don't test AnalysisApplication later
            }
            m_logger.Warn(p_message + " : " + p_details);
        }
    }
}
