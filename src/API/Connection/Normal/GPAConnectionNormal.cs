/*
 * Sends HTTP requests through one HttpClient held by a lazily created single instance, and mostly
 * turns failures into result objects instead of throwing. SendAsync is the core. It checks
 * connectivity, builds a fresh request for every attempt, retries timeouts and transport errors
 * with a growing delay, and copies status, body text and headers into a GPAConnectionNormalResp.
 * The verb helpers only fix the method for SendAsync. CallApiAsync sits on top: it may show a
 * loading indicator, appends query parameters, checks and refreshes the access token, sets the
 * Authorization header, picks a verb helper and deserializes the body into TResponse on both
 * success and failure. DownloadFileUpdateAppAsync streams a file to the temp folder with progress
 * reports, outside that retry and result scheme.
 */
using ValleVia.Configurations.OAuth;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Generals;
using ValleVia.Services;
using log4net;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Text;
using static ValleVia.Enums.GPAAPIEnum;

namespace ValleVia.API.Connection.Normal
{
    public class GPAConnectionNormal
    {
        /// <summary>
        /// The constructor is private and only this Lazy calls it, with no arguments, so every
        /// caller shares one HttpClient, one set of default headers and the three switch properties
        /// below.
        /// </summary>
        static readonly Lazy<GPAConnectionNormal> _instance = new(() => new GPAConnectionNormal());
        public static GPAConnectionNormal Instance => _instance.Value;

