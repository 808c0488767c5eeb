/*
 * Verifies that required library documents and folders exist and are reachable for the current
 * user. The constructor builds both lists: one fixed document id, and two folders derived from
 * DefaultLibraryPath in the add-in preferences. Run walks both lists with the LibraryManager,
 * looking each entry up by GUID when it parses as one and by path otherwise. It appends a line per
 * missing item and raises the combined result on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Seltezo.DataSource.LiveDesign.Preferences;
using log4net;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.DataSource.LiveDesign.Diagnostics.Workers
{
    public class LiveDesignLibraryDiagnosticWorker : DiagnosticWorker
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LiveDesignLibraryDiagnosticWorker));

        /// <summary>
        /// Entries may be GUID strings or library paths; Run chooses the lookup for each entry
        /// separately.
        /// </summary>
        private readonly List<string> _documentsToCheck;
        private readonly List<string> _foldersToCheck;
        public LiveDesignLibraryDiagnosticWorker(IServiceProvider serviceProvider) : base("LiveDesign Library Check", serviceProvider)
        {
            // Written as a GUID string, so Run takes the GUID lookup branch for it.
            _documentsToCheck = new List<string> { "df7b5c3b-935c-4dde-b102-54f44b3b6a6b" };
            _foldersToCheck = new List<string>();
            // If the preferences can't be read, the error is logged and construction still
            // succeeds. The folder list then holds whatever was added before the throw, possibly
            // nothing.
            try
            {
                var prefMgr = serviceProvider.GetService(typeof(PreferenceManager)) as PreferenceManager;
                var prefs = prefMgr.GetPreference<LiveDesignDataSourcePreferences>();
                _foldersToCheck.Add(prefs.DefaultLibraryPath);
                // For example, a default path "/Lib" gives the folders "/Lib" and "/Lib/Project
                // 0".
                _foldersToCheck.Add($"{prefs.DefaultLibraryPath}/Project 0");
            }
            catch (Exception e)
            {
                _logger.Error("Error while setting default folders to be checked.", e);
            }
        }

        public override void Run(Guid runningSession)
        {
            StringBuilder messageBuilder = new StringBuilder();
            var result = new DiagnosticResult();

            try
            {
                var libraryMgr = _serviceProvider.GetService(typeof(LibraryManager)) as LibraryManager;
                foreach (var docId in _documentsToCheck)
                {
                    LibraryItem item = null;
                    // A parsable id uses TryGetItem by GUID; anything else is looked up as the
                    // path of an Analysis item.
                    if (Guid.TryParse(docId, out Guid docGuid))
                    {
                        if (!libraryMgr.TryGetItem(docGuid, out item, LibraryItemRetrievalOption.IncludePath,
                            LibraryItemRetrievalOption.IncludeProperties))
                        {
                            result.Status = ResultStatus.Ko;
                            messageBuilder.AppendLine($"Document with Id \"{docId}\" does not exist or you do not have to access to it. Please import or create it.");
                        }
                    }
                    else
                    {
                        if (!libraryMgr.TryGetItem(docId, LibraryItemType.Analysis, out item, LibraryItemRetrievalOption.IncludePath,
                            LibraryItemRetrievalOption.IncludeProperties))
                        {
                            result.Status = ResultStatus.Ko;
                            messageBuilder.AppendLine($"Document with Id \"{docId}\" does not exist or you do not have to access to it. Please import or create it.");
                        }
                    }

                    // item is set only by a successful lookup, so this reports found documents;
                    // missing ones were reported above.
                    if (item != null)
                    {
                        messageBuilder.AppendLine($"Document \"{item.Path}\" exists and you have access to it.");
                    }
                }
                // Folders use the same GUID-or-path choice, with paths looked up as Folder items;
                // unlike documents, a found folder adds no line.
                foreach (var folderId in _foldersToCheck)
                {
                    LibraryItem item = null;
                    if (Guid.TryParse(folderId, out Guid folderGuid))
                    {
                        if (!libraryMgr.TryGetItem(folderGuid, out item, LibraryItemRetrievalOption.IncludePath,
                            LibraryItemRetrievalOption.IncludeProperties))
                        {
                            result.Status = ResultStatus.Ko;
                            messageBuilder.AppendLine($"Folder with Id \"{folderId}\" does not exist. Please create it and give access to LiveDesign Connector Users in Read/Write.");
                        }
                    }
                    else
                    {
                        if (!libraryMgr.TryGetItem(folderId, LibraryItemType.Folder, out item, LibraryItemRetrievalOption.IncludePath,
                            LibraryItemRetrievalOption.IncludeProperties))
                        {
                            result.Status = ResultStatus.Ko;
                            messageBuilder.AppendLine($"Folder with Id \"{folderId}\" does not exist. Please create it and give access to LiveDesign Connector Users in Read/Write.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the checks at the current entry; the lines written so far are
                // kept and logged together with the error.
                messageBuilder.AppendLine($"Error while checking Library: {e.Message}.");
                _logger.Error(messageBuilder.ToString(), e);
                result.Status = ResultStatus.Ko;
            }

            // "Ok" is used only when nothing was appended: no document was in the list and every
            // folder was found.
            result.Message = messageBuilder.Length > 0 ? messageBuilder.ToString() : "Ok";
            RaiseWorkFinished(result);

        }
    }
}
