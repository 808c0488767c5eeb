// Stands in for the host API: the library is a folder on disk. Folders are folders, analyses are
// "*.dxp" files (the stand-in's document files), data functions "*.datafunction" files (their
// definition as JSON); an item's path is its place below the folder and its id is computed from
// that path.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Spotfire.Dxp.Framework.Library
{
    /// <summary>
    /// What a lookup fills in; the stand-in's items always hold their path and properties.
    /// </summary>
    public enum LibraryItemRetrievalOption
    {
        IncludePath,
        IncludeProperties
    }

    public enum LibraryItemType
    {
        Folder,
        Analysis,
        DataFunction
    }

    public sealed partial class LibraryItem
    {
        internal LibraryItem(string path, LibraryItemType itemType, string file)
        {
            Path = path;
            ItemType = itemType;
            File = file;
            using (MD5 md5 = MD5.Create())
                Id = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path.ToLowerInvariant())));
        }

        public Guid Id { get; }
        public string Path { get; }
        public LibraryItemType ItemType { get; }
        public string Title
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        internal string File { get; }
    }

    public sealed partial class LibraryManager
    {
        private readonly string m_root;

        internal LibraryManager(string root)
        {
            m_root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
        }

        public bool TryGetItem(Guid id, out LibraryItem item, params LibraryItemRetrievalOption[] options)
        {
            item = null;
            if (Directory.Exists(m_root))
            {
                foreach (string entry in Directory.EnumerateFileSystemEntries(m_root, "*", SearchOption.AllDirectories))
                {
                    LibraryItem candidate = ItemFor(entry);
                    if (candidate != null && candidate.Id == id)
                    {
                        item = candidate;
                        break;
                    }
                }
            }
            return item != null;
        }

        public bool TryGetItem(string path, LibraryItemType itemType, out LibraryItem item, params LibraryItemRetrievalOption[] options)
        {
            item = ItemFor(FileFor(path, itemType));
            if (item != null && item.ItemType != itemType)
                item = null;
            return item != null;
        }

        private LibraryItem ItemFor(string entry)
        {
            string relative = entry.Substring(m_root.Length).Replace(Path.DirectorySeparatorChar, '/').Trim('/');
            if (Directory.Exists(entry))
                return new LibraryItem("/" + relative, LibraryItemType.Folder, entry);
            if (File.Exists(entry) && entry.EndsWith(".dxp", StringComparison.OrdinalIgnoreCase))
                return new LibraryItem("/" + relative.Substring(0, relative.Length - 4), LibraryItemType.Analysis, entry);
            if (File.Exists(entry) && entry.EndsWith(DataFunctionExtension, StringComparison.OrdinalIgnoreCase))
                return new LibraryItem("/" + relative.Substring(0, relative.Length - DataFunctionExtension.Length), LibraryItemType.DataFunction, entry);
            return null;
        }
    }
}
