using log4net;
using Newtonsoft.Json;
using Seltezo.LiveDesign.Client.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Seltezo.LiveDesign.Client.Export;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Provides methods to interact with the LiveDesign API, including exporting threed structures,
    /// retrieving pose IDs, and handling structure attachments.
    /// </summary>
    public partial class LiveDesignModel
    {
        #region public methods
        /// <summary>
        /// Retrieves a dictionary mapping entity IDs to pose IDs from a LiveDesign report.
        /// This method maps the LiveDesign Report to a 'dictionary' made of 
        /// key: 'EntityId' value: 'Pose id'.
        /// Entity Ids are designated by the predefined columns. Pose ids are contained either in a third column or in the entity id column 
        /// You need 360 000 timeout in ms at least to be sure that the client will not timeout coz of the join
        /// </summary>
        /// <param name="reportId">The ID of the report.</param>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login for authentication.</param>
        /// <param name="password">The password for authentication.</param>
        /// <param name="jSessionId">The session ID for authentication.</param>
        /// <param name="apiToken">The API token for authentication.</param>
        /// <param name="filterEntityIds">A list of entity IDs to filter the results.</param>
        /// <param name="threedColumnId">The ID of the 3D column.</param>
        /// <param name="timeoutInMs">The timeout for HTTP client in milliseconds. Default is 360,000 ms.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A dictionary mapping entity IDs to pose IDs.</returns>
        public virtual async Task<Dictionary<string, string>> GetPoseIds(string reportId, string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, List<string> filterEntityIds, string threedColumnId, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

            try
            {

                // We extract the columns corresponding to the ID of the entity (compound) where there is the ligand-protein complex
                var entityIdColumn = await GetIdColumnForLiveReport(reportId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                // Normally there is no Exception because it has been added by us in the DataModel, weaker verification can be added, the exception message would not be the same if there is no column or more than 1
                int entityIdColumnInt = entityIdColumn.Key;
                // The 3D column id can be something like 634 => That would mean that it is the 634th element of "displayed_columns" in the JSON extracted from the report

                int columnId;
                // Null or empty means "use the first 3D column of the report"; any other value
                // must parse as an int column index.
                if (string.IsNullOrEmpty(threedColumnId))
                {
                    // If there is no argument for the threedcolumnId then we get the first threed column of the report
                    KeyValuePair<int, LiveDesignColumnMetaData> first3DidColumnForLiveReport = await GetFirst3DidColumnForLiveReport(reportId, liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                    columnId = first3DidColumnForLiveReport.Key;
                }
                else if (!int.TryParse(threedColumnId, out columnId))
                {
                    // A non-numeric threedColumnId becomes -1 so it falls into the same error as a
                    // missing 3D column.
                    columnId = -1;
                }

                // -1 is the sentinel for "no usable 3D column"; it is reached from an unparsable
                // argument, and also if GetFirst3DidColumnForLiveReport returns a key of -1.
                if (columnId == -1)
                {
                    throw new Exception("Error on getting the column id of the LiveDesign 3D column.");
                }

                // From a LiveDesign report with a column id computes a dictionary where the key is an entity id ( = LiveDesign compound id) and the values are a list of threed ids.
                Dictionary<string, string> threedIdPerEntityId =
                    await GetThreedIdsFromLiveReportColumn(reportId, entityIdColumnInt, columnId, liveDesignServerUrl, login, password, jSessionId, apiToken, filterEntityIds, timeoutInMs, timeoutToken).ConfigureAwait(false);

                return threedIdPerEntityId;

            }
            finally
            {
                // Disposal runs on both return and throw; the null check covers an initializer
                // that returns no source.
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Retrieves structure attachments for proteins based on the provided pose IDs.
        /// </summary>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="poseIds">A dictionary mapping entity IDs to pose IDs.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 6 minutes).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A Task representing the asynchronous operation. The result is a ParsedStructureAttachment object containing the retrieved structure attachments.</returns>
        public virtual async Task<ParsedStructureAttachment> GetStructureAttachmentsForProteins(string liveDesignServerUrl, string login, string password, string jSessionId, string apiToken, Dictionary<string, string> poseIds, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            return await GetStructuresOfTheProteinFromPoses(liveDesignServerUrl, login, password, jSessionId, apiToken, poseIds, timeoutInMs, cancellationToken).ConfigureAwait(false);
        }


        /// <summary>
        /// Retrieves structure attachments for ligands based on the provided pose IDs.
        /// </summary>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="poseIds">A dictionary mapping entity IDs to pose IDs.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 360,000 ms).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A Task representing the asynchronous operation. The result is a ParsedStructureAttachment object containing the retrieved structure attachments.</returns>
        public virtual async Task<ParsedStructureAttachment> GetStructureAttachmentsForLigands(string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, Dictionary<string, string> poseIds, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {

            return await GetStructuresOfTheligandFromPoses(liveDesignServerUrl, login, password, jSessionId, apiToken, poseIds, timeoutInMs, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Retrieves the structures of the protein from the specified poses.
        /// </summary>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="poseIds">The dictionary of pose IDs and their corresponding protein IDs.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 360,000).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the parsed structure attachment.</returns>
        protected virtual async Task<ParsedStructureAttachment> GetStructuresOfTheProteinFromPoses(string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, Dictionary<string, string> poseIds, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            ParsedStructureAttachment data = new ParsedStructureAttachment();
            // Entities are fetched one at a time in dictionary order; one failed request stops the
            // loop and discards all structures gathered so far.
            foreach (var poseInfo in poseIds)
            {
                var entityId = poseInfo.Key;
                var proteinIdInfo = poseInfo.Value;
                // Only the part before the first ';' is the protein pose; for "635;634" this is
                // 635. A value without ';' is used whole.
                var proteinId = proteinIdInfo.Split(';')[0];
                var liveDesignThreedStructureProtein = await GetThreedStructureByPoseId(proteinId,
                    liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

                data.AddProtein(entityId, liveDesignThreedStructureProtein);

            }
            return data;
        }

        /// <summary>
        /// Retrieves structures of ligands from specified poses.
        /// </summary>
        /// <param name="liveDesignServerUrl">LiveDesign server URL.</param>
        /// <param name="login">Login username.</param>
        /// <param name="password">Login password.</param>
        /// <param name="jSessionId">JSession ID.</param>
        /// <param name="apiToken">API token.</param>
        /// <param name="poseIds">Dictionary of pose IDs.</param>
        /// <param name="timeoutInMs">Timeout in milliseconds (default is 360,000).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Parsed structure attachment.</returns>
        protected virtual async Task<ParsedStructureAttachment> GetStructuresOfTheligandFromPoses(string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, Dictionary<string, string> poseIds, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            ParsedStructureAttachment data = new ParsedStructureAttachment();

            // Sequential per entity; a thrown fetch or parse error drops the whole partial result.
            foreach (var poseInfo in poseIds)
            {
                var entityId = poseInfo.Key;
                var poseIdInfo = poseInfo.Value;
                var posInfos = poseIdInfo.Split(';');

                // Two parts means "proteinId;ligandId", so index 1 is the ligand pose, e.g.
                // "635;634" fetches ligand 634. Values with three or more parts match neither
                // branch and add no ligand for that entity.
                if (posInfos.Length == 2)
                {
                    // Happens for docking
                    var poseId = posInfos[1];
                    var liveDesignThreedStructureLigand = await GetThreedStructureByPoseId(poseId,
                                        liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);
                    data.AddLigand(entityId, liveDesignThreedStructureLigand);

                }
                else if (posInfos.Length == 1)
                {
                    if (int.TryParse(posInfos[0], out int val))
                    {
                        // A single-part pose id is treated as the protein pose; the ligand is
                        // fetched from the id one below it, e.g. "635" fetches ligand pose 634.
                        // Non-numeric single ids throw below.
                        int id = val - 1;
                        var liveDesignThreedStructureLigand = await GetThreedStructureByPoseId(id.ToString(),
                        liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);
                        data.AddLigand(entityId, liveDesignThreedStructureLigand);
                    }
                    else
                    {
                        //Happens for merge in case of a ligand join
                        throw new Exception("An Exception occured while parsing the LiveDesign protein pose id. The pose id could not be parsed into an integer from a string. Protein pose Id:" + poseIdInfo);
                    }
                }

            }

            return data;
        }


        /// <summary>
        /// Handles LiveDesign threed IDs by retrieving structure attachments for each pose ID.
        /// Dispatch in Ligands and proteins.
        /// </summary>
        /// <param name="liveDesignServerUrl">The LiveDesign server URL.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="poseIds">The dictionary of pose IDs and their corresponding entity IDs.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 6 minutes).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A Task representing the asynchronous operation. The Task result contains the parsed structure attachment.</returns>
        protected virtual async Task<ParsedStructureAttachment> HandleLiveDesignThreedIDs(string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, Dictionary<string, string> poseIds, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            ParsedStructureAttachment data = new ParsedStructureAttachment();
            foreach (var poseInfo in poseIds)
            {
                var entityId = poseInfo.Key;
                var poseId = poseInfo.Value;

                await HandleSplitPoseId(liveDesignServerUrl, login, password, jSessionId, apiToken, data, poseId, entityId, timeoutInMs, cancellationToken).ConfigureAwait(false);
            }
            return data;
        }

        /// <summary>
        /// Handles the splitting of a pose ID into protein pose ID and ligand pose ID.
        /// </summary>
        /// <param name="liveDesignServerUrl">The LiveDesign server URL.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The password.</param>
        /// <param name="jSessionId">The session ID.</param>
        /// <param name="apiToken">The API token.</param>
        /// <param name="result">The parsed structure attachment result.</param>
        /// <param name="poseId">The pose ID to be split.</param>
        /// <param name="entityId">The entity ID.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 6 minutes).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        protected virtual async Task HandleSplitPoseId(string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, ParsedStructureAttachment result, string poseId, string entityId, int timeoutInMs = 6 * 60 * 1000, CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

            try
            {
                // The exception is built up front so the no-match case can throw it with the
                // original, untrimmed pose id in the message.
                var innerException = new Exception("An Exception occured while parsing the LiveDesign protein pose id. The pose id could not be splitted into a protein pose Id and a ligand pose Id,"
                                                              + " here is the initial poseId:" + poseId);

                var currentPoseId = poseId.Trim();
                // Each numeric match in the trimmed id is treated as a separate pose id; the count
                // decides the branch: none throws, one is a protein with its ligand at id - 1, two
                // or more are dispatched by structure type.
                MatchCollection matches = NumericRegex.Matches(currentPoseId);

                // No numeric part at all means the pose id cannot be split, so the prepared
                // exception is thrown.
                if (matches.Count == 0)
                {
                    throw innerException;
                }

                if (matches.Count == 1)
                {
                    var matchStr = matches[0].Value;

                    // 1st Pose Id is the protein
                    var protein = await GetThreedStructureByPoseId(matchStr,
                        liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);

                    // The protein is stored before the ligand id is derived, so on the parse
                    // failure below result already holds this entity's protein.
                    result.AddProtein(entityId, protein);

                    // Get the 2nd pose Id which should be the ligand
                    if (int.TryParse(protein.Id, out int val))
                    {
                        // Protein and ligand poses are read as consecutive ids with the ligand one
                        // lower: a protein id of "42" makes the ligand request for "41". If
                        // protein.Id is not an integer, the else branch throws after the protein
                        // has already been added to result.
                        int id = val - 1;
                        var ligand = await GetThreedStructureByPoseId(id.ToString(),
                        liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);
                        result.AddLigand(entityId, ligand);
                    }
                    else
                    {
                        //Happens for merge in case of a ligand join
                        throw new Exception("An Exception occured while parsing the LiveDesign protein pose id. The pose id could not be parsed into an integer from a string. Protein pose Id:" + poseId);
                    }
                }
                else
                if (matches.Count >= 2)
                {
                    // This can only appear in case of merge
                    foreach (Match match in matches)
                    {
                        var matchStr = match.Value;

                        var structure = await GetThreedStructureByPoseId(matchStr,
                            liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, timeoutToken).ConfigureAwait(false);

                        // Structures whose type is neither protein nor ligand are skipped without
                        // error.
                        if (structure.StructureType == LiveDesignPropertiesName.PROTEIN) // Not exactly the same value that the 3d Studies property, but it is on purpose
                        {
                            result.AddProtein(entityId, structure);
                        }
                        else if (structure.StructureType == LiveDesignPropertiesName.LIGAND)
                        {
                            result.AddLigand(entityId, structure);
                        }
                    }

                }


            }
            finally
            {
                // Disposed whether the pose handling returns or throws.
                timeoutCts?.Dispose();
            }


        }
        #region export methods
        /// <summary>
        /// Exports LiveDesign threed poses into files.
        /// This method gets the pose files from an entity Id and pose Id.
        /// Sanitize urls always end by livedesign 
        /// You can define your own arbitrary entity Ids and pose Ids.     
        /// It uses the same API as the exports tab view of Biologics LiveDesign.
        /// </summary>
        /// <param name="folderPath">The path to the folder where the files will be exported.</param>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="entityId">The entity ID.</param>
        /// <param name="poseId">The pose ID.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 360,000 ms).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public virtual async Task ExportLiveDesignThreedPoseIntoFiles(string folderPath, string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, string entityId, string poseId, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            var dataAttachments = await GetStructureAttachmentsByEntityId(liveDesignServerUrl, login, password, jSessionId, apiToken,
                entityId, poseId, timeoutInMs, cancellationToken).ConfigureAwait(false);
            
            foreach (var entityAttachments in dataAttachments.Data)
            {
                var entityIdKey = entityAttachments.Key;
                var entityIdFolderPath = CreateFolderStructureByEntity(folderPath, entityIdKey);

                // This foreach loop has only one element but this is for coherence purposes
                var ligands = entityAttachments.Value[LiveDesignPropertiesName.LIGAND];
                // Each ligand is written with the LIGAND prefix so ligand and protein files of one
                // entity do not collide in the same folder.
                foreach (var ligand in ligands)
                {
                    await GetAttachmentFileWithPrefixAndWriteIt(liveDesignServerUrl, login, password, jSessionId, apiToken, ligand, entityIdFolderPath, prefix: LiveDesignPropertiesName.LIGAND, timeoutInMs, cancellationToken).ConfigureAwait(false);

                }
                // This foreach loop has only one element but this is for coherence purposes
                var proteins = entityAttachments.Value[LiveDesignPropertiesName.PROTEIN];
                foreach (var protein in proteins)
                {
                    await GetAttachmentFileWithPrefixAndWriteIt(liveDesignServerUrl, login, password, jSessionId, apiToken, protein, entityIdFolderPath, prefix: LiveDesignPropertiesName.PROTEIN, timeoutInMs, cancellationToken).ConfigureAwait(false);

                }
            }


        }


        /// <summary>
        /// Exports LiveDesign threed poses into files.
        /// This method gets the pose files from the Pose Ids.
        /// Sanitize urls always end by livedesign
        /// You can define your own arbitrary entity Ids and pose Ids.       
        /// It uses the same API as the exports tab view of Biologics LiveDesign.
        /// </summary>
        /// <param name="folderPath">The path to the folder where the files will be exported.</param>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="poseIds">A dictionary containing entity IDs and corresponding pose IDs.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 6 minutes).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public virtual async Task ExportLiveDesignThreedPosesIntoFiles(string folderPath, string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, Dictionary<string, string> poseIds, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            var dataAttachments = await GetStructureAttachments(liveDesignServerUrl, login, password, jSessionId, apiToken,
                poseIds, timeoutInMs, cancellationToken).ConfigureAwait(false);
            foreach (var entityAttachments in dataAttachments.Data)
            {
                var entityIdKey = entityAttachments.Key;
                var entityIdFolderPath = CreateFolderStructureByEntity(folderPath, entityIdKey);

                // This foreach loop has only one element but this is for coherence purposes
                var ligands = entityAttachments.Value[LiveDesignPropertiesName.LIGAND];
                foreach (var ligand in ligands)
                {
                    await GetAttachmentFileWithPrefixAndWriteIt(liveDesignServerUrl, login, password, jSessionId, apiToken, ligand, entityIdFolderPath, prefix: LiveDesignPropertiesName.LIGAND, timeoutInMs, cancellationToken).ConfigureAwait(false);

                }
                // This foreach loop has only one element but this is for coherence purposes
                var proteins = entityAttachments.Value[LiveDesignPropertiesName.PROTEIN];
                foreach (var protein in proteins)
                {
                    await GetAttachmentFileWithPrefixAndWriteIt(liveDesignServerUrl, login, password, jSessionId, apiToken, protein, entityIdFolderPath, prefix: LiveDesignPropertiesName.PROTEIN, timeoutInMs, cancellationToken).ConfigureAwait(false);

                }
            }



        }

        /// <summary>
        /// Retrieves the structure attachment file with the specified prefix and writes it to a file.
        /// </summary>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="structure">The structure attachment.</param>
        /// <param name="entityIdFolderPath">The folder path for the entity ID.</param>
        /// <param name="prefix">The prefix for the file name.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public virtual async Task GetAttachmentFileWithPrefixAndWriteIt(string liveDesignServerUrl,
            string login, string password, string jSessionId, string apiToken,
            StructureAttachment structure,
            string entityIdFolderPath, string prefix = "", int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            ( CancellationToken timeoutToken, CancellationTokenSource timeoutCts) =  await InitializeClientAndGetTimeoutToken(liveDesignServerUrl,login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

            try
            {
                // File name is prefix + separator + structure id, then the extension is forced to
                // .mae; ChangeExtension replaces any dot-suffix already in the id.
                var filename = prefix + LiveDesignPropertiesName.SEPARATOR_FOR_FILENAMES + structure.Id;
                var maeFilePath = Path.Combine(entityIdFolderPath, filename);
                // .mae is the only supported format
                maeFilePath = Path.ChangeExtension(maeFilePath, "mae");
                // "COMPRESSED_DATA_HASH" selects the attachment property downloaded for the pose;
                // the string exports use the same key.
                await GetAttachmentFileAndWriteIt(structure.Id, maeFilePath, liveDesignServerUrl, login, password, jSessionId,
                                        apiToken, "COMPRESSED_DATA_HASH", timeoutInMs, timeoutToken).ConfigureAwait(false);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }


        /// <summary>
        /// Exports LiveDesign ligand files to the specified folder.
        /// </summary>
        /// <param name="folderPath">The path to the folder where the files will be exported.</param>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="entityId">The ID of the entity.</param>
        /// <param name="poseId">The ID of the pose.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 6 minutes).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public virtual async Task ExportLiveDesignLigandIntoFiles(string folderPath, string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, string entityId, string poseId, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, string> { { entityId, poseId } };
            var dataAttachments = await GetStructureAttachmentsForLigands(liveDesignServerUrl, login, password, jSessionId, apiToken,
                data, timeoutInMs, cancellationToken).ConfigureAwait(false);

            // Only a single-entity result is exported; any other count writes nothing and returns
            // normally.
            if (dataAttachments.Data.Count == 1)
            {
                var entityAttachments = dataAttachments.Data.First();
                // The folder is named from the caller's entityId, not from the key in the result.
                var entityIdFolderPath = CreateFolderStructureByEntity(folderPath, entityId);

                var ligands = entityAttachments.Value[LiveDesignPropertiesName.LIGAND];
                foreach (var ligand in ligands)
                {
                    await GetAttachmentFileWithPrefixAndWriteIt(liveDesignServerUrl, login, password, jSessionId, apiToken, ligand, entityIdFolderPath, prefix: LiveDesignPropertiesName.LIGAND, timeoutInMs, cancellationToken).ConfigureAwait(false);

                }

            }


        }
        /// <summary>
        /// Exports a LiveDesign protein into files.
        /// </summary>
        /// <param name="folderPath">The path to the folder where the files will be exported.</param>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="entityId">The ID of the LiveDesign entity.</param>
        /// <param name="poseId">The ID of the LiveDesign pose.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 6 minutes).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public virtual async Task ExportLiveDesignProteinIntoFiles(string folderPath, string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, string entityId, string poseId, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, string> { { entityId, poseId } };
            var dataAttachments = await GetStructureAttachmentsForProteins(liveDesignServerUrl, login, password, jSessionId, apiToken,
                            data, timeoutInMs, cancellationToken).ConfigureAwait(false);
            foreach (var entityAttachments in dataAttachments.Data)
            {

                // As above, the folder comes from the requested entityId rather than the result
                // key.
                var entityIdFolderPath = CreateFolderStructureByEntity(folderPath, entityId);

                // This foreach loop has only one element but this is for coherence purposes
                var proteins = entityAttachments.Value[LiveDesignPropertiesName.PROTEIN];
                foreach (var protein in proteins)
                {
                    await GetAttachmentFileWithPrefixAndWriteIt(liveDesignServerUrl, login, password, jSessionId, apiToken, protein, entityIdFolderPath, prefix: LiveDesignPropertiesName.PROTEIN, timeoutInMs, cancellationToken).ConfigureAwait(false);

                }
            }


        }


        /// <summary>
        /// Creates a folder structure based on the given folder path and entity ID.
        /// </summary>
        /// <param name="folderPath">The path to the folder where the structure will be created.</param>
        /// <param name="entityId">The ID of the entity.</param>
        /// <returns>The full path of the created folder structure.</returns>
        public virtual string CreateFolderStructureByEntity(string folderPath, string entityId)
        {
            // entityId becomes a path segment as given; a value with path separators or invalid
            // characters changes or breaks the target path.
            string newFolderPath = Path.Combine(folderPath, entityId);

            try
            {
                // Create the new directory
                System.IO.Directory.CreateDirectory(newFolderPath);
                // The creation is logged at Error level, so it appears even when lower levels are
                // filtered out.
                Logger.Error($"Directory created at: {newFolderPath}");
            }
            catch (Exception ex)
            {
                // The original exception is reduced to its message; its type and stack trace are
                // not kept.
                throw new Exception($"An error occurred while creating folder at {newFolderPath}: {ex.Message}");
            }
            return newFolderPath;

        }

        /// <summary>
        /// Exports LiveDesign threed poses as strings.
        /// </summary>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="poseIds">A dictionary of entity IDs and their corresponding pose IDs.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 6 minutes).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains a parsed structure attachment files object.</returns>
        public virtual async Task<ParsedStructureAttachmentFiles<string>> ExportLiveDesignThreedPosesAsString(string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, Dictionary<string, string> poseIds, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await  InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

            try
            {
                var result = new ParsedStructureAttachmentFiles<string>();
                // The listing call gets the caller's token rather than timeoutToken, so only the
                // downloads below are bound by the timeout token created here.
                var dataAttachments = await GetStructureAttachments(liveDesignServerUrl, login, password, jSessionId, apiToken,
                    poseIds, timeoutInMs, cancellationToken).ConfigureAwait(false);
                foreach (var attachment in dataAttachments.Data)
                {
                    var entityId = attachment.Key;
                    var structuresForLigands = attachment.Value[LiveDesignPropertiesName.LIGAND];
                    var structuresForProteins = attachment.Value[LiveDesignPropertiesName.PROTEIN];

                    foreach (var ligand in structuresForLigands)
                    {
                        var file = await GetAttachmentFileAsString(ligand.Id, liveDesignServerUrl, login, password, jSessionId,
                                                apiToken, "COMPRESSED_DATA_HASH", timeoutInMs, timeoutToken).ConfigureAwait(false);
                        // Ligand and protein contents are stored under the same entity id they
                        // came from.
                        result.AddLigand(entityId, file);
                    }
                    foreach (var protein in structuresForProteins)
                    {
                        var file = await GetAttachmentFileAsString(protein.Id, liveDesignServerUrl, login, password, jSessionId,
                                               apiToken, "COMPRESSED_DATA_HASH", timeoutInMs, timeoutToken).ConfigureAwait(false);
                        result.AddProtein(entityId, file);
                    }
                }
                return result;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Exports LiveDesign threed poses as a ParsedStructureAttachmentFiles stream.
        /// This method retrieves structure attachments for ligands and proteins based on the provided 
        /// poseIds dictionary. It then retrieves the attachment files as streams and adds them to the 
        /// ParsedStructureAttachmentFiles object.
        /// You can define your own arbitrary entity Ids and pose Ids.       
        /// It uses the same API as the exports tab view of Biologics LiveDesign.
        /// </summary>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username for LiveDesign.</param>
        /// <param name="password">The password for LiveDesign.</param>
        /// <param name="jSessionId">The JSession ID for LiveDesign.</param>
        /// <param name="apiToken">The API token for LiveDesign.</param>
        /// <param name="poseIds">A dictionary of entity IDs and their corresponding pose IDs.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 360,000).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A ParsedStructureAttachmentFiles that contains the exported attachments with streams.</returns>
        public virtual async Task<ParsedStructureAttachmentFiles<Stream>> ExportLiveDesignThreedPosesAsStream(string liveDesignServerUrl,
           string login, string password, string jSessionId,
           string apiToken, Dictionary<string, string> poseIds, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            ParsedStructureAttachmentFiles<Stream> result = new ParsedStructureAttachmentFiles<Stream>();

            var dataAttachments = await GetStructureAttachments(liveDesignServerUrl, login, password, jSessionId, apiToken,
                poseIds, timeoutInMs, cancellationToken).ConfigureAwait(false);

            foreach (var attachment in dataAttachments.Data)
            {
                var entityId = attachment.Key;
                var structuresForLigands = attachment.Value[LiveDesignPropertiesName.LIGAND];
                var structuresForProteins = attachment.Value[LiveDesignPropertiesName.PROTEIN];

                foreach (var ligand in structuresForLigands)
                {
                    // No timeout source is created in this method; the caller's cancellationToken
                    // is passed straight through and the streams are owned by the returned result.
                    var file = await GetAttachmentFileAsStream(ligand.Id, liveDesignServerUrl, login, password, jSessionId,
                                            apiToken, "COMPRESSED_DATA_HASH", timeoutInMs, cancellationToken).ConfigureAwait(false);
                    result.AddLigand(entityId, file);
                }
                foreach (var protein in structuresForProteins)
                {
                    var file = await GetAttachmentFileAsStream(protein.Id, liveDesignServerUrl, login, password, jSessionId,
                                           apiToken, "COMPRESSED_DATA_HASH", timeoutInMs, cancellationToken).ConfigureAwait(false);
                    result.AddProtein(entityId, file);
                }
            }


            return result;
        }

        /// <summary>
        /// Exports LiveDesign threed poses as bytes.
        /// You can define your own arbitrary entity Ids and pose Ids.     
        /// It uses the same API as the exports tab view of Biologics LiveDesign.
        /// </summary>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="poseIds">A dictionary of entity IDs and their corresponding pose IDs.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 6 minutes).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains a parsed structure attachment files.</returns>
        public virtual async Task<ParsedStructureAttachmentFiles<byte[]>> ExportLiveDesignThreedPosesAsBytes(string liveDesignServerUrl,
            string login, string password, string jSessionId,
            string apiToken, Dictionary<string, string> poseIds, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) =  await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

            try
            {
                var result = new ParsedStructureAttachmentFiles<byte[]>();

                // As in the string export, the listing runs on the caller's token; only the byte
                // downloads use timeoutToken.
                var dataAttachments = await GetStructureAttachments(liveDesignServerUrl, login, password, jSessionId, apiToken,
                    poseIds, timeoutInMs, cancellationToken).ConfigureAwait(false);

                foreach (var attachment in dataAttachments.Data)
                {
                    var entityId = attachment.Key;
                    var structuresForLigands = attachment.Value[LiveDesignPropertiesName.LIGAND];
                    var structuresForProteins = attachment.Value[LiveDesignPropertiesName.PROTEIN];

                    foreach (var ligand in structuresForLigands)
                    {
                        var file = await GetAttachmentFileAsBytes(ligand.Id, liveDesignServerUrl, login, password, jSessionId,
                                                apiToken, "COMPRESSED_DATA_HASH", timeoutInMs, timeoutToken).ConfigureAwait(false);
                        result.AddLigand(entityId, file);
                    }
                    foreach (var protein in structuresForProteins)
                    {
                        var file = await GetAttachmentFileAsBytes(protein.Id, liveDesignServerUrl, login, password, jSessionId,
                                               apiToken, "COMPRESSED_DATA_HASH", timeoutInMs, timeoutToken).ConfigureAwait(false);
                        result.AddProtein(entityId, file);
                    }
                }

                return result;
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Retrieves a threed structure by pose ID.
        /// </summary>
        /// <param name="poseId">The pose ID.</param>
        /// <param name="liveDesignServerUrl">The LiveDesign server URL.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param>
        /// <param name="apiToken">The LiveDesign API token.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The threed structure.</returns>
        public virtual async Task<LiveDesignThreedStructure> GetThreedStructureByPoseId(string poseId,
            string liveDesignServerUrl, string login, string password, string jSessionId,
            string apiToken, int timeoutInMs = 360 * 1000, CancellationToken cancellationToken = default)
        {
            (CancellationToken timeoutToken, CancellationTokenSource timeoutCts) = await InitializeClientAndGetTimeoutToken(liveDesignServerUrl, login, password, jSessionId, apiToken, timeoutInMs, cancellationToken).ConfigureAwait(false);

            try
            {
                Logger.Debug($"Connexion to livedesign server {liveDesignServerUrl} OK. Timeout is {timeoutInMs} ms");
                Logger.Debug("Getting Threed structures for Pose " + poseId + ".");
                // The path "/livedesign/api/threed_structures/" is appended after
                // SanitizeLiveDesignServerUrl, so the sanitized base must not already contain that
                // segment.
                var dataResponse = await LiveDesignHttpClient.GetAsync(SanitizeLiveDesignServerUrl(liveDesignServerUrl)
                                                             + "/livedesign/api/threed_structures/" + poseId, timeoutToken).ConfigureAwait(false);

                // Non-success status codes fail here with the pose id in the message, before any
                // JSON is parsed.
                await dataResponse.EnsureSuccessStatusCodeAndGetErrorContent("Export request for Pose " + poseId + " has ended with error").ConfigureAwait(false);
                var dataResponseString = await dataResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                var dataResponseWellFormatted = JsonConvert.DeserializeObject<LiveDesignThreedStructureDTO>(dataResponseString);
                return LiveDesignThreedStructureMapper.MapToDomain(dataResponseWellFormatted);
            }
            finally
            {
                timeoutCts?.Dispose();
            }
        }
        #endregion export methods
        #region GetPoseIDs

        // Main methods in the overall workflow

        /// <summary>
        /// Retrieves a dictionary of entity IDs and corresponding threed IDs from a LiveDesign report.
        /// The entity Ids are on the first column 
        /// </summary>
        /// <param name="reportId">The ID of the report.</param>
        /// <param name="entityColumnId">The column ID of the entity.</param>
        /// <param name="columnId">The column ID of the threed.</param>
        /// <param name="liveDesignServerUrl">The URL of the LiveDesign server.</param>
        /// <param name="login">The login username.</param>
        /// <param name="password">The login password.</param>
        /// <param name="jSessionId">The JSession ID.</param> 
        /// <param name="apiToken">The API token.</param>
        /// <param name="filterEntityIds">The list of entity IDs to filter the report.</param>
        /// <param name="timeoutInMs">The timeout in milliseconds (default is 6 minutes).</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains a dictionary of entity IDs and corresponding threed IDs.</returns>
        public virtual async Task<Dictionary<string, string>> GetThreedIdsFromLiveReportColumn(string reportId, int entityColumnId,
               int columnId, string liveDesignServerUrl,
              string login, string password, string jSessionId, string apiToken, List<string> filterEntityIds = null, int timeoutInMs = 360 * 1000,
              CancellationToken cancellationToken = default)
        {
            // We take the first index that is the first column and the one of the ID of the threedStructure
            var columnIds = new List<int> { entityColumnId, columnId };
            // Column order here is entity id then 3D id, which is why each row is read as [0] =
            // entity, [1] = pose below.
            var threedIds = await ExportLiveDesignReportAsCsv(reportId, liveDesignServerUrl, login, password, jSessionId, apiToken,
                            timeoutInMs, filterEntityIds, columnIds, cancellationToken).ConfigureAwait(false);

            //skip first row that is the header
            // We skip the first line here because it is supposed to be the headers, a more subtle check can be implemented anyway 
            var threedIds1 = threedIds.Skip(1);

            //because we only want deterministic results this has to be a dictionary
            // One entityId per threed Id
            var results = new Dictionary<string, string>();

            foreach (var entityIdToThreedId in threedIds1)
            {
                // Rows with a missing cell or an empty entity or 3D id are skipped, so entities
                // without a pose never reach the result.
                if (entityIdToThreedId.Count == 2
                    && !string.IsNullOrEmpty(entityIdToThreedId[0])
                    && !string.IsNullOrEmpty(entityIdToThreedId[1]))
                {
                    var entityId = entityIdToThreedId[0];
                    var threedId = entityIdToThreedId[1];
                    // Dictionary.Add throws ArgumentException if the same entity id appears on two
                    // rows, so a report with duplicate entity ids fails here instead of silently
                    // keeping one pose.
                    results.Add(entityId, threedId);
                }

            }
            return results;
        }


        #endregion  getPoseIDs  
        #endregion public methods
    }
}
