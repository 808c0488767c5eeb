// Stands in for the host API: the value types of the SBDF table format. Each type has one shared
// invalid (missing) value, which callers compare by reference.
using System;
using System.Collections.Generic;
using System.IO;

namespace Spotfire.Dxp.Data.Formats.Sbdf
{
    /// <summary>
    /// Each type adds itself to a static list when constructed, and its position in that list is
    /// the id written to streams, so reading depends on the order of the field declarations. A
    /// value is written as a validity flag followed by either the value or a fixed placeholder of
    /// the same width. A cleared flag reads back as the type's shared InvalidValue object.
    /// </summary>
    public sealed class SbdfValueType
    {
        private static readonly List<SbdfValueType> All = new List<SbdfValueType>();

        public static readonly SbdfValueType Bool = new SbdfValueType("Bool", w => w.Write(false), (w, v) => w.Write((bool)v), r => r.ReadBoolean());
        public static readonly SbdfValueType Int = new SbdfValueType("Int", w => w.Write(0), (w, v) => w.Write(Convert.ToInt32(v)), r => r.ReadInt32());
        public static readonly SbdfValueType Long = new SbdfValueType("Long", w => w.Write(0L), (w, v) => w.Write(Convert.ToInt64(v)), r => r.ReadInt64());
        public static readonly SbdfValueType Float = new SbdfValueType("Float", w => w.Write(0f), (w, v) => w.Write(Convert.ToSingle(v)), r => r.ReadSingle());
        public static readonly SbdfValueType Double = new SbdfValueType("Double", w => w.Write(0d), (w, v) => w.Write(Convert.ToDouble(v)), r => r.ReadDouble());
        public static readonly SbdfValueType DateTime = new SbdfValueType("DateTime", w => w.Write(0L), (w, v) => w.Write(((DateTime)v).ToBinary()), r => System.DateTime.FromBinary(r.ReadInt64()));
        public static readonly SbdfValueType Date = new SbdfValueType("Date", w => w.Write(0L), (w, v) => w.Write(((DateTime)v).ToBinary()), r => System.DateTime.FromBinary(r.ReadInt64()));
        public static readonly SbdfValueType String = new SbdfValueType("String", w => w.Write(""), (w, v) => w.Write(v.ToString()), r => r.ReadString());
        public static readonly SbdfValueType Binary = new SbdfValueType("Binary", w => w.Write(0), (w, v) => { var b = (byte[])v; w.Write(b.Length); w.Write(b); }, r => r.ReadBytes(r.ReadInt32()));
        public static readonly SbdfValueType Decimal = new SbdfValueType("Decimal", w => w.Write(0m), (w, v) => w.Write(Convert.ToDecimal(v)), r => r.ReadDecimal());

        private readonly string _name;
        private readonly Action<BinaryWriter> _writeEmpty;
        private readonly Action<BinaryWriter, object> _write;
        private readonly Func<BinaryReader, object> _read;

        private SbdfValueType(string name, Action<BinaryWriter> writeEmpty, Action<BinaryWriter, object> write, Func<BinaryReader, object> read)
        {
            _name = name;
            _writeEmpty = writeEmpty;
            _write = write;
            _read = read;
            InvalidValue = new InvalidHolder();
            All.Add(this);
        }

        /// <summary>
        /// The missing value of this type; readers hand back this same object for a missing cell.
        /// </summary>
        public object InvalidValue { get; }

        /// <summary>
        /// The missing value's type, which callers recognise by its name.
        /// </summary>
        private sealed class InvalidHolder
        {
        }

        public string TypeId
        {
            get { return _name; }
        }

        public override string ToString()
        {
            return _name;
        }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(All.IndexOf(this));
        }

        internal static SbdfValueType Read(BinaryReader reader)
        {
            return All[reader.ReadInt32()];
        }

        internal void WriteValue(BinaryWriter writer, object value)
        {
            bool valid = value != null && value != InvalidValue;
            writer.Write(valid);
            if (valid) _write(writer, value);
            else _writeEmpty(writer);
        }

        internal object ReadValue(BinaryReader reader)
        {
            bool valid = reader.ReadBoolean();
            object value = _read(reader);
            return valid ? value : InvalidValue;
        }
    }
}
