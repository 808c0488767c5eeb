/*
 * Spotfire custom data source that stores a LiveDesign server URL, a report id, credentials and
 * the import flags. Credentials live encrypted in backing fields and are decrypted on every read.
 * Serialization writes the encrypted fields. Deserialization also accepts plaintext documents,
 * whose IsEncrypted flag is false or missing, and encrypts them through the setters. ConnectCore
 * initialises the shared context, checks the license, decides by prompt mode whether to prompt,
 * and builds a LiveDesignDataSourceConnection that receives a lazily run prompt sequence. It also
 * relays the connection's progress events to this source's subscribers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Windows;
using Seltezo.LiveDesign.Client;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.LiveDesign.Common;
using Seltezo.DataSource.LiveDesign.Helpers;
using Seltezo.DataSource.LiveDesign.Models;
using Seltezo.DataSource.LiveDesign.Preferences;
using Seltezo.DataSource.LiveDesign.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Services;

namespace Seltezo.DataSource.LiveDesign
{
	[Serializable]
	[PersistenceVersion(1, 0)]
	public class LiveDesignDataSource : CustomDataSource
	{

		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(LiveDesignDataSource));

		public override bool IsLinkable => true;

		public string LiveDesignServerUrl { get; set; }

		/// <summary>
		/// Holds ciphertext. GetObjectData persists it unchanged, and LiveDesignSession decrypts it
		/// on each read.
		/// </summary>
		private string _liveDesignSession;

		public string LiveDesignSession
		{
			get => EncryptionHelper.Decrypt(_liveDesignSession);
			set
			{
				// Any assignment stores an encrypted value, so the flag is raised with it.
				IsEncrypted = true;
				_liveDesignSession = EncryptionHelper.Encrypt(value);
			}
		}

		/// <summary>
		/// Login, password and API token follow the same pattern: encrypt on set, decrypt on get.
		/// </summary>
		private string _liveDesignPassword;

		public string LiveDesignPassword
		{
			get => EncryptionHelper.Decrypt(_liveDesignPassword);
			set
			{
				IsEncrypted = true;
				_liveDesignPassword = EncryptionHelper.Encrypt(value);
			}
		}

		private string _liveDesignApiToken;

		/// <summary>
		/// API Token for the LiveDesign API
		/// </summary>
		public string LiveDesignApiToken
		{
			get => EncryptionHelper.Decrypt(_liveDesignApiToken);
			set
			{
				IsEncrypted = true;
				_liveDesignApiToken = EncryptionHelper.Encrypt(value);
			}
		}

		private string _liveDesignLogin;

		public string LiveDesignLogin
		{
			get => EncryptionHelper.Decrypt(_liveDesignLogin);
			set
			{
				IsEncrypted = true;
				_liveDesignLogin = EncryptionHelper.Encrypt(value);
			}
		}

		public string LiveDesignReport { get; set; }

		public bool GenerateLiveReportImage { get; set; }
		public bool GenerateMolFile { get; set; }
		public bool GeneratePNG { get; set; }
		public bool GenerateSmiles { get; set; }
		public bool GenerateInChi { get; set; }
		public bool DisablePrompt { get; set; }
		public bool DisableNotification { get; set; }
		public bool ConvertFreeformToTags { get; set; }
		public bool ExportAllRows { get; set; }
		public bool ExportAllColumns { get; set; }

		/// <summary>
		/// Tracks registered handlers so a duplicate is not combined into _onProgress twice and an
		/// unknown one is not removed from it.
		/// </summary>
		private readonly List<EventHandler<ProgressEventArg>> _subscribers = new List<EventHandler<ProgressEventArg>>();
		private EventHandler<ProgressEventArg> _onProgress;
		/// <summary>
		/// While true, GetLiveDesignDataSourceModel seeds the image flags and credentials from
		/// preferences and then clears it, so seeding happens once.
		/// </summary>
		public bool FirstCreation { get; set; }
		/// <summary>
		/// Tells the deserializing constructor whether the stored credentials are ciphertext or
		/// plaintext.
		/// </summary>
		public bool IsEncrypted { get; set; }
		public bool NoRows { get; set; }

		/// <summary>
		/// Credentials are assigned through the setters, so the backing fields hold encrypted
		/// values. LiveDesignApiToken is not assigned here, and its backing field stays null.
		/// </summary>
		public LiveDesignDataSource()
		{
			LiveDesignSession = string.Empty;
			LiveDesignLogin = string.Empty;
			LiveDesignPassword = string.Empty;
			LiveDesignReport = string.Empty;
			LiveDesignServerUrl = string.Empty;
			FirstCreation = true;
			IsEncrypted = true;
		}

		/// <summary>
		/// IsEncrypted is assigned last, so the isEncrypted argument replaces the true set by the
		/// credential setters.
		/// </summary>
		public LiveDesignDataSource(
			string liveDesignServerUrl,
			string reportId,
			string ldLogin,
			string ldPassword,
			string ldSession,
			string ldApiToken,
			bool generateMolFile = false,
			bool generatePNG = false,
			bool generateSmiles = false,
			bool generateInChi = false,
			bool generateLiveReportImage = false,
			bool convertFreeformToTags = false,
			bool exportAllColumns = false,
			bool exportAllRows = false,
			bool firstCreation = true,
			bool isEncrypted = true)
		{
			LiveDesignServerUrl = liveDesignServerUrl;
			LiveDesignReport = reportId;
			LiveDesignLogin = ldLogin;
			LiveDesignPassword = ldPassword;
			LiveDesignSession = ldSession;
			LiveDesignApiToken = ldApiToken;
			GenerateMolFile = generateMolFile;
			GeneratePNG = generatePNG;
			GenerateSmiles = generateSmiles;
			GenerateInChi = generateInChi;
			GenerateLiveReportImage = generateLiveReportImage;
			ConvertFreeformToTags = convertFreeformToTags;
			ExportAllColumns = exportAllColumns;
			ExportAllRows = exportAllRows;
			FirstCreation = firstCreation;
			IsEncrypted = isEncrypted;
		}

		/// <summary>
		/// Each value is read only if present. A missing string becomes empty and a missing flag
		/// becomes false, including FirstCreation, so seeding from preferences is skipped for such
		/// documents.
		/// </summary>
		protected LiveDesignDataSource(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			// Read first because it decides how the credentials are read. A missing flag means
			// false, which selects the plaintext path.
			IsEncrypted = info.HasSerializationInfo(nameof(IsEncrypted), typeof(bool)) && info.GetBoolean(nameof(IsEncrypted));
			LiveDesignServerUrl = info.HasSerializationInfo(nameof(LiveDesignServerUrl), typeof(string)) ? info.GetValue(nameof(LiveDesignServerUrl), typeof(string)).ToString() : string.Empty;
			LiveDesignReport = info.HasSerializationInfo(nameof(LiveDesignReport), typeof(string)) ? info.GetValue(nameof(LiveDesignReport), typeof(string)).ToString() : string.Empty;

			// Plaintext values pass through the setters and get encrypted. IsEncrypted ends up
			// true, so the next save marks them as encrypted.
			if (!IsEncrypted)
			{
				LiveDesignSession = info.HasSerializationInfo(nameof(LiveDesignSession), typeof(string)) ? info.GetValue(nameof(LiveDesignSession), typeof(string)).ToString() : string.Empty;
				LiveDesignLogin = info.HasSerializationInfo(nameof(LiveDesignLogin), typeof(string)) ? info.GetValue(nameof(LiveDesignLogin), typeof(string)).ToString() : string.Empty;
				LiveDesignPassword = info.HasSerializationInfo(nameof(LiveDesignPassword), typeof(string)) ? info.GetValue(nameof(LiveDesignPassword), typeof(string)).ToString() : string.Empty;
				LiveDesignApiToken = info.HasSerializationInfo(nameof(LiveDesignApiToken), typeof(string)) ? info.GetValue(nameof(LiveDesignApiToken), typeof(string)).ToString() : string.Empty;
				IsEncrypted = true;
			}
			else
			{
				// Stored ciphertext goes straight into the backing fields. Passing it through the
				// setters would encrypt it a second time.
				_liveDesignSession = info.HasSerializationInfo(nameof(LiveDesignSession), typeof(string)) ? info.GetValue(nameof(LiveDesignSession), typeof(string)).ToString() : string.Empty;
				_liveDesignLogin = info.HasSerializationInfo(nameof(LiveDesignLogin), typeof(string)) ? info.GetValue(nameof(LiveDesignLogin), typeof(string)).ToString() : string.Empty;
				_liveDesignPassword = info.HasSerializationInfo(nameof(LiveDesignPassword), typeof(string)) ? info.GetValue(nameof(LiveDesignPassword), typeof(string)).ToString() : string.Empty;
				_liveDesignApiToken = info.HasSerializationInfo(nameof(LiveDesignApiToken), typeof(string)) ? info.GetValue(nameof(LiveDesignApiToken), typeof(string)).ToString() : string.Empty;
			}

			GenerateMolFile = info.HasSerializationInfo(nameof(GenerateMolFile), typeof(bool)) && info.GetBoolean(nameof(GenerateMolFile));
			GeneratePNG = info.HasSerializationInfo(nameof(GeneratePNG), typeof(bool)) && info.GetBoolean(nameof(GeneratePNG));
			GenerateSmiles = info.HasSerializationInfo(nameof(GenerateSmiles), typeof(bool)) && info.GetBoolean(nameof(GenerateSmiles));
			GenerateInChi = info.HasSerializationInfo(nameof(GenerateInChi), typeof(bool)) && info.GetBoolean(nameof(GenerateInChi));
			GenerateLiveReportImage = info.HasSerializationInfo(nameof(GenerateLiveReportImage), typeof(bool)) && info.GetBoolean(nameof(GenerateLiveReportImage));
			ConvertFreeformToTags = info.HasSerializationInfo(nameof(ConvertFreeformToTags), typeof(bool)) && info.GetBoolean(nameof(ConvertFreeformToTags));
			ExportAllColumns = info.HasSerializationInfo(nameof(ExportAllColumns), typeof(bool)) && info.GetBoolean(nameof(ExportAllColumns));
			ExportAllRows = info.HasSerializationInfo(nameof(ExportAllRows), typeof(bool)) && info.GetBoolean(nameof(ExportAllRows));
			FirstCreation = info.HasSerializationInfo(nameof(FirstCreation), typeof(bool)) && info.GetBoolean(nameof(FirstCreation));
			NoRows = info.HasSerializationInfo(nameof(NoRows), typeof(bool)) && info.GetBoolean(nameof(NoRows));
			DisableNotification = info.HasSerializationInfo(nameof(DisableNotification), typeof(bool)) && info.GetBoolean(nameof(DisableNotification));
		}

		/// <summary>
		/// Credentials are written from the backing fields, so ciphertext is persisted under the
		/// same nameof keys the deserializing constructor reads. DisablePrompt is neither written
		/// here nor read back, so it is false after a reload.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(LiveDesignServerUrl), LiveDesignServerUrl);
			info.AddValue(nameof(LiveDesignReport), LiveDesignReport);
			info.AddValue(nameof(LiveDesignSession), _liveDesignSession);
			info.AddValue(nameof(LiveDesignLogin), _liveDesignLogin);
			info.AddValue(nameof(LiveDesignPassword), _liveDesignPassword);
			info.AddValue(nameof(LiveDesignApiToken), _liveDesignApiToken);
			info.AddValue(nameof(GenerateMolFile), GenerateMolFile);
			info.AddValue(nameof(GeneratePNG), GeneratePNG);
			info.AddValue(nameof(GenerateSmiles), GenerateSmiles);
			info.AddValue(nameof(GenerateInChi), GenerateInChi);
			info.AddValue(nameof(GenerateLiveReportImage), GenerateLiveReportImage);
			info.AddValue(nameof(ConvertFreeformToTags), ConvertFreeformToTags);
			info.AddValue(nameof(ExportAllColumns), ExportAllColumns);
			info.AddValue(nameof(ExportAllRows), ExportAllRows);
			info.AddValue(nameof(FirstCreation), FirstCreation);
			info.AddValue(nameof(IsEncrypted), IsEncrypted);
			info.AddValue(nameof(NoRows), NoRows);
			info.AddValue(nameof(DisableNotification), DisableNotification);
		}

		/// <summary>
		/// Prompting is needed exactly when a test connection with the current credentials fails.
		/// </summary>
		private bool NeedsPrompt(IServiceProvider serviceProvider)
		{
			var hasLiveDesignConnection = CheckLiveDesignConnection(serviceProvider);
			return !hasLiveDesignConnection;
		}

		private bool CheckLiveDesignConnection(IServiceProvider serviceProvider)
		{
			try
			{
				var liveDesignClient = new LiveDesignModel(LiveDesignDataSourceContext.TempFolder);
				// The call blocks on the asynchronous check, and 10000 is passed as its timeout
				// argument.
				var task = liveDesignClient.CheckConnection(LiveDesignServerUrl, LiveDesignLogin, LiveDesignPassword, LiveDesignSession, LiveDesignApiToken, 10000);
				task.Wait();
				if (task.Result)
				{
					Logger.Debug("Connection to LiveDesign is Ok.");
					// On success, the session id or token for this user and server is stored
					// before returning.
					SetAuthenticationInformationForUser(serviceProvider, liveDesignClient);
				}

				return task.Result;
			}
			catch (Exception ex)
			{
				Logger.Warn("Connection to " + LiveDesignServerUrl + " failed.", ex);
				return false;
			}
		}
		
		public void SetAuthenticationInformationForUser(IServiceProvider serviceProvider, LiveDesignModel liveDesignClient)
		{
			// A session id is fetched synchronously only when there is no session and no token but
			// both login and password are set. For example, with a token present, sessionId is
			// empty and apiToken holds the token.
			var sessionId = string.IsNullOrWhiteSpace(LiveDesignSession) && string.IsNullOrWhiteSpace(LiveDesignApiToken) &&
			                !string.IsNullOrWhiteSpace(LiveDesignLogin) && !string.IsNullOrWhiteSpace(LiveDesignPassword)
				? liveDesignClient.GetJSessionIdSync(LiveDesignServerUrl, LiveDesignLogin, LiveDesignPassword)
				: string.Empty;

			var apiToken = !string.IsNullOrWhiteSpace(LiveDesignApiToken) ? LiveDesignApiToken : string.Empty;

			var userContext = serviceProvider.GetService<UserContext>();
			// Both values are stored per username and server URL, so they overwrite whatever that
			// user had for this server.
			LiveDesignDataSourceContext.SetSessionId(userContext.Username, LiveDesignServerUrl, sessionId);
			LiveDesignDataSourceContext.SetApiToken(userContext.Username, LiveDesignServerUrl, apiToken);
		}

		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider,
			DataSourcePromptMode promptMode)
		{
			var application = serviceProvider.GetService<AnalysisApplication>();
			LiveDesignDataSourceContext.Init(application);
			// An unlicensed user gets an empty connection, so the import returns no rows instead
			// of failing.
			if (!LiveDesignDataSourceContext.CheckLicense(serviceProvider, false))
			{
				return new EmptyDataSourceConnection(this, serviceProvider, promptMode, new List<LiveDesignDataSourceModel>());
			}

			// An empty URL falls back to the context's default server.
			if (string.IsNullOrWhiteSpace(LiveDesignServerUrl))
				LiveDesignServerUrl = LiveDesignDataSourceContext.DefaultLiveDesignServerUrl;

			var promptService = GetService<PromptService>(serviceProvider);

			IEnumerable<object> models = new List<object>();
			// This throws whenever prompting is disallowed and the mode is not None. For example,
			// IfNeeded throws here even if the stored credentials would have been valid.
			if (!promptService.IsPromptingAllowed && promptMode != DataSourcePromptMode.None)
			{
				throw new Spotfire.Dxp.Data.Exceptions.ImportException("User prompt needed but disallowed by prompt mode or application mode.");
			}

			// In a JavaScript context no prompt is built, and models stays empty.
			if (!LiveDesignDataSourceContext.IsJavaScriptContext)
			{
				switch (promptMode)
				{
					case DataSourcePromptMode.None:
						// Send back identical text => no change
						break;
					case DataSourcePromptMode.Always:
						// Prompt and allow the user to change the query text
						models = Prompt(serviceProvider);
						break;
					case DataSourcePromptMode.IfNeeded:
						// Only prompt if:
						// 1. It is the first time
						// 2. The current login/password cannot be used to connect
						if (!DisablePrompt)
						{
							// Stored credentials are first replaced by the user's preferences.
							// IsValid then builds and validates a model from them, and Prompt is
							// chosen only if validation fails.
							LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(application);

							LiveDesignLogin = preferences.Login;
							LiveDesignPassword = preferences.Password;
							LiveDesignApiToken = preferences.ApiToken;
							LiveDesignSession = preferences.SessionId;
							// Prompt is an iterator, so nothing in it runs until the connection
							// enumerates models.
							IEnumerable<object> prompt = IsValid(application) ? new List<object>() : Prompt(serviceProvider);
							models = prompt;
						}
						else
						{
							models = new List<object>();
						}
						break;
				}
			}

			var connection = new LiveDesignDataSourceConnection(this, serviceProvider, promptMode, models)
			{
				DisableNotification = DisableNotification
			};
			// The connection's progress reaches this source's subscribers through RaiseOnProgress.
			connection.SubscribeToOnProgress(RaiseOnProgress);
			return connection;
		}

		public void SubscribeToOnProgress(EventHandler<ProgressEventArg> subscriber)
		{
			// Null and already registered handlers are ignored, so repeated subscription is
			// harmless.
			if (subscriber == null || _subscribers.Contains(subscriber))
				return;

			_subscribers.Add(subscriber);
			_onProgress += subscriber;
		}

		public void UnsubscribeToOnProgress(EventHandler<ProgressEventArg> subscriber)
		{
			// Only handlers registered through SubscribeToOnProgress are removed.
			if (subscriber == null || !_subscribers.Contains(subscriber))
				return;

			_subscribers.Remove(subscriber);
			_onProgress -= subscriber;
		}

		private void RaiseOnProgress(object sender, ProgressEventArg e)
		{
			try
			{
				// A subscriber's exception is logged and swallowed, so a failing handler does not
				// abort the import.
				_onProgress?.Invoke(sender, e);
			}
			catch (Exception ex)
			{
				Logger.Warn("Error while raising on progress", ex);
			}
		}

		/// <summary>
		/// The model is built on the first MoveNext and yielded. The edited values are copied back
		/// and saved to the document only when the consumer asks for the next item. If enumeration
		/// stops after the first item, that copy-back never runs.
		/// </summary>
		private IEnumerable<object> Prompt(IServiceProvider serviceProvider)
		{
			var application = serviceProvider.GetService<AnalysisApplication>();
			// The caller receives this same instance, so its edits are what the lines after the
			// yield read.
			var model = GetLiveDesignDataSourceModel(application);
			yield return model;

			LiveDesignServerUrl = model.LiveDesignServerUrl;
			LiveDesignReport = model.ReportId;
			LiveDesignLogin = model.Login;
			LiveDesignPassword = model.Password;
			LiveDesignSession = model.JSessionId;
			LiveDesignApiToken = model.ApiToken;
			GenerateMolFile = model.GenerateMolFile;
			GeneratePNG = model.GeneratePNG;
			GenerateSmiles = model.GenerateSmiles;
			GenerateInChi = model.GenerateInChi;
			GenerateLiveReportImage = model.GenerateLiveReportImage;
			ConvertFreeformToTags = model.ConvertFreeformToTags;
			ExportAllColumns = model.ExportAllColumns;
			ExportAllRows = model.ExportAllRows;
			(serviceProvider.GetService(typeof(Document)) as Document).SaveImportImagesProperties(this);
		}

		/// <summary>
		/// Returns a model built from this source's current settings plus the debug flag from the
		/// advanced configuration. On first creation the image flags come from the default import
		/// options, and the login, password and API token come from preferences. The session and
		/// report are not seeded.
		/// </summary>
		private LiveDesignDataSourceModel GetLiveDesignDataSourceModel(AnalysisApplication application)
		{
			LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(application);
			var advancedConfiguration = LiveDesignDataSourceContext.GetPreferences<AdvancedConfigurationPreferences>(application);

			if (FirstCreation)
			{
				var imageImportOptions = LiveDesignDataSourceContext.GetDefaultImageImportOptions(application);
				GenerateMolFile = imageImportOptions.ImportMolFile;
				GeneratePNG = imageImportOptions.ImportPNG;
				GenerateSmiles = imageImportOptions.ImportSmiles;
				GenerateInChi = imageImportOptions.ImportInChi;
				GenerateLiveReportImage = imageImportOptions.ImportLiveReportImage;
				LiveDesignLogin = preferences.Login;
				LiveDesignPassword = preferences.Password;
				LiveDesignApiToken = preferences.ApiToken;
				// Cleared here, so a later call, including one from IsValid, keeps the current
				// values.
				FirstCreation = false;
			}

			var model = new LiveDesignDataSourceModel(
				LiveDesignServerUrl,
				LiveDesignReport,
				"",
				LiveDesignLogin,
				LiveDesignPassword,
				LiveDesignSession,
				LiveDesignApiToken,
				GenerateMolFile,
				GeneratePNG,
				GenerateSmiles,
				GenerateInChi,
				GenerateLiveReportImage,
				ConvertFreeformToTags,
				ExportAllColumns,
				ExportAllRows,
				true,
				advancedConfiguration.IsDebugMode
			);

			return model;
		}

		/// <summary>
		/// Calling this can consume FirstCreation, because building the model seeds values as a
		/// side effect.
		/// </summary>
		public bool IsValid(AnalysisApplication application)
			=> GetLiveDesignDataSourceModel(application).Validate();

		/// <summary>
		/// Copies the same fields Prompt copies back, but does not save the image import properties
		/// to the document.
		/// </summary>
		public void ApplyModel(LiveDesignDataSourceModel model)
		{
			LiveDesignReport = model.ReportId;
			LiveDesignServerUrl = model.LiveDesignServerUrl;
			LiveDesignLogin = model.Login;
			LiveDesignPassword = model.Password;
			LiveDesignSession = model.JSessionId;
			LiveDesignApiToken = model.ApiToken;
			GenerateMolFile = model.GenerateMolFile;
			GeneratePNG = model.GeneratePNG;
			GenerateSmiles = model.GenerateSmiles;
			GenerateInChi = model.GenerateInChi;
			GenerateLiveReportImage = model.GenerateLiveReportImage;
			ConvertFreeformToTags = model.ConvertFreeformToTags;
			ExportAllColumns = model.ExportAllColumns;
			ExportAllRows = model.ExportAllRows;
		}
	}
}
