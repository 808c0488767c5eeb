/*
 * Wraps the library manager's TryGetItem lookups, by id or by path with an expected type, so they
 * return the item or null.
 */
using Spotfire.Dxp.Framework.Library;
using log4net;
using System;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    public static class LibraryManagerExtensions
    {
        public static LibraryItem GetItem(this LibraryManager libraryManager, Guid itemId, params LibraryItemRetrievalOption[] options)
        {
            // On a failed lookup the out value is discarded, so callers only need a null check.
            return libraryManager.TryGetItem(itemId, out var item, options) ? item : null;
        }

        public static LibraryItem GetItem(this LibraryManager libraryManager, string itemPath, LibraryItemType expectedType, params LibraryItemRetrievalOption[] options)
        {
            return libraryManager.TryGetItem(itemPath, expectedType, out var item, options) ? item : null;
        }
    }
}
