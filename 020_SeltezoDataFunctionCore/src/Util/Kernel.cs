using System;
using System.IO;
using System.Net;

namespace Seltezo.DataFunctionCore.Util
{
    public static class Kernel
    {
        public const string TaskSerializingNamespace = "Seltezo.Automation";

        /// <summary>
        /// Title of notifications.
        /// </summary>
        public const string NotificationTitle = "Seltezo Pipeline Pilot Data Functions";

        //Root folder used to find the pipeline pilot protocol.
        private static string rootFolder = "";
        /// <summary>
        /// Prefixed to protocol names only when a job's first run fails.
        /// </summary>
        public static string RootFolder { get { return rootFolder; } set { rootFolder = value; } }

		//is this in a web player environnment ?
		public static bool IsWebPlayer { get; set; }
        #region Static methods
        /// <summary>
        /// Create a stream from a file (can be a streamed file from pipeline pilot file).
        /// </summary>
        /// <param name="p_fileStringURI">Filename, URI finished by the file. </param>
        /// <returns>Stream of the file</returns>
        public static Stream CreateStreamFromFile(string p_fileStringURI, PipelineClient p_pipelineClient)
        {
            try
            {
                // Local file URIs are read as well; default credentials are only set for non-file
                // ones.
                Uri v_fileURI = new Uri(p_fileStringURI);
                var request = WebRequest.Create(v_fileURI);
				if (!v_fileURI.IsFile)
				{
					request.UseDefaultCredentials = true;
				}
				request.Headers.Add("X-Pilot-Session", p_pipelineClient.SessionID);

				// The StreamReader is only a wrapper: its BaseStream is the response stream
				// itself, and the caller owns closing it.
				return new StreamReader(request.GetResponse().GetResponseStream(), System.Text.Encoding.UTF8).BaseStream;
            }
            catch (Exception v_exception)
            {
                // Any failure becomes a generic Exception carrying the URI and the inner message.
                throw new Exception("Error while receiving the file (" + p_fileStringURI + ") from Pipeline Pilot : " + v_exception.Message);
            }
        }
		#endregion
	}
}
