/*
 * Backs a custom 3D viewer panel that fetches the protein and ligand structure attachments for one
 * LiveDesign table cell and returns them as text poses for display. GetLiveDesignThreedPoses
 * resolves the entity id and the 3D structure id from the cell and its table, then downloads
 * attachment files into a fresh temp directory. It converts the ligand files to SDF-tagged
 * molblocks and the protein files to PDB-tagged text, and deletes the directory afterwards. A
 * per-user record of already loaded file ids is shared with FilesStateManager, so repeated calls
 * skip files the viewer already holds. Other members dequeue start-up actions keyed by the panel's
 * session id, read or reset the per-user purge flag, and wrap results as JSON for the front end.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using log4net;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Tools;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Filters;
using Spotfire.Dxp.Application.Visuals;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Services;
using Spotfire.Dxp.Data.Import;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Persistence;
using Seltezo.DataSource.LiveDesign.Connector;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.DataSource.LiveDesign.ThreedViewer.Events;
using Seltezo.DataSource.LiveDesign.ThreedViewer.Data;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.RdkitWrapper;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.Export;
using Seltezo.LiveDesign.Client.Utils;
using Seltezo.Framework.Path;
using System.Threading;
using System.Diagnostics;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    /// <summary>
    /// 3D viewer custom panel
    /// </summary>
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class ThreedViewerCustomPanel : CustomPanel
    {
        /// <summary>
        /// Static, so every panel instance logs through the same logger; the static JSON helpers
        /// below also rely on it.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(ThreedViewerCustomPanel));

        private const string SERIALIZE_ERROR_SUMMARY_MSG = "An error occurred while serializing the data.";
        private const string ERROR_SUMMARY_MSG = "An error occurred while getting the molecule from LiveDesign.";

        private const string LIVE_DESIGN_ENTITY_COLUMN_PROPERTY_NAME = "LiveDesignEntityColumn";

        private const string LIVE_DESIGN_COLUMN_ID_PROPERTY_NAME = "LiveDesignColumnId";

        /// <summary>
        /// Splits a composite cell value of the form entity id, separator, 3D id; for example
        /// "123|456" gives entity "123" and 3D id "456".
        /// </summary>
        private const string SEPARATOR_FOR_THREED_ID_AND_ENTITY_ID = "|";

        /// <summary>
        /// Format tags stored with each pose: ligands are tagged "sdf" and proteins "pdb".
        /// </summary>
        private const string SDF = "sdf";
        private const string PDB = "pdb";

        /// <summary>
        /// Notification service
        /// </summary>
        public NotificationService Notifier { get; set; }

        /// <summary>
        /// Session Id for the current LiveDesignPanel
        /// </summary>
        public string SessionId { get { return _sessionId; } }

        /// <summary>
        /// Whether the front end of the panel is ready
        /// </summary>
        public bool IsPannelFrontReady { get; set; }

        /// <summary>
        /// A field initializer runs under both constructors, so each instance, including a
        /// deserialized one, gets a new GUID. This GUID is the key used to dequeue this panel's
        /// actions from LiveDesignThreedViewerEventHub.
        /// </summary>
        private readonly string _sessionId = Guid.NewGuid().ToString();

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ThreedViewerCustomPanel() : base()
        {
            // Only this constructor resolves Notifier; the deserialization constructor leaves it
            // null, which is why the error path in GetLiveDesignThreedPoses falls back to looking
            // up the service.
            Notifier = this.GetService<NotificationService>();
        }

        /// <summary>
        /// This constructor is used when deserialising.
        /// Typically during analysis load and stored the panel was already added to the document
        /// SerializationInfo and StreamingContext are handled by the persistence version Attribute
        /// </summary>
        public ThreedViewerCustomPanel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Serialize the result of a function to JSON
        /// </summary>
        /// <param name="getResultFunc"></param>
        /// <param name="notifier"></param>
        /// <returns></returns>
        public static string SerializeToJson<T>(Func<T> getResultFunc, NotificationService notifier)
        {
            // Stays null when the function or the serialization throws, so callers receive null
            // rather than an exception.
            string jsonResult = null;

            try
            {
                // Exceptions from the supplied function are caught by the same handler as
                // serialization errors, so both produce one notification.
                var resultFunc = getResultFunc.Invoke();

                jsonResult = JsonConvert.SerializeObject(resultFunc, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                // notifier is dereferenced here with no null check, so callers must pass an
                // instance.
                notifier.AddErrorNotification("Seltezo 3D Viewer [Beta]", SERIALIZE_ERROR_SUMMARY_MSG, ex.Message);
            }

            return jsonResult;
        }

        /// <summary>
        /// Serialize the result of a function with arg to JSON
        /// </summary>
        /// <param name="getResultFunc"></param>
        /// <param name="arg"></param>
        /// <param name="notifier"></param>
        /// <returns></returns>
        public static string SerializeToJson<T, TArg>(Func<TArg, T> getResultFunc, TArg arg, NotificationService notifier)
        {
            // Same contract as the parameterless overload: null on any failure, after logging and
            // notifying.
            string jsonResult = null;

            try
            {
                var resultFunc = getResultFunc.Invoke(arg);

                jsonResult = JsonConvert.SerializeObject(resultFunc, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                notifier.AddErrorNotification("Seltezo 3D Viewer [Beta]", SERIALIZE_ERROR_SUMMARY_MSG, ex.Message);
            }

            return jsonResult;
        }


        /// <summary>
        /// Get  Live Design Threed Poses for the latest id
        /// </summary>
        /// <param name="tablePlotCellContext"></param>
        /// <param name="threedStructureId"></param>
        /// <returns></returns>
        public async Task<List<MolWithId>> GetLiveDesignThreedPoses(TablePlotCellContext tablePlotCellContext, string threedStructureId)
        {

            // Server URL, credentials, session id, token and temp folder all come from these
            // preferences and are passed to every LiveDesign call below.
            LiveDesignDataSourcePreferences prefs = LiveDesignDataSourceContext.GetPreferences(this);


            LiveDesignModel ldClient = new LiveDesignModel(prefs.TempFolder);

            var app = this.GetService<AnalysisApplication>();
            var userContext = app.GetService<UserContext>();
            string currentUsername = userContext.Username;

            Document doc = app.Document;

            // These lookups run before the try block, so a failure here propagates to the caller
            // as a faulted task rather than as a notification.
            var ldDataSource = tablePlotCellContext.TablePlot.Data.DataTableReference.GetLiveDesignDataSource();

            // The LiveDesign column id is read from a custom property on the clicked cell's data
            // column; any null along the chain ends in the exception below.
            object ldId = tablePlotCellContext?.TableColumn?.DataColumn?.Properties.GetProperty(LIVE_DESIGN_COLUMN_ID_PROPERTY_NAME);

            if (ldId == null)
            {
                throw new Exception("Error getting the LiveDesign id of the column.");
            }

            var columnId = ldId.ToString();


            var reportId = ldDataSource.LiveDesignReport;

            // The directory is created only after the id checks, so an early throw leaves nothing
            // to delete; the finally block removes it on every later path.
            var tempFolderPath = this.CreateTempDirectory();

            _logger.Info("Temporary directory created at: " + tempFolderPath);

            List<MolWithId> poses = new List<MolWithId>();

            try
            {
                // RemoveEmptyEntries drops empty parts, so "|456" yields one part and takes the
                // single-id branch. A value with three parts, such as "1|2|3", matches neither
                // branch: entityId stays null and threedStructureId keeps the whole string.
                string[] thdStructIds = threedStructureId.Split(new string[] { SEPARATOR_FOR_THREED_ID_AND_ENTITY_ID }, StringSplitOptions.RemoveEmptyEntries);
                string entityId = null;

                if(thdStructIds.Length == 2)
                {
                    // The 3d id is prefixed by the entity id, we can skip the getting of the entity id
                    entityId = thdStructIds[0];
                    threedStructureId = thdStructIds[1];
                }
                else if(thdStructIds.Length == 1)
                {

                    // The cell holds only the 3D id, so the entity id has to be found in the same
                    // row of another column.
                    threedStructureId = thdStructIds[0];
                    // we need to get the entityId

                    //Alternative getting the id from the underlying data table
                    var rDataTable = tablePlotCellContext.TablePlot.Data.DataTableReference;

                    DataColumn dataColumnMolId = null;
                    DataColumn mainColumn = tablePlotCellContext.TableColumn.DataColumn;

                    // Every column flagged with a "true" entity property overwrites the previous
                    // match, so the last such column in table order wins.
                    foreach (DataColumn col in rDataTable.Columns)
                    {
                        if (col?.Properties[LIVE_DESIGN_ENTITY_COLUMN_PROPERTY_NAME] != null)
                        {
                            bool liveDesignEntityColumn;

                            if (Boolean.TryParse((string)col?.Properties[LIVE_DESIGN_ENTITY_COLUMN_PROPERTY_NAME], out liveDesignEntityColumn))
                            {
                                if (liveDesignEntityColumn)
                                {
                                    dataColumnMolId = col;
                                }
                            }
                        }
                    }

                    // When no column carries the flag, the id column name is obtained from
                    // LiveDesign for the report and then looked up in the table by that name.
                    if (dataColumnMolId == null)
                    {
                        var createColumnAction = await ldClient.GetIdColumnForLiveReport(reportId, prefs.LiveDesignServerUrl, prefs.Login, prefs.Password, prefs.SessionId, prefs.ApiToken);

                        dataColumnMolId = rDataTable.Columns[createColumnAction.Value.Name];
                    }

                    var tdStructDataValueCursor = DataValueCursor.Create<string>(dataColumnMolId);
                    var hitDataValueCursor = DataValueCursor.Create<string>(tablePlotCellContext.TableColumn.DataColumn);

                    // Stays empty if no row's value matches the clicked cell, and it is then
                    // passed on unchanged to the attachment request.
                    entityId = "";

                    // Rows are scanned in table order and the first row whose value in the clicked
                    // column equals the cell's value supplies the entity id. Duplicate values in
                    // that column therefore resolve to the earliest row.
                    foreach (var row in rDataTable.GetRows(tdStructDataValueCursor, hitDataValueCursor))
                    {
                        int rowNumber = row.Index;

                        string molId = tdStructDataValueCursor.CurrentValue;

                        string hit = hitDataValueCursor.CurrentValue;

                        if (hit == ((string)tablePlotCellContext.DataValue.ValidValue))
                        {
                            entityId = molId ?? "";
                            break;
                        }
                    }
                }

                var chemViewer = this.GetService<ApplicationThread>();
                var preferenceService = this.GetService<PreferenceManager>();

                Stopwatch Timer = new Stopwatch();
                Timer.Start();
                // Fetches the attachment metadata for the entity and the 3D id; the files
                // themselves are downloaded per attachment below.
                var structures = await ldClient.GetStructureAttachmentsByEntityId(prefs.LiveDesignServerUrl, prefs.Login, prefs.Password, prefs.SessionId, prefs.ApiToken, entityId, threedStructureId);
                Timer.Stop();
                _logger.Debug(string.Format("ThreedViewerCustomPanel All Elapsed Time for the export of the structure attachements: ldClient.GetStructureAttachments: {0} ms; {1}", Timer.ElapsedMilliseconds, Timer.Elapsed));

                // Exactly one entity must come back; zero or several results throw, and the catch
                // turns that into a notification with an empty pose list.
                if (structures.Data.Count == 1)
                {


                    // Create a new folder with the molecule files
                    var dirPath = ldClient.CreateFolderStructureByEntity(tempFolderPath, entityId);

                    // Write the molecule files in the corresponding folder
                    var tdStruct = structures.Data.First(); // the structure attachment

                    // The TryGetValue results are not checked, so a missing PROTEIN or LIGAND key
                    // leaves the variable null for the loop that follows.
                    tdStruct.Value.TryGetValue(LiveDesignPropertiesName.PROTEIN, out var proteins);
                    tdStruct.Value.TryGetValue(LiveDesignPropertiesName.LIGAND, out var ligands);

                    foreach (var prot in proteins)
                    {
                        // Attachments already recorded for this user are not downloaded again.
                        // Because the temp directory is new on each call, such files are absent
                        // from it and are not returned as poses.
                        if (!FilesStateManager.IsFileLoadedInViewer(currentUsername, prot.Id))
                        {
                            Stopwatch timer = new Stopwatch();
                            timer.Start();

                            await ldClient.GetAttachmentFileWithPrefixAndWriteIt(prefs.LiveDesignServerUrl, prefs.Login, prefs.Password, prefs.SessionId, prefs.ApiToken, prot, dirPath, LiveDesignPropertiesName.PROTEIN);

                            timer.Stop();
                            _logger.Debug(string.Format("ThreedViewerCustomPanel All Elapsed Time exporting protein file: {0} ms; {1}", timer.ElapsedMilliseconds, timer.Elapsed));

                            // Recorded only after the write completes, so a failed download is
                            // retried on the next call.
                            FilesStateManager.AddFileLoadedInViewer(currentUsername, prot.Id);
                        }
                    }

                    foreach (var lig in ligands)
                    {

                        if (!FilesStateManager.IsFileLoadedInViewer(currentUsername, lig.Id))
                        {

                            Stopwatch timer = new Stopwatch();
                            timer.Start();

                            await ldClient.GetAttachmentFileWithPrefixAndWriteIt(prefs.LiveDesignServerUrl, prefs.Login, prefs.Password, prefs.SessionId, prefs.ApiToken, lig, dirPath, LiveDesignPropertiesName.LIGAND);

                            timer.Stop();
                            _logger.Debug(string.Format("ThreedViewerCustomPanel All Elapsed Time exporting ligand file: {0} ms; {1}", timer.ElapsedMilliseconds, timer.Elapsed));

                            // Same bookkeeping as for proteins, keyed by the ligand attachment id.
                            FilesStateManager.AddFileLoadedInViewer(currentUsername, lig.Id);
                        }

                    }

                }
                else
                {
                    throw new Exception("Error in function GetLiveDesignThreedPoses: The number of entities retrieved in the LiveDesign structure attachement is not equal to 1.");
                }


                //Get Json to read folder
                var folders = GetFolders(tempFolderPath);

                // Files are then classified by a case-sensitive substring match on the full path,
                // using the same prefixes that were applied when writing them.
                var allFilesInViewerLocation = GetFilesInFolder(folders[0]);
                var ligandFiles = allFilesInViewerLocation.FindAll(el => el.Contains("LIGAND"));
                var proteinFiles = allFilesInViewerLocation.FindAll(el => el.Contains("PROTEIN"));

                Stopwatch MyWatch2 = new Stopwatch();
                MyWatch2.Start();
                Stopwatch MySDFWatch = new Stopwatch();
                MySDFWatch.Start();
                // Convert files to molblock
                RdkitPythonWrapper wrapper = new RdkitPythonWrapper();
                // Each ligand file is converted from MAE to a molblock and stored under its file
                // name with the SDF tag.
                foreach (var ligandFile in ligandFiles)
                {
                    if (!string.IsNullOrEmpty(ligandFile))
                    {
                        string ligand = wrapper.ConvertMaeToMol(ligandFile, true);

                        poses.Add(new MolWithId(Path.GetFileName(ligandFile), ligand, SDF));
                    }
                }
                MySDFWatch.Stop();
                _logger.Debug(string.Format("ThreedViewerCustomPanel All Elapsed Time for ConvertMaeToMol for the ligand: {0} ms; {1}", MySDFWatch.ElapsedMilliseconds, MySDFWatch.Elapsed));


                // Each protein file is converted from MAE to PDB text and stored under its file
                // name with the PDB tag.
                foreach (var proteinFile in proteinFiles)
                {
                    if (!string.IsNullOrEmpty(proteinFile))
                    {
                        Stopwatch MySanitizeWatch = new Stopwatch();
                        MySanitizeWatch.Start();
                        // The sanitized copy is written next to the source file inside the temp
                        // directory, so it is removed along with everything else in the finally
                        // block.
                        var sanitizedFile = proteinFile + "_sanitized.mae";

                        wrapper.SanitizeMaeFile(proteinFile, sanitizedFile);

                        MySanitizeWatch.Stop();
                        _logger.Debug(string.Format("ThreedViewerCustomPanel All Elapsed Time for sanitize for protein: {0} ms; {1}", MySanitizeWatch.ElapsedMilliseconds, MySanitizeWatch.Elapsed));


                        string convertedMaeToPdb = wrapper.ConvertMaeToPdb(proteinFile, true);

                        poses.Add(new MolWithId(Path.GetFileName(proteinFile), convertedMaeToPdb, PDB));
                    }
                }
                MyWatch2.Stop();
                _logger.Debug(string.Format("ThreedViewerCustomPanel All Elapsed Time for Convert to Mol + sanitize for (protein + ligand): {0} ms; {1}", MyWatch2.ElapsedMilliseconds, MyWatch2.Elapsed));
            }
            catch (Exception e)
            {
                // Any failure inside the try is logged and notified, and the poses collected
                // before the failure are still returned, so the result can be partial or empty.
                _logger.Error(e);

                (Notifier ?? this.GetService<NotificationService>()).AddErrorNotification("Seltezo 3D Viewer [Beta]", ERROR_SUMMARY_MSG, e.Message + Environment.NewLine + e.StackTrace);
            }
            finally
            {
                // Runs on success and on failure, so downloaded and converted files never outlive
                // the call.
                DeleteTempDirectory(tempFolderPath);
            }

            return poses;
        }



        /// <summary>
        /// Dequeue the action to run on start
        /// </summary>
        /// <returns></returns>
        public ConnectorAction GetActionOnStart()
        {
            // Removes the pending start-up action for this panel's session id, so each action is
            // returned once.
            return LiveDesignThreedViewerEventHub.DequeueOnStartAction(_sessionId);
        }
       

        /// <summary>
        /// Get the molecules to update
        /// </summary>
        /// <returns></returns>
        public ConnectorAction GetMoleculesToUpdate()
        {
            // Reads the same per-session start-up queue as GetActionOnStart, so both methods
            // consume from it.
            return LiveDesignThreedViewerEventHub.DequeueOnStartAction(_sessionId);
        }

        /// <summary>
        /// Return the state, either if the pannel cache is to be purged or not
        /// And set back the pannel state to not be expected to purge its cache
        /// This option is available for the user in the preferences
        /// </summary>
        /// <returns></returns>
        public bool GetAndResetPurgeState()
        {
            UserContext userContext = this.GetService<UserContext>();
            string currentUsername = userContext.Username;
            // Defaults to true, so a failed read of the stored state reports that a purge is
            // needed.
            bool purge = true;

            try
            {
                purge = LockPurgeThreedViewerState.ReadPurgeThreedViewerState(currentUsername);

                // Clears the flag after reading it, so the purge is reported only once per setting
                // of the flag; if the read throws, the flag is left as stored.
                if (purge)
                {
                    LockPurgeThreedViewerState.WritePurgeThreedViewerState(currentUsername, false);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return purge;
        }

        /// <summary>
        /// Return the state, either if the pannel cache is to be purged or not
        /// This option is available for the user in the preferences
        /// </summary>
        /// <returns></returns>
        public bool GetPurgeState()
        {
            UserContext userContext = this.GetService<UserContext>();
            string currentUsername = userContext.Username;
            // Read-only variant: the flag is not cleared, and a failed read also reports true.
            bool purge = true;

            try
            {
                purge = LockPurgeThreedViewerState.ReadPurgeThreedViewerState(currentUsername);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return purge;
        }


        /// <summary>
        /// Get all files in a folder and its subfolders
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public List<string> GetFilesInFolder(string folderPath)
        {
            // Throws instead of returning an empty list when the folder is missing.
            if (!Directory.Exists(folderPath))
            {
                throw new DirectoryNotFoundException("The specified folder does not exist: " + folderPath);
            }

            // Retrieve all file paths in the specified folder and its subfolders
            string[] filePaths = Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories);


            // The recursive search means files in nested subfolders are included; an empty folder
            // yields an empty list.
            return filePaths.ToList();
        }

        /// <summary>
        /// This method retrieves directories from a given path
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public static List<string> GetFolders(string directoryPath)
        {
            // Returns only the immediate subdirectories in the order the file system gives them; a
            // missing directory throws.
            if (Directory.Exists(directoryPath))
            {
                // Get folders paths in the current directory
                string[] folders = Directory.GetDirectories(directoryPath);
                return new List<string>(folders);
            }
            else
            {
                throw new DirectoryNotFoundException("Directory '" + directoryPath + "' not found.");
            }
        }


        /// <summary>
        /// Create a temporary directory at the root of Seltezo Live Design preferences TemmFolder
        /// </summary>
        /// <returns></returns>
        public string CreateTempDirectory()
        {
            // The configured temp folder is validated before use, and each call gets its own
            // GUID-named subdirectory, so concurrent calls do not share files.
            var root = TempPathUtils.ValidateAndGetTempFolder(LiveDesignDataSourceContext.GetPreferences(this).TempFolder);
            var guid = Guid.NewGuid().ToString();

            var tempDirectoryPath = Path.Combine(root, guid);

            Directory.CreateDirectory(tempDirectoryPath);

            return tempDirectoryPath;
        }

        /// <summary>
        /// Delete a temporary directory
        /// </summary>
        /// <param name="path"></param>
        public void DeleteTempDirectory(string path)
        {
            // Errors are logged and swallowed so that a cleanup failure in a finally block does
            // not replace the original result or exception.
            try
            {
                if (Directory.Exists(path))
                {
                    // Recursive delete removes the entity folders, downloads and sanitized copies
                    // in one step.
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in function DeleteTempDirectory");
                _logger.Error(ex);
            }
        }

    }
}
