// Stands in for the host API: the document's active table, its properties read and written by
// name, and the automatic configuration of a new document (its first table becomes active).
using System.Linq;
using Spotfire.Dxp.Data;

namespace Spotfire.Dxp.Application
{
    public sealed partial class Document
    {
        private DataTable m_activeDataTable;

        /// <summary>
        /// The table set active, else the first table of the document.
        /// </summary>
        public DataTable ActiveDataTableReference
        {
            get { return m_activeDataTable ?? Data.Tables.FirstOrDefault(); }
            set { m_activeDataTable = value; }
        }

        public DocumentPropertyValues Properties
        {
            get { return new DocumentPropertyValues(Data.Properties); }
        }

        public void AutoConfigure()
        {
            m_activeDataTable = m_activeDataTable ?? Data.Tables.FirstOrDefault();
        }
    }

    /// <summary>
    /// The values of the document properties by name.
    /// </summary>
    public sealed class DocumentPropertyValues
    {
        private readonly DataPropertyRegistry m_properties;

        internal DocumentPropertyValues(DataPropertyRegistry properties)
        {
            m_properties = properties;
        }

        public object this[string name]
        {
            get { return m_properties.GetProperty(DataPropertyClass.Document, name).Value; }
            set { m_properties.GetProperty(DataPropertyClass.Document, name).Value = value; }
        }
    }
}
