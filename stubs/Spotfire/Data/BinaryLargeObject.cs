// Stands in for the host API: the value of a Binary column, kept in memory.
using System.IO;

namespace Spotfire.Dxp.Data
{
    public sealed class BinaryLargeObject
    {
        private readonly byte[] m_bytes;

        internal BinaryLargeObject(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public static BinaryLargeObject Create(Stream stream)
        {
            MemoryStream bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return new BinaryLargeObject(bytes.ToArray());
        }

        internal int Length
        {
            get { return m_bytes.Length; }
        }

        internal byte[] Bytes
        {
            get { return m_bytes; }
        }

        public Stream GetByteStream()
        {
            return new MemoryStream(m_bytes, false);
        }
    }
}
