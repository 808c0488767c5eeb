/*
 * Runs one LiveDesign import as a data source query, taking its settings from the source and the
 * preferences. Progress from the converter goes to every handler added through
 * SubscribeToOnProgress. The converter's notifications are logged and, unless DisableNotification
 * is set, shown in the application. A failed read or write is logged, notified in the same way and
 * thrown as an ImportException, so the host gets no reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Seltezo.DataSource.LiveDesign.MoleculeConverters;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.Framework.Path;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.LiveDesign.Common;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Exceptions;
using Spotfire.Dxp.Data.Import;
using Spotfire.Dxp.Framework.Services;

namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// Imports the LiveReport of a LiveDesign data source: the molecule converter reads the report
    /// from the server and writes it as SBDF in memory (with the structure and image columns the
    /// source asks for), whose rows the query yields. The prompt models are shown by the host before
    /// the query, so the query reads the source as the prompts left it.
    /// </summary>
    public class LiveDesignDataSourceConnection : DataSourceConnection
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignDataSourceConnection));

        private readonly LiveDesignDataSource _dataSource;
        private readonly IServiceProvider _serviceProvider;
        private readonly IEnumerable<object> _promptModels;
        private EventHandler<ProgressEventArg> _onProgress;

        public LiveDesignDataSourceConnection(LiveDesignDataSource dataSource, IServiceProvider serviceProvider,
            DataSourcePromptMode promptMode, IEnumerable<object> promptModels)
            : base(dataSource, serviceProvider)
        {
            _dataSource = dataSource;
            _serviceProvider = serviceProvider;
            _promptModels = promptModels;
        }

        /// <summary>
        /// When true, errors and converter notifications are only logged, not shown to the user;
        /// the ImportException is still thrown.
        /// </summary>
        public bool DisableNotification { get; set; }

        public void SubscribeToOnProgress(EventHandler<ProgressEventArg> onProgress)
        {
            _onProgress += onProgress;
        }

        protected override IEnumerable<object> GetPromptModelsCore()
        {
            return _promptModels;
        }

        protected override DataRowReader ExecuteQueryCore2()
        {
            var preferences = LiveDesignDataSourceContext.GetPreferences(_serviceProvider);
            // The preference is in seconds and the converter takes milliseconds, so 120 becomes
            // 120000; that value is the timeout of both the read and the write.
            int timeout = preferences.ExportTimeoutInSecond * 1000;
            // LiveDesignReport must hold an integer LiveReport id, because int.Parse throws on
            // anything else before the server is contacted.
            var input = new LiveDesignReaderInputArgDto
            {
                LiveDesignServerUrl = _dataSource.LiveDesignServerUrl,
                LiveReportId = int.Parse(_dataSource.LiveDesignReport),
                LiveDesignLogin = _dataSource.LiveDesignLogin,
                LiveDesignPassword = _dataSource.LiveDesignPassword,
                LiveDesignSessionId = _dataSource.LiveDesignSession,
                LiveDesignApiToken = _dataSource.LiveDesignApiToken,
                ExportTimeOut = timeout,
                ExportAllRows = _dataSource.ExportAllRows,
                ExportAllColumns = _dataSource.ExportAllColumns
            };
            // The writer gets the same server, report, credentials and row and column scope as the
            // reader, plus the structure and image columns to generate.
            var output = new LiveDesignSbdfWriterOutputArgDto
            {
                LiveDesignServerUrl = input.LiveDesignServerUrl,
                LiveReportId = input.LiveReportId,
                LiveDesignLogin = input.LiveDesignLogin,
                LiveDesignPassword = input.LiveDesignPassword,
                LiveDesignSessionId = input.LiveDesignSessionId,
                LiveDesignApiToken = input.LiveDesignApiToken,
                GenerateMolFile = _dataSource.GenerateMolFile,
                GeneratePng = _dataSource.GeneratePNG,
                GenerateSmiles = _dataSource.GenerateSmiles,
                GenerateInChi = _dataSource.GenerateInChi,
                GenerateLiveDesignImage = _dataSource.GenerateLiveReportImage,
                ExcludeFreeformTags = _dataSource.ConvertFreeformToTags,
                ExportAllRows = _dataSource.ExportAllRows,
                ExportAllColumns = _dataSource.ExportAllColumns
            };

            byte[] payload;
            // The write runs only after a successful read on the same converter. The proxy is
            // disposed when the block ends, and only the payload array is kept past it.
            using (var converter = new IsolatedLiveDesignMoleculeConverterProxy(input, output, TempPathUtils.ValidateAndGetTempFolder(LiveDesignDataSourceContext.TempFolder)))
            {
                ResultBase result = converter.ReadMoleculesSync(timeout, OnNotification, RaiseOnProgress);
                if (result.IsOk)
                {
                    var written = converter.WriteMoleculesToBytesSync(timeout, OnNotification, RaiseOnProgress);
                    // result now holds the write's outcome, so the check below covers whichever
                    // step ran last.
                    result = written;
                    payload = written.Payload;
                }
                else
                {
                    payload = null;
                }
                // A write that reports success but returns no payload is still treated as a
                // failure.
                if (!result.IsOk || payload == null)
                {
                    var message = $"Error while importing the LiveReport {_dataSource.LiveDesignReport} from {_dataSource.LiveDesignServerUrl}: {result.ErrorMessage}";
                    Logger.Error(message);
                    if (!DisableNotification)
                    {
                        _serviceProvider.GetService<AnalysisApplication>()?.Notify(NotificationLevel.Error, "Error while importing data from LiveDesign", message, result.ErrorMessage);
                    }
                    throw new ImportException(message);
                }
            }

            // The SBDF bytes are opened with no prompts, so the reader yields the converted
            // columns and rows directly.
            DataRowReader reader = new SbdfFileDataSource(new MemoryStream(payload)).Connect(_serviceProvider, DataSourcePromptMode.None).ExecuteQuery2();
            return _dataSource.NoRows ? new ColumnsOnlyDataRowReader(reader) : reader;
        }

        private void RaiseOnProgress(object sender, ProgressEventArg e)
        {
            _onProgress?.Invoke(sender, e);
        }

        private void OnNotification(object sender, NotificationEventArg e)
        {
            Logger.Info(e.Level + ": " + e.Message);
            if (!DisableNotification)
            {
                // TryParse ignores case; an unknown level leaves level at its default, Info, so
                // the notification is still shown.
                Enum.TryParse(e.Level, true, out NotificationLevel level);
                _serviceProvider.GetService<AnalysisApplication>()?.Notify(level, "LiveDesign import", e.Message, e.Message);
            }
        }

        /// <summary>
        /// The columns of a reader without its rows.
        /// </summary>
        private sealed class ColumnsOnlyDataRowReader : EmptyDataRowReader
        {
            private readonly DataRowReader _reader;

            public ColumnsOnlyDataRowReader(DataRowReader reader)
            {
                _reader = reader;
            }

            /// <summary>
            /// Only the column list is taken from the wrapped reader; its rows are never read.
            /// </summary>
            protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
            {
                return _reader.Columns;
            }
        }
    }
}
