/*
 * Exposes a set of data columns as a CustomDataRowReader so they can be streamed row by row, as
 * the SBDF export in PipelinePilotMethodProcessor.UploadFile does. The constructor builds one
 * value cursor per column and ties them all to a single DataRowCursor, so each MoveNext advances
 * every column to the same row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Columns;
using Spotfire.Dxp.Data.Computations;
using Spotfire.Dxp.Data.Formats.Sbdf;
using Spotfire.Dxp.Framework.ApplicationModel;
using System.IO;
using Seltezo.DataFunctionCore.Util;
using System.Web.Services.Protocols;
using Seltezo.DataFunction.Web.PipelineDataFunction;
using log4net;
using System.Security.Cryptography;

namespace Seltezo.DataFunctionCore.Method
{
    internal class MethodDataRowReader : CustomDataRowReader
    {
        /// <summary>
        /// One reader column per input, in input order, each carrying its own value cursor.
        /// </summary>
        private List<DataRowReaderColumn> m_dataColumnList;
        private DataRowCursor m_rowCursor;

        public MethodDataRowReader(IEnumerable<IDataColumn> p_dataColumn)
        {
            m_dataColumnList = new List<DataRowReaderColumn>();
            int index = 0;
            // Sized from the column count so that cursors[index] lines up with
            // m_dataColumnList[index].
            DataValueCursor[] cursors = new DataValueCursor[p_dataColumn.LongCount()];

            foreach (var SbdfColumn in p_dataColumn)
            {
                DataType sbdfColumnType = SbdfColumn.Properties.DataType;
                DataValueCursor dataValueCursor = null;
                if (sbdfColumnType.IsNumeric)
                {
                    dataValueCursor = DataValueCursor.CreateNumeric(SbdfColumn);
                }
                else if (sbdfColumnType.IsTime)
                {
                    dataValueCursor = DataValueCursor.CreateTime(SbdfColumn);
                }
                else if (sbdfColumnType == DataType.String)
                {
                    dataValueCursor = DataValueCursor.CreateFormatted(SbdfColumn);
                }
                else if(sbdfColumnType == DataType.Binary)
                {
                    dataValueCursor = DataValueCursor.Create<BinaryLargeObject>(SbdfColumn);
                }
                else
                {
                    // Only numeric, time, string and binary columns are handled; any other type
                    // stops construction with this exception.
                    throw new Exception("Type not managed " + sbdfColumnType.Name);
                }
                // Output columns are named by position, column0, column1 and so on, not by their
                // source names.
                m_dataColumnList.Add(new DataRowReaderColumn("column" + index, sbdfColumnType, SbdfColumn.Properties, dataValueCursor));
                cursors[index] = dataValueCursor;
                index++;
            }

            // Includes every row, counted from the first column; an empty input sequence makes
            // First throw.
            IndexSet rowsToBeIncluded = new IndexSet(p_dataColumn.First().RowValues.Count, true);


            m_rowCursor = new DataRowCursor(rowsToBeIncluded, cursors);
        }


        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            foreach (var item in m_dataColumnList)
            {
                yield return item;
            }
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return new ResultProperties();
        }

        protected override bool MoveNextCore()
        {
            return m_rowCursor.MoveNext();
        }

        /// <summary>
        /// Rewinds all columns together so the rows can be read again from the start.
        /// </summary>
        protected override void ResetCore()
        {
            m_rowCursor.Reset();
        }
    }
}
