// Stands in for the host API: library items' dates, description and parent, and searching,
// creating folders in and deleting from the library folder. A search query is a list of terms:
// "item_type:folder", "item_type:dxp" or "type:datafunction" (any matches when several are given,
// as in "(item_type:folder or item_type:dxp)"), "parent_id:ID" (or "parent_id::ID"), "id::ID",
// "keywords:WORD", and words the title must contain ("and"/"or" join terms).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Spotfire.Dxp.Framework.Library
{
    public sealed partial class LibraryItem
    {
        public DateTime Created
        {
            get { return System.IO.File.GetCreationTime(File); }
        }

        public DateTime LastModified
        {
            get { return System.IO.File.GetLastWriteTime(File); }
        }

        /// <summary>
        /// Kept beside the item's file, in FILE.description.
        /// </summary>
        public string Description
        {
            get { return System.IO.File.Exists(File + ".description") ? System.IO.File.ReadAllText(File + ".description") : string.Empty; }
            internal set { System.IO.File.WriteAllText(File + ".description", value); }
        }

        public Guid ParentId
        {
            get
            {
                string path = Path.TrimEnd('/');
                if (path.Length == 0)
                    return Guid.Empty;
                string parent = path.Substring(0, path.LastIndexOf('/'));
                return new LibraryItem(parent.Length == 0 ? "/" : parent, LibraryItemType.Folder, null).Id;
            }
        }
    }

    public sealed partial class LibraryManager
    {
        internal string FileFor(string path, LibraryItemType itemType)
        {
            string file = System.IO.Path.Combine(m_root, path.Trim('/').Replace('/', System.IO.Path.DirectorySeparatorChar));
            return itemType == LibraryItemType.Analysis ? file + ".dxp" : itemType == LibraryItemType.DataFunction ? file + DataFunctionExtension : file;
        }

        public LibraryItemCollection Search(string query, params LibraryItemRetrievalOption[] options)
        {
            List<string> types = Regex.Matches(query, @"\b(?:item_)?type:(\w+)").Cast<Match>().Select(m => m.Groups[1].Value.ToLowerInvariant()).ToList();
            Match parent = Regex.Match(query, @"parent_id::?([0-9a-fA-F-]+)");
            Match id = Regex.Match(query, @"\bid::?(\S+)");
            Match keyword = Regex.Match(query, @"\bkeywords:(\S+)");
            List<string> words = Regex.Replace(query, @"\w+::?[^\s()]+|\(|\)|\bor\b|\band\b", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (!Directory.Exists(m_root))
                return new LibraryItemCollection(Enumerable.Empty<LibraryItem>());
            return new LibraryItemCollection(Directory.EnumerateFileSystemEntries(m_root, "*", SearchOption.AllDirectories)
                .Select(ItemFor)
                .Where(item => item != null
                    && (types.Count == 0 || types.Contains(item.ItemType == LibraryItemType.Folder ? "folder" : item.ItemType == LibraryItemType.DataFunction ? "datafunction" : "dxp"))
                    && (!parent.Success || item.ParentId == Guid.Parse(parent.Groups[1].Value))
                    && (!id.Success || item.Id.ToString().Equals(id.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    && (!keyword.Success || item.Keywords.Contains(keyword.Groups[1].Value, StringComparer.OrdinalIgnoreCase))
                    && words.All(w => item.Title.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)));
        }

        /// <summary>
        /// The metadata argument is ignored in this stub, whereas Spotfire's CreateFolder applies
        /// the given settings to the new folder.
        /// </summary>
        public LibraryItem CreateFolder(LibraryItem parent, string title, Spotfire.Dxp.Application.LibraryItemMetadataSettings metadata)
        {
            string folder = FileFor(parent.Path.TrimEnd('/') + "/" + title, LibraryItemType.Folder);
            if (Directory.Exists(folder))
                throw new LibraryException(LibraryExceptionFaultCode.ItemAlreadyExists, "The library already has " + parent.Path.TrimEnd('/') + "/" + title + ".");
            Directory.CreateDirectory(folder);
            return ItemFor(folder);
        }

        public void Delete(LibraryItem item)
        {
            if (item.ItemType == LibraryItemType.Folder)
                Directory.Delete(item.File, true);
            else
            {
                System.IO.File.Delete(item.File);
                foreach (string metadata in new[] { ".description", ".properties", ".keywords", ".panels" })
                    System.IO.File.Delete(item.File + metadata);
            }
        }
    }
}
