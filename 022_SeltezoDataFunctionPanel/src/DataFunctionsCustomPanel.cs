/*
 * Gives a Spotfire custom panel a JSON string interface for managing library data functions that
 * are backed by protocols on a pipeline server. Callers first build a ModelContext and a
 * LoginModel, both from a snapshot of the connector preferences read on the application thread.
 * They then pass these to Connect, the library queries, the protocol lookups and the create, edit,
 * delete and refresh operations. Library lookups go through LibraryManager.Search with "id::" or
 * keyword queries, while protocol details come from the PipelineClient held in the ModelContext.
 * Write operations return serialized ModificationResponseStatusDTO objects, and each of them maps
 * the library's "sufficient privileges" message to NOT_AUTHORIZED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Seltezo.DataFunction.DTO;
using Seltezo.DataFunctionCore;
using Seltezo.DataFunctionPanel.DTO;
using Seltezo.DataFunctionPanel.Mapper;
using Seltezo.DataFunctionPanel.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data.DataFunctions;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Preferences;
using Spotfire.Dxp.Framework.Services;

namespace Seltezo.DataFunctionPanel
{
    /// <summary>
    /// Custom panel persisted by Spotfire under persistence version 1.0. Apart from the static
    /// logger it declares no fields, so its persisted state is whatever the base CustomPanel holds.
    /// </summary>
    [Serializable]
    [Spotfire.Dxp.Framework.Persistence.PersistenceVersion(1, 0)]
    public sealed class DataFunctionsCustomPanel : CustomPanel
    {
        /// Creates a new instance of the custom panel.
        public DataFunctionsCustomPanel()
        {
        }
        
        /// <summary>
        /// Deserialization constructor for the [Serializable] contract. It only forwards to the
        /// base CustomPanel so that a stored document can restore the panel.
        /// </summary>
        private DataFunctionsCustomPanel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Shared by every panel instance. It records failures that are logged instead of, or as
        /// well as, being shown as notifications: logout, search, edit, create, delete and refresh
        /// errors.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(DataFunctionsCustomPanel));
    
        public string GetVersion()
        {
            // Serializes the Version object of this panel's own assembly using the shared custom
            // JSON settings, so the output shape follows those settings.
            return JsonConvert.SerializeObject(GetType().Assembly.GetName().Version, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }
        
        /// <summary>
        /// The args value is ignored. The result is always a ProtocolsHiddenRootDTO named
        /// "Protocols", the same root name that SanitizePreference falls back to and uses as a
        /// prefix.
        /// </summary>
        public string GetProtocolsHiddenRoot(string args)
        {
            return JsonConvert.SerializeObject(new ProtocolsHiddenRootDTO("Protocols"), JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        /// <summary>
        /// Builds the context that most public methods here take as input: a new PipelineClient on
        /// every call, the AnalysisApplication, and a snapshot of the connector preferences. Each
        /// call therefore yields a client with its own authentication state.
        /// </summary>
        public ModelContext CreateModelContext()
        {
            PipelineClient pipelineClient = new PipelineClient();
            AnalysisApplication analysisApplication = this.GetService<AnalysisApplication>();
            ApplicationThread applicationThread = this.GetService<ApplicationThread>();
            DataFunctionConnectorPreference.Data preferenceData = null;
            // The lambda assigns the captured preferenceData local and the constructor below uses
            // it after Invoke returns. The ModelContext therefore depends on the callback having
            // run by that point.
            applicationThread.Invoke(() =>
            {
                PreferenceManager preferenceManager = this.GetService<PreferenceManager>();
                // Forced to retrieve the preferences on UI Thread for Web usage
                preferenceData = new DataFunctionConnectorPreference.Data(preferenceManager.GetPreference<DataFunctionConnectorPreference>(), analysisApplication, true);
            });
            return new ModelContext(pipelineClient, analysisApplication, preferenceData);
        }

        /// <summary>
        /// Takes the same preference snapshot as CreateModelContext and wraps it in a LoginModel.
        /// Here every service is resolved before Invoke, so only the preference read itself runs on
        /// the application thread.
        /// </summary>
        public LoginModel CreateLoginModel()
        {
            AnalysisApplication analysisApplication = this.GetService<AnalysisApplication>();
            DataFunctionConnectorPreference.Data preferenceData = null;
            ApplicationThread applicationThread = this.GetService<ApplicationThread>();
            PreferenceManager preferenceManager = this.GetService<PreferenceManager>();
            applicationThread.Invoke(() =>
            {
                // Forced to retrieve the preferences on UI Thread for Web usage
                preferenceData = new DataFunctionConnectorPreference.Data(preferenceManager.GetPreference<DataFunctionConnectorPreference>(),
                    analysisApplication, true);
            });
            return new LoginModel(preferenceData);
        }

        /// <summary>
        /// Returns JSON with the fields error, authenticated and loginInput. loginInput holds
        /// username, serverUrl and savePassword, but never the password.
        /// </summary>
        public string Connect(ModelContext modelContext, LoginModel loginModel)
        {
            JObject resultObj;
            try
            {
                loginModel.Validate();
                // The success object is built before Process runs. If Process then throws
                // LoginInvalidException, the catch block replaces this object. Any other exception
                // type leaves the method unhandled.
                resultObj = new JObject(new JProperty("error", ""),
                    new JProperty("authenticated", true),
                    new JProperty("loginInput", new JObject(
                            new JProperty("username", loginModel.Username),
                            new JProperty("serverUrl", loginModel.ServerUrl),
                            new JProperty("savePassword", loginModel.SavePassword)
                        )
                    ));
                // Validation runs on the calling thread, but the login processing itself is
                // marshalled onto the Spotfire application thread.
                this.GetService<ApplicationThread>().Invoke(() => { loginModel.Process(modelContext, false); });
            }
            catch (LoginInvalidException e)
            {
                //Create an error message
                string title = "Login failed due to an authentication error.";
                string action = @"Please check your username and password and try again.";

                var errorMessage = new System.Text.StringBuilder(title);
                errorMessage.AppendLine();

                // Chooses the second line of the message. For example, an exception message
                // "Invalid username" contains "username", so the text becomes the title, a newline
                // and the generic action. A message such as "Server unreachable" is appended
                // unchanged after the title.
                if (e.Message.Contains("Login") || e.Message.Contains("username"))
                {
                    errorMessage.Append(action);
                }
                else
                {
                    errorMessage.Append(e.Message);
                }

                // The same text is shown in the notification and returned in the JSON error field,
                // with authenticated set to false.
                this.GetService<NotificationService>().AddErrorNotification(
                    "Seltezo Pipeline Pilot Data Functions",
                    errorMessage.ToString());

                resultObj = new JObject(new JProperty("error", errorMessage.ToString()),
                    new JProperty("authenticated", false),
                    new JProperty("loginInput", new JObject(
                            new JProperty("username", loginModel.Username), 
                            new JProperty("serverUrl", loginModel.ServerUrl), 
                            new JProperty("savePassword", loginModel.SavePassword)
                        )
                    ));
            }

            return resultObj.ToString();
        }

        /// <summary>
        /// Resets the pipeline session through a new LibraryModel built on the given context. Any
        /// exception is only logged, and the method returns true in every case, so the result never
        /// signals a failed reset.
        /// </summary>
        public bool Logout(ModelContext modelContext, LoginModel loginModel)
        {
            try
            {
                LibraryModel libraryModel = new LibraryModel(modelContext);
                libraryModel.ResetPipelineSession();
            }
            catch (Exception e)
            {
                _logger.Error("Error in the logout:" + e.Message);
            }

            return true;
        }

        /// <summary>
        /// Reports the stored login details together with whether the session ID saved in the
        /// preferences still authenticates against the server.
        /// </summary>
        public string GetAuthenticationInfo(ModelContext modelContext, LoginModel loginModel)
        {
            DataFunctionConnectorPreference.Data preferenceData = null;
            PreferenceManager preferenceManager = this.GetService<PreferenceManager>();
            AnalysisApplication analysisApplication = this.GetService<AnalysisApplication>();
            ApplicationThread applicationThread = this.GetService<ApplicationThread>();
            bool authenticated = false;
            // Both the preference read and the session check run inside the Invoke callback. The
            // locals assigned there are read once Invoke has returned.
            applicationThread.Invoke(() =>
            {
                // Forced to retrieve the preferences on UI Thread for Web usage
                preferenceData = new DataFunctionConnectorPreference.Data(preferenceManager.GetPreference<DataFunctionConnectorPreference>(),
                    analysisApplication, true);
                // Any exception from ProcessWithSessionID is swallowed, leaving authenticated
                // false while the stored details are still returned.
                try
                {
                    loginModel.ProcessWithSessionID(modelContext, preferenceData.SessionID);
                    authenticated = true;
                }
                catch
                {
                    //Can't connect the server with the preference in the document, we just return information without doing anything
                }
            });
            
            // The JSON carries the stored password from the preferences next to the server URL,
            // user name and savePassword flag. preferenceData is dereferenced here, so this relies
            // on the Invoke callback having assigned it.
            return new JObject(
                new JProperty("authenticated", authenticated), 
                new JProperty("serverUrl", preferenceData.BaseURLServer), 
                new JProperty("username", preferenceData.PipelineUserName),
                new JProperty("password", preferenceData.PipelineUserPassword),
                new JProperty("savePassword", preferenceData.SavePassword)).ToString();
        }

        /// <summary>
        /// Expects args such as {"id":"..."} and returns JSON true when the "id::" search finds at
        /// least one item. A missing id becomes null, and the query then reads just "id::".
        /// </summary>
        public string CheckIfDataFunctionExistsById(string args)
        {
            var jsonObj = JObject.Parse(args);
            var id = jsonObj["id"]?.ToString();
            LibraryManager libraryManager = this.GetService<LibraryManager>();
            LibraryItemCollection results = libraryManager.Search("id::" + id, LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
            var exists = false;
            // A null collection from Search is raised as an exception rather than treated as "not
            // found".
            if (results != null)
            {
                if (results.Count > 0)
                {
                    exists = true;
                }
            }
            else
            {
                throw new Exception("libraryManager.Search() returned a null value");
            }

            return JsonConvert.SerializeObject(exists, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }
        
        public string CheckIfDataFunctionsExistById(string args)
        {
            // Expects a JSON array of id strings and runs one library search per id.
            var ids = JArray.Parse(args).ToObject<string[]>();
            LibraryManager libraryManager = this.GetService<LibraryManager>();
            // Starts as true, so an empty id array returns true. A single id with no match turns
            // the result false, but the loop keeps searching, so a later null result still throws.
            bool result = true;
            foreach (var id in ids)
            {
                LibraryItemCollection results = libraryManager.Search("id::" + id, LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
                if (results != null)
                {
                    if (results.Count == 0)
                    {
                        result = false;
                    }
                }
                else
                {
                    throw new Exception("libraryManager.Search() returned a null value");
                }
            }
            return JsonConvert.SerializeObject(result, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        public string CheckIfAllDataFunctionsDoNotExistById(string args)
        {
            // Expects a JSON array of id strings and counts how many of them have no match in the
            // library.
            var ids = JArray.Parse(args).ToObject<string[]>();
            LibraryManager libraryManager = this.GetService<LibraryManager>();
            var count = 0;
            foreach (var id in ids)
            {
                LibraryItemCollection results = libraryManager.Search("id::" + id, LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
                if (results != null)
                {
                    if (results.Count == 0)
                    {
                        count+=1;
                    }
                }
                else
                {
                    throw new Exception("libraryManager.Search() returned a null value");
                }
            }
            // True only when every id was a miss. For example, ["a","b"] with neither found gives
            // count 2 == length 2. An empty array gives 0 == 0, which is also true.
            if (count == ids.Length)
            {
                return JsonConvert.SerializeObject(true);
            }

            return JsonConvert.SerializeObject(false, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }
        
        
        // check if the data function exists with the combination between the title, protocol path and library path in the library 
        public string CheckIfDataFunctionExistsByPath(string args)
        {
            // Expects a serialized DataFunctionWriteDTO with at least Title and LibraryPath, plus
            // a keywords string.
            var jsonObj = JObject.Parse(args);
            // The incoming "keywords" value is a single semicolon-separated string. It is replaced
            // in place by an array before ToObject maps the DTO.
            SplitTrimAndFilterKeywordsFromJsonStr(jsonObj);
            var dto = jsonObj.ToObject<DataFunctionWriteDTO>();
            LibraryManager libraryManager = this.GetService<LibraryManager>();
            // The keyword search only narrows the candidates, using the type, the _ppdf keyword
            // and the title with parentheses removed. For example, "Assay (v2)" is searched as
            // "Assay v2". The real match is the path comparison below.
            LibraryItemCollection results = libraryManager.Search(
                "type:datafunction keywords:_ppdf " + dto.Title.Replace("(","").Replace(")","") + " ",
                LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
            var exists = false;
            if (results != null)
            {
                if (results.Count > 0)
                {
                    // Builds the expected library path. For example, LibraryPath "Data/QC" and
                    // Title "Assay" give "/Data/QC/Assay" once the leading slash is added. An
                    // empty LibraryPath gives "/Assay" without the prefix step.
                    string searchPath = dto.LibraryPath + "/" + dto.Title;
                    if (!String.IsNullOrEmpty(dto.LibraryPath) && dto.LibraryPath.Substring(0, 1) != "/")
                    {
                        searchPath = "/" + searchPath;
                    }
                    
                    foreach (var result in results)
                    {
                        
                        // An exact, case-sensitive string comparison. An item whose path differs
                        // only in case or in a trailing slash does not count as existing.
                        if (result.Path == searchPath)
                        {
                            exists = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                throw new Exception("libraryManager.Search() returned a null value");
            }

            return JsonConvert.SerializeObject(exists, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }
        
        // check if the data function exists with the same id in the library 
        public string CheckIfDataFunctionIsEqual(ModelContext modelContext, string args)
        {
            // Compares the submitted DTO field by field with the library item that has the same
            // id, and returns JSON true only when all of them match. When no item has that id, it
            // returns false.
            var jsonObj = JObject.Parse(args);
            SplitTrimAndFilterKeywordsFromJsonStr(jsonObj);
            var dto = jsonObj.ToObject<DataFunctionWriteDTO>();
            LibraryManager libraryManager = this.GetService<LibraryManager>();
            LibraryItemCollection results = libraryManager.Search(
                "id::" + dto.Id, LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
            var equal = false;
            if (results != null)
            {
                if (results.Count > 0)
                {
                    LibraryModel libraryModel = new LibraryModel(modelContext);
                    // Only the first search hit is used to build the stored model that the DTO is
                    // compared against.
                    LibraryModelData libraryModelData = new LibraryModelData(results[0], libraryManager, modelContext.AnalysisApplication);
                    DataFunctionModel resultDataFunctionModel = libraryModel.CreateDataFunctionModel(libraryModelData);
                    
                    // if description is null, replace with empty string
                    if (dto.Description == null)
                    {
                        dto.Description = string.Empty;
                    }
                    
                    // if the given description is empty, compare against an empty description
                    if (dto.Description == string.Empty)
                    {
                        // Overwriting the stored description means an empty submitted description
                        // matches any stored description.
                        resultDataFunctionModel.Description = string.Empty;
                    }
                    
                    // Only the submitted description is passed through ParseDescription. The
                    // stored one is compared exactly as CreateDataFunctionModel produced it.
                    dto.Description = Parsing.ParseDescription(dto.Description);
                    
                    // if keywords are null, replace with empty list
                    if (resultDataFunctionModel.Keywords == null)
                    {
                        resultDataFunctionModel.Keywords = new List<string>();
                    }
                    if (dto.Keywords == null)
                    {
                        // When the DTO carries no keyword list, the stored list is emptied as
                        // well, so the keyword clause below holds whatever keywords were stored.
                        resultDataFunctionModel.Keywords = new List<string>();
                    }
                    
                    // Sorting both lists in place makes the comparison ignore keyword order. For
                    // example, stored ["b","a"] equals submitted ["a","b"].
                    resultDataFunctionModel.Keywords.Sort();
                    dto.Keywords?.Sort();
                    
                    // The title is compared with the model's FunctionName, and AllowCache with
                    // AllowCaching. A null DTO keyword list only passes through the second keyword
                    // alternative.
                    equal = resultDataFunctionModel.FunctionName == dto.Title &&
                            resultDataFunctionModel.ProtocolPath == dto.ProtocolPath &&
                            resultDataFunctionModel.Description == dto.Description &&
                            resultDataFunctionModel.AllowCaching == dto.AllowCache &&
                            ((dto.Keywords != null && resultDataFunctionModel.Keywords.SequenceEqual(dto.Keywords)) || (dto.Keywords == null && resultDataFunctionModel.Keywords.Count == 0));
                }
            }
            else
            {
                throw new Exception("libraryManager.Search() returned a null value");
            }

            return JsonConvert.SerializeObject(equal, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        public string CheckIfProtocolInputsOutputsAreValid(ModelContext modelContext, string args)
        {            
            // Expects args such as {"path":"..."} with the protocol path on the pipeline server.
            var jsonObj = JObject.Parse(args);
            var protocolPath = jsonObj["path"]?.ToString();
            NotificationService notificationService = modelContext.AnalysisApplication.GetService<NotificationService>();
            
            // Get the inputs/outputs of the protocol
            var pipelineProtocolInfo = modelContext.PipelineClient.GetProtocolInfo(protocolPath);
            
            // GetProtocolInfo is called outside the try block, so a failure while fetching the
            // protocol propagates to the caller instead of becoming an error response.
            var result = new ModificationResponseStatusDTO();
            try
            {
                // Will throw if inputs/outputs are not valid
                ProtocolMapper.EntityToDTO(pipelineProtocolInfo, protocolPath);
            } 
            catch (DataFunctionException ex) 
            {
                // Mapping failures of type DataFunctionException go through the shared helper,
                // which notifies the user and returns an ERROR response without ObjectId. Any
                // other exception builds a response whose ObjectId is the protocol path.
                return InformUserOnProtocolLoadingError(notificationService, ex.Message);
            }
            catch (Exception ex) {
                var errorMsg =
                    "Error while loading the protocol.";
                    
                notificationService.AddErrorNotification(
                    "Seltezo Pipeline Pilot Data Functions",
                    errorMsg,
                    ex.Message);
                
                result.IsOk = false;
                result.ModificationStatus = ModificationStatus.ERROR;
                result.ErrorMessage = ex.Message;
                result.ObjectId = protocolPath;
                return JsonConvert.SerializeObject(result, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
            
            // Reached only when ProtocolMapper.EntityToDTO accepted the protocol's inputs and
            // outputs. ObjectId is left unset on success.
            result.IsOk = true;
            result.ModificationStatus = ModificationStatus.SUCCESS;
            result.ErrorMessage = "";            
            return JsonConvert.SerializeObject(result, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            

        }

        public string GetAllFoldersPaths()
        {
            // Lists every library folder found by a "type:folder" search and lets
            // LibraryFolderMapper produce the JSON.
            return LibraryFolderMapper.EntitiesToJsonString(this.GetService<LibraryManager>().Search("type:folder",
                LibraryItemRetrievalOption.IncludePath,
                LibraryItemRetrievalOption.IncludeProperties));
        }

        public string GetLibraryPathPreference(ModelContext modelContext)
        {
            // Reads the default library path from the snapshot stored in the context, not from a
            // fresh preference read.
            return modelContext.PreferenceData.DefaultLibraryPath;
        }

        public string GetAllDataFunctionsParsedAsJson(ModelContext modelContext)
        {
            var libraryModel = new LibraryModel(modelContext);
            // Serializes the whole library collection in its original order with the mapper flag
            // set to true.
            return DataFunctionMapper.EntitiesToJsonString(libraryModel.GetLibraryCollection(), true);
        }

        public string GetAllPartialDataFunctionsParsedAsJson(ModelContext modelContext)
        {
            var libraryModel = new LibraryModel(modelContext);
            var libraryCollection = libraryModel.GetLibraryCollection();
            // Ordinal sort by library path before serializing with the mapper flag set to false.
            // Uppercase sorts first, so "/B" comes before "/a".
            libraryCollection.Sort((a, b) => string.Compare(a.LibraryPath, b.LibraryPath, StringComparison.Ordinal));

            return DataFunctionMapper.EntitiesToJsonString(libraryCollection, false);
        }

        public string GetFilteredAndSortedDataFunctions(ModelContext modelContext, string args)
        {
            // Expects a serialized SortAndFilterDTO. A non-empty SearchText switches from the full
            // collection to a library keyword search.
            var jObj = JObject.Parse(args);
            var sortAndFilterDTO = jObj.ToObject<SortAndFilterDTO>();

            var libraryModel = new LibraryModel(modelContext);
            var dataFunctions = !string.IsNullOrEmpty(sortAndFilterDTO.SearchText)
                ? HandleSearch(sortAndFilterDTO, modelContext)
                : libraryModel.GetLibraryCollection();

            // Passed by ref because HandleSortBy may replace the list with a newly ordered one
            // instead of sorting it in place.
            HandleSortBy(sortAndFilterDTO, ref dataFunctions);

            return DataFunctionMapper.EntitiesToJsonString(dataFunctions, true);
        }

        /// <summary>
        /// Same search and sort as GetFilteredAndSortedDataFunctions, followed by cutting one page
        /// out of the result. When a handler is given, it is subscribed to each returned item.
        /// </summary>
        public string GetPaginatedDataFunctions(ModelContext modelContext, string args, System.ComponentModel.PropertyChangedEventHandler onPropertyChanged = null)
        {
            var jObj = JObject.Parse(args);
            var pageRequestDto = jObj.ToObject<PageRequestDTO>();

            var libraryModel = new LibraryModel(modelContext);
            var dataFunctions = !string.IsNullOrEmpty(pageRequestDto.SearchText)
                ? HandleSearch(pageRequestDto, modelContext)
                : libraryModel.GetLibraryCollection();

            HandleSortBy(pageRequestDto, ref dataFunctions);

            // "All" turns the whole result into one page. Any other PageSize must parse as an
            // integer, or int.Parse throws.
            var rowCount = pageRequestDto.PageSize == "All" ? dataFunctions.Count : int.Parse(pageRequestDto.PageSize);
            var pageNumber = pageRequestDto.PageNumber;
            // Pages past the end are clamped to the last full-page index. For example, 25 items,
            // page size 10 and page 3 give 30 > 25, so pageNumber becomes 25 / 10 = 2. A negative
            // page number becomes 0.
            if (pageNumber * rowCount > dataFunctions.Count)
            {
                pageNumber = dataFunctions.Count / rowCount;
            }
            else if (pageNumber < 0)
            {
                pageNumber = 0;
            }

            var pageRowsToDisplay = rowCount;
            // Shortens the last page. Continuing the example, 10 > 25 - 20, so 5 rows are taken
            // from index 20. When the item count is an exact multiple of the page size and the
            // page equals count / size, this yields 0 rows, so the page is empty.
            if (rowCount > dataFunctions.Count - pageNumber * rowCount)
            {
                pageRowsToDisplay = dataFunctions.Count - (pageNumber * rowCount);
                if (pageRowsToDisplay > dataFunctions.Count)
                {
                    pageRowsToDisplay = dataFunctions.Count;
                }
            }

            // Get items to display
            var pageToDisplay = dataFunctions.GetRange(pageNumber * rowCount, pageRowsToDisplay);

            if (onPropertyChanged != null)
            {
                // Each item on the page gets the handler attached. Calling this again for the same
                // items adds the handler again.
                pageToDisplay.ForEach(el => el.PropertyChanged += onPropertyChanged);
            }
            // Rounds the page count up. For example, 25 items with page size 10 give ceil(2.5) =
            // 3.
            var pageCount = (int)Math.Ceiling((decimal.ToDouble(dataFunctions.Count) / rowCount));

            return DataFunctionMapper.EntitiesToPageJsonString(pageToDisplay, pageNumber, rowCount, pageCount, dataFunctions.Count, false);
        }

        /// <summary>
        /// Runs a library search restricted to data functions carrying the _ppdf keyword and ANDed
        /// with the user's text, then wraps each hit in a LibraryModelData.
        /// </summary>
        private List<LibraryModelData> HandleSearch(SortAndFilterDTO sortAndFilterDTO, ModelContext modelContext)
        {
            var resultItems = new List<LibraryModelData>();
            LibraryManager libraryManager = this.GetService<LibraryManager>();
            try
            {
                // SearchText is appended as-is, so it is parsed with the library search syntax.
                LibraryItemCollection results = libraryManager.Search(
                    "type:datafunction keywords:_ppdf and " + sortAndFilterDTO.SearchText,
                    LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
                if (results != null)
                {
                    if (results.Count > 0)
                    {
                        foreach (LibraryItem libraryItem in results)
                        {
                            resultItems.Add(new LibraryModelData(libraryItem, libraryManager, modelContext.AnalysisApplication));
                        }
                    }
                }
                else
                {
                    throw new Exception("libraryManager.Search() returned a null value");
                }
            }
            catch (Exception e)
            {
                // Errors, including a null result, are only logged. The method then returns the
                // items collected so far, which is an empty list when the search itself failed.
                _logger.Error("Error in the search of an item : search text : " + sortAndFilterDTO.SearchText + " exception : " + e.Message);
            }
            

            return resultItems;
        }
        /// <summary>
        /// Adapts a page request to the filter overload by copying only SearchText and SortBy.
        /// </summary>
        private List<LibraryModelData> HandleSearch(PageRequestDTO pageRequestDto, ModelContext modelContext)
        {
            var sortAndFilterDTO = new SortAndFilterDTO
            {
                SearchText = pageRequestDto.SearchText,
                SortBy = pageRequestDto.SortBy
            };
            return HandleSearch(sortAndFilterDTO, modelContext);
        }

        public string GetUpdatedProtocolPaths(ModelContext modelContext, string args)
        {
            // Expects a JSON array of data function ids and returns, for each matching item in the
            // library collection, its id and SyncedProtocolPath.
            var idArray = JArray.Parse(args).ToObject<string[]>();

            var libraryModel = new LibraryModel(modelContext);
            var libraryCollection = libraryModel.GetLibraryCollection();

            var resultProtocolPathsDto = new List<ProtocolPathDTO>();
            // Ids are matched against Id.ToString(). The output follows the order of the library
            // collection, ids that are not found are skipped, and duplicate ids in args do not
            // duplicate entries.
            libraryCollection.Where(dataFunction => idArray.Any(id => id == dataFunction.Id.ToString()))
                .ToList().ForEach(libraryModelData => resultProtocolPathsDto.Add(new ProtocolPathDTO(
                    libraryModelData.Id, libraryModelData.SyncedProtocolPath)));

            // Unlike most methods here, this uses Json.NET's default settings instead of the
            // shared custom settings.
            return JsonConvert.SerializeObject(resultProtocolPathsDto);
        }

        /// <summary>
        /// Returns the trimmed run of non-digits at the start of a title. For example, "Assay 10 v"
        /// gives "Assay". A title starting with a digit, such as "12 Foo", gives "" because the
        /// pattern can match zero characters.
        /// </summary>
        private static string ExtractMainPart(string input)
        {
            var match = System.Text.RegularExpressions.Regex.Match(input, @"^[^\d]*");
            // Trim any leading/trailing spaces
            return match.Success ? match.Value.Trim() : string.Empty;
        }

        /// <summary>
        /// Splits a title into alternating digit and non-digit runs and keeps only the last of each
        /// kind. For example, "Assay 10 v" gives (10, "v"). A title without digits gives
        /// (int.MaxValue, last text run), so it sorts after numbered titles that share its prefix.
        /// </summary>
        private static (int, string) ExtractNumbers(string input)
        {
            // Use regex to match all parts of the input that are either a sequence of digits or a sequence of non-digits
            var matches = System.Text.RegularExpressions.Regex.Matches(input, @"(\d+)|(\D+)");
    
            var nonDigits = string.Empty;
            var number = int.MaxValue;

            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                // A digit run too long for int, such as "99999999999", fails TryParse and is
                // therefore kept as the non-digit part.
                if (int.TryParse(match.Value, out var parsedNumber))
                {
                    number = parsedNumber;
                }
                else
                {
                    nonDigits = match.Value;
                }
            }

            // If there are no digits, the number is int.MaxValue
            return (number, nonDigits.Trim());
        }

        /// <summary>
        /// Applies at most one sort criterion. An empty SortBy list gives the natural title order,
        /// where "Assay 2" comes before "Assay 10" because the numbers compare as integers after
        /// the prefix.
        /// </summary>
        private static void HandleSortBy(SortAndFilterDTO sortAndFilterDTO, ref List<LibraryModelData> dataFunctions)
        {
            // Start by default with alphabetical order
            if (sortAndFilterDTO.SortBy.Count == 0)
            {
                dataFunctions = dataFunctions
                    .OrderBy(entry => ExtractMainPart(entry.Title))
                    .ThenBy(entry => ExtractNumbers(entry.Title).Item1)
                    .ThenBy(entry => ExtractNumbers(entry.Title).Item2)
                    .ToList();
                    
                return;
            }

            // With two or more criteria the list is returned unsorted, in the order it arrived.
            if (sortAndFilterDTO.SortBy.Count != 1)
            {
                return;
            }

            switch (sortAndFilterDTO.SortBy[0].Name)
            {
                case "title":
                    // Direction must equal "ASC" exactly, case-sensitive. Any other value, such as
                    // "asc", selects the descending branch.
                    if (sortAndFilterDTO.SortBy[0].Direction.Equals("ASC"))
                    {
                        dataFunctions = dataFunctions
                            .OrderBy(entry => ExtractMainPart(entry.Title))
                            .ThenBy(entry => ExtractNumbers(entry.Title).Item1)
                            .ThenBy(entry => ExtractNumbers(entry.Title).Item2)
                            .ToList();
                    }
                    else
                    {
                        // Descending titles are produced by sorting ascending and reversing the
                        // whole list, which also reverses the order of entries with equal keys.
                        dataFunctions = dataFunctions
                            .OrderBy(entry => ExtractMainPart(entry.Title))
                            .ThenBy(entry => ExtractNumbers(entry.Title).Item1)
                            .ThenBy(entry => ExtractNumbers(entry.Title).Item2)
                            .ToList();

                        // We need to reverse descending titles
                        dataFunctions.Reverse();
                    }

                    break;
                case "libraryPath":
                    if (sortAndFilterDTO.SortBy[0].Direction.Equals("ASC"))
                    {
                        // Library paths compare ordinally in both directions, and negating the
                        // comparer gives descending order. List.Sort sorts in place here, unlike
                        // the title branches.
                        dataFunctions.Sort((el1, el2) =>
                            string.Compare(el1.LibraryPath, el2.LibraryPath, StringComparison.Ordinal));
                    }
                    else
                    {
                        dataFunctions.Sort((el1, el2) =>
                            -string.Compare(el1.LibraryPath, el2.LibraryPath, StringComparison.Ordinal));
                    }

                    break;
                case "modifiedDate":
                    if (sortAndFilterDTO.SortBy[0].Direction.Equals("ASC"))
                    {
                        // Sorts in place by LastModified using its CompareTo, and the descending
                        // branch negates the result.
                        dataFunctions.Sort((el1, el2) => el1.LastModified.CompareTo(el2.LastModified));
                    }
                    else
                    {
                        dataFunctions.Sort((el1, el2) => -el1.LastModified.CompareTo(el2.LastModified));
                    }

                    break;
                case "createdDate":
                    if (sortAndFilterDTO.SortBy[0].Direction.Equals("ASC"))
                    {
                        // Sorts in place by the Created value, ascending or, with the negated
                        // comparer, descending.
                        dataFunctions.Sort((el1, el2) => el1.Created.CompareTo(el2.Created));
                    }
                    else
                    {
                        dataFunctions.Sort((el1, el2) => -el1.Created.CompareTo(el2.Created));
                    }

                    break;
                // An unknown sort name leaves the list in its incoming order.
                default:
                    return;
            }
        }

        /// <summary>
        /// Adapts a page request to the main HandleSortBy by copying only SearchText and SortBy,
        /// and keeps the ref so the caller's list can be replaced.
        /// </summary>
        private static void HandleSortBy(PageRequestDTO pageRequestDto, ref List<LibraryModelData> dataFunctions)
        {
            var sortAndFilterDTO = new SortAndFilterDTO
            {
                SearchText = pageRequestDto.SearchText,
                SortBy = pageRequestDto.SortBy
            };
            HandleSortBy(sortAndFilterDTO, ref dataFunctions);
        }

        /// <summary>
        /// Returns a fresh preference snapshot on every call, read on the application thread in the
        /// same way as CreateModelContext.
        /// </summary>
        private DataFunctionConnectorPreference.Data GetPreferences()
        {
            DataFunctionConnectorPreference.Data preferences = null;
            ApplicationThread applicationThread = this.GetService<ApplicationThread>();
            AnalysisApplication analysisApplication = this.GetService<AnalysisApplication>();
            applicationThread.Invoke(() =>
            {
                PreferenceManager preferenceManager = this.GetService<PreferenceManager>();
                // Forced to retrieve the preferences on UI Thread for Web usage
                preferences = new DataFunctionConnectorPreference.Data(preferenceManager.GetPreference<DataFunctionConnectorPreference>(), analysisApplication, true);
            });

            return preferences;
        }
        
        /// <summary>
        /// Turns the XMLDBRoot preference into a server folder path whose segments use the casing
        /// found on the server. For example, "protocols/assay/qc" checked against folders "Assay"
        /// and "QC" becomes "Protocols/Assay/QC". Missing folders either fall back to "Protocols"
        /// (single segment) or throw (several segments).
        /// </summary>
        private string SanitizePreference(ModelContext modelContext, NotificationService notifier, string baseUrl, string xmldbRoot)
        {
            var sanitizedRootPath = new List<string>();
            // Both slash kinds separate segments and empty segments are dropped, so
            // "\\Protocols\\Assay\\" and "/Protocols/Assay" give the same list.
            var paths = xmldbRoot.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string finalPath = "";
            
            if (paths.Count == 1)
            {
                // The comparison ignores case, so "PROTOCOLS" is accepted and returned exactly as
                // typed.
                if (paths[0].ToLower() != "protocols")
                {
                    // Another single root name is accepted only if the server returns an XMLDB
                    // entry for it. Otherwise the default root is used and a warning explains why.
                    var xmldb = modelContext.PipelineClient.GetPipelineXmldb(paths[0]);
                    if (xmldb != null)
                    {
                        finalPath = paths[0];
                    }
                    else
                    {
                        finalPath = "Protocols";
                        notifier.AddWarningNotification(
                            "Seltezo Pipeline Pilot Data Functions",
                            "Using default folder 'Protocols' for the 'XMLDBRoot' preference",
                            "The folder '" + paths[0] + "' was not found on the Pipeline Pilot server with the ServerRoot preference '" + baseUrl + "'. Please check the 'XMLDBRoot' preference in the 'SeltezoPipelinePilotDataFunction' section");
                    }
                }
                else
                {
                    finalPath = paths[0];
                }
            }
            else
            {
                // Walks from the deepest segment upwards. At step i it lists the parent made of
                // the first Count - i segments and looks for the folder paths[Count - i]. The
                // first segment is never checked itself. An empty preference skips the loop and
                // ends as "Protocols/".
                for (int i = 1; i < paths.Count; i++)
                {
                    var potentialRootPath = paths.Take(paths.Count - i).ToList();
                    var targetFolder = paths[paths.Count - i];
                    var finalXmldb = String.Join("/", potentialRootPath);

                    var xmldbItem = modelContext.PipelineClient.GetPipelineXmldb(finalXmldb);

                    // The flag stays true when no matching folder turns up in the parent's
                    // contents, and then the whole path is rejected.
                    var folderFound = true;
                    foreach (var item in xmldbItem.Contents)
                    {
                        if (item.IsFolder && item.Name.ToLower() == targetFolder.ToLower())
                        {
                            // Stores the server's own spelling of the folder name, so the result
                            // carries the real casing even when the preference differs in case.
                            sanitizedRootPath.Add(item.Name);
                            folderFound = false;
                            break;
                        }
                    }

                    if (folderFound)
                    {
                        throw new Exception("The path '" + xmldbRoot + "' registered in the XMLDBRoot preference was not found on the Pipeline Pilot server with the ServerRoot preference '" +
                                            baseUrl + "'.");
                    }
                }
                
                // Names were collected deepest first, so reversing restores top-down order before
                // joining.
                sanitizedRootPath.Reverse();
                finalPath = String.Join("/", sanitizedRootPath);
                // The first segment of the preference is not part of the collected names, so the
                // result always starts with "Protocols/" whatever that segment was.
                finalPath = "Protocols/" + finalPath;
            }
            
            return finalPath;
        }

        /// <summary>
        /// Returns "[]" when login fails, when the root cannot be resolved or when any error
        /// occurs. Otherwise it returns the XMLDB listing of the resolved root as camelCase JSON
        /// with an added preferenceRootPath.
        /// </summary>
        public string GetAllProtocolsParsedAsJson(ModelContext modelContext)
        {
            var notifier = modelContext.AnalysisApplication.GetService<NotificationService>();
            var protocolsJson = "[]";

            // A preference snapshot is read here and another one inside
            // CheckAuthenticatedAndLogin, so the two reads happen separately.
            var preferences = GetPreferences();
            
            // Check authentication, can be unauthenticated if we are in the edit screen and we click on the button to get the protocols
            if (!CheckAuthenticatedAndLogin(modelContext))
            {
                return protocolsJson;
            }
            
            var libraryModel = new LibraryModel(modelContext);

            var sanitizedXmldbRoot = "";
            try
            {
                // Exceptions from SanitizePreference, such as a folder that does not exist, are
                // caught below and shown as a notification, and the method returns "[]".
                sanitizedXmldbRoot = SanitizePreference(modelContext, notifier, preferences.BaseURLServer, preferences.XMLDBRoot);
                
                if (string.IsNullOrEmpty(sanitizedXmldbRoot))
                {
                    notifier.AddErrorNotification("Seltezo Pipeline Pilot Data Functions", 
                        "An error occured while getting the 'XMLDBRoot' preference", "Please check the 'XMLDBRoot' preference in the 'SeltezoPipelinePilotDataFunction' section");
                    return protocolsJson;
                }
                
                var protocols = modelContext.PipelineClient.GetPipelineXmldb(sanitizedXmldbRoot);
                // A dedicated serializer gives the protocol listing camelCase property names
                // instead of using the shared custom settings.
                var serializer = new JsonSerializer()
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                };

                var jsonObject = JObject.FromObject(protocols, serializer);
                // Adds the resolved root so the caller can tell which folder the listing starts
                // from, since it may differ from the raw preference.
                jsonObject.Add(new JProperty("preferenceRootPath", sanitizedXmldbRoot));
                
                protocolsJson = JsonConvert.SerializeObject(jsonObject);
            }
            catch (Exception ex)
            {
                notifier.AddErrorNotification("Seltezo Pipeline Pilot Data Functions",
                    "An error occured while getting the protocols from Pipeline Pilot",
                    ex.Message);
            }

            return protocolsJson;
        }

        /// <summary>
        /// Logs in only when the client is not already authenticated, because || short-circuits. It
        /// returns false when either the preferences or the client is null.
        /// </summary>
        private bool CheckAuthenticatedAndLogin(ModelContext modelContext)
        {
            var preferences = GetPreferences();
            if (preferences == null || modelContext.PipelineClient == null)
            {
                return false;
            }

            return modelContext.PipelineClient.Authenticated || modelContext.PipelineClient.Login(preferences);
        }

        public string GetProtocolByPath(ModelContext modelContext, string args)
        {
            // Expects args such as {"path":"..."}. The path may be replaced by the canonical path
            // that the REST lookup returns.
            var jsonObj = JObject.Parse(args);
            var protocolPath = jsonObj["path"]?.ToString();

            try
            {
                // Blocks on the asynchronous REST call. This lookup runs before the authentication
                // check below.
                var protocolInfo = modelContext.PipelineClient.GetProtocolInfoUsingRest(protocolPath).GetAwaiter()
                    .GetResult();
                if ( protocolInfo != null && protocolInfo.Id != null && !String.IsNullOrEmpty(protocolInfo.Id.Path))
                {
                    // Only a non-empty Id.Path from the server replaces the requested path.
                    // Otherwise the caller's path is used for the detailed lookup.
                    protocolPath = protocolInfo.Id.Path;
                }
            }
            catch (ApplicationException)
            {
                // ApplicationException is rethrown unchanged, and other exception types are not
                // caught either, so any failure here leaves the method.
                throw;
            }

            if (!CheckAuthenticatedAndLogin(modelContext))
            {
                // When login is not possible, the result is an empty JSON object rather than an
                // error response.
                return "{}";
            }

            return ProtocolMapper.EntityToJsonString(modelContext.PipelineClient.GetProtocolInfo(protocolPath), protocolPath);
        }

        public string GetDataFunctionsByIds(ModelContext modelContext, string args)
        {
            // Expects a JSON array of ids. Each id is searched separately, ids without a hit are
            // skipped, and the remaining items keep the order of the array.
            var ids = JArray.Parse(args).ToObject<string[]>();
            LibraryModel libraryModel = new LibraryModel(modelContext);
            
            LibraryManager libraryManager = this.GetService<LibraryManager>();
            List<LibraryModelData> libraryModelDataList = new List<LibraryModelData>();
            foreach (var id in ids)
            {
                LibraryItemCollection results = libraryManager.Search("id::" + id, LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);

                if (results != null && results.Count > 0)
                {
                    // Only the first hit of each id search is used.
                    libraryModelDataList.Add(new LibraryModelData(results[0], libraryManager, modelContext.AnalysisApplication));
                }
            }

            return DataFunctionMapper.EntitiesToDetailedJsonString(libraryModel, libraryModelDataList);
        }

        /// <summary>
        /// Normalizes the keywords string into an array, maps the DTO and delegates. Any exception,
        /// including invalid JSON or a missing keywords field, becomes an ERROR response and is
        /// logged.
        /// </summary>
        public string EditDataFunction(ModelContext modelContext, string args)
        {
            try
            {
                var jsonObj = JObject.Parse(args);
                SplitTrimAndFilterKeywordsFromJsonStr(jsonObj);
                var dataFunctionDto = jsonObj.ToObject<DataFunctionWriteDTO>();

                return EditDataFunction(modelContext, dataFunctionDto);
            }
            catch (Exception ex)
            {
                var result = new ModificationResponseStatusDTO(false, ModificationStatus.ERROR, ex.Message);
                _logger.Error("Error while editing data function", ex);
                return JsonConvert.SerializeObject(result, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
        }

        /// <summary>
        /// Removes or replaces only the last ordinal match. For example, ("/Data/Assay/Assay",
        /// "Assay", "") gives "/Data/Assay/". When there is no match, the source is returned
        /// unchanged.
        /// </summary>
        private string ReplaceLastOccurrence(string source, string find, string replace)
        {
            var place = source.LastIndexOf(find, StringComparison.Ordinal);
            if (place != -1)
            {
                return source.Remove(place, find.Length).Insert(place, replace);
            }

            return source;
        }

        /// <summary>
        /// Loads the stored definition by id, applies the DTO's title, path, protocol, keywords,
        /// description and caching flag, then saves through Process. Exceptions become ERROR
        /// responses.
        /// </summary>
        public string EditDataFunction(ModelContext modelContext, DataFunctionWriteDTO dataFunctionDto)
        {
            try
            {
                NotificationService notificationService = modelContext.AnalysisApplication.GetService<NotificationService>();
                LibraryManager libraryManager = this.GetService<LibraryManager>();
                // Indexing [0] assumes the id exists. An empty result throws, and the catch below
                // turns that into an ERROR response.
                DataFunctionDefinition dataFunctionDefinition = DataFunctionDefinition.Load(libraryManager
                        .Search("id::"+dataFunctionDto.Id,
                            LibraryItemRetrievalOption.IncludePath,
                            LibraryItemRetrievalOption.IncludeProperties)[0],
                    libraryManager);

                DataFunctionModel dataFunctionModel = new DataFunctionModel(modelContext, dataFunctionDefinition);
                // Derives the target folder by removing the current function name from the
                // submitted path. For example, "/Data/Old" with FunctionName "Old" gives "/Data/".
                // This must run before FunctionName is replaced by the new title below.
                dataFunctionModel.LibraryPath = ReplaceLastOccurrence(
                    dataFunctionDto.LibraryPath, 
                    dataFunctionModel.FunctionName, 
                    string.Empty);
                dataFunctionModel.FunctionName = dataFunctionDto.Title;
                
                var changedProtocol = "";
                // The protocol is changed only when the path differs. A non-empty return string is
                // an error message that stops the edit.
                if (dataFunctionDto.ProtocolPath != dataFunctionModel.ProtocolPath)
                {
                    changedProtocol = dataFunctionModel.ChangeProtocolPath(dataFunctionDto.ProtocolPath, true, true);
                } 
                
                var result = new ModificationResponseStatusDTO();

                if (string.IsNullOrEmpty(changedProtocol))
                {
                    // Keywords are replaced wholesale by the submitted list, so keywords removed
                    // in the DTO are removed from the data function.
                    dataFunctionModel.Keywords = new List<string>();
                    dataFunctionModel.Keywords.AddRange(dataFunctionDto.Keywords);
                    // An empty submitted description keeps the description loaded from the
                    // library, which is still passed through ParseDescription.
                    if (!String.IsNullOrEmpty(dataFunctionDto.Description))
                    {
                        dataFunctionModel.Description = dataFunctionDto.Description;
                    }

                    dataFunctionModel.Description = Parsing.ParseDescription(dataFunctionModel.Description);

                    dataFunctionModel.AllowCaching = dataFunctionDto.AllowCache;

                    // Process reports success with a null or empty string. Any other text is
                    // returned as the error message.
                    var editResult = dataFunctionModel.Process();
                    if (string.IsNullOrEmpty(editResult))
                    {
                        result.IsOk = true;
                        result.ModificationStatus = ModificationStatus.SUCCESS;
                    }
                    else
                    {
                        result.ModificationStatus = ModificationStatus.ERROR;
                        result.ErrorMessage = editResult;
                        // The library's privileges message is recognized by substring and reported
                        // as NOT_AUTHORIZED rather than as a generic ERROR.
                        if (editResult.Contains("You do not have sufficient privileges for this action"))
                        {
                            result.ModificationStatus = ModificationStatus.NOT_AUTHORIZED;
                        }
                    }

                    return JsonConvert.SerializeObject(result, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
                }

                // Reached only when ChangeProtocolPath returned a message, and in that case
                // nothing is saved.
                return InformUserOnProtocolLoadingError(notificationService, changedProtocol);
            }
            catch (Exception ex)
            {
                var result = new ModificationResponseStatusDTO(false, ModificationStatus.ERROR, ex.Message);
                _logger.Error("Error while editing data function", ex);
                return JsonConvert.SerializeObject(result, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
        }

        /// <summary>
        /// Shows the protocol error as a notification and returns an ERROR response with that
        /// message. IsOk and ObjectId are not set here.
        /// </summary>
        private static string InformUserOnProtocolLoadingError(NotificationService notificationService, string resultMsg)
        {
            var errorMsg = "Error while loading the protocol: " + resultMsg + ".";
            notificationService.AddErrorNotification(
                "Seltezo Pipeline Pilot Data Functions",
                errorMsg,
                resultMsg);
            return JsonConvert.SerializeObject(new ModificationResponseStatusDTO()
            {
                ModificationStatus = ModificationStatus.ERROR,
                ErrorMessage = errorMsg
            }, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        /// <summary>
        /// Normalizes the keywords string into an array, maps the DTO and delegates. Any exception
        /// becomes a logged ERROR response, which also covers the DTO overload that has no handler
        /// of its own.
        /// </summary>
        public string CreateDataFunction(ModelContext modelContext, string args)
        {
            try
            {
                var jsonObj = JObject.Parse(args);
                SplitTrimAndFilterKeywordsFromJsonStr(jsonObj);
                var dto = jsonObj.ToObject<DataFunctionWriteDTO>();
                return CreateDataFunction(modelContext, dto);
            }
            catch (Exception ex)
            {
                var result = new ModificationResponseStatusDTO(false, ModificationStatus.ERROR, ex.Message);
                _logger.Error("Error while creating data function", ex);
                return JsonConvert.SerializeObject(result, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }
        }


        /// <summary>
        /// Mutates the given object in place. For example, "a; b;;c " becomes ["a","b","c"]: each
        /// piece is trimmed and empty pieces are dropped.
        /// </summary>
        private static void SplitTrimAndFilterKeywordsFromJsonStr(JObject jsonObj)
        {
            var keywordsArray = jsonObj["keywords"].ToObject<string>()
                .Split(new[] { ';' })
                    .ToList()
                    .Select(el =>
                    {
                        el = el.Trim();
                        return el;
                    }).ToList()
                    .Where(el => el.Length > 0).ToList();

            // Callers rely on this replacement before ToObject<DataFunctionWriteDTO>, so that
            // keywords arrive as a list instead of a string.
            jsonObj["keywords"] = JArray.FromObject(keywordsArray);
        }

        /// <summary>
        /// Builds a new model from the DTO and saves it through Process. Unlike editing, the
        /// protocol path is always applied.
        /// </summary>
        public string CreateDataFunction(ModelContext modelContext, DataFunctionWriteDTO dataFunctionDto)
        {
            NotificationService notificationService = modelContext.AnalysisApplication.GetService<NotificationService>();
            var libraryModel = new LibraryModel(modelContext);
            DataFunctionModel dataFunctionModel = libraryModel.CreateDataFunctionModel();
            dataFunctionModel.FunctionName = dataFunctionDto.Title;
            dataFunctionModel.LibraryPath = dataFunctionDto.LibraryPath;
            dataFunctionModel.Keywords = new List<string>();
            dataFunctionModel.Keywords.AddRange(dataFunctionDto.Keywords);
            
            // A non-empty result is an error message. In that case the description, caching and
            // save steps are skipped and the user is notified.
            var protocolChange = dataFunctionModel.ChangeProtocolPath(dataFunctionDto.ProtocolPath, true, true);
                        
            var result = new ModificationResponseStatusDTO();

            if (string.IsNullOrEmpty(protocolChange))
            {
                // Without a submitted description, the description already on the new model is
                // kept, and it is still passed through ParseDescription.
                if (!String.IsNullOrEmpty(dataFunctionDto.Description))
                {
                    dataFunctionModel.Description = dataFunctionDto.Description;
                }

                dataFunctionModel.Description = Parsing.ParseDescription(dataFunctionModel.Description);

                dataFunctionModel.AllowCaching = dataFunctionDto.AllowCache;

                var processResult = dataFunctionModel.Process();
                if (string.IsNullOrEmpty(processResult))
                {
                    result.IsOk = true;
                    result.ModificationStatus = ModificationStatus.SUCCESS;
                }
                else
                {
                    result.ModificationStatus = ModificationStatus.ERROR;
                    result.ErrorMessage = processResult;
                    if (processResult.Contains("You do not have sufficient privileges for this action"))
                    {
                        result.ModificationStatus = ModificationStatus.NOT_AUTHORIZED;
                    }
                }

                return JsonConvert.SerializeObject(result, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
            }

            return InformUserOnProtocolLoadingError(notificationService, protocolChange);
        }

        public string DeleteDataFunctions(ModelContext modelContext, string args)
        {
            try
            {
                // Expects a JSON array of DataFunctionWriteDTO objects and returns a JSON array
                // with one status per entry.
                var jsonObj = JArray.Parse(args);
                var dataFunctions = jsonObj.ToObject<List<DataFunctionWriteDTO>>();

                return DeleteMultipleDataFunctions(modelContext, dataFunctions);
            }
            catch (Exception ex)
            {
                _logger.Error("Error while deleting data function", ex);
                // Unlike create and edit, failures are logged and then rethrown instead of being
                // turned into an error response.
                throw;
            }
        }

        /// <summary>
        /// Resolves the LibraryManager once and reuses it for every entry. Each entry's status is
        /// collected, so a missing or refused item does not stop the ones after it.
        /// </summary>
        public string DeleteMultipleDataFunctions(ModelContext modelContext, List<DataFunctionWriteDTO> dataFunctionDtoList)
        {
            var libraryManager = this.GetService<LibraryManager>();
            List<ModificationResponseStatusDTO> deleteResultList = new List<ModificationResponseStatusDTO>();
            foreach (var dataFunctionDto in dataFunctionDtoList)
            {
                var deleteResult = DeleteDataFunction(modelContext, dataFunctionDto, libraryManager);
                deleteResultList.Add(deleteResult);
            }
            return JsonConvert.SerializeObject(deleteResultList, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        /// <summary>
        /// Deletes the library item found by the DTO's id and returns its status. A missing item
        /// and a LibraryException both produce a status instead of throwing.
        /// </summary>
        public ModificationResponseStatusDTO DeleteDataFunction(ModelContext modelContext, DataFunctionWriteDTO dataFunctionDto, LibraryManager libraryManager)
        {
            NotificationService notificationService = modelContext.AnalysisApplication.GetService<NotificationService>();
            // Delete the data function
            LibraryItemCollection results = libraryManager.Search("id::" + dataFunctionDto.Id,
                LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);
            ModificationResponseStatusDTO deleteResult = new ModificationResponseStatusDTO();
            
            // A missing item is reported by notification and in the status, with ObjectId set to
            // the requested id.
            if (results.Count == 0 || results[0] == null)
            {
                var errorMsg = "Can't find data function with name : " + dataFunctionDto.Title;
                notificationService.AddErrorNotification(
                    "Seltezo Pipeline Pilot Data Functions",
                    "An error occured while deleting the data function " + dataFunctionDto.Title,
                    errorMsg);
                deleteResult.IsOk = false;
                deleteResult.ModificationStatus = ModificationStatus.ERROR;
                deleteResult.ErrorMessage = errorMsg;
                deleteResult.ObjectId = dataFunctionDto.Id;
            }
            else
            {
                try
                {
                    // The item is deleted by the library manager, and success is followed by an
                    // information notification.
                    libraryManager.Delete(results[0]);

                    notificationService.AddInformationNotification(
                        "Seltezo Pipeline Pilot Data Functions",
                        "Data function " + results[0].Title + " deleted correctly.",
                        "");

                    deleteResult.IsOk = true;
                    deleteResult.ModificationStatus = ModificationStatus.SUCCESS;
                    // ObjectId is taken from the deleted item's own Id.
                    deleteResult.ObjectId = results[0].Id.ToString();
                }
                catch (LibraryException e)
                {
                    _logger.Error("An error during the deletion of the data function " + results[0].Title + " occured. " + e.Message);
                    deleteResult.IsOk = false;
                    deleteResult.ModificationStatus = ModificationStatus.ERROR;
                    deleteResult.ErrorMessage = e.Message;
                    deleteResult.ObjectId = results[0].Id.ToString();

                    // The privileges error is returned as NOT_AUTHORIZED without a notification.
                    // Other library errors are both returned and notified.
                    if (e.Message.Contains("You do not have sufficient privileges for this action"))
                    {
                        deleteResult.ModificationStatus = ModificationStatus.NOT_AUTHORIZED;
                        deleteResult.ErrorMessage = e.Message;
                    }
                    else
                    {
                        notificationService.AddErrorNotification(
                            "Seltezo Pipeline Pilot Data Functions",
                            "An error during the deletion of the data function " + results[0].Title + " occured.",
                            e.Message);
                    }
                }
            }
            return deleteResult;
        }

        public void DeleteDataFunction(ModelContext modelContext, DataFunctionWriteDTO dataFunctionDto)
        {
            // Convenience overload that resolves the LibraryManager itself and discards the
            // returned status.
            var libraryManager = this.GetService<LibraryManager>();
            DeleteDataFunction(modelContext, dataFunctionDto, libraryManager);
            return;
        }

        public string RefreshDataFunction(ModelContext modelContext, string args)
        {
            // Expects args such as {"id":"..."}. A blank or missing id throws
            // ApplicationException.
            var jsonObj = JObject.Parse(args);
            var id = jsonObj["id"]?.ToString();
            
            if (String.IsNullOrWhiteSpace(id))
            {
                throw new ApplicationException("Spotfire's data function id was null when refreshing the data function");
            }
            
            LibraryManager libraryManager = this.GetService<LibraryManager>();
            LibraryItemCollection results = libraryManager.Search("id::" + id,
                LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties);

            // A null search result throws. An empty result falls through to the
            // NO_CHANGE_IN_PROTOCOL_PATH response at the end.
            if (results != null)
            {
                if (results.Count > 0)
                {
                    LibraryItem libraryItem = results[0];
                    LibraryModelData libraryModelData =
                        new LibraryModelData(libraryItem, libraryManager, modelContext.AnalysisApplication);
                    // With a protocol GUID that still exists on the server, the server's current
                    // path for it is authoritative. Otherwise the branch below falls back to the
                    // stored protocol path.
                    if (libraryModelData.ProtocolGuid != null && modelContext.PipelineClient.CheckProtocolExistsByGuid(libraryModelData.ProtocolGuid))
                    {
                        var fullProtocolPath = modelContext.PipelineClient.GetProtocolsPathFromGuid(libraryModelData.ProtocolGuid);
                        var syncedProtocolPath = libraryModelData.SyncedProtocolPath;

                        // When the path from the GUID matches the synced path, only the copy
                        // stored in the library item's path property might be stale.
                        if (fullProtocolPath == syncedProtocolPath)
                        {
                            string libraryItemPath = null;
                            
                            LibraryItemProperty libraryItemProperty = null;
                            // Only the first value of the path property is compared. A missing
                            // property leaves libraryItemPath null, so it counts as different.
                            libraryItem.Properties.TryGetProperty(DataFunctionModel.PATH_PROPERTY, out libraryItemProperty);
                            if (libraryItemProperty != null && libraryItemProperty.Count > 0)
                            {
                                libraryItemPath = libraryItemProperty[0];
                            }

                            // A stale path property is rewritten first. The parameters are then
                            // refreshed and saved, and the save result is mapped by
                            // HandlePermissionsErrors.
                            if (fullProtocolPath != libraryItemPath)
                            {
                                DataFunctionDefinition dataFunctionDefinition = DataFunctionDefinition.Load(libraryItem, libraryManager);
                                DataFunctionModel dataFunctionModel =
                                    new DataFunctionModel(modelContext, dataFunctionDefinition, libraryItem);
                                // Sync the protocol path in DF metadata
                                try
                                {
                                    dataFunctionModel
                                        .SetProtocolPathInLibraryItemProperty(libraryManager, new LibraryItemMetadataSettings(),
                                            libraryItem);
                                }
                                catch (ApplicationException ex)
                                {
                                    return HandleApplicationErrorWhileRefreshingDF(ex);
                                }

                                // Input and output parameters are reloaded from the protocol after
                                // the metadata sync, so the saved definition reflects the
                                // protocol's current signature.
                                dataFunctionModel.RefreshInputOutputParameters();
                                return HandlePermissionsErrors(dataFunctionModel.Process());
                            }
                            else
                            {
                                // The paths are already in sync, so only the parameters are
                                // refreshed. A successful save falls through to the
                                // NO_CHANGE_IN_PROTOCOL_PATH response instead of SUCCESS.
                                DataFunctionDefinition dataFunctionDefinition = DataFunctionDefinition.Load(libraryItem, libraryManager);
                                DataFunctionModel dataFunctionModel =
                                    new DataFunctionModel(modelContext, dataFunctionDefinition, libraryItem);
                                dataFunctionModel.RefreshInputOutputParameters();
                                var processResult = dataFunctionModel.Process();
                                // A failed save is returned as NOT_AUTHORIZED for the privileges
                                // message and as ERROR with the raw text otherwise.
                                if (!string.IsNullOrEmpty(processResult))
                                {
                                    return processResult.Contains("You do not have sufficient privileges for this action")
                                        ? HandlePermissionsErrors(processResult)
                                        : JsonConvert.SerializeObject(new ModificationResponseStatusDTO(false, ModificationStatus.ERROR, processResult), JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
                                }
                            }
                        }
                        else
                        {
                            // The GUID resolves to a different path than the synced one. The model
                            // takes the server's path, and the string returned by
                            // ChangeProtocolPath is not checked here.
                            DataFunctionDefinition dataFunctionDefinition = DataFunctionDefinition.Load(libraryItem, libraryManager);
                            DataFunctionModel dataFunctionModel =
                                new DataFunctionModel(modelContext, dataFunctionDefinition, libraryItem);
                            // The protocol was probably moved
                            dataFunctionModel.ChangeProtocolPath(fullProtocolPath, false, false);
                            dataFunctionModel.RefreshInputOutputParameters();
                            return HandlePermissionsErrors(dataFunctionModel.Process());
                        }
                    }
                    else
                    {
                        // There is no GUID, or its protocol no longer exists, so the model is
                        // loaded to read its stored protocol path.
                        DataFunctionDefinition dataFunctionDefinition = DataFunctionDefinition.Load(libraryItem, libraryManager);
                        DataFunctionModel dataFunctionModel =
                            new DataFunctionModel(modelContext, dataFunctionDefinition, libraryItem);
                        // Without a usable protocol guid, we can only check whether the protocol path still exists
                        var protocolPath = dataFunctionModel.ProtocolPath;
                        // If the stored path still exists, the GUID is derived from it and saved
                        // with refreshed parameters.
                        if (modelContext.PipelineClient.CheckProtocolExists(protocolPath))
                        {
                            // Sync in DF metadata
                            try
                            {
                                dataFunctionModel.SetProtocolGuidFromProtocolPath(protocolPath);
                            }
                            catch (ApplicationException ex)
                            {
                                return HandleApplicationErrorWhileRefreshingDF(ex);
                            }
                            
                            dataFunctionModel.RefreshInputOutputParameters();
                            return HandlePermissionsErrors(dataFunctionModel.Process());
                        }

                        // Neither the GUID nor the stored path resolves on the server, so the data
                        // function is reported as PROTOCOL_NOT_FOUND_ON_PIPELINE_PILOT_SERVER
                        // without any change.
                        var dataFunctionModelResult = new ModificationResponseStatusDTO(false, ModificationStatus.PROTOCOL_NOT_FOUND_ON_PIPELINE_PILOT_SERVER,
                            "The registered protocol path for this data function does not exist anymore on the Pipeline Pilot server");
                        return JsonConvert.SerializeObject(dataFunctionModelResult, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
                    }
                }
            }
            else
            {
                throw new ApplicationException("Spotfire's data function id was not found when refreshing the data function");
            }
            
            // Reached when the id search returned no items, or when an in-sync data function saved
            // without error.
            var result = new ModificationResponseStatusDTO(true, ModificationStatus.NO_CHANGE_IN_PROTOCOL_PATH, "");
            return JsonConvert.SerializeObject(result, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        /// <summary>
        /// Logs the full exception and returns a generic ERROR response whose message leaves out
        /// the exception details.
        /// </summary>
        private static string HandleApplicationErrorWhileRefreshingDF(ApplicationException ex)
        {
            _logger.Error("Error while refreshing the datafunction", ex);
            var dataFunctionModelResult = new ModificationResponseStatusDTO(false, ModificationStatus.ERROR,
                "An error occurred while refreshing the data function");
            return JsonConvert.SerializeObject(dataFunctionModelResult, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }

        /// <summary>
        /// Turns a Process result into JSON. Only text containing the privileges message becomes
        /// NOT_AUTHORIZED. Null, empty or any other text yields IsOk true with SUCCESS.
        /// </summary>
        private static string HandlePermissionsErrors(string result)
        {
            var returnedValue = new ModificationResponseStatusDTO(true, ModificationStatus.SUCCESS, "");
            if (!string.IsNullOrEmpty(result) && result.Contains("You do not have sufficient privileges for this action"))
            {
                returnedValue.IsOk = false;
                returnedValue.ModificationStatus = ModificationStatus.NOT_AUTHORIZED;
                returnedValue.ErrorMessage = "You do not have sufficient privileges for this action";
            }
            return JsonConvert.SerializeObject(returnedValue, JsonSerializerCustomSettings.GetJsonSerializerCustomSettings());
        }
    }
}
