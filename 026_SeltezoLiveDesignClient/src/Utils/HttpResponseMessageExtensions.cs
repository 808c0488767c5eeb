/*
 * Turns failed HTTP responses into exceptions that carry request and response details, and reads
 * those details back to build messages. EnsureSuccessStatusCodeAndGetErrorContent stores
 * StatusCode, ReasonPhrase, RequestMethod, RequestUri and ErrorContent in the exception's Data
 * before rethrowing. GetLiveDesignErrorDetails and IsLiveDesignHttpError use
 * FindLiveDesignHttpError, which walks an exception's inner chain to the first exception holding
 * those keys. GetInnermostException walks the same chain to its end.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using log4net;

namespace Seltezo.LiveDesign.Client.Utils
{
    public static class HttpResponseMessageExtensions
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HttpResponseMessageExtensions));

        public static async Task EnsureSuccessStatusCodeAndGetErrorContent(this HttpResponseMessage response,
            string errorMessage, string additionalInfo = null)
        {
            var errorContent = string.Empty;

            Logger.Debug($"Ensuring success status code for HTTP response.\nAdditionalInfo : \"{additionalInfo}\"");
            
            try
            {
                // The body is read only for a failed response with a known positive
                // Content-Length. A null length, as with chunked replies, compares false and
                // leaves errorContent empty.
                if (!response.IsSuccessStatusCode && response.Content.Headers.ContentLength > 0)
                {
                    errorContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                response.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                var messageBuilder = new StringBuilder();
                messageBuilder.AppendLine(errorMessage);
                var contentString = !string.IsNullOrWhiteSpace(additionalInfo)
                    ? additionalInfo
                    : "No Request Content";
                messageBuilder.AppendLine("Request Content/Additional Info: " + contentString);
                var errorContentString =
                    !string.IsNullOrWhiteSpace(errorContent) ? errorContent : "No Error Content";
                messageBuilder.AppendLine("Error Content: " + errorContentString);
                Logger.Error($"{messageBuilder}", e);
                
                // FindLiveDesignHttpError looks for these keys. RequestMethod and RequestUri are
                // null when the response has no request message.
                e.Data["StatusCode"] = (int)response.StatusCode;
                e.Data["ReasonPhrase"] = response.ReasonPhrase;
                e.Data["RequestMethod"] = response.RequestMessage?.Method?.Method;
                e.Data["RequestUri"] = response.RequestMessage?.RequestUri?.ToString();
                e.Data["ErrorContent"] = errorContent ?? string.Empty;
                
                throw;
            }
        }

        /// <summary>
        /// Returns ex.ToString() followed by one "key: value" line per Data entry, or just
        /// ex.ToString() when Data is empty; a null exception gives an empty string.
        /// </summary>
        public static string ToStringWithData(this HttpRequestException ex)
        {
            if (ex is null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();

            foreach (var key in ex.Data.Keys)
            {
                sb.AppendLine($"{key}: {ex.Data[key]}");
            }

            return sb.Length > 0
                ? $"{ex}\nData from Exception:\n{sb}"
                : ex.ToString();
        }

        /// <summary>
        /// Builds three lines from the first exception in the chain that carries request data. For
        /// example, Data holding StatusCode 404, ReasonPhrase "Not Found" and RequestMethod "GET"
        /// gives "Endpoint: GET" plus the URI, "Error status: 404 (Not Found)", and the stored body
        /// as the message.
        /// </summary>
        public static string GetLiveDesignErrorDetails(this Exception ex)
        {
            if (ex is null)
            {
                return string.Empty;
            }

            var liveDesignError = ex.FindLiveDesignHttpError();
            var requestUri = liveDesignError?.Data["RequestUri"] as string;
            var requestMethod = liveDesignError?.Data["RequestMethod"] as string;
            var endpoint = string.IsNullOrEmpty(requestUri) ? "unknown" : requestUri;
            var endpointWithMethod = string.IsNullOrEmpty(requestMethod)
                ? endpoint
                : $"{requestMethod} {endpoint}";

            string statusText;
            if (liveDesignError?.Data["StatusCode"] is int statusCode)
            {
                var reasonPhrase = liveDesignError.Data["ReasonPhrase"] as string;
                statusText = string.IsNullOrEmpty(reasonPhrase)
                    ? statusCode.ToString()
                    : $"{statusCode} ({reasonPhrase})";
            }
            else
            {
                // With no stored status, this parses the standard HttpRequestException message.
                // "Response status code does not indicate success: 404 (Not Found)." yields "404
                // (Not Found)", and no match yields "unknown".
                var statusMatch = System.Text.RegularExpressions.Regex.Match(
                    (liveDesignError ?? ex).Message,
                    @"status code does not indicate success:\s*(.+?)\.?$");
                statusText = statusMatch.Success ? statusMatch.Groups[1].Value.Trim() : "unknown";
            }

            var errorContent = liveDesignError?.Data["ErrorContent"] as string;
            string errorText;
            // With no tagged exception in the chain, the innermost exception's message is used. A
            // tagged exception without a body gets a fixed message instead.
            if (!string.IsNullOrWhiteSpace(errorContent))
            {
                errorText = errorContent;
            }
            else if (liveDesignError is null)
            {
                errorText = ex.GetInnermostException().Message;
            }
            else
            {
                errorText = "No error message was provided by LiveDesign.";
            }

            return $"Endpoint: {endpointWithMethod}\nError status: {statusText}\nError message: {errorText}";
        }

        public static bool IsLiveDesignHttpError(this Exception ex)
            => (ex?.FindLiveDesignHttpError()) is not null;

        /// <summary>
        /// Follows the first inner exception of an AggregateException, otherwise InnerException,
        /// and returns the first exception that has neither; a null ex returns null.
        /// </summary>
        public static Exception GetInnermostException(this Exception ex)
        {
            for (var current = ex; current is not null; current = current is AggregateException aggregateException && aggregateException.InnerExceptions.Count > 0
                     ? aggregateException.InnerExceptions[0]
                     : current.InnerException)
            {
                if ((current is AggregateException aggregateException ? aggregateException.InnerExceptions.Count : 0) == 0
                    && current.InnerException is null)
                {
                    return current;
                }
            }

            return ex;
        }

        /// <summary>
        /// Walks the same chain as GetInnermostException and stops at the first exception whose
        /// Data contains RequestUri or StatusCode; it returns null when no exception in the chain
        /// does.
        /// </summary>
        private static Exception FindLiveDesignHttpError(this Exception ex)
        {
            Exception current;
            for (current = ex;
                 current is not null && (!current.Data.Contains("RequestUri") && !current.Data.Contains("StatusCode"));
                 current = current is AggregateException aggregateException && aggregateException.InnerExceptions.Count > 0
                     ? aggregateException.InnerExceptions[0]
                     : current.InnerException)
            {
            }

            return current;
        }
    }
}
