// Stands in for the host API: a data source reading an STDF text stream (the stand-in's own
// layout, see Export/StdfDataWriter).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Spotfire.Dxp.Data.Import
{
    /// <summary>
    /// The whole stream is parsed when connecting, and every query returns that same Reader. The
    /// name line is unescaped, the type line is resolved with DataType.FromName, and each data line
    /// is split on tabs and parsed by column type, with "\N" read as null. Other scalars are
    /// converted to the cursor's generic value type. Unescaping drops the backslash before any
    /// other character.
    /// </summary>
    public sealed class StdfFileDataSource : FileDataSource
    {
        private readonly Stream m_stream;

        public StdfFileDataSource(Stream stream)
        {
            m_stream = stream;
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            return new Connection(this, serviceProvider, Read(new StreamReader(m_stream, Encoding.UTF8)));
        }

        private static Reader Read(StreamReader reader)
        {
            string[] names = reader.ReadLine().Split('\t').Select(Unescape).ToArray();
            DataType[] types = reader.ReadLine().Split('\t').Select(DataType.FromName).ToArray();
            Reader rows = new Reader(names.Select((name, i) => new DataRowReaderColumn(name, types[i], DataValueCursor.CreateMutableCursor(types[i]))).ToList());
            Type[] valueTypes = rows.Columns.Select(c => c.Cursor.GetType().GetGenericArguments()[0]).ToArray();
            string line;
            while ((line = reader.ReadLine()) != null)
                rows.Rows.Add(line.Split('\t').Select((field, i) => Parse(field, types[i], valueTypes[i])).ToArray());
            return rows;
        }

        private static object Parse(string field, DataType type, Type valueType)
        {
            if (field == "\\N")
                return null;
            if (type == DataType.Binary)
                return new BinaryLargeObject(Convert.FromBase64String(field));
            if (type.IsTime)
                return DateTime.Parse(field, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == DataType.String)
                return Unescape(field);
            return Convert.ChangeType(field, valueType, CultureInfo.InvariantCulture);
        }

        private static string Unescape(string text)
        {
            return Regex.Replace(text, @"\\(.)", m => m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value);
        }

        private sealed class Connection : DataSourceConnection
        {
            private readonly Reader m_reader;

            internal Connection(StdfFileDataSource source, IServiceProvider serviceProvider, Reader reader)
                : base(source, serviceProvider)
            {
                m_reader = reader;
            }

            protected override DataRowReader ExecuteQueryCore2()
            {
                return m_reader;
            }
        }

        private sealed class Reader : DataRowReader
        {
            private readonly List<DataRowReaderColumn> m_columns;
            private int m_row = -1;

            internal Reader(List<DataRowReaderColumn> columns)
            {
                m_columns = columns;
            }

            internal List<object[]> Rows { get; } = new List<object[]>();

            protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
            {
                return m_columns;
            }

            protected override ResultProperties GetResultPropertiesCore()
            {
                return new ResultProperties();
            }

            protected override bool MoveNextCore()
            {
                if (++m_row >= Rows.Count)
                    return false;
                for (int i = 0; i < m_columns.Count; i++)
                    m_columns[i].Cursor.SetValue(Rows[m_row][i]);
                return true;
            }

            protected override void ResetCore()
            {
                m_row = -1;
            }
        }
    }
}
