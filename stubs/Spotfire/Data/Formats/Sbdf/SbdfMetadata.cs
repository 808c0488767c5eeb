// Stands in for the host API: table and column metadata of the SBDF table format, in a layout of
// this stand-in's own (header, table properties, columns with their properties, then the values).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Spotfire.Dxp.Data.Formats.Sbdf
{
    /// <summary>
    /// Metadata round-trips through a BinaryWriter and BinaryReader in one fixed order: a marker
    /// string and version, then the table properties, the column count, and per column its name,
    /// type id and properties, each property as name, type id and value. Reading the header checks
    /// only the marker, and the version is returned unchecked. Table properties are read into a
    /// builder and then re-added one by one, so a repeated name there throws ArgumentException;
    /// column properties are appended without that check. A property whose value is not of the
    /// requested T counts as absent, so GetProperty throws KeyNotFoundException.
    /// </summary>
    public class SbdfFileHeader
    {
        private const string Magic = "SBDF-STAND-IN";
        private const int CurrentVersion = 1;

        public int Version { get; private set; }

        public static void WriteCurrentVersion(BinaryWriter writer)
        {
            writer.Write(Magic);
            writer.Write(CurrentVersion);
        }

        public static SbdfFileHeader Read(BinaryReader reader)
        {
            if (reader.ReadString() != Magic)
            {
                throw new InvalidDataException("Not an SBDF file");
            }
            return new SbdfFileHeader { Version = reader.ReadInt32() };
        }
    }

    public class SbdfMetadataProperty
    {
        public SbdfMetadataProperty(string name, SbdfValueType valueType, object value)
        {
            Name = name;
            ValueType = valueType;
            Value = value;
        }

        public string Name { get; }
        public SbdfValueType ValueType { get; }
        public object Value { get; }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(Name);
            ValueType.Write(writer);
            ValueType.WriteValue(writer, Value);
        }

        internal static SbdfMetadataProperty Read(BinaryReader reader)
        {
            string name = reader.ReadString();
            var type = SbdfValueType.Read(reader);
            return new SbdfMetadataProperty(name, type, type.ReadValue(reader));
        }
    }

    /// <summary>
    /// Named properties, in the order they were added; a name can be added only once.
    /// </summary>
    public abstract class SbdfMetadataCollection
    {
        private readonly List<SbdfMetadataProperty> _properties = new List<SbdfMetadataProperty>();

        public IList<SbdfMetadataProperty> Properties => _properties.AsReadOnly();

        public void AddProperty(string name, string value)
        {
            AddProperty(new SbdfMetadataProperty(name, SbdfValueType.String, value));
        }

        public void AddProperty(SbdfMetadataProperty property)
        {
            if (TryGetProperty(property.Name, out SbdfMetadataProperty _))
            {
                throw new System.ArgumentException("Property " + property.Name + " already exists");
            }
            _properties.Add(property);
        }

        public void RemoveProperty(string name)
        {
            _properties.RemoveAll(p => p.Name == name);
        }

        public bool TryGetProperty(string name, out SbdfMetadataProperty property)
        {
            property = _properties.FirstOrDefault(p => p.Name == name);
            return property != null;
        }

        public bool TryGetProperty<T>(string name, out T value)
        {
            value = default(T);
            if (TryGetProperty(name, out SbdfMetadataProperty property) && property.Value is T typed)
            {
                value = typed;
                return true;
            }
            return false;
        }

        public T GetProperty<T>(string name)
        {
            if (!TryGetProperty(name, out T value))
            {
                throw new KeyNotFoundException("No property " + name);
            }
            return value;
        }

        internal void WriteProperties(BinaryWriter writer)
        {
            writer.Write(_properties.Count);
            _properties.ForEach(p => p.Write(writer));
        }

        internal void ReadProperties(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                _properties.Add(SbdfMetadataProperty.Read(reader));
            }
        }
    }

    public class SbdfColumnMetadata : SbdfMetadataCollection
    {
        public SbdfColumnMetadata(string name, SbdfValueType dataType)
        {
            Name = name;
            DataType = dataType;
        }

        public string Name { get; }
        public SbdfValueType DataType { get; }
    }

    public class SbdfTableMetadata : SbdfMetadataCollection
    {
        internal SbdfTableMetadata(IList<SbdfColumnMetadata> columns)
        {
            Columns = columns;
        }

        public IList<SbdfColumnMetadata> Columns { get; }

        public void Write(BinaryWriter writer)
        {
            WriteProperties(writer);
            writer.Write(Columns.Count);
            foreach (var column in Columns)
            {
                writer.Write(column.Name);
                column.DataType.Write(writer);
                column.WriteProperties(writer);
            }
        }

        public static SbdfTableMetadata Read(BinaryReader reader)
        {
            var properties = new SbdfTableMetadataBuilder();
            properties.ReadProperties(reader);
            var table = new SbdfTableMetadata(new List<SbdfColumnMetadata>());
            foreach (var property in properties.Properties)
            {
                table.AddProperty(property);
            }
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var column = new SbdfColumnMetadata(reader.ReadString(), SbdfValueType.Read(reader));
                column.ReadProperties(reader);
                table.Columns.Add(column);
            }
            return table;
        }
    }

    public class SbdfTableMetadataBuilder : SbdfMetadataCollection
    {
        private readonly List<SbdfColumnMetadata> _columns = new List<SbdfColumnMetadata>();

        public void AddColumn(SbdfColumnMetadata column)
        {
            _columns.Add(column);
        }

        public SbdfTableMetadata Build()
        {
            var table = new SbdfTableMetadata(_columns.ToList());
            foreach (var property in Properties)
            {
                table.AddProperty(property);
            }
            return table;
        }
    }
}
