/*
 * Holds the connection, report and export settings for the LiveDesign reader and decides whether
 * they are usable. An instance is built empty with defaults, from a DTO, or by JSON
 * deserialization in the reader. TryValidate checks the server URL, the credentials, a live
 * connection and then the report id, stopping at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Threading;
using Seltezo.LiveDesign.Client;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.LiveDesign.Common;

namespace Seltezo.MoleculeConverter.Core.Inputs
{
	public class LiveDesignReaderInputArg : ReaderInputArg, ILiveDesignReaderInputArg, ILiveDesignArg
	{
		/// <summary>
		/// Strings default to empty rather than null, so a serialized template shows every field.
		/// ExportAllRows and ExportAllColumns stay false and ExportTimeOut is 360000 ms.
		/// </summary>
		public LiveDesignReaderInputArg()
		{
			// Initialize all props to default values
			ReaderType = "LiveDesign"; 
			LiveDesignServerUrl = String.Empty;
			LiveDesignSessionId = String.Empty;
			LiveDesignLogin = String.Empty;
			LiveDesignPassword = String.Empty;
			LiveDesignApiToken = String.Empty;
			SdfFilePath = String.Empty;
			ExportTimeOut = 360000;
			LiveReportId = 0;
			ExtraCharactersToEscape = new List<char>();
		}
		
		/// <summary>
		/// Chains to the default constructor, so ExtraCharactersToEscape stays an empty list when
		/// the DTO's list is null. The string fields are copied as given, nulls included.
		/// </summary>
		public LiveDesignReaderInputArg(LiveDesignReaderInputArgDto dto) : this()
		{
			LiveDesignServerUrl = dto.LiveDesignServerUrl;
			LiveDesignSessionId = dto.LiveDesignSessionId;
			LiveDesignLogin = dto.LiveDesignLogin;
			LiveDesignPassword = dto.LiveDesignPassword;
			LiveDesignApiToken = dto.LiveDesignApiToken;
			ExportTimeOut = dto.ExportTimeOut;
			LiveReportId = dto.LiveReportId;
			ExportAllColumns = dto.ExportAllColumns;
			ExportAllRows = dto.ExportAllRows;
			SdfFilePath = dto.SdfFilePath;
			if (dto.ExtraCharactersToEscape != null)
			{
				ExtraCharactersToEscape = dto.ExtraCharactersToEscape;
			}
		}

		public int LiveReportId { get; set; }

		public string LiveDesignServerUrl { get; set; }
		public string LiveDesignSessionId { get; set; }
		public string LiveDesignLogin { get; set; }
		public string LiveDesignPassword { get; set; }
		public string LiveDesignApiToken { get; set; }
		public string SdfFilePath { get; set; }
		public List<char> ExtraCharactersToEscape { get; set; }
		
		/// <summary>
		/// Timeout in ms for liveReport export. <br/>
		/// Default value : 360 000 ms = 6 min.
		/// </summary>
		public int ExportTimeOut { get; set; }

		/// <summary>
		/// If TRUE, then exportAllRows query parameter is set to true
		/// </summary>
		public bool ExportAllRows { get; set; }

		/// <summary>
		/// If TRUE, then exportAllColumns query parameter is set to true
		/// </summary>
		public bool ExportAllColumns { get; set; }

		/// <summary>
		/// Each check after the first runs only while ok is true, so ex holds the first failure
		/// found.
		/// </summary>
		public override bool TryValidate(out Exception ex)
		{
			bool ok = true;
			ex = null;
			if (string.IsNullOrWhiteSpace(LiveDesignServerUrl))
			{
				ok = false;
				ex = new ArgumentNullException("LiveDesignServerUrl must be not null or empty. Please correct");
			}

			// A session id or an API token is enough on its own; without either, both login and
			// password are required. For example, with only a login set, the message is "No
			// session id. No api token. No password. ".
			if (ok && (string.IsNullOrWhiteSpace(LiveDesignSessionId))&&(string.IsNullOrWhiteSpace(LiveDesignApiToken)))
			{
				if (string.IsNullOrWhiteSpace(LiveDesignLogin) ||
				    string.IsNullOrWhiteSpace(LiveDesignPassword))
				{
					ok = false;
					var errorMesage = string.Empty;
					if (string.IsNullOrWhiteSpace(LiveDesignSessionId))
						errorMesage += "No session id. ";
					if (string.IsNullOrWhiteSpace(LiveDesignApiToken))
						errorMesage += "No api token. ";
					if (string.IsNullOrWhiteSpace(LiveDesignLogin))
						errorMesage += "No login. ";
					if (string.IsNullOrWhiteSpace(LiveDesignPassword))
						errorMesage += "No password. ";

					ex = new AuthenticationException(errorMesage);
				}
			}

			// The connection check contacts the server before LiveReportId is checked, so an
			// invalid id is reported only after a successful connection.
			if (ok && !CheckLiveDesignConnection())
			{
				ok = false;
				ex = new AuthenticationException("Error during authentication. Please check login, password or session id");
			}

			if (ok && LiveReportId <= 0)
			{
				ok = false;
				ex = new ArgumentNullException("LiveReportId is null or empty. Please correct");
			}

			return ok;
		}

		/// <summary>
		/// Blocks on the async CheckConnection with a 10000 ms timeout. Any exception is wrapped in
		/// an ApplicationException and thrown, so a network failure makes TryValidate throw instead
		/// of returning false.
		/// </summary>
		private bool CheckLiveDesignConnection()
		{
			// Check the LiveDesignConnection
			var liveDesignModel = new LiveDesignModel("");
			try
			{
				return liveDesignModel.CheckConnection(LiveDesignServerUrl, LiveDesignLogin, LiveDesignPassword,
					LiveDesignSessionId, LiveDesignApiToken, 10000, default(CancellationToken)).GetAwaiter().GetResult();
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Error occurred when trying to connect to LiveDesign. Please check server status or credentials", ex);
			}
		}
	}
}
