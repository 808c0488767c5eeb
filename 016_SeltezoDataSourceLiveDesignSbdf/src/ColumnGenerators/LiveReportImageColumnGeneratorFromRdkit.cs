/*
 * Fetches a server-rendered 400x300 PNG for each molecule, using its "ID" property, and stores it
 * base64-encoded in a binary column. A session id is obtained once, from the supplied session or
 * by logging in with the supplied credentials. It is then sent as a JSESSIONID cookie through one
 * HttpClient kept for the generator's lifetime. A failed fetch is logged and replaced by the
 * placeholder image, so one bad molecule does not stop the column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GraphMolWrap;
using Seltezo.MoleculeConverter.Common.Outputs;
using log4net;

namespace Seltezo.DataSource.LiveDesign.Sbdf.ColumnGenerators
{
	public class LiveReportImageColumnGeneratorFromRdkit : BaseColumnGenerator
	{
		private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(LiveReportImageColumnGeneratorFromRdkit));


		/// <summary>
		/// Both timeouts are in milliseconds: 10*1000 is ten seconds.
		/// </summary>
		private static readonly int LoginTimeout = 10*1000;
		private static readonly int GetImageTimeout = 10 * 1000;

		private string LiveDesignPassword { get; }
		private string LiveDesignLogin { get; }
		private string LiveDesignSession { get; }
		private string LiveDesignServerUrl { get; }

		/// <summary>
		/// Cached session id; while empty, each call to GetSessionId tries again.
		/// </summary>
		private string _sessionId = string.Empty;
		
		private HttpClient _webClient;

		private readonly CookieContainer _cookieContainer = new CookieContainer();

		public LiveReportImageColumnGeneratorFromRdkit(LiveDesignSbdfWriterOutputArgDto outputArgDto) : base("Structure <LiveReport Image>", "image/png", null)
		{
			LiveDesignServerUrl = outputArgDto.LiveDesignServerUrl;
			LiveDesignSession = outputArgDto.LiveDesignSessionId;
			LiveDesignLogin = outputArgDto.LiveDesignLogin;
			LiveDesignPassword = outputArgDto.LiveDesignPassword;
		}

		/// <summary>
		/// Returns the cached id when set. Otherwise a supplied session id wins, and only without
		/// it does the method post the login form and take JSESSIONID from the first set-cookie
		/// header. If the login does not answer within the timeout, or lacks the header, or throws,
		/// the id stays empty and the next molecule retries.
		/// </summary>
		private string GetSessionId()
		{
			if (string.IsNullOrWhiteSpace(_sessionId))
			{
				if (!string.IsNullOrWhiteSpace(LiveDesignSession))
				{
					_sessionId = LiveDesignSession;
				}
				else
				{
					try
					{
						var url = LiveDesignServerUrl + "/livedesign/api/auth/login";
						var content = new FormUrlEncodedContent(new Dictionary<string, string> { { "username", LiveDesignLogin }, { "password", LiveDesignPassword } });

						var webClient = new HttpClient();
						Task<HttpResponseMessage> t = webClient.PostAsync(url, content);
						if (t.Wait(LoginTimeout))
						{
							var cookie = t.Result.Headers.GetValues("set-cookie").First();

							// Example: "JSESSIONID=abc123; Path=/" yields "abc123"; the value must
							// be followed by a semicolon to match.
							var cookieMatch = new Regex("JSESSIONID=(?<jsessionid>[^;]+);");
							var match = cookieMatch.Match(cookie);
							if (match.Success)
							{
								_sessionId = match.Groups["jsessionid"].Value;
							}
						}
					}
					catch (Exception ex)
					{
						Logger.Error($"Error when login to LiveDesign", ex);
						_sessionId = string.Empty;
					}
				}

			}
			return _sessionId;
		}


		public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
		{
			string id = rdKitmolecule.getProp("ID");

			var urlAddress = LiveDesignServerUrl + "/livedesign/api/compounds/" + id
			                 + "?format=png"
			                 + "&height=300"
			                 + "&width=400"
			                 + "&rowStructureHash=102"
			                 + "&hash=null";

			var myUri = new Uri(urlAddress);
			// The cookie is scoped to the "/livedesign" path on the request's host, so the
			// container sends it with the image request. It is built even when the session id is
			// empty.
			var jsessionidCookie = new Cookie("JSESSIONID", GetSessionId(), "/livedesign", myUri.Host);
			try
			{
				// The client is built once; the cookie is refreshed in its container on every request.
				if (_webClient == null)
				{
					var handler = new HttpClientHandler();
					handler.UseCookies = true;
					handler.UseDefaultCredentials = true;
					handler.CookieContainer = _cookieContainer;

					_webClient = new HttpClient(handler);
				}
				_cookieContainer.Add(jsessionidCookie);
				
				var requestMessage = new HttpRequestMessage(HttpMethod.Get, urlAddress);
				Task<HttpResponseMessage> t = _webClient.SendAsync(requestMessage);
				// A successful response that arrives within ten seconds is returned as base64 of its body.
				if (t.Wait(GetImageTimeout))
				{
					// A non-success status throws here and ends in the catch, which yields the
					// placeholder.
					t.Result.EnsureSuccessStatusCode();
					Task<Stream> copyToTask = t.Result.Content.ReadAsStreamAsync();
					copyToTask.Wait();

					using (var memoryStream = new MemoryStream())
					{
						copyToTask.Result.CopyTo(memoryStream);
						return Convert.ToBase64String(memoryStream.ToArray());
					}
				}
				else
				{
					throw new TimeoutException($"Getting image for molecule {id} took more than {GetImageTimeout / 1000} seconds");
				}
			}
			catch (Exception e)
			{
				Logger.Error($"Error while getting LR Image for : \n - url : {urlAddress}\n - cookie : {jsessionidCookie.Name}  ", e);
			}
			return GetDefaultValue();
		}
	}
}
