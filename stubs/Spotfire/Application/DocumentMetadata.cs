// Stands in for the host API: where the open document was loaded from and where a save goes. The
// stand-in opens and saves analyses in the library only, so the file names stay empty.
using System;
using Spotfire.Dxp.Framework.Library;

namespace Spotfire.Dxp.Application
{
    public sealed class DocumentMetadata
    {
        private readonly Func<bool> m_isDirty;

        internal DocumentMetadata(LibraryItem libraryItem, Func<bool> isDirty)
        {
            LibraryItemUsedBySave = libraryItem;
            m_isDirty = isDirty;
        }

        /// <summary>
        /// Whether the document has changes its library analysis does not hold; worked out when read.
        /// </summary>
        public bool IsDirty
        {
            get { return m_isDirty(); }
        }

        public string LoadedFromLibraryPath
        {
            get { return LibraryItemUsedBySave?.Path; }
        }

        public LibraryItem LibraryItemUsedBySave { get; }

        public string LoadedFromFileName
        {
            get { return null; }
        }

        public string FileNameUsedBySave
        {
            get { return null; }
        }
    }
}
