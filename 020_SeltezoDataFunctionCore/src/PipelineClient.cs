/*
 * Manages one Pipeline Pilot server connection for the data functions. Login builds the proxy
 * server object from a URL plus either a session ID or a user name and password. Every other
 * member works through that object, so a login must succeed before protocol lookups, job creation,
 * uploads or the REST calls. Protocols are checked by path or guid through the component database,
 * or described through the server's xinfo REST endpoints, which get the session ID as a header.
 * Files uploaded for a job are recorded, and StartAndWaitJob deletes them from the server once the
 * job stops running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.DataFunctionCore.Pipeline;
using log4net;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.DataFunctions;
using Spotfire.Dxp.Data.Import;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Data.Export;
using System.Net.Http.Headers;
using com.scitegic.proxy;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Seltezo.DataFunctionCore
{
    public class PipelineClient
    {
        /// <summary>
        /// Null until a login assigns it and again after Reset; while it is null the three
        /// properties return null or false.
        /// </summary>
        private com.scitegic.proxy.PipelinePilotServer m_pipelinePilotServer;
        /// <summary>
        /// Remote paths returned by UploadFile; StartAndWaitJob deletes each one on the server
        /// after polling ends.
        /// </summary>
        private List<String> m_filesUploaded;
        public string Username
        {
            get
            {
                if (m_pipelinePilotServer != null)
                {
                    return m_pipelinePilotServer.Session.User;
                }
                return null;
            }
        }

        public string SessionID
        {
            get
            {
                if (m_pipelinePilotServer != null)
                {
                    return m_pipelinePilotServer.Session.SessionID;
                }
                return null;
            }
        }

        /// <summary>
        /// Calls GetSessionInfo on every read instead of caching the result, so Login(preference)
        /// can re-test it after each fallback attempt.
        /// </summary>
        public bool Authenticated
        {
            get
            {
                return (m_pipelinePilotServer != null && m_pipelinePilotServer.Session.GetSessionInfo());
            }
        }

        public PipelineClient()
        {
            m_pipelinePilotServer = null;
            m_filesUploaded = new List<String>();
        }

        /// <summary>
        /// Loads the XMLDB folder tree under the given root recursively; proxy errors are logged
        /// and become a null result, so callers must handle null.
        /// </summary>
        public PipelineXmldbItem GetPipelineXmldb(string p_rootFolder)
        {
            try
            {
                return new PipelineXmldbItem(m_pipelinePilotServer.ComponentDatabase.GetXmldbContentsRecursive(p_rootFolder));

            }
            catch (com.scitegic.proxy.PipelinePilotException ex)
            {
                m_logger.Error("Error while loading XMLDB", ex);
                return null;
            }
        }

        /// <summary>
        /// Queries the REST endpoint under /xinfo/api/v1/ws/ for the protocol path and returns only
        /// Id.Guid of the parsed reply, or null when the parsed object or its Id is null.
        /// </summary>
        public async Task<string> GetProtocolGuid(string p_fullProtocolPath)
        {
            string jsonString = "";
            using (HttpClient client = new HttpClient())
            {
                string l_URL = m_pipelinePilotServer.ServerConfig.SSLRoot + "/xinfo/api/v1/ws/" + p_fullProtocolPath;
                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, l_URL);
                // The session ID goes in the X-Pilot-Session header so the REST call runs under
                // the logged-in session.
                message.Headers.Add("X-Pilot-Session", m_pipelinePilotServer.Session.SessionID);

                HttpResponseMessage response = await client.SendAsync(message);
                if (response.IsSuccessStatusCode)
                {
                    jsonString = await response.Content.ReadAsStringAsync();
                }
            }

            PipelineRestProtocolInfo pipelineRestProtocolInfo = JObject.Parse(jsonString).ToObject<PipelineRestProtocolInfo>();
            return pipelineRestProtocolInfo?.Id?.Guid;
        }

        /// <summary>
        /// Uses the same request pattern as GetProtocolGuid, but under /xinfo/api/v1/ without the
        /// ws segment. A 404 yields null, any other failure status throws ApplicationException, and
        /// a success reply is deserialized into PipelineRestProtocolInfo.
        /// </summary>
        public async Task<PipelineRestProtocolInfo> GetProtocolInfoUsingRest(string p_fullProtocolPath)
        {
            string jsonString = "";
            using (HttpClient client = new HttpClient())
            {
                string l_URL = m_pipelinePilotServer.ServerConfig.SSLRoot + "/xinfo/api/v1/" + p_fullProtocolPath;
                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, l_URL);
                message.Headers.Add("X-Pilot-Session", m_pipelinePilotServer.Session.SessionID);

                HttpResponseMessage response = await client.SendAsync(message);
                if (response.IsSuccessStatusCode)
                {
                    jsonString = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    if(response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ApplicationException("An error occured when calling the Pipeline Pilot rest API");
                    }
                }
            }

            return JObject.Parse(jsonString).ToObject<PipelineRestProtocolInfo>();
        }

        /// <summary>
        /// Combines the component database description of the protocol with its result list,
        /// fetched using the SSL root and the session. Each of the three catches only logs before
        /// rethrowing the same exception, so callers see the original error.
        /// </summary>
        public PipelineProtocolInfo GetProtocolInfo(string p_fullProtocolPath)
        {
            try
            {
                com.scitegic.proxy.ComponentInfo l_componentInfo = m_pipelinePilotServer.ComponentDatabase.GetComponentInfoWithGroups(p_fullProtocolPath);

                List<PipelineProtocolResult> l_protocolResult = PipelineProtocolResult.GetPipelineProtocolResults(m_pipelinePilotServer.ServerConfig.SSLRoot, p_fullProtocolPath, m_pipelinePilotServer.Session);

                return new PipelineProtocolInfo(l_componentInfo, l_protocolResult);

            }
            catch (com.scitegic.proxy.PipelinePilotException ex)
            {
                m_logger.Warn("Protocol was not found", ex);
                throw;
            }
            catch (WebException ex)
            {
                m_logger.Error("Web error while loading Protocol Info", ex);
                throw;
            }
            catch (DataFunctionException ex)
            {
                m_logger.Error("Error while parsing Protocol Info", ex);
                throw;
            }
        }

        /// <summary>
        /// Existence is tested by requesting the component info; any PipelinePilotException counts
        /// as not found and gives false.
        /// </summary>
        public bool CheckProtocolExists(string p_fullProtocolPath)
        {
            try
            {
                m_pipelinePilotServer.ComponentDatabase.GetComponentInfoWithGroups(p_fullProtocolPath);
                return true;
            }
            catch (com.scitegic.proxy.PipelinePilotException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the guid cannot be resolved to a path.
        /// </summary>
        public string GetProtocolsPathFromGuid(string p_guid)
        {
            try
            {
                return m_pipelinePilotServer.ComponentDatabase.FindComponentPath(p_guid);
            }
            catch (com.scitegic.proxy.PipelinePilotException)
            {
                return null;
            }
        }
        /// <summary>
        /// Resolves the guid to a path first. An empty result is thrown as a PipelinePilotException
        /// so that it reaches the same catch and gives false, just like a path whose component info
        /// cannot be read.
        /// </summary>
        public bool CheckProtocolExistsByGuid(string p_guid)
        {
            try
            {
                string p_fullProtocolPath = GetProtocolsPathFromGuid(p_guid);
                if (String.IsNullOrWhiteSpace(p_fullProtocolPath))
                {
                    throw new com.scitegic.proxy.PipelinePilotException("The protocol's path was not found using the guid.");
                }
                m_pipelinePilotServer.ComponentDatabase.GetComponentInfoWithGroups(p_fullProtocolPath);
                return true;
            }
            catch (com.scitegic.proxy.PipelinePilotException)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the protocol first, so a missing protocol surfaces as a DataFunctionException
        /// that names the path.
        /// </summary>
        public PipelineJob CreateJob(string p_protocolPath)
        {
            if (!CheckProtocolExists(p_protocolPath))
            {
                throw new DataFunctionException($"Protocol '{p_protocolPath}' not found");
            }
            else
            {
                return new PipelineJob(m_pipelinePilotServer.CreateJob(p_protocolPath));
            }

        }



        /// <summary>
        /// Any non-empty string returned by Run is treated as an error message and thrown.
        /// Otherwise the method polls every 500 ms and calls the callback before each IsRunning
        /// check, so the callback runs at least once even if the job finishes at once.
        /// </summary>
        public void StartAndWaitJob(PipelineJob p_job, Seltezo.DataFunctionCore.PipelineClient.WaitCheckFunction p_function)
        {
            string l_result = p_job.Run();
            if (!string.IsNullOrEmpty(l_result))
            {
                throw new DataFunctionException(l_result);
            }

            do
            {
                Thread.Sleep(500);
                p_function();

            } while (p_job.IsRunning());

            // Reached only after the polling loop ends normally; each path recorded by UploadFile
            // is deleted through the remote file manager.
            foreach (string l_path in m_filesUploaded)
            {
                m_pipelinePilotServer.RemoteFileManager.DeleteFile(l_path);
            }

        }

        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Credential login; like the session-ID overload, it returns null on success or an error
        /// message otherwise.
        /// </summary>
        public string Login(String p_url, String p_username, String p_password)
        {
            return InitPipelinePilotServer(p_url, null, p_username, p_password, false);
        }

        public string Login(String p_url, String p_sessionID)
        {
            return InitPipelinePilotServer(p_url, p_sessionID, null, null, true);
        }

        /// <summary>
        /// Tries three sources in order, each only if the previous one did not authenticate: the
        /// preference's session ID, the session ID read from the document, and, in dev mode only,
        /// the fixed user name and password. The messages returned by the attempts are discarded;
        /// the result is the final Authenticated state.
        /// </summary>
        public bool Login(DataFunctionConnectorPreference.Data p_preferenceModel)
        {
            this.Login(p_preferenceModel.BaseURLServer, p_preferenceModel.SessionID);
            if (!Authenticated)
            {
                this.Login(p_preferenceModel.BaseURLServer, p_preferenceModel.GetSessionIdFromDocument());
            }

            if (!Authenticated && p_preferenceModel.UseDevMode)
            {
                this.Login(p_preferenceModel.BaseURLServer, p_preferenceModel.FixedPipelineUserName, p_preferenceModel.FixedPipelineUserPassword);
            }
            return Authenticated;
        }

        /// <summary>
        /// Dropping the server object makes Authenticated false and makes Username and SessionID
        /// return null until the next login.
        /// </summary>
        public void Reset()
        {
            m_pipelinePilotServer = null;
        }

        /// <summary>
        /// Uploads into the server's user data folder with overwrite forced, then builds the remote
        /// path using the separator style the folder name already uses. For example, folder "a/b"
        /// and file "t.sbdf" give "a/b/t.sbdf", while "a\b" gives "a\b\t.sbdf".
        /// </summary>
        public String UploadFile(FileInfo p_sourcePath)
        {
            String l_xfr_dir = m_pipelinePilotServer.UserDataFolderName;
            m_pipelinePilotServer.RemoteFileManager.UploadFileForced(l_xfr_dir, p_sourcePath, true);


            char l_separatorChar;
            if (l_xfr_dir.Contains("/"))
            {
                l_separatorChar = '/';
            }
            else
            {
                l_separatorChar = '\\';
            }

            var l_uploadedPath = l_xfr_dir + l_separatorChar + p_sourcePath.Name;

            m_filesUploaded.Add(l_uploadedPath);

            return l_uploadedPath;
        }

        private string InitPipelinePilotServer(String p_url, String p_sessionID, String p_username, String p_password, bool p_useSessionID)
        {
            String l_errorMessage = null;
            if (String.IsNullOrEmpty(p_url))
            {
                return "ServerRoot preference is not set, please go to administration and set the Pipeline Pilot server.";
            }

            bool l_https = p_url.StartsWith("https://");
            if (!p_url.StartsWith("http://") && !l_https)
            {
                throw new NotSupportedException(String.Format("'{0}' uses a not supported protocol. Please use HTTP or HTTPS protocol!", p_url));
            }
            try
            {
                if (p_useSessionID)
                {
                    if (string.IsNullOrEmpty(p_sessionID))
                    {
                        return "The Pipeline Pilot session ID is empty. Please log in using View > Pipeline Pilot Login Panel. ";
                    }
                    m_pipelinePilotServer = new com.scitegic.proxy.PipelinePilotServer(p_url, p_sessionID);
                }
                else
                {
                    m_pipelinePilotServer = new com.scitegic.proxy.PipelinePilotServer(p_url, p_username, p_password);
                }
            }
            catch (PipelinePilotException ex)
            {
                // The inner exception's message is appended after " / " so the returned text also
                // carries the underlying cause.
                l_errorMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    l_errorMessage += " / " + ex.InnerException.Message;
                }

            }

            return l_errorMessage;
        }

        /// <summary>
        /// Callback type for StartAndWaitJob, invoked on each 500 ms poll.
        /// </summary>
        public delegate void WaitCheckFunction();
    }
}
