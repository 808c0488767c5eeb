// Stands in for the host API: a data source reading an SBDF stream (the stand-in's own layout,
// see Formats/Sbdf); its columns keep the column properties written with them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Spotfire.Dxp.Data.Import
{
    /// <summary>
    /// A query builds a Reader whose constructor reads the header, the metadata and all values into
    /// memory. Each SBDF type is mapped back to a DataType through the export writer's column-type
    /// map, inverted; invalid values become null, and byte arrays become BinaryLargeObject. Values
    /// after the last full row are dropped. MoveNext copies the next stored row into the column
    /// cursors.
    /// </summary>
    public abstract class FileDataSource : DataSource
    {
        internal FileDataSource()
        {
        }
    }

    public sealed class SbdfFileDataSource : FileDataSource
    {
        private readonly Stream m_stream;

        public SbdfFileDataSource(Stream stream)
        {
            m_stream = stream;
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            return new Connection(this, serviceProvider);
        }

        private sealed class Connection : DataSourceConnection
        {
            private readonly SbdfFileDataSource m_source;

            internal Connection(SbdfFileDataSource source, IServiceProvider serviceProvider)
                : base(source, serviceProvider)
            {
                m_source = source;
            }

            protected override DataRowReader ExecuteQueryCore2()
            {
                return new Reader(m_source.m_stream);
            }
        }

        /// <summary>
        /// Reads the whole table at once, so the stream may be closed once the query has run.
        /// </summary>
        private sealed class Reader : DataRowReader
        {
            private static readonly Dictionary<SbdfValueType, DataType> DataTypes =
                Export.SbdfDataWriter.ColumnTypes.ToDictionary(p => p.Value, p => p.Key);

            private readonly List<DataRowReaderColumn> m_columns = new List<DataRowReaderColumn>();
            private readonly List<object[]> m_rows = new List<object[]>();
            private int m_row = -1;

            internal Reader(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                SbdfFileHeader.Read(reader);
                SbdfTableMetadata metadata = SbdfTableMetadata.Read(reader);
                foreach (SbdfColumnMetadata column in metadata.Columns)
                {
                    DataType dataType = DataTypes[column.DataType];
                    DataColumnProperties properties = new DataColumnProperties();
                    foreach (SbdfMetadataProperty property in column.Properties)
                        properties.SetProperty(property.Name, property.Value);
                    m_columns.Add(new DataRowReaderColumn(column.Name, dataType, properties, DataValueCursor.CreateMutableCursor(dataType)));
                }
                SbdfTableReader rows = new SbdfTableReader(reader, metadata);
                object[] row = new object[metadata.Columns.Count];
                int i = 0;
                object value;
                while ((value = rows.ReadValue()) != null)
                {
                    row[i] = value == metadata.Columns[i].DataType.InvalidValue ? null : value is byte[] bytes ? new BinaryLargeObject(bytes) : value;
                    if (++i == row.Length)
                    {
                        m_rows.Add(row);
                        row = new object[row.Length];
                        i = 0;
                    }
                }
            }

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
                if (++m_row >= m_rows.Count)
                    return false;
                for (int i = 0; i < m_columns.Count; i++)
                    m_columns[i].Cursor.SetValue(m_rows[m_row][i]);
                return true;
            }

            protected override void ResetCore()
            {
                m_row = -1;
            }
        }
    }
}
