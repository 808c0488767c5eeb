using System;
using System.Text.RegularExpressions;
using Seltezo.DataSource.LiveDesign.Connector.Data;
using Seltezo.DataSource.LiveDesign.Preferences;
using Spotfire.Dxp.Framework.Library;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// Extension methods that recognise LiveDesign template folders purely by their library title,
    /// such as "Project 12", "Project 0" or "LiveReport 7".
    /// </summary>
    public static class LibraryItemExtensions
    {
        /// <summary>
        /// Checks whether a library item is a LiveDesign project folder.
        /// </summary>
        /// <param name="libraryItem">The library item.</param>
        /// <param name="projectId">The project identifier.</param>
        /// <returns>True, if the library item is a project folder; otherwise false.</returns>
        public static bool IsProjectFolder(this LibraryItem libraryItem, out int projectId)
        {
            // Any run of digits matches, including "0", so a global folder also passes this check;
            // callers that must tell them apart test the global case first.
            var regex = new Regex("^Project (?<projectId>[0-9]+)$");
            var match = regex.Match(libraryItem.Title);
            if (match.Success)
            {
                // A digit run too long for an int, such as "Project 99999999999", matches the
                // pattern but fails to parse, so it is reported as not a project folder.
                if (!int.TryParse(match.Groups["projectId"].Value, out int x))
                {
                    projectId = 0;
                    return false;
                }
                projectId = x;
            }
            else
            {
                projectId = 0;
            }
            return match.Success;
        }

        /// <summary>
        /// Checks whether a library item is a LiveDesign global folder.
        /// </summary>
        /// <param name="libraryItem">The library item.</param>
        /// <param name="projectId">The project identifier.</param>
        /// <returns>True, if the library item is a global folder; otherwise false.</returns>
        public static bool IsGlobalFolder(this LibraryItem libraryItem, out int projectId)
        {
            // Only the exact title "Project 0" matches, so the parse below always yields 0.
            var regex = new Regex("^Project (?<projectId>0)$");
            var match = regex.Match(libraryItem.Title);
            projectId = match.Success ? int.Parse(match.Groups["projectId"].Value) : 0;
            return match.Success;
        }

        /// <summary>
        /// Checks whether a library item is a LiveReport template folder.
        /// </summary>
        /// <param name="libraryItem">The library item.</param>
        /// <param name="reportId">The report identifier.</param>
        /// <returns>True, if the library item is a LiveReport folder; otherwise false.</returns>
        public static bool IsLiveReportFolder(this LibraryItem libraryItem, out int reportId)
        {
            // A leading zero is rejected, so "LiveReport 0" and "LiveReport 012" are not report
            // folders.
            var regex = new Regex("^LiveReport (?<reportId>[1-9][0-9]*)$");
            var match = regex.Match(libraryItem.Title);
            if (match.Success)
            {
                // An overflowing id returns false here even though the pattern matched.
                if (!int.TryParse(match.Groups["reportId"].Value, out int x))
                {
                    reportId = 0;
                    return false;
                }
                reportId = x;
            }
            else
            {
                reportId = 0;
            }
            return regex.IsMatch(libraryItem.Title);
        }

        /// <summary>
        /// Gets the template accessibility.
        /// </summary>
        /// <param name="libraryItem">The library item.</param>
        /// <param name="lm">The library manager.</param>
        /// <param name="projectId">The project identifier, or -1 for any project.</param>
        /// <returns>The accessibility for items in the supplied folder.</returns>
        /// <exception cref="NotSupportedException">
        /// Thrown if the library item is not in a LiveReport, project or global folder.
        /// </exception>
        public static TemplateAccessibility GetTemplateAccessibility(this LibraryItem libraryItem, LibraryManager lm, int projectId = -1)
        {
            const string notSupportedMessage = 
                "Library item {0} is not supported as a LiveDesign gadget template folder";

            // The item itself or its nearest recognised ancestor decides the accessibility.
            var templateLiveDesignFolder = GetTemplateLiveDesignFolder(lm, libraryItem);
            if (templateLiveDesignFolder == null)
            {
                throw new NotSupportedException(string.Format(notSupportedMessage, libraryItem.Title));
            }

            int supportedId;
            // Order matters: the global test must come before the project test, because "Project
            // 0" also matches the project pattern. With projectId -1, any project folder is
            // accepted.
            if (IsLiveReportFolder(templateLiveDesignFolder, out supportedId)) return TemplateAccessibility.LiveReport;
            else if (IsGlobalFolder(templateLiveDesignFolder, out supportedId) && projectId == -1) return TemplateAccessibility.Global;
            else if (IsProjectFolder(templateLiveDesignFolder, out supportedId) && projectId == -1) return TemplateAccessibility.Project;
            else if (IsGlobalFolder(templateLiveDesignFolder, out supportedId) && supportedId == 0) return TemplateAccessibility.Global;
            else if (IsProjectFolder(templateLiveDesignFolder, out supportedId) && supportedId == projectId) return TemplateAccessibility.Project;
            else
            {
                // Reached when a project folder belongs to a different project than the one
                // requested.
                throw new NotSupportedException(string.Format(notSupportedMessage, templateLiveDesignFolder.Title));
            }
        }

        /// <summary>
        /// Gets the LiveDesign parent or itself for the given template if exists or null otherwise<br/>
        /// Recursive for library folders
        /// </summary>
        /// <param name="lm">The library manager.</param>
        /// <param name="libraryItem">The library item.</param>
        public static LibraryItem GetTemplateLiveDesignFolder(LibraryManager lm, LibraryItem libraryItem)
        {
            if (libraryItem == null) return null;

            // A folder is tested as itself; any other item is tested through its direct parent.
            var parent = LibraryItemType.Folder.Equals(libraryItem.ItemType) ? libraryItem : libraryItem.GetParent(lm);
            if (parent != null && (parent.IsLiveReportFolder(out _) || parent.IsProjectFolder(out _) || parent.IsGlobalFolder(out _)))
                return parent;

            // Climbs one level at a time until a match is found, the root (empty ParentId) is
            // reached, or a parent cannot be loaded; each of the last two ends with null.
            return libraryItem.ParentId == Guid.Empty ||
                   !lm.TryGetItem(libraryItem.ParentId, out var parentItem, LibraryItemRetrievalOption.IncludePath) ? null : GetTemplateLiveDesignFolder(lm, parentItem);
        }

        /// <summary>
        /// Returns null when the parent cannot be retrieved, including for a root item.
        /// </summary>
        public static LibraryItem GetParent(this LibraryItem libraryItem, LibraryManager lm)
        {
            lm.TryGetItem(libraryItem.ParentId, out var parentLibraryItem, LibraryItemRetrievalOption.IncludePath);
            return parentLibraryItem;
        }

        /// <summary>
        /// Is library item the default document?
        /// </summary>
        /// <param name="libraryItem">The library item.</param>
        /// <param name="preferences">The data source preferences.</param>
        /// <param name="lm">The library manager.</param>
        public static bool IsDefaultDocument(this LibraryItem libraryItem, LiveDesignDataSourcePreferences preferences, LibraryManager lm)
        {
            // Only analyses can be the default document.
            if (!Equals(libraryItem.ItemType, LibraryItemType.Analysis)) return false;
            if (string.IsNullOrWhiteSpace(preferences.DefaultDocumentPathOrId)) return false;

            // The preference may hold either a library id or a path; a value that parses as a Guid
            // is always treated as an id.
            if (Guid.TryParse(preferences.DefaultDocumentPathOrId, out var defaultDocumentId))
                return Equals(libraryItem.Id, defaultDocumentId);

            return lm.TryGetItem(preferences.DefaultDocumentPathOrId, LibraryItemType.Analysis, out var defaultDocumentItem, LibraryItemRetrievalOption.IncludePath)
                && Equals(libraryItem.Id, defaultDocumentItem.Id);
        }

        /// <summary>
        /// Checks whether a library item is a LiveDesign/LiveReport  gadget template item.
        /// </summary>
        /// <param name="libraryItem">The library item.</param>
        /// <param name="lm">The library manager.</param>
        /// <returns>True, if the library item is a template folder; otherwise false.</returns>
        public static bool IsTemplateLibraryItem(this LibraryItem libraryItem, LibraryManager lm)
        {
            return GetTemplateLiveDesignFolder(lm, libraryItem) != null;
        }
    }
}
