/*
 * Serves a list of already-parsed values as a one-column row reader, copying each element into a
 * single shared mutable cursor as rows advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;


namespace Seltezo.DataFunctionCore.Util
{
    class ResultDataRowReader<T> : CustomDataRowReader
    {
        DataRowReaderColumn m_dataColumn;

        MutableValueCursor<T> m_mutableCursor;

        List<T> m_resultList;

        int m_currentIndex;

        public ResultDataRowReader(string p_name, DataType p_dataType, List<T> p_resultList)
        {
            var resultCursor = DataValueCursor.CreateMutableCursor(p_dataType);
            m_dataColumn = new DataRowReaderColumn(p_name, p_dataType, resultCursor);

            // T must match the value type of p_dataType's cursor, as the callers pass it (double
            // for Real, long for LongInteger); otherwise the as cast leaves this null.
            m_mutableCursor = resultCursor as MutableValueCursor<T>;

            m_resultList = p_resultList;

            ResetCore();
        }

        protected override System.Collections.Generic.IEnumerable<Spotfire.Dxp.Data.DataRowReaderColumn> GetColumnsCore()
        {
            yield return m_dataColumn;
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return new ResultProperties();
        }

        protected override bool MoveNextCore()
        {
            //No more results.
            if (m_currentIndex == m_resultList.Count)
                return false;

            //Fill the data.
            m_mutableCursor.MutableDataValue.ValidValue = m_resultList[m_currentIndex];
            // Because the index advances after the value is written, it counts the rows already
            // served. An empty list returns false on the first call, which gives zero rows.
            m_currentIndex++;

            return true;
        }

        protected override void ResetCore()
        {
            m_currentIndex = 0;
        }
    }
}
