// HTTP models and the JSON-over-HTTP client base of Obvino services.
namespace Obvino.Models.Http
{
    using Obvino.Proto;

    /// <summary>
    /// Success defaults to false, so a model built without setting it counts as an error; Message
    /// carries the error text and is left null on success.
    /// </summary>
    public class HttpResponseModel
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        public bool IsSuccess() => Success;

        public bool IsError() => !Success;
    }

    public class HttpResponseModel<T> : HttpResponseModel where T : ProtoBase
    {
        public T Data { get; set; }
    }

    /// <summary>
    /// Empty payload for results that only report success or failure, as SuccessStringResponse and
    /// ErrorStringResponse produce.
    /// </summary>
    public class StringResponse : ProtoBase
    {
    }
}

namespace Obvino.Client.Core
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Text.Json;
    using System.Threading.Tasks;
    using Obvino.Models.Http;
    using Obvino.Proto;

    public class ApiClientBase
    {
        public static HttpResponseModel<T> SuccessResponse<T>(T data) where T : ProtoBase => new HttpResponseModel<T> { Success = true, Data = data };

        /// <summary>
        /// Success stays false and Data stays null, so IsError() is true for the result.
        /// </summary>
        public static HttpResponseModel<T> ErrorResponse<T>(string message) where T : ProtoBase => new HttpResponseModel<T> { Message = message };

        /// <summary>
        /// Copies only Message, which turns a failed result of one payload type into a failure of
        /// another type.
        /// </summary>
        public static HttpResponseModel<T> ErrorResponse<T>(HttpResponseModel response) where T : ProtoBase => ErrorResponse<T>(response.Message);

        public static HttpResponseModel<StringResponse> SuccessStringResponse() => SuccessResponse(new StringResponse());

        public static HttpResponseModel<StringResponse> ErrorStringResponse(string message) => ErrorResponse<StringResponse>(message);
    }

    public class ApiClient : ApiClientBase
    {
        /// <summary>
        /// The web defaults give camelCase names and case-insensitive reading, and IncludeFields
        /// also covers the public fields most ProtoBase types use. This differs from
        /// ProtoBase.JsonOptions, so an object's HTTP body and its GetByteArray bytes use different
        /// key spellings.
        /// </summary>
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web) { IncludeFields = true };

        private readonly HttpClient _httpClient = new HttpClient();

        public string BaseUrl { get; set; }
        public string AppName { get; set; }

        public ApiClient()
        {
        }

        public ApiClient(string baseUrl)
        {
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// Null keeps the port of BaseUrl; a subclass returns a numeric port that GetUri applies
        /// when BaseUrl names none.
        /// </summary>
        public virtual string DefaultPort() => null;

        /// <summary>
        /// A passed httpClient replaces the shared _httpClient for this one call only.
        /// </summary>
        public Task<HttpResponseModel<T>> HttpPostAsync<T>(string path, object request, HttpClient httpClient = null) where T : ProtoBase =>
            SendAsync<T>(path, url => (httpClient ?? _httpClient).PostAsJsonAsync(url, request, JsonOptions));

        public Task<HttpResponseModel<T>> HttpGetAsync<T>(string path, object request) where T : ProtoBase =>
            SendAsync<T>(path, url => _httpClient.GetAsync(url));

        private Uri GetUri(string path)
        {
            var builder = new UriBuilder(BaseUrl.TrimEnd('/') + "/");
            if (builder.Uri.IsDefaultPort && DefaultPort() != null)
            {
                builder.Port = int.Parse(DefaultPort());
            }

            return new Uri(builder.Uri, path);
        }

        private async Task<HttpResponseModel<T>> SendAsync<T>(string path, Func<Uri, Task<HttpResponseMessage>> send) where T : ProtoBase
        {
            // Checked before any network work, so a missing address returns an error result
            // without throwing.
            if (string.IsNullOrWhiteSpace(BaseUrl))
            {
                return ErrorResponse<T>($"Request '{path}': no server address (BaseUrl) is set");
            }

            try
            {
                var uri = GetUri(path);
                using var response = await send(uri);
                // The body is read before the status check because both the success and the error
                // branches use it.
                var body = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // Invalid JSON throws JsonException, which the last catch turns into a
                    // "failed" result; a literal null body gives a success whose Data is null.
                    return SuccessResponse(JsonSerializer.Deserialize<T>(body, JsonOptions));
                }

                string message = null;
                try
                {
                    // The error body may be an HttpResponseModel with a Message; a non-JSON body
                    // is ignored and the status line is used.
                    message = JsonSerializer.Deserialize<HttpResponseModel>(body, JsonOptions)?.Message;
                }
                catch (JsonException)
                {
                }

                return ErrorResponse<T>(string.IsNullOrWhiteSpace(message) ? $"HTTP {(int)response.StatusCode} {response.ReasonPhrase} from {uri}" : message);
            }
            catch (TaskCanceledException)
            {
                return ErrorResponse<T>($"Request '{path}' to '{BaseUrl}' timed out");
            }
            catch (Exception e)
            {
                return ErrorResponse<T>($"Request '{path}' to '{BaseUrl}' failed: {e.Message}");
            }
        }
    }
}
