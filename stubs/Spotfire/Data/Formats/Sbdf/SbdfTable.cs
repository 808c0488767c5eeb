// Stands in for the host API: row-major value writer and reader of the SBDF table format. Each row
// is preceded by a marker, so the reader knows where the table ends.
using System;
using System.IO;

namespace Spotfire.Dxp.Data.Formats.Sbdf
{
    public class SbdfTableWriter : IDisposable
    {
        private readonly BinaryWriter _writer;
        private readonly SbdfTableMetadata _table;
        private int _column;

        public SbdfTableWriter(BinaryWriter writer, SbdfTableMetadata table)
        {
            _writer = writer;
            _table = table;
        }

        public void AddValue(object value)
        {
            if (_column == 0)
            {
                _writer.Write(true);
            }
            _table.Columns[_column].DataType.WriteValue(_writer, value);
            _column = (_column + 1) % _table.Columns.Count;
        }

        public void Dispose()
        {
            _writer.Write(false);
            _writer.Flush();
        }
    }

    public class SbdfTableReader : IDisposable
    {
        private readonly BinaryReader _reader;
        private readonly SbdfTableMetadata _table;
        private int _column;
        private bool _ended;

        public SbdfTableReader(BinaryReader reader, SbdfTableMetadata table)
        {
            _reader = reader;
            _table = table;
        }

        /// <summary>
        /// The next value, row after row; null at the end of the table.
        /// </summary>
        public object ReadValue()
        {
            if (_ended || _table.Columns.Count == 0 || (_column == 0 && !_reader.ReadBoolean()))
            {
                _ended = true;
                return null;
            }
            object value = _table.Columns[_column].DataType.ReadValue(_reader);
            _column = (_column + 1) % _table.Columns.Count;
            return value;
        }

        /// <summary>
        /// The values left, row after row.
        /// </summary>
        public System.Collections.Generic.IEnumerable<object> Values
        {
            get
            {
                object value;
                while ((value = ReadValue()) != null)
                    yield return value;
            }
        }

        public void Dispose()
        {
        }
    }
}
