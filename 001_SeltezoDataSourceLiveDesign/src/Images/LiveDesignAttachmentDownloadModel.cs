/*
 * Holds the state of one attachment download: the file name and an optional target directory, the
 * bytes when kept in memory or the URL when not, and the saved path or error text.
 */
using System;

namespace Seltezo.DataSource.LiveDesign.Images {

    public class LiveDesignAttachmentDownloadModel {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        public byte[] DownloadedFile { get; set; }

        public string SavedFile { get; set; }

        public string ErrorMessage { get; set; }

        public string DownloadUrl { get; set; }

        public bool IsDownloadedThroughLiveDesignServer { get; set; }

        /// <summary>
        /// Falls back to the Personal folder when FilePath is blank or not an existing directory,
        /// and keeps only the file-name part of FileName; FilePath "" with FileName "docs/a.pdf"
        /// gives Personal\a.pdf.
        /// </summary>
        public string GetFullPath() {
            return System.IO.Path.Combine(string.IsNullOrWhiteSpace(FilePath) || !System.IO.Directory.Exists(FilePath) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : FilePath, System.IO.Path.GetFileName(FileName));
        }

    }
}