        private readonly HttpClient _client;
        private readonly int _defaultRetryCount;
        private readonly TimeSpan _defaultTimeout;

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAConnectionNormal)));

        /// <summary>
        /// These switches are read on every call and belong to the one shared instance, so changing
        /// one affects every later call from any caller.
        /// </summary>
        public bool ShowLoading { get; set; } = true;
        public bool ShowMsgCheckInternet { get; set; } = true;
        /// <summary>
        /// When false, CallApiAsync skips the expiry check and the refresh entirely and sends
        /// whatever AccessTokenWithType holds as the Authorization header.
        /// </summary>
        public bool IsCheckToken { get; set; } = true;

        // The token check asks the server's time through this same method; that inner call skips
        // the check, or every check would start another one.
        private static readonly AsyncLocal<bool> _isCheckingToken = new();

        /// <summary>
        /// Defaults give two retries after the first attempt and a 60-second limit per attempt; a
        /// null client means a new HttpClient created here.
        /// </summary>
        private GPAConnectionNormal(HttpClient? client = null, int defaultRetryCount = 2, TimeSpan? defaultTimeout = null)
        {
            _client = client ?? new HttpClient();
            _defaultRetryCount = defaultRetryCount;
            _defaultTimeout = defaultTimeout ?? TimeSpan.FromSeconds(60);
        }

        /// <summary>
        /// Replaces rather than appends, because Add alone would keep both values under one key.
        /// The header then goes on every request sent through the shared client, including
        /// downloads.
        /// </summary>
        public void SetDefaultHeader(string key, string value)
        {
            if (_client.DefaultRequestHeaders.Contains(key))
                _client.DefaultRequestHeaders.Remove(key);
            _client.DefaultRequestHeaders.Add(key, value);
        }

        /// <summary>
        /// This also drops anything set through SetDefaultHeader; per-call headers passed to
        /// SendAsync or CallApiAsync are not affected.
        /// </summary>
        public void ClearDefaultHeaders() => _client.DefaultRequestHeaders.Clear();

        /// <summary>
        /// Request failures come back as results, not exceptions. Timeouts and HttpRequestException
        /// are retried until attempt exceeds maxRetries, so the default of 2 allows at most three
        /// attempts, with waits of 500 ms and then 1000 ms between them. Any other exception ends
        /// the call at once with an UNEXPECTED ERROR result. That includes the ArgumentException
        /// from BuildHttpContent.
        /// </summary>
        public async Task<GPAConnectionNormalResp> SendAsync(
            string url,
            GPAAPIEnum.HttpMethod method,
            object? body = null,
            ContentType contentType = ContentType.JSON,
            Dictionary<string, string>? headers = null,
            int? retryCount = null,
            TimeSpan? timeout = null)
        {
            try
            {
                // The connectivity check runs once per call, not per attempt, and no request is
                // made when it fails.
                if (!await GPAHelper.HasInternetAsync(ShowMsgCheckInternet, 1))
                {
                    return new GPAConnectionNormalResp { StatusCode = HttpStatusCode.ServiceUnavailable, IsSuccess = false, IsDisconnectedInternet = true, RawResponse = "NETWORK ERROR" };
                }

                int attempt = 0;
                int maxRetries = retryCount ?? _defaultRetryCount;
                // The timeout applies to each attempt separately, so a call can last about
                // (maxRetries + 1) times the timeout plus the delays.
                TimeSpan effectiveTimeout = timeout ?? _defaultTimeout;

                while (true)
                {
                    attempt++;
                    // A new token source, request and content are created on each pass because an
                    // HttpRequestMessage cannot be sent a second time; the using declarations
                    // dispose them at the end of each pass.
                    using var cts = new CancellationTokenSource(effectiveTimeout);
                    using var request = new HttpRequestMessage(new System.Net.Http.HttpMethod(method.ToString()), url);

                    if (headers != null)
                    {
                        foreach (var kv in headers)
                            request.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    }

                    if (body != null)
                    {
                        request.Content = BuildHttpContent(body, contentType);
                    }

                    try
                    {
                        var response = await _client.SendAsync(request, cts.Token);
                        // The body is read as text whatever the status, so error bodies reach the
                        // caller too.
                        var content = await response.Content.ReadAsStringAsync();

                        // Values with several entries are joined with commas. Content headers are
                        // copied after response headers, so on a shared name the content header's
                        // value wins.
                        var allHeadersResp = new Dictionary<string, string>();

                        foreach (var h in response.Headers)
                        {
                            var value = string.Join(",", h.Value);
                            allHeadersResp[h.Key] = value;
                        }

                        foreach (var h in response.Content.Headers)
                        {
                            var value = string.Join(",", h.Value);
                            allHeadersResp[h.Key] = value;
                        }

                        return new GPAConnectionNormalResp
                        {
                            StatusCode = response.StatusCode,
                            RawResponse = content,
                            IsSuccess = response.IsSuccessStatusCode,
                            ResponseHeaders = allHeadersResp
                        };
                    }
                    catch (TaskCanceledException)
                    {
                        // The TaskCanceledException here comes from the per-attempt token
                        // expiring. On attempt 1 of a default call, 1 > 2 is false, so the loop
                        // waits and tries again.
                        if (attempt > maxRetries)
                        {
                            await GPAHelper.CloseLoadingAsync();
                            return new GPAConnectionNormalResp { StatusCode = 0, IsSuccess = false, RawResponse = "REQUEST TIMED OUT" };
                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        if (attempt > maxRetries)
                        {
                            await GPAHelper.CloseLoadingAsync();
                            return new GPAConnectionNormalResp { StatusCode = 0, IsSuccess = false, RawResponse = "NETWORK ERROR " + ex.Message };
                        }
                    }
                    catch (Exception ex)
                    {
                        // Not retried: anything other than a timeout or transport failure is
                        // treated as final.
                        await GPAHelper.CloseLoadingAsync();
                        return new GPAConnectionNormalResp { StatusCode = 0, IsSuccess = false, RawResponse = "UNEXPECTED ERROR " + ex.Message };
                    }

                    // Linear backoff: the wait grows by 500 ms per failed attempt, for example
                    // 500, 1000 and 1500 ms across three retries.
                    await Task.Delay(500 * attempt);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                await GPAHelper.CloseLoadingAsync();
                return new GPAConnectionNormalResp { StatusCode = 0, IsSuccess = false, RawResponse = "UNEXPECTED ERROR " + ex.Message };
            }
        }

        /// <summary>
        /// The two GetAsync overloads differ only in whether a body and content type are passed;
        /// CallApiAsync uses the second one, so a GET from there can still carry a body.
        /// </summary>
        public Task<GPAConnectionNormalResp> GetAsync(
            string url,
            Dictionary<string, string>? headers = null,
            int? retryCount = null,
            TimeSpan? timeout = null) => SendAsync(url, GPAAPIEnum.HttpMethod.GET, null, ContentType.JSON, headers, retryCount, timeout);

        public Task<GPAConnectionNormalResp> GetAsync(
          string url,
          object? body,
          ContentType contentType = ContentType.JSON,
          Dictionary<string, string>? headers = null,
          int? retryCount = null,
          TimeSpan? timeout = null) => SendAsync(url, GPAAPIEnum.HttpMethod.GET, body, contentType, headers, retryCount, timeout);

        public Task<GPAConnectionNormalResp> PostAsync(
            string url,
            object? body,
            ContentType contentType = ContentType.JSON,
            Dictionary<string, string>? headers = null,
            int? retryCount = null,
            TimeSpan? timeout = null) => SendAsync(url, GPAAPIEnum.HttpMethod.POST, body, contentType, headers, retryCount, timeout);

        public Task<GPAConnectionNormalResp> PutAsync(
            string url,
            object? body,
            ContentType contentType = ContentType.JSON,
            Dictionary<string, string>? headers = null,
            int? retryCount = null,
            TimeSpan? timeout = null) => SendAsync(url, GPAAPIEnum.HttpMethod.PUT, body, contentType, headers, retryCount, timeout);

        public Task<GPAConnectionNormalResp> PatchAsync(
            string url,
            object? body,
            ContentType contentType = ContentType.JSON,
            Dictionary<string, string>? headers = null,
            int? retryCount = null,
            TimeSpan? timeout = null) => SendAsync(url, GPAAPIEnum.HttpMethod.PATCH, body, contentType, headers, retryCount, timeout);

        /// <summary>
        /// DELETE always sends any body as JSON; other content types need SendAsync directly.
        /// </summary>
        public Task<GPAConnectionNormalResp> DeleteAsync(
            string url,
            object? body = null,
            Dictionary<string, string>? headers = null,
            int? retryCount = null,
            TimeSpan? timeout = null) => SendAsync(url, GPAAPIEnum.HttpMethod.DELETE, body, ContentType.JSON, headers, retryCount, timeout);

        /// <summary>
        /// Throws when the body has the wrong shape. Inside SendAsync that exception reaches the
        /// general catch and becomes an UNEXPECTED ERROR result without a retry. JSON uses the
        /// description of ContentType.JSON as its media type.
        /// </summary>
        private static HttpContent BuildHttpContent(object body, ContentType contentType)
        {
            return contentType switch
            {
                ContentType.JSON => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, ContentType.JSON.GetDescription()),
                ContentType.FORM_URL_ENCODED => new FormUrlEncodedContent(body as Dictionary<string, string> ?? throw new ArgumentException("FORM_URL_ENCODED REQUIRES Dictionary<string, string>")),
                ContentType.MULTIPART_FORM_DATA => BuildMultipartFormData(body),
                _ => throw new NotSupportedException("UNSUPPORTED CONTENT TYPE")
            };
        }

        /// <summary>
        /// A Dictionary&lt;string, string&gt; gives text parts only. A Dictionary&lt;string,
        /// object&gt; sends each byte[] value as an octet-stream file part whose filename is the
        /// field key, and every other value as its ToString text, with null sent as an empty
        /// string. Any other body type throws.
        /// </summary>
        private static MultipartFormDataContent BuildMultipartFormData(object body)
        {
            var form = new MultipartFormDataContent();

            switch (body)
            {
                case Dictionary<string, string> stringFields:
                    // Only string fields
                    foreach (var field in stringFields)
                        form.Add(new StringContent(field.Value), field.Key);
                    break;

                case Dictionary<string, object> mixedFields:
                    foreach (var field in mixedFields)
                    {
                        if (field.Value is byte[] bytes)
                        {
                            // File
                            var fileContent = new ByteArrayContent(bytes);
                            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                            form.Add(fileContent, field.Key, field.Key); // field name and filename
                        }
                        else
                        {
                            // Regular string
                            form.Add(new StringContent(field.Value?.ToString() ?? ""), field.Key);
                        }
                    }
                    break;

                default:
                    throw new ArgumentException("MULTIPART_FORM_DATA REQUIRES Dictionary<string, string> or Dictionary<string, object>");
            }

            return form;
        }

        /// <summary>
        /// The result flags separate the failure kinds. IsDisconnectedInternet means no
        /// connectivity, and IsExpiredRefreshToken means the token could not be renewed.
        /// InternalServerError means an exception escaped. Otherwise the result carries the status
        /// from SendAsync, which is 0 when the request timed out or failed in transport.
        /// </summary>
        public async Task<GPAConnectionNormalResult<TResponse>> CallApiAsync<TResponse>(
            string endpoint,
            ContentType contentType = ContentType.JSON,
            GPAAPIEnum.HttpMethod method = GPAAPIEnum.HttpMethod.GET,
            object? body = null,
            Dictionary<string, string>? headers = null,
            Dictionary<string, string>? queryParams = null,
            int? retryCount = null,
            TimeSpan? timeout = null,
            bool? isShowLoading = null) where TResponse : class, new()
        {
            // Set after a successful refresh, so the loop does at most one refresh per call; a
            // token still judged expired on the next pass ends the call.
            bool IsRepeatAPI = false;

            // Checked here before the loading indicator is shown; SendAsync checks again for the
            // request itself.
            if (!await GPAHelper.HasInternetAsync(ShowMsgCheckInternet, 1))
            {
                return new GPAConnectionNormalResult<TResponse>
                {
                    StatusCode = HttpStatusCode.ServiceUnavailable,
                    IsSuccess = false,
                    IsDisconnectedInternet = true
                };
            }

            // An explicit isShowLoading overrides the ShowLoading property, so false suppresses
            // the indicator even when ShowLoading is true.
            if (isShowLoading.HasValue)
            {
                if (isShowLoading == true)
                    await GPAHelper.ShowLoadingAsync();
            }
            else
            {
                if (ShowLoading)
                    await GPAHelper.ShowLoadingAsync();
            }

            // The query parameters join the endpoint once, before the first attempt.
            if (queryParams != null && queryParams.Count > 0)
                endpoint += (endpoint.Contains('?') ? "&" : "?") + string.Join("&", queryParams.Select(kv => $"{Uri.EscapeDataString(kv.Key)}={Uri.EscapeDataString(kv.Value)}"));


            while (true)
            {
                // The token is re-read on each pass, so after a refresh the next pass picks up the
                // renewed value.
                var token = GPASessionService.Instance.AccessTokenWithType;

                if (IsCheckToken && !_isCheckingToken.Value)
                {
                    var refreshToken = GPASessionService.Instance.SessionLoaded?.Token?.RefreshToken;

                    var IsAccessTokenInvalid = string.IsNullOrEmpty(token);
                    _isCheckingToken.Value = true;
                    // An empty token counts as expired without asking the server; otherwise the
                    // flag set just before makes the nested request inside IsExpiredAccessToken
                    // skip this block.
                    var isExpiredAccessToken = IsAccessTokenInvalid || await GPAOAuth2ReceiverV2.Instance.IsExpiredAccessToken();
                    _isCheckingToken.Value = false;
                    if (isExpiredAccessToken)
                    {
                        if (IsRepeatAPI)
                        {
                            return new GPAConnectionNormalResult<TResponse>
                            {
                                IsSuccess = false,
                                IsExpiredRefreshToken = true
                            };
                        }

                        var result = await GPAOAuth2ReceiverV2.Instance.GetTokenByRefreshTokenAsync(refreshToken);

                        // A GPAConnectionNormalResp coming back from the refresh call is treated
                        // as failure and reported as an expired refresh token. Any other result
                        // counts as success and the loop repeats with the new token.
                        if (result is GPAConnectionNormalResp)
                        {
                            return new GPAConnectionNormalResult<TResponse>
                            {
                                IsSuccess = false,
                                IsExpiredRefreshToken = true
                            };
                        }
                        else
                        {
                            IsRepeatAPI = true;
                            continue;
                        }
                    }
                    else
                    {
                        refreshToken = null;
                    }
                }

                // The caller's header dictionary is copied, so it is never changed. Authorization
                // is set last and replaces any Authorization the caller passed.
                var http_Headers = headers != null
                ? new Dictionary<string, string>(headers)
                : new Dictionary<string, string>();
                http_Headers["Authorization"] = token;

                try
                {
                    GPAConnectionNormalResp? response;

                    // Only the five verbs are mapped; any other value throws, and the catch below
                    // turns that into an InternalServerError result.
                    switch (method)
                    {
                        case GPAAPIEnum.HttpMethod.GET:
                            response = await GetAsync(endpoint, body, contentType,
                                http_Headers, retryCount, timeout);
                            break;

                        case GPAAPIEnum.HttpMethod.POST:
                            response = await PostAsync(endpoint, body, contentType,
                                http_Headers, retryCount, timeout);
                            break;

                        case GPAAPIEnum.HttpMethod.PUT:
                            response = await PutAsync(endpoint, body, contentType,
                                http_Headers, retryCount, timeout);
                            break;

                        case GPAAPIEnum.HttpMethod.PATCH:
                            response = await PatchAsync(endpoint, body, contentType,
                                http_Headers, retryCount, timeout);
                            break;

                        case GPAAPIEnum.HttpMethod.DELETE:
                            response = await DeleteAsync(endpoint, body,
                                http_Headers, retryCount, timeout);
                            break;

                        default:
                            throw new NotSupportedException("HTTP METHOD NOT IMPLEMENTED");
                    }


                    // Retrieve billcode from response headers
                    string billCode = string.Empty;
                    // When both headers exist, x-transaction-id is read second, so its value is
                    // the one logged.
                    if (response?.ResponseHeaders.TryGetValue("x-billcode-id", out var bill) ?? false)
                    {
                        billCode = bill;
                    }

                    if (response?.ResponseHeaders.TryGetValue("x-transaction-id", out var bill1) ?? false)
                    {
                        billCode = bill1;
                    }

                    // Successful path
                    if (response != null && response.IsSuccess)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(billCode))
                                Logger.Debug($"CALLED <{method}> {endpoint} - {response.StatusCode}/{(int)response.StatusCode}/{billCode}");
                            else
                                Logger.Debug($"CALLED <{method}> {endpoint} - {response.StatusCode}/{(int)response.StatusCode}");

                            // Data starts as a new TResponse, so a body that fails to parse leaves
                            // an empty object rather than null; a body that is the JSON literal
                            // null still yields null.
                            if (!string.IsNullOrEmpty(response.RawResponse))
                            {
                                var data = new TResponse();

                                try
                                {
                                    data = JsonConvert.DeserializeObject<TResponse>(response.RawResponse);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Warn(ex);
                                }

                                return new GPAConnectionNormalResult<TResponse>
                                {
                                    IsSuccess = response.IsSuccess,
                                    Data = data,
                                    ResponseHeaders = response.ResponseHeaders,
                                    StatusCode = response.StatusCode
                                };
                            }
                            else
                            {
                                // No content → return success with null Data
                                return new GPAConnectionNormalResult<TResponse>
                                {
                                    IsSuccess = response.IsSuccess,
                                    StatusCode = response.StatusCode,
                                    ResponseHeaders = response.ResponseHeaders
                                };
                            }
                        }
                        catch (JsonException ex)
                        {
                            Logger.Error("JSON PARSE ERROR\n" + ex.Message);
                        }
                    }

                    // Error path
                    string resultError = string.Empty;
                    // Failures are logged with the raw body when there is one, and only that body
                    // is kept for deserializing below.
                    if (response != null && !response.IsSuccess)
                    {
                        if (!string.IsNullOrEmpty(response.RawResponse))
                        {
                            if (!string.IsNullOrEmpty(billCode))
                                Logger.Error($"CALLED <{method}> {endpoint} - {response.StatusCode}/{(int)response.StatusCode}/{billCode}\n{response.RawResponse}");
                            else
                                Logger.Error($"CALLED <{method}> {endpoint} - {response.StatusCode}/{(int)response.StatusCode}\n{response.RawResponse}");
                            resultError = response.RawResponse;

                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(billCode))
                                Logger.Error($"CALLED <{method}> {endpoint} - {response.StatusCode}/{(int)response.StatusCode}/{billCode}");
                            else
                                Logger.Error($"CALLED <{method}> {endpoint} - {response.StatusCode}/{(int)response.StatusCode}");
                        }
                    }

                    // A null response falls back to BadRequest and empty headers.
                    var failureResult = new GPAConnectionNormalResult<TResponse>
                    {
                        IsSuccess = false,
                        StatusCode = response?.StatusCode ?? HttpStatusCode.BadRequest,
                        ResponseHeaders = response?.ResponseHeaders ?? new Dictionary<string,string>()
                    };
                    // On failure the error body is deserialized into the same TResponse type. If
                    // that parse throws, the warning is logged and Data stays unset, keeping the
                    // real status code and headers.
                    if (!string.IsNullOrEmpty(resultError))
                    {
                        // The text results of SendAsync, such as REQUEST TIMED OUT, are not JSON,
                        // so for them this parse throws and Data stays unset.
                        try
                        {
                            failureResult.Data = JsonConvert.DeserializeObject<TResponse>(resultError);
                        }
                        catch (JsonException ex)
                        {
                            Logger.Warn(ex);
                        }
                    }

                    return failureResult;
                }
                catch (Exception ex)
                {
                    // Exceptions from the verb calls or header handling end the call here with
                    // InternalServerError; no retry or token refresh is tried.
                    Logger.Error("API CALL EXCEPTION " + ex.Message);
                    return new GPAConnectionNormalResult<TResponse>
                    {
                        IsSuccess = false,
                        StatusCode = HttpStatusCode.InternalServerError
                    };
                }
            }
        }

        /// <summary>
        /// Streams the file at fileUrl into a ValroZo folder under the system temp path and returns
        /// the saved path. Unlike SendAsync it has no connectivity check, no retries and no
        /// per-attempt timeout, and failures throw. A non-2xx status throws through
        /// EnsureSuccessStatusCode, and cancellation comes only through cancellationToken.
        /// </summary>
        public async Task<string> DownloadFileUpdateAppAsync(
         string fileUrl,
         IProgress<GPAUpdateAppModel>? progress = null,
         CancellationToken cancellationToken = default)
        {

            var tempFolder = Path.Combine(Path.GetTempPath(), "ValroZo");
            Directory.CreateDirectory(tempFolder);
            // The file name is the last segment of the URL path, so a URL ending in /setup.exe?x=1
            // saves as setup.exe; FileMode.Create overwrites an existing file of that name.
            var fileName = Path.GetFileName(new Uri(fileUrl).AbsolutePath);
            var filePath = Path.Combine(tempFolder, fileName);

            using var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Get, fileUrl);
            // ResponseHeadersRead returns once the headers arrive, so the body is read as a stream
            // instead of being buffered in memory first.
            using var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode(); // throws if not 2xx

            // TotalBytes is 0 when the server sends no Content-Length, and every progress report
            // then carries 0 as the total.
            var totalBytes = response.Content.Headers.ContentLength ?? 0;

            await using var inputStream = await response.Content.ReadAsStreamAsync(cancellationToken);
            await using var outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true);

            var buffer = new byte[81920];
            long totalBytesRead = 0;
            int bytesRead;

            // Progress is reported after each read of up to 81920 bytes. A 200000-byte file could
            // report 81920, 163840 and 200000, though a read may return fewer bytes and so add
            // reports.
            while ((bytesRead = await inputStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
            {
                await outputStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                totalBytesRead += bytesRead;

                progress?.Report(new GPAUpdateAppModel
                {
                    BytesReceived = totalBytesRead,
                    TotalBytes = totalBytes
                });
            }

            return filePath;
        }
    }
}
