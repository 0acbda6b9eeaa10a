/*
 * Talks to the trainer web service over one shared HttpClient. Each call builds its URL from a
 * server address and the configured API path, sends it through SendAsync, and turns the response
 * into a DTO, a null or an exception. SendAsync maps transport failures, ErrorAsync maps error
 * responses and ReadAsync maps bad JSON, all into es* exceptions. GetAuthTokenAsync and
 * CheckServerUrlAsync read the version endpoint first and store the result in ApiVersion.
 * RefreshAuthTokenAsync takes its server from DataManagerCore, so DataManagerCore.Initialize (or a
 * subclass's) must have run before it is called.
 */
namespace AppTrainer.Core.DataControllerCore
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using DtoModelsCore;
    using Exceptions;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Client of the trainer web service (REST with JSON under {server}/{UrlPathAPI}): version,
    /// tokens, users. Maps transport and HTTP failures to the es* exceptions the pages expect.
    /// </summary>
    public class WsManagerCore
    {
        /// <summary>
        /// Static, so every instance and subclass shares it. A request that runs past the 60
        /// seconds ends in a TaskCanceledException, which SendAsync turns into esWsCallException.
        /// </summary>
        protected static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// Written only by ReadApiVersionAsync, so it keeps 0 until a version has been read and
        /// afterwards holds the value of the last server asked.
        /// </summary>
        public virtual long ApiVersion { get; set; }

        /// <summary>
        /// Read anew on every call, so settings the app initializes later still apply; a subclass
        /// can override it to use other settings.
        /// </summary>
        protected virtual WSSettingsCore WsSettings => WSSettingsCore.Current;

        protected string ApiUrl(string serverUrl, string path)
        {
            // Trims spaces and a trailing slash from the server, and slashes around the API path.
            // Example: server "srv/ " with UrlPathAPI "/api/" and path "token" gives
            // "srv/api/token". A null server gives "/api/token", which SendAsync reports as server
            // not found.
            return (serverUrl ?? string.Empty).Trim().TrimEnd('/') + "/" + WsSettings.UrlPathAPI.Trim('/') + "/" + path;
        }

        protected virtual HttpContent CreateFormContent(IEnumerable<KeyValuePair<string, string>> values)
        {
            return new FormUrlEncodedContent(values);
        }

        protected static HttpContent CreateJsonContent(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Sends one request; the content factory builds fresh content for every send.
        /// </summary>
        protected async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, string accessToken, Func<HttpContent> content = null, CancellationToken cancellationToken = default)
        {
            try
            {
                var request = new HttpRequestMessage(method, url);
                if (!string.IsNullOrEmpty(accessToken))
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                if (content != null)
                    request.Content = content();

                return await Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
            {
                throw new esWsCallException(ex.Message, ex);
            }
            catch (HttpRequestException ex) when (ex.InnerException is SocketException)
            {
                throw new esServerNotFoundException(ex.Message, ex);
            }
            catch (HttpRequestException ex)
            {
                throw new esWsCallException(ex.Message, ex);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is UriFormatException)
            {
                throw new esServerNotFoundException(ex.Message, ex);
            }
        }

        protected static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            try
            {
                return JsonConvert.DeserializeObject<T>(text);
            }
            catch (JsonException ex)
            {
                throw new esWsResponseException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The exception for a failed response, from its status and the body {"error","message"}.
        /// </summary>
        protected static async Task<Exception> ErrorAsync(HttpResponseMessage response)
        {
            string code = null;
            string message = null;
            try
            {
                // Parse fails on an empty or non-JSON body and the string casts fail on non-string
                // values; in every such case code and message stay null.
                var body = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                code = (string)body["error"];
                message = (string)body["message"];
            }
            catch (Exception)
            {
                // A body without the error object leaves only the status to decide.
            }

            var status = (int)response.StatusCode;
            var statusText = status + " (" + (response.ReasonPhrase ?? response.StatusCode.ToString()) + ")";
            // Known error codes win over the status: a 401 whose body has error invalid_grant
            // becomes esNotValidLoginDataException, not esWsUnauthorizedException. Without a
            // message the code itself becomes the text.
            switch (code)
            {
                case "invalid_grant":
                    return new esNotValidLoginDataException(message ?? code);
                case "missing_license":
                    return new esMissingLicenseException(message ?? code);
                case "invalid_version":
                    return new esInvalidVersionException(message ?? code);
                case "access_denied":
                    return new esUnauthorizedAccessException(message ?? code);
            }

            // Reached only when the code is missing or unknown. A 501 or the not-yet-supported
            // code gives a response exception with that fixed text and no inner exception.
            if (status == 501 || code == "functionality_not_yet_supported")
                return new esWsResponseException("functionality_not_yet_supported");
            if (status == 401)
                return new esWsUnauthorizedException(message ?? statusText);

            // Any other failure, for example 500 with reason Internal Server Error, gives "500
            // (Internal Server Error)" both as the message and as the text of the inner
            // HttpRequestException.
            return new esWsResponseException(statusText, new HttpRequestException(statusText));
        }

        /// <summary>
        /// Reads the API version of the server; an address that does not answer it is no server.
        /// </summary>
        protected async Task ReadApiVersionAsync(string serverUrl)
        {
            // Sent without a token, because the version is read before anyone has signed in.
            var response = await SendAsync(HttpMethod.Get, ApiUrl(serverUrl, "version"), null).ConfigureAwait(false);
            // A 404 means the address answers but not with this API, so it counts as no server and
            // not as an error response; the message is the URL that was tried.
            if (response.StatusCode == HttpStatusCode.NotFound)
                throw new esServerNotFoundException(ApiUrl(serverUrl, "version"));
            if (!response.IsSuccessStatusCode)
                throw await ErrorAsync(response).ConfigureAwait(false);

            try
            {
                var body = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                // A body without apiVersion, or one that is not JSON such as an ordinary web page,
                // makes the parse or the cast to long throw, so any such answer counts as no
                // server.
                ApiVersion = (long)body["apiVersion"];
            }
            catch (Exception ex)
            {
                throw new esServerNotFoundException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Password grant. Also learns the server's API version.
        /// </summary>
        public virtual async Task<DtoAuthToken> GetAuthTokenAsync(AuthSettings authSettings)
        {
            // Runs before the credentials go out, so a wrong address fails as server not found
            // without sending the password.
            await ReadApiVersionAsync(authSettings.ServerUrl).ConfigureAwait(false);

            // The app id goes only with the password grant. With the default settings the client
            // id, the secret and the app id are all empty strings.
            var form = new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", authSettings.Username },
                { "password", authSettings.Password },
                { "client_id", WsSettings.AuthWSClientId },
                { "client_secret", WsSettings.AuthWSClientSecret },
                { "app_guid", WsSettings.AppGuid },
            };
            var response = await SendAsync(HttpMethod.Post, ApiUrl(authSettings.ServerUrl, "token"), null, () => CreateFormContent(form)).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw await ErrorAsync(response).ConfigureAwait(false);

            return await ReadAsync<DtoAuthToken>(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Refresh-token grant against the saved server; null when the server refuses the token.
        /// </summary>
        public virtual async Task<DtoAuthToken> RefreshAuthTokenAsync(string refreshToken)
        {
            // Uses the saved address rather than an argument, so a refresh always goes to the
            // server of the last saved sign-in. Instance is null until DataManagerCore is
            // initialized, and an empty saved address fails in SendAsync as server not found.
            var serverUrl = await DataManagerCore.Instance.GetServerUrlAsync().ConfigureAwait(false);
            var form = new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", refreshToken },
                { "client_id", WsSettings.AuthWSClientId },
                { "client_secret", WsSettings.AuthWSClientSecret },
            };
            var response = await SendAsync(HttpMethod.Post, ApiUrl(serverUrl, "token"), null, () => CreateFormContent(form)).ConfigureAwait(false);
            // A refused refresh gives null instead of an exception; through ErrorAsync an
            // invalid_grant body would otherwise have become esNotValidLoginDataException.
            if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                return null;
            if (!response.IsSuccessStatusCode)
                throw await ErrorAsync(response).ConfigureAwait(false);

            return await ReadAsync<DtoAuthToken>(response).ConfigureAwait(false);
        }

        /// <summary>
        /// The user by name; null when the token is refused or the user is unknown.
        /// </summary>
        public virtual async Task<DtoUser> GetUserAsync(string serverUrl, string accessToken, string username)
        {
            // The name is escaped as one path segment, so a slash or space in it does not change
            // the path. A null name makes EscapeDataString throw ArgumentNullException before any
            // request is sent.
            var response = await SendAsync(HttpMethod.Get, ApiUrl(serverUrl, "users/" + Uri.EscapeDataString(username)), accessToken).ConfigureAwait(false);
            // 401, 403 and 404 all give null, so a caller cannot tell a refused token from an
            // unknown user.
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.NotFound)
                return null;
            if (!response.IsSuccessStatusCode)
                throw await ErrorAsync(response).ConfigureAwait(false);

            return await ReadAsync<DtoUser>(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks that the server answers and supports a password reset for the user; signals
        /// only by exceptions.
        /// </summary>
        public virtual async Task CheckServerUrlAsync(string user, string serverUrl)
        {
            // Also updates ApiVersion, and an address that is not a trainer server fails here
            // before the user is looked up.
            await ReadApiVersionAsync(serverUrl).ConfigureAwait(false);

            // A null user becomes an empty segment, giving users//password-reset-check.
            var response = await SendAsync(HttpMethod.Get, ApiUrl(serverUrl, "users/" + Uri.EscapeDataString(user ?? string.Empty) + "/password-reset-check"), null).ConfigureAwait(false);
            // A 404 is read as an unknown user, so the exception's message is just the user name.
            if (response.StatusCode == HttpStatusCode.NotFound)
                throw new esNotValidLoginDataException(user);
            if (!response.IsSuccessStatusCode)
                throw await ErrorAsync(response).ConfigureAwait(false);
        }
    }
}
