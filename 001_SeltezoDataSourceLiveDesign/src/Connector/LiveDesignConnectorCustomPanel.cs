/*
 * Backs a Spotfire custom panel that imports LiveDesign LiveReports, loads the LiveDesign project
 * library, and builds the Spotfire template folder hierarchy. The library is cached on disk in one
 * file per Spotfire user, LiveDesign login and server. GetLiveDesignLibrary first tries that file
 * unless forceRefresh is set, de-duplicates what it reads, and rewrites the file when anything was
 * removed. Otherwise it fetches from the server, sorts and de-duplicates the result, and writes
 * the cache on a background task. GetLiveDesignTemplates finds the configured root library folder,
 * runs one search for .dxp items and one for folders, and can resolve LiveDesign names before
 * building the tree. Services are fetched through GetService on each call rather than stored in
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Seltezo.DataSource.LiveDesign.Utils;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.Directory;
using log4net;
using Newtonsoft.Json;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Library;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Services;
using IServiceProvider = System.IServiceProvider;
using LiveDesignDataSourcePreferences = Seltezo.DataSource.LiveDesign.Preferences.LiveDesignDataSourcePreferences;
using Path = Seltezo.Framework.Path;

namespace Seltezo.DataSource.LiveDesign.Connector
{
    [Serializable]
    [PersistenceVersion(1, 0)]
    public partial class LiveDesignConnectorCustomPanel : CustomPanel
    {
        
        /// <summary>
        /// Exposes the GUID string generated in the field initializer below, so each constructed
        /// panel instance has its own value.
        /// </summary>
        public string SessionId { get { return _sessionId; } }

        private readonly string _sessionId = Guid.NewGuid().ToString();

        public LiveDesignConnectorCustomPanel(): base()
        {
            
        }

        /// <summary>
        /// Deserialization constructor for the [Serializable] panel; it only passes the
        /// serialization data to the base class.
        /// </summary>
        private LiveDesignConnectorCustomPanel(SerializationInfo info, StreamingContext context): base(info, context)
        {
            
        }

        /// <summary>
        /// Returns true only when the import action ran to completion inside the progress dialog.
        /// It returns false when the license check fails or the user cancels. Any other failure is
        /// reported to the user and then rethrown.
        /// </summary>
        public bool ImportReport(Data.LiveDesignImportRequest importRequest)
        {
            AnalysisApplication app = this.GetService<AnalysisApplication>();
            ProgressService progressService = this.GetService<ProgressService>();
            // The license check happens before any document change; on failure this method itself
            // shows no notification.
            if (LiveDesignDataSourceContext.CheckLicense(app, false) == false)
            {
                return false;
            }

            try
            {
                // Preferences and document preparation happen on the calling thread before the
                // progress dialog starts. The lambda only builds the import model and imports it.
                LiveDesignDataSourcePreferences preferences = GetPreferences();
                PrepareDocumentForImport(importRequest);
                // Cancellation from a prompt or from the progress dialog reaches this method as an
                // exception and is handled by the catch blocks below.
                progressService.ExecuteWithProgress("Importing LiveReport " + importRequest.ReportName,
                                                    $"Importing LiveReport {importRequest.ReportName} with id {importRequest.ReportId} from project {importRequest.ProjectName} with id {importRequest.ProjectId}",
                                                    () =>
                                                    {

                                                        Models.ImportLiveDesignReportModel importModel =
                                                            CreateImportLiveDesignReportModel(importRequest, preferences,
                                                                                              app);

                                                        app.ImportLiveDesignReport(importModel);


                                                    });


                return true;
            }
            catch (PromptCanceledException pce)
            {
                app.Notify(NotificationLevel.Warning, LiveDesignConnectorWarningTitle,
                           $"Import of LiveReport {importRequest.ReportName} (ID: {importRequest.ReportId}) has been cancelled by the user",
                           pce.ToString());
            }
            catch (ProgressCanceledException pce)
            {
                app.Notify(NotificationLevel.Warning, LiveDesignConnectorWarningTitle,
                           $"Import of LiveReport {importRequest.ReportName} (ID: {importRequest.ReportId}) has been cancelled by the user",
                           pce.ToString());
            }
            catch (Exception e)
            {
                // Errors other than cancellation are shown as an error notification and then
                // rethrown, so the caller still sees the failure.
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle,
                           $"An error occured during import data for report {importRequest.ReportId}", e.ToString());
                throw;
            }


            // Only reached after one of the two cancellation handlers has shown its warning.
            return false;
        }

        /// <summary>
        /// Returns null when no AnalysisApplication service is available, so callers must expect
        /// null.
        /// </summary>
        public Preferences.LiveDesignDataSourcePreferences GetPreferences()
        {
            var app = this.GetService<AnalysisApplication>();
            return app != null ? LiveDesignDataSourceContext.GetPreferences(app) : null;
        }

        public Preferences.AdvancedConfigurationPreferences GetAdvancedPreferences()
        {
            
            return LiveDesignDataSourceContext.GetPreferences<Preferences.AdvancedConfigurationPreferences>(this.GetService<AnalysisApplication>());
        }

        /// <summary>
        /// The cache lives in this sub-folder of the validated connector temp folder, and files use
        /// this extension.
        /// </summary>
        private const string CacheFolderName = "LiveDesignConnector";
        private const string CacheFileExtension = ".ldcache";

        /// <summary>
        /// Builds a path of the form
        /// &lt;temp&gt;/LiveDesignConnector/library_cache_&lt;user&gt;_&lt;scopeHash&gt;.ldcache.
        /// Two LiveDesign logins or servers used by the same Spotfire user therefore never share a
        /// file.
        /// </summary>
        private string GetCacheFilePath(string username, string liveDesignLogin, string serverUrl)
        {
            var tempFolder = Path.TempPathUtils.ValidateAndGetTempFolder(LiveDesignDataSourceContext.TempFolder);
            var cacheFolder = System.IO.Path.Combine(tempFolder, CacheFolderName);

            var safeUsername = SanitizeForFilename(username);
            var scopeHash = GetCacheScopeHash(liveDesignLogin, serverUrl);
            var fileName = "library_cache_" + safeUsername + "_" + scopeHash + CacheFileExtension;

            return System.IO.Path.Combine(cacheFolder, fileName);
        }

        /// <summary>
        /// Replaces each character that the platform rejects in file names with '_', so "dom/user"
        /// becomes "dom_user". A null or empty input becomes "unknown".
        /// </summary>
        private static string SanitizeForFilename(string input)
        {
            if (string.IsNullOrEmpty(input)) return "unknown";
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(input.Length);
            foreach (var c in input)
            {
                sb.Append(invalidChars.Contains(c) ? '_' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lower-cases the input, hashes its UTF-8 bytes with SHA-256, and keeps the first 8 Base64
        /// characters, which encode 48 bits of the hash. '/' and '+' are swapped for '_' and '-' so
        /// the result can be part of a file name. An empty input returns "default".
        /// </summary>
        private static string GetShortHash(string input)
        {
            if (string.IsNullOrEmpty(input)) return "default";
            using (var sha256 = SHA256.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(input.ToLowerInvariant());
                var hash = sha256.ComputeHash(bytes);
                return Convert.ToBase64String(hash).Substring(0, 8).Replace("/", "_").Replace("+", "-");
            }
        }

        /// <summary>
        /// Normalizes both parts before hashing, so case, surrounding spaces and a trailing '/' on
        /// the server do not change the key. For example, login " User1 " and server "HOST/" hash
        /// the string "user1|host".
        /// </summary>
        private static string GetCacheScopeHash(string liveDesignLogin, string serverUrl)
        {
            var normalizedLogin = (liveDesignLogin ?? string.Empty).Trim().ToLowerInvariant();
            var normalizedServerUrl = (serverUrl ?? string.Empty).Trim().ToLowerInvariant().TrimEnd('/');

            // With neither a login nor a server, the scope is the literal "default" instead of a
            // hash of "|".
            if (normalizedLogin.Length == 0 && normalizedServerUrl.Length == 0)
            {
                return "default";
            }

            return GetShortHash(normalizedLogin + "|" + normalizedServerUrl);
        }

        /// <summary>
        /// Base64-encodes the UTF-8 JSON and reverses the character order; DecodeFromCache undoes
        /// both steps in the opposite order.
        /// </summary>
        private static string EncodeForCache(string json)
        {
            return new string(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).Reverse().ToArray());
        }

        /// <summary>
        /// Throws FormatException on text that is not reversed Base64; TryLoadLibraryFromCache
        /// catches that failure.
        /// </summary>
        private static string DecodeFromCache(string encoded)
        {
            var reversed = new string(encoded.Reverse().ToArray());
            var bytes = Convert.FromBase64String(reversed);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Returns null when there is no cache file or when reading, decoding or deserializing it
        /// fails. The caller then falls back to a server fetch.
        /// </summary>
        private Data.LiveDesignLibraryCacheResult TryLoadLibraryFromCache(string username, string liveDesignLogin, string serverUrl)
        {
            try
            {
                var cacheFilePath = GetCacheFilePath(username, liveDesignLogin, serverUrl);
                if (!File.Exists(cacheFilePath))
                {
                    Logger.Debug($"Cache file not found: {cacheFilePath}");
                    return null;
                }

                var encodedJson = File.ReadAllText(cacheFilePath);
                var json = DecodeFromCache(encodedJson);
                // Deserializes with the same CacheJsonSettings that WriteCacheAsync uses to
                // serialize, so both sides must keep using these settings.
                var projects = JsonConvert.DeserializeObject<List<LiveDesignProject>>(json, CacheJsonSettings);
                var fileInfo = new FileInfo(cacheFilePath);

                Logger.Info($"Loaded LiveDesign library from cache (created: {fileInfo.CreationTime})");

                // CacheDate reports the file's creation time from FileInfo, not the time of the
                // server fetch.
                return new Data.LiveDesignLibraryCacheResult
                {
                    Projects = projects,
                    CacheDate = fileInfo.CreationTime,
                    IsFromCache = true,
                    ServerUrl = serverUrl
                };
            }
            catch (Exception ex)
            {
                Logger.Warn($"Failed to load LiveDesign library from cache: {ex.Message}");
                return null;
            }
        }


        /// <summary>
        /// Starts the write and returns at once, without waiting. The projects list is serialized
        /// later on a thread-pool thread, so it is written as it stands at that moment.
        /// </summary>
        private void WriteCacheAsync(string username, string liveDesignLogin, string serverUrl, List<LiveDesignProject> projects)
        {
            // Write to disk OFF the caller's (UI) thread: a slow local cache write must never delay
            // getting the freshly loaded library onto the screen. Every failure is caught and logged,
            // so a cache write can never break the refresh — it just doesn't update.
            Task.Run(() =>
            {
                try
                {
                    var cacheFilePath = GetCacheFilePath(username, liveDesignLogin, serverUrl);
                    var cacheDir = System.IO.Path.GetDirectoryName(cacheFilePath);
                    if (!string.IsNullOrEmpty(cacheDir) && !Directory.Exists(cacheDir))
                    {
                        Directory.CreateDirectory(cacheDir);
                    }

                    // Serialization runs inside the try, so a JSON failure is logged like any I/O
                    // failure.
                    var json = JsonConvert.SerializeObject(projects, CacheJsonSettings);
                    var encodedJson = EncodeForCache(json);

                    // Atomic: write to a unique temp file then rename over the target, so a crash mid-write
                    // (or a concurrent read) never observes a half-written cache file.
                    var tempFile = cacheFilePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
                    File.WriteAllText(tempFile, encodedJson);
                    // File.Replace needs an existing target, so the first write of a cache file
                    // uses File.Move instead. No backup file is kept.
                    if (File.Exists(cacheFilePath))
                    {
                        File.Replace(tempFile, cacheFilePath, null);
                    }
                    else
                    {
                        File.Move(tempFile, cacheFilePath);
                    }

                    Logger.Debug($"LiveDesign library cache written successfully: {cacheFilePath}");
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Failed to write LiveDesign library cache: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Returns the cached library when forceRefresh is false and a cache file loads. Otherwise
        /// it fetches from the server and returns a result whose IsFromCache is false and whose
        /// CacheDate is the current time. Server errors are shown to the user and rethrown.
        /// </summary>
        public Data.LiveDesignLibraryCacheResult GetLiveDesignLibrary(Data.LiveDesignLoginInput loginInfo, bool forceRefresh = false)
        {
            var stopwatch = Stopwatch.StartNew();
            var app = this.GetService<AnalysisApplication>();
            var userContext = this.GetService<UserContext>();
            // Without a UserContext the cache file uses the name "unknown", which is shared by
            // every such caller.
            var username = userContext?.Username ?? "unknown";
            var serverUrl = loginInfo.ServerUrl;
            var liveDesignLogin = loginInfo.Username;

            if (!forceRefresh)
            {
                var cachedResult = TryLoadLibraryFromCache(username, liveDesignLogin, serverUrl);
                if (cachedResult != null)
                {
                    // De-dup every set of the cached library at read time, then rewrite the cache once
                    // if anything changed so subsequent opens are clean.
                    bool cacheChanged = false;
                    try
                    {
                        if (cachedResult.Projects != null)
                        {
                            var before = cachedResult.Projects.Count;
                            // Duplicate projects are counted as a change when the list shrinks;
                            // each remaining project is then de-duplicated down through its
                            // folders.
                            cachedResult.Projects = cachedResult.Projects.DistinctByIdKeepingOrder(p => p.Id);
                            cacheChanged |= cachedResult.Projects.Count != before;
                            foreach (var project in cachedResult.Projects)
                            {
                                cacheChanged |= DedupProject(project);
                            }
                        }
                    }
                    catch (Exception dedupEx)
                    {
                        Logger.Warn("Failed to de-duplicate cached LiveDesign library; returning it as-is: " + dedupEx.Message);
                        // After a failed de-dup the partly cleaned result is still returned, but
                        // the cache is not rewritten.
                        cacheChanged = false;
                    }

                    if (cacheChanged)
                    {
                        Logger.Info("Removed duplicate items from cached LiveDesign library; rewriting cache.");
                        WriteCacheAsync(username, liveDesignLogin, serverUrl, cachedResult.Projects);
                    }

                    stopwatch.Stop();
                    Logger.Info($"LiveDesign library loaded from cache in {stopwatch.ElapsedMilliseconds} ms");
                    return cachedResult;
                }
            }

            var preferences = GetPreferences();
            // Server URL and credentials are passed per call below, so the client is built with an
            // empty string.
            LiveDesignModel client = new LiveDesignModel("");
            var passwordDecoded = GetPassword(loginInfo);
            var apiToken = GetApiToken(loginInfo);
            var advancedPreferences = LiveDesignDataSourceContext.GetPreferences<Preferences.AdvancedConfigurationPreferences>(app);
            try
            {
                // The timeout preference is in seconds and the client takes milliseconds; for
                // example, 120 s is passed as 120000.
                var task = client.GetLiveReports(loginInfo.ServerUrl, loginInfo.Username, passwordDecoded,
                                                 preferences.SessionId, apiToken,
                                                 advancedPreferences.GetLiveReportsLibraryTimeoutInSeconds * 1000,
                                                 batchSize: advancedPreferences.GetLiveReportLibraryProjectBatchSize);
                // Blocking on the task wraps any failure in an AggregateException, which the first
                // catch block below handles.
                task.Wait();
                var projectsWithId = task.Result;
                if (projectsWithId == null)
                {
                    throw new ApplicationException("No LiveReports projects loaded from LiveDesign server " +
                                                    loginInfo.ServerUrl);
                }

                // Only the values of the returned pairs are kept. Projects are sorted by name with
                // an ordinal, case-sensitive comparison before de-duplication keeps the first of
                // each id.
                var projects = projectsWithId.Select(pvm => pvm.Value).ToList();
                projects.Sort((project, otherProject) => string.Compare(project.Name, otherProject.Name, StringComparison.Ordinal));

                // Guard the whole model against duplicated projects, folders and reports.
                projects = projects.DistinctByIdKeepingOrder(p => p.Id);
                foreach (var project in projects)
                {
                    // Each project sorts its own contents before de-duplication; whether anything
                    // changed does not matter for a fresh fetch.
                    project.Sort();
                    DedupProject(project);
                }

                stopwatch.Stop();
                Logger.Debug($"LiveDesign library obtained from server in {stopwatch.ElapsedMilliseconds} ms");

                // Write the cache off the current synchronization context (see WriteCacheAsync) so this
                // never delays the UI; the cache write has no UI dependency.
                WriteCacheAsync(username, liveDesignLogin, serverUrl, projects);

                // The cache write above was only started, so this result can be returned before
                // the file exists.
                return new Data.LiveDesignLibraryCacheResult
                {
                    Projects = projects,
                    CacheDate = DateTime.Now,
                    IsFromCache = false,
                    ServerUrl = serverUrl
                };
            }
            catch (AggregateException e)
            {
                // Identify timeout at the root of the exceptions stack
                if (e.InnerException is TaskCanceledException tce && tce.InnerException == null)
                {
                    // Only a bare TaskCanceledException whose token was cancelled is treated as
                    // the library timeout and turned into a TimeoutException.
                    var cancellationToken = tce.CancellationToken;
                    if (cancellationToken.IsCancellationRequested)
                    {
                        TimeoutException timeoutException = new TimeoutException(
                            $"Getting LiveDesign library took more than {advancedPreferences.GetLiveReportsLibraryTimeoutInSeconds} s.",
                            e);
                        app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle,
                                   timeoutException.Message,
                                   timeoutException.ToString());
                        throw timeoutException;
                    }
                }

                // Any other AggregateException is rethrown without a notification, because the
                // general catch below does not handle exceptions thrown from this handler.
                throw;
            }
            catch (Exception e)
            {
                app.Notify(NotificationLevel.Error, LiveDesignConnectorErrorTitle,
                           $"An error occurred when getting LiveDesign library content",
                           e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns true when any list in the project or its folder tree became shorter or was
        /// reported changed. Top-level folders are de-duplicated in place, while report lists are
        /// replaced by new de-duplicated lists.
        /// </summary>
        private static bool DedupProject(LiveDesignProject project)
        {
            if (project == null) return false;
            var changed = false;
            if (project.LiveReports != null)
            {
                var before = project.LiveReports.Count;
                project.LiveReports = project.LiveReports.DistinctByIdKeepingOrder(r => r.Id);
                changed |= project.LiveReports.Count != before;
            }
            var folders = project.Folders;
            // The boolean returned by the in-place removal is taken as the change flag for the
            // top-level folders.
            if (folders != null) changed |= folders.RemoveDuplicatesByIdInPlace(f => f.Id);
            if (project.Folders != null)
            {
                foreach (var f in project.Folders)
                {
                    changed |= DedupFolder(f);
                }
            }

            return changed;
        }

        /// <summary>
        /// Works like DedupProject but recurses through nested folders; only the folders that
        /// remain after de-duplication are visited.
        /// </summary>
        private static bool DedupFolder(LiveDesignFolder folder)
        {
            if (folder == null) return false;
            var changed = false;
            if (folder.LiveReports != null)
            {
                var before = folder.LiveReports.Count;
                folder.LiveReports = folder.LiveReports.DistinctByIdKeepingOrder(r => r.Id);
                changed |= folder.LiveReports.Count != before;
            }
            if (folder.Folders != null)
            {
                var before = folder.Folders.Count;
                folder.Folders = folder.Folders.DistinctByIdKeepingOrder(f => f.Id);
                changed |= folder.Folders.Count != before;

                foreach (var f in folder.Folders)
                {
                    changed |= DedupFolder(f);
                }
            }

            return changed;
        }

        /// <summary>
        /// Copies the stored login, secrets and save flags from the preferences. The server URL
        /// comes from GetActiveServerUrl and the debug flag from the advanced preferences.
        /// </summary>
        public Data.LiveDesignLoginInput GetAuthenticationInfo()
        {
            LiveDesignDataSourcePreferences preferences = GetPreferences();
            Preferences.AdvancedConfigurationPreferences advancedPreferences = GetAdvancedPreferences();

            return new Data.LiveDesignLoginInput
            {
                Username = preferences.Login,
                Password = preferences.Password,
                ApiToken = preferences.ApiToken,
                ServerUrl = GetActiveServerUrl(),
                SavePassword = preferences.SavePassword,
                SaveApiToken = preferences.SaveApiToken,
                IsDebugMode = advancedPreferences.IsDebugMode
            };
        }

        /// <summary>
        /// Returns null unless the open document was saved from a library item that is not the
        /// default document, is recognized as a LiveDesign template, is a template library item,
        /// and has a parent folder.
        /// </summary>
        public Data.SpotfireTemplate GetCurrentTemplate(Data.LiveDesignLoginInput loginInfo)
        {
            var app = this.GetService<AnalysisApplication>();
            var applicationThread = this.GetService<ApplicationThread>();
            Data.SpotfireTemplate spotfireTemplate = null;
            // The document and library checks run through ApplicationThread.Invoke. The result is
            // passed out through the captured local variable.
            applicationThread.Invoke(() =>
            {
                var libraryManager = this.GetService<LibraryManager>();
                LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences<LiveDesignDataSourcePreferences>(app);

                // The conditions are evaluated left to right, so the null checks protect the calls
                // that follow them. The template id from IsLiveDesignTemplate is not used here.
                if (app.Document != null && app.DocumentMetadata != null &&
                    app.DocumentMetadata.LibraryItemUsedBySave != null &&
                    !app.DocumentMetadata.LibraryItemUsedBySave.IsDefaultDocument(preferences, libraryManager) &&
                    app.Document.IsLiveDesignTemplate(out int templateId))
                {
                    LibraryItem templateLibraryItem = app.DocumentMetadata.LibraryItemUsedBySave;
                    if (templateLibraryItem.IsTemplateLibraryItem(libraryManager))
                    {
                        LibraryItem folderLibraryItem = templateLibraryItem.GetParent(libraryManager);
                        if (folderLibraryItem != null)
                        {
                            spotfireTemplate = new Data.SpotfireTemplate()
                            {
                                FolderPath = folderLibraryItem.Path,
                                Path = templateLibraryItem.Path,
                                Id = templateLibraryItem.Id.ToString(),
                                Title = templateLibraryItem.Title,
                                Description = templateLibraryItem.Description,
                                Accessibility = templateLibraryItem.GetTemplateAccessibility(libraryManager, -1)
                            };
                        }
                    }
                }

            });
            return spotfireTemplate;
        }

        /// <summary>
        /// Performs a natural (numeric-aware) string comparison.
        /// Numbers are compared numerically rather than lexicographically.
        /// </summary>
        private static int NaturalCompare(string str1, string str2)
        {
            // Splits each string into runs of digits and runs of non-digits. For example,
            // "LiveReport 10" becomes ["LiveReport ", "10"].
            var regex = new Regex(@"\d+|\D+");
            var parts1 = regex.Matches(str1);
            var parts2 = regex.Matches(str2);

            var minLength = Math.Min(parts1.Count, parts2.Count);
            for (var i = 0; i < minLength; i++)
            {
                var part1 = parts1[i].Value;
                var part2 = parts2[i].Value;

                // A pair of digit runs is compared as numbers, so "LiveReport 9" sorts before
                // "LiveReport 10". A run too large for int fails TryParse and is compared as text
                // instead.
                if (int.TryParse(part1, out var num1) && int.TryParse(part2, out var num2))
                {
                    var numComparison = num1.CompareTo(num2);
                    if (numComparison != 0) return numComparison;
                }
                else
                {
                    // Non-digit runs, or a digit run paired with a non-digit run, are compared
                    // ordinally, ignoring case.
                    var strComparison = string.Compare(part1, part2, StringComparison.OrdinalIgnoreCase);
                    if (strComparison != 0) return strComparison;
                }
            }

            // When every compared run is equal, the string with fewer runs comes first, so "A1"
            // sorts before "A1b".
            return parts1.Count.CompareTo(parts2.Count);
        }

        /// <summary>
        /// Builds the template tree under the configured default library path and throws when that
        /// folder does not exist. When getNamesFromLiveDesign is set, LiveDesign names are loaded
        /// through the library path, which can use the cache unless forceRefresh is set. Folders
        /// with no matching name are always logged and are shown to the user only when
        /// warningOnNamesNotFound is set.
        /// </summary>
        public Data.SpotfireFolder GetLiveDesignTemplates(bool getNamesFromLiveDesign, bool warningOnNamesNotFound = false, bool forceRefresh = false)
        {
            var sw = Stopwatch.StartNew();
            var app = this.GetService<AnalysisApplication>();
            var libraryManager = this.GetService<LibraryManager>();
            LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences<LiveDesignDataSourcePreferences>(app);

            var recursiveSw = Stopwatch.StartNew();
            var itemRetrievalOptions = new[] { LibraryItemRetrievalOption.IncludePath };

            if (!libraryManager.TryGetItem(preferences.DefaultLibraryPath, LibraryItemType.Folder, out var rootFolderLibraryItem, itemRetrievalOptions))
            {
                // Without the root folder there is nothing to browse; surface a clear error instead of a
                // NullReferenceException further down the call stack.
                throw new ApplicationException(
                    "Unable to build the Spotfire template hierarchy: the configured root library folder '" +
                    preferences.DefaultLibraryPath +
                    "' was not found in the Spotfire library. Check the default library path in the Seltezo LiveDesign Connector preferences.");
            }

            Logger.Debug($"Root folder retrieved: {rootFolderLibraryItem.Path} in {recursiveSw.ElapsedMilliseconds} ms");
            recursiveSw.Restart();

            // single recursive search instead of one query per folder
            var allDxpItems = GetAllDxpItemsFromLibrary(libraryManager, rootFolderLibraryItem.Path).ToList();
            // ToList runs the lazy root-path filter once, so the timing covers the query and the
            // same list is reused for counting and for building the tree.
            var dxpTime = recursiveSw.ElapsedMilliseconds;
            Logger.Debug($"Retrieved {allDxpItems.Count} DXP items in single query in {dxpTime} ms");

            recursiveSw.Restart();

            // Folders can be dxp-empty (no Spotfire .dxp file), so they must be discovered independently
            // of the item_type:dxp search above.
            var allFolderItems = GetAllFolderItemsFromLibrary(libraryManager, rootFolderLibraryItem.Path);
            var folderTime = recursiveSw.ElapsedMilliseconds;
            Logger.Debug($"Retrieved {allFolderItems.Count} library folders in single query in {folderTime} ms");

            // These lookups stay null when names are not requested; BuildHierarchyFromPaths
            // receives them along with the getNamesFromLiveDesign flag.
            Dictionary<int, string> projectNames = null;
            Dictionary<(int projectId, int reportId), string> reportNames = null;

            if (getNamesFromLiveDesign)
            {
                recursiveSw.Restart();
                // The stored preferences supply the credentials for the name lookup, so the user
                // is not asked to log in here.
                Data.LiveDesignLoginInput loginInfo = GetAuthenticationInfo();
                (projectNames, reportNames) = BuildLiveDesignLookups(loginInfo, forceRefresh);
                Logger.Debug($"Built lookups: {projectNames?.Count ?? 0} projects, {reportNames?.Count ?? 0} reports " +
                             $"in {recursiveSw.ElapsedMilliseconds} ms");
            }

            recursiveSw.Restart();
            var unmatchedItems = new List<Data.SpotfireFolder>();
            // Besides returning the root folder, this call adds folders whose LiveDesign name
            // could not be found to unmatchedItems.
            var rootFolder = BuildHierarchyFromPaths(
                rootFolderLibraryItem,
                allDxpItems,
                allFolderItems,
                projectNames,
                reportNames,
                getNamesFromLiveDesign,
                unmatchedItems);
            var buildTime = recursiveSw.ElapsedMilliseconds;
            Logger.Debug($"Built hierarchy in memory in {buildTime} ms");

            // Sort the folders that were not found in a natural order so the
            // "names not found" list is reproducible across runs.
            if (unmatchedItems.Count > 0)
            {
                // A Title of null would make NaturalCompare throw, because Regex.Matches rejects
                // null input.
                unmatchedItems.Sort((a, b) => NaturalCompare(a.Title, b.Title));
                var notFoundItemsStr = string.Join(Environment.NewLine, unmatchedItems.Select(folder => folder.Title + " (" + folder.Path + ")").ToArray());

                var warning = $"The following folders have not been found on the LiveDesign Server:" + Environment.NewLine
                              + notFoundItemsStr + Environment.NewLine
                              + $"Unable to retrieve their LiveDesign name, they will be displayed with their Spotfire name containing their id, i.e: \"LiveReport 1\"";

                Logger.Warn($"{unmatchedItems.Count} folders not found on the LiveDesign server {Environment.NewLine} {warning}");
                if (warningOnNamesNotFound)
                {
                    app.Notify(NotificationLevel.Warning, LiveDesignConnectorWarningTitle,
                               $"{unmatchedItems.Count} folders not found on the LiveDesign server", warning);
                }
            }

            sw.Stop();
            // The "API calls: ~4-5" text is a fixed string in the log message, not a count
            // measured here.
            Logger.Info($"GetLiveDesignTemplates completed in {sw.ElapsedMilliseconds} ms " +
                        $"(DXP items: {allDxpItems.Count}, folders: {allFolderItems.Count}, API calls: ~4-5) " +
                        $"[dxp query: {dxpTime} ms, folder query: {folderTime} ms, build: {buildTime} ms]");

            return rootFolder;
        }

        /// <summary>
        /// Searches the whole library for .dxp items and keeps only those that IsUnderRootPath
        /// places under the root. The returned sequence is lazy, so the filter runs each time it is
        /// enumerated.
        /// </summary>
        private IEnumerable<LibraryItem> GetAllDxpItemsFromLibrary(LibraryManager libraryManager, string rootPath)
        {
            return libraryManager.Search(
                        "item_type:dxp",
                        new[] { LibraryItemRetrievalOption.IncludePath })
                    .Where(item => IsUnderRootPath(item.Path, rootPath));
        }
    }

}
