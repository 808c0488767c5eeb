// Stands in for the host API: an item's keywords (kept beside its file in FILE.keywords, a JSON
// array), changing an item's metadata, and writing a data function item of the library.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Spotfire.Dxp.Application;

namespace Spotfire.Dxp.Framework.Library
{
    public sealed partial class LibraryItem
    {
        public IList<string> Keywords
        {
            get { return System.IO.File.Exists(File + ".keywords") ? JArray.Parse(System.IO.File.ReadAllText(File + ".keywords")).Select(k => (string)k).ToList() : new List<string>(); }
        }
    }

    public sealed partial class LibraryManager
    {
        internal const string DataFunctionExtension = ".datafunction";

        /// <summary>
        /// Sets the description, keywords and properties the settings hold; the item's other
        /// properties stay.
        /// </summary>
        public void ModifyMetadata(LibraryItem item, LibraryItemMetadataSettings metadata)
        {
            if (metadata.Description != null)
                item.Description = metadata.Description;
            if (metadata.Keywords.Count > 0)
                File.WriteAllText(item.File + ".keywords", new JArray(metadata.Keywords).ToString());
            if (metadata.Properties.Count == 0)
                return;
            string file = item.File + ".properties";
            JObject properties = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            foreach (KeyValuePair<string, IList<string>> property in metadata.Properties)
                properties[property.Key] = new JArray(property.Value);
            File.WriteAllText(file, properties.ToString());
        }

        internal LibraryItem WriteDataFunction(string path, JObject definition, LibraryItemMetadataSettings metadata)
        {
            string file = FileFor(path, LibraryItemType.DataFunction);
            File.WriteAllText(file, definition.ToString());
            LibraryItem item = ItemFor(file);
            ModifyMetadata(item, metadata);
            return item;
        }
    }
}
