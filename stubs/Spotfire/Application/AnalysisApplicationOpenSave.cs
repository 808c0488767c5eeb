// Stands in for the host API: a new document opened on a data source, and saving the document as
// a new analysis of the library (a "*.dxp" file of document properties, see Save), with its
// description.
using System.Collections.Generic;
using Spotfire.Dxp.Framework.Library;

namespace Spotfire.Dxp.Application
{
    public sealed class LibraryItemMetadataSettings
    {
        public string Description { get; set; }

        public IList<string> Keywords { get; } = new List<string>();

        /// <summary>
        /// Item properties by name, each a list of values.
        /// </summary>
        public IDictionary<string, IList<string>> Properties { get; } = new Dictionary<string, IList<string>>();
    }

    public sealed class DocumentSaveSettings
    {
    }

    public sealed partial class AnalysisApplication
    {
        /// <summary>
        /// A new document holding one table loaded from the data source.
        /// </summary>
        public void Open(Spotfire.Dxp.Data.DataSource dataSource, DocumentOpenSettings settings)
        {
            OpenNew();
            Document.Data.Tables.Add(dataSource.Name ?? "Data Table", dataSource);
        }

        public void SaveAs(LibraryItem folder, string title, LibraryItemMetadataSettings metadata, DocumentSaveSettings settings)
        {
            LibraryManager library = GetService<LibraryManager>();
            string path = folder.Path.TrimEnd('/') + "/" + title;
            Write(library.FileFor(path, LibraryItemType.Analysis));
            library.TryGetItem(path, LibraryItemType.Analysis, out m_libraryItem);
            m_libraryItem.Description = metadata?.Description ?? string.Empty;
        }
    }
}
