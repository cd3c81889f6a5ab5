// Stand-in for the hosting service's client library (namespace Octokit): the HTTP connection to a
// server's REST API and the JSON API connection on top of it. Real requests through HttpClient, JSON
// with snake_case names (Newtonsoft.Json), basic credentials, the one-time code header, Link paging,
// and error answers turned into the exceptions in Exceptions.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Octokit
{
    public class ApiResponse<T>
    {
        public ApiResponse(T body, Uri nextPageUri)
        {
            Body = body;
            NextPageUri = nextPageUri;
        }

        public T Body { get; private set; }

        // The Link header's rel="next" address; null on the last page.
        public Uri NextPageUri { get; private set; }
    }

    public interface IConnection
    {
        Uri BaseAddress { get; }

        // Sent as the X-GitHub-OTP header with every request while it is set.
        string TwoFactorCode { get; set; }

        Task<ApiResponse<T>> Send<T>(HttpMethod method, Uri uri, object body);
    }

    public class Connection : IConnection
    {
        const string twoFactorHeader = "X-GitHub-OTP";

        static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore
        };
        static readonly Regex nextLinkRegex = new Regex("<([^>]+)>\\s*;\\s*rel=\"next\"");

        readonly HttpClient httpClient = new HttpClient();
        readonly string userAgent;
        readonly string basicCredentials;

        public Connection(ProductHeaderValue productInformation, Uri baseAddress)
            : this(productInformation, baseAddress, null, null)
        {
        }

        // Relative request addresses are resolved against baseAddress, which should end with '/'.
        public Connection(ProductHeaderValue productInformation, Uri baseAddress, string login, string password)
        {
            BaseAddress = baseAddress;
            userAgent = productInformation.Version == null
                ? productInformation.Name
                : productInformation.Name + "/" + productInformation.Version;
            if (login != null)
                basicCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
        }

        public Uri BaseAddress { get; private set; }
        public string TwoFactorCode { get; set; }

        public async Task<ApiResponse<T>> Send<T>(HttpMethod method, Uri uri, object body)
        {
            using (var request = new HttpRequestMessage(method, new Uri(BaseAddress, uri)))
            {
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                request.Headers.TryAddWithoutValidation("Accept", "application/vnd.github.v3+json");
                if (basicCredentials != null)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", basicCredentials);
                if (TwoFactorCode != null)
                    request.Headers.TryAddWithoutValidation(twoFactorHeader, TwoFactorCode);
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, jsonSettings), Encoding.UTF8, "application/json");

                using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    var content = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw CreateException(response, content);

                    var result = string.IsNullOrWhiteSpace(content) ? default(T) : JsonConvert.DeserializeObject<T>(content, jsonSettings);
                    return new ApiResponse<T>(result, GetNextPageUri(response));
                }
            }
        }

        // 401 -> TwoFactorRequiredException when the answer carries "X-GitHub-OTP: required; sms|app",
        // else AuthorizationException; 403 -> ForbiddenException; 422 -> RepositoryExistsException or
        // PrivateRepositoryQuotaExceededException when the error says so, else ApiValidationException;
        // any other failure -> ApiException.
        static ApiException CreateException(HttpResponseMessage response, string content)
        {
            var apiError = ParseApiError(content);
            switch ((int)response.StatusCode)
            {
                case 401:
                    IEnumerable<string> otp;
                    if (response.Headers.TryGetValues(twoFactorHeader, out otp)
                        && otp.First().StartsWith("required", StringComparison.OrdinalIgnoreCase))
                    {
                        return new TwoFactorRequiredException(ParseTwoFactorType(otp.First()));
                    }
                    return new AuthorizationException(apiError);
                // Every 403 becomes a ForbiddenException in this stub. Octokit also throws
                // RateLimitExceededException when the rate limit is used up, and
                // LoginAttemptsExceededException when the message reports too many login attempts.
                case 403:
                    return new ForbiddenException(apiError);
                // This stub's connection maps these 422 messages itself. In Octokit the connection
                // throws ApiValidationException, and only the repository client's create call
                // turns it into these two exceptions.
                case 422:
                    if (ErrorSays(apiError, "name already exists on this account"))
                        return new RepositoryExistsException(apiError);
                    if (ErrorSays(apiError, "over your quota"))
                        return new PrivateRepositoryQuotaExceededException(apiError);
                    return new ApiValidationException(apiError);
                // A 404 comes out of this stub as a plain ApiException, whereas Octokit throws
                // NotFoundException for it.
                default:
                    return new ApiException(response.StatusCode, apiError);
            }
        }

        static ApiError ParseApiError(string content)
        {
            try
            {
                return string.IsNullOrWhiteSpace(content) ? null : JsonConvert.DeserializeObject<ApiError>(content, jsonSettings);
            }
            catch (JsonException)
            {
                // Not a JSON error body (an HTML page, say): the exception gets its default message.
                return null;
            }
        }

        static TwoFactorType ParseTwoFactorType(string headerValue)
        {
            var type = headerValue.Substring(headerValue.IndexOf(';') + 1).Trim();
            if (type.Equals("sms", StringComparison.OrdinalIgnoreCase))
                return TwoFactorType.Sms;
            if (type.Equals("app", StringComparison.OrdinalIgnoreCase))
                return TwoFactorType.AuthenticatorApp;
            return TwoFactorType.Unknown;
        }

        static bool ErrorSays(ApiError apiError, string text)
        {
            return apiError != null
                && new[] { apiError.Message }.Concat((apiError.Errors ?? new ApiErrorDetail[0]).Select(e => e.Message))
                    .Any(m => m != null && m.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        Uri GetNextPageUri(HttpResponseMessage response)
        {
            IEnumerable<string> links;
            if (!response.Headers.TryGetValues("Link", out links))
                return null;

            var match = nextLinkRegex.Match(string.Join(",", links));
            return match.Success ? new Uri(BaseAddress, match.Groups[1].Value) : null;
        }
    }

    public interface IApiConnection
    {
        IConnection Connection { get; }
        Task<T> Get<T>(Uri uri);
        Task<IReadOnlyList<T>> GetAll<T>(Uri uri);
        Task<T> Post<T>(Uri uri, object data);
    }

    public class ApiConnection : IApiConnection
    {
        public ApiConnection(IConnection connection)
        {
            Connection = connection;
        }

        public IConnection Connection { get; private set; }

        public async Task<T> Get<T>(Uri uri)
        {
            return (await Connection.Send<T>(HttpMethod.Get, uri, null).ConfigureAwait(false)).Body;
        }

        // Follows the Link header's next pages and returns the items of all of them.
        public async Task<IReadOnlyList<T>> GetAll<T>(Uri uri)
        {
            var items = new List<T>();
            for (var page = uri; page != null; )
            {
                var response = await Connection.Send<List<T>>(HttpMethod.Get, page, null).ConfigureAwait(false);
                if (response.Body != null)
                    items.AddRange(response.Body);
                page = response.NextPageUri;
            }
            return items;
        }

        public async Task<T> Post<T>(Uri uri, object data)
        {
            return (await Connection.Send<T>(HttpMethod.Post, uri, data).ConfigureAwait(false)).Body;
        }
    }
}
