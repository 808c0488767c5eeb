/*
 * Chooses a temporary folder and builds random temporary file names. ValidateAndGetTempFolder
 * turns a requested folder into a full path and uses IsDirectoryWritable to test it, but only logs
 * the outcome. It falls back to the system temp path when no folder was requested.
 * GetTempFileNameWithExtension works independently of both.
 */
using log4net;
using System;
using System.IO;
using System.Linq;

namespace Seltezo.Framework.Path
{
    public class TempPathUtils
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TempPathUtils));

        public static string ValidateAndGetTempFolder(string wantedTempFolder = "")
        {
            string tempFolder = wantedTempFolder;
            if (!string.IsNullOrWhiteSpace(tempFolder))
            {
                tempFolder = System.IO.Path.GetFullPath(tempFolder);
                // A failed check only logs a warning, and the resolved path is still returned.
                // Because tempFolder is now non-blank, the fallbacks below are skipped.
                if ((Directory.Exists(tempFolder)) && (IsDirectoryWritable(tempFolder)))
                {
                    Logger.Debug("Temporary folder is " + tempFolder);
                }
                else
                {
                    Logger.Warn("Temporary full path " + tempFolder + ", expected (" + wantedTempFolder + ") seems to be unwritable (no write access) or does not exists.");
                }
            }

            // This is blank here only when the argument was null, empty or whitespace.
            if (string.IsNullOrWhiteSpace(tempFolder))
            {
                tempFolder = System.IO.Path.GetTempPath();
                Logger.Debug("TempFolder gotten from environment variable : " + tempFolder);
            }

            if (string.IsNullOrWhiteSpace(tempFolder))
            {
                tempFolder = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%SYSTEMROOT%"), "temp");
                Logger.Debug("TempFolder gotten from %systemroot%\\temp env variable : " + tempFolder);
            }

            return tempFolder;
        }


        public static bool IsDirectoryWritable(string dirPath, bool throwIfFails = false)
        {
            try
            {
                // Tests write access by creating a randomly named file with a 1-byte buffer, which
                // is deleted when the stream closes.
                using (var fs = File.Create(System.IO.Path.Combine(dirPath, System.IO.Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch
            {
                // Any failure counts as unwritable, not only access denial, unless the caller asks
                // for the exception.
                if (throwIfFails)
                {
                    throw;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Return a tempfilename with given extension
        /// </summary>
        /// <param name="extension">extension, can be with or without . </param>
        /// <returns>Temporary filename (random, but probably unique)</returns>
        public static string GetTempFileNameWithExtension(string extension)
        {
            // "pdf" becomes ".pdf", " csv" becomes ".csv", and a blank value becomes ".tmp". A
            // value that already starts with a dot is kept as given, without trimming.
            extension = string.IsNullOrWhiteSpace(extension) ? ".tmp"
                : extension.StartsWith(".") ? extension
                : "." + extension.Trim();
            // Drops the random name's own extension, so "abc12345.xyz" with ".pdf" gives
            // "abc12345.pdf".
            return System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName()) + extension;
        }

    }
}
