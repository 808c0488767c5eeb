/*
 * Signals that the current user could not access or create the given Spotfire library folder path,
 * keeping the underlying exception as inner exception.
 */
using System;

namespace Seltezo.DataSource.LiveDesign.Exceptions
{
    public class GetOrCreateFoldersException : ApplicationException
    {
        public GetOrCreateFoldersException(string path, Exception innerException)
            : base($"Current user has not sufficient permission to access or create folder(s) \"{path}\" in Spotfire library. Please contact your Spotfire library administrator(s).", 
                innerException)
        {

        }
    }
}
