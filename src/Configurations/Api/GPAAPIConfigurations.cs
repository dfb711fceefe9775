/*
 * Loads the API settings once from JSON embedded in the assembly and caches them in a lazily
 * created static instance. Each ApiSection turns an endpoint key from its Endpoints map into a
 * full URL against its live or Prd base address. Callers read Instance, pick a section such as
 * Keycloak or TaxInfo, and pass a key plus (key, value) pairs. Placeholders written as {name} in
 * the template are filled from those pairs, and in non-SLASH mode any leftover pairs become a
 * query string. Properties missing from the JSON keep their initializer defaults.
 */
using ValleVia.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using static ValleVia.Enums.GPAAPIEnum;

namespace ValleVia.Configurations.Api
{
    public class GPAAPIConfigurations
    {
        private static GPAAPIConfigurations _instance;
        /// <summary>
        /// The first read runs Load and stores the result. Later reads return that same object, so
        /// the settings are parsed once per process.
        /// </summary>
        public static GPAAPIConfigurations Instance => _instance ??= Load();

        public int TimeoutSeconds { get; set; } = 30;
        public int RetryCount { get; set; } = 3;

        public string TermsOfPolicyUrl { get; set; } = string.Empty;
        public string VNeIDPrdLogoutUrl { get; set; } = string.Empty;
        public string VNeIDLogoutUrl { get; set; } = string.Empty;

        public ApiSection Keycloak { get; set; } = new ApiSection();
        public ApiSection Workflow { get; set; } = new ApiSection();
        public ApiSection Getway { get; set; } = new ApiSection();
        public ApiSection TrustedBillings { get; set; } = new ApiSection();
        public ApiSection TaxInfo { get; set; } = new ApiSection();
        public ApiSection TrustedSIC { get; set; } = new ApiSection();

        /// <summary>
        /// Reads the same JSON from a loose file under the application base directory instead of
        /// the embedded resource. It throws FileNotFoundException when the file is absent.
        /// </summary>
        private static GPAAPIConfigurations LoadBak()
        {

            string path = Path.Combine(AppContext.BaseDirectory, "Configurations", "Api", "api.config.json");
            if (!File.Exists(path)) throw new FileNotFoundException("NOT FOUND API CONFIG PATH " + path);
            string json = File.ReadAllText(path);

            var settings = JsonSerializer.Deserialize<GPAAPIConfigurations>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            return settings ?? throw new Exception("CAN'T PARSE api.config.json");
        }

        private static GPAAPIConfigurations Load()
        {
            var assembly = Assembly.GetExecutingAssembly();

            using (Stream stream = assembly.GetManifestResourceStream("ValleVia.Configurations.Api.api.config.json"))
            {
                // The resource name must match exactly. A mismatch gives a null stream and this
                // FileNotFoundException.
                if (stream == null) throw new FileNotFoundException("NOT FOUND EMBEDDED RESOURCE ValleVia.Configurations.Api.api.config.json");
                using (var reader = new StreamReader(stream))
                {
                    string json = reader.ReadToEnd();
                    // Case-insensitive matching lets a key such as baseUrlLive fill BaseUrlLive.
                    // Malformed JSON throws JsonException from the serializer, while a literal
                    // JSON null reaches the check below.
                    var settings = JsonSerializer.Deserialize<GPAAPIConfigurations>(json, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                    return settings ?? throw new Exception("CAN'T PARSE api.config.json");
                }
            }

        }

    }

    public class ApiSection
    {
        public string BaseUrlLive { get; set; } = string.Empty;
        public string BaseUrlPrd { get; set; } = string.Empty;
        public string BaseUrlSignUp { get; set; } = string.Empty;
        public string BaseUrlFullLive { get; set; } = string.Empty;
        public string BaseUrlFullPrd { get; set; } = string.Empty;
        public string ClientIdPrd { get; set; } = string.Empty;
        public string ClientIdLive { get; set; } = string.Empty;
        public string AccessToken { get; set; } = string.Empty;
        public string BaseUrlSimulatorPayment { get; set; } = string.Empty;
        /// <summary>
        /// Maps an endpoint key to a relative path template that may hold {name} placeholders. An
        /// unknown key makes every BuildUrl method throw KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> Endpoints { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Substitutes each pair into its {key} placeholder without escaping the value. Pairs with
        /// no matching placeholder are ignored.
        /// </summary>
        public string BuildUrlLiveBak(string endpointKey, params (string key, string value)[] parameters)
        {
            if (!Endpoints.TryGetValue(endpointKey, out var path))
                throw new KeyNotFoundException($"ENDPOINT '{endpointKey}' NOT FOUND");

            foreach (var param in parameters)
            {
                path = path.Replace($"{{{param.key}}}", param.value);
            }

            return BaseUrlLive.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        public string BuildUrlLive(
    string endpointKey,
    UrlParamMode mode = UrlParamMode.SLASH,
    params (string key, string value)[] parameters)
        {
            if (!Endpoints.TryGetValue(endpointKey, out var endpoint))
                throw new KeyNotFoundException($"ENDPOINT '{endpointKey}' NOT FOUND");

            // Keeps the unreplaced template so the query step can still see which keys had
            // placeholders. The substituted endpoint no longer contains them.
            var template = endpoint;

            // Replace path param
            foreach (var param in parameters)
            {
                // Values are percent-escaped, so ("id", "a b") turns "/users/{id}" into
                // "/users/a%20b". Replace fills every occurrence of the placeholder.
                endpoint = endpoint.Replace($"{{{param.key}}}", Uri.EscapeDataString(param.value));
            }

            var fullUrl = BaseUrlLive.TrimEnd('/') + "/" + endpoint.TrimStart('/');

            // In SLASH mode, pairs without a placeholder are dropped.
            if (mode == UrlParamMode.SLASH)
                return fullUrl;

            // Add query param (not used path)
            var queryParams = parameters
                .Where(p => !template.Contains($"{{{p.key}}}"))  // không bị thay vào path
                .Select(p => $"{Uri.EscapeDataString(p.key)}={Uri.EscapeDataString(p.value)}")
                .ToList();

            // Leftover pairs keep argument order: ("id","7") and ("page","2") on "/users/{id}"
            // give ".../users/7?page=2". With no leftovers, the URL is returned with no trailing
            // "?".
            if (queryParams.Count == 0)
                return fullUrl;

            return fullUrl + "?" + string.Join("&", queryParams);
        }

        public string BuildUrlPrdBak(string endpointKey, params (string key, string value)[] parameters)
        {
            if (!Endpoints.TryGetValue(endpointKey, out var path))
                throw new KeyNotFoundException($"ENDPOINT '{endpointKey}' NOT FOUND");

            foreach (var param in parameters)
            {
                path = path.Replace($"{{{param.key}}}", param.value);
            }

            return BaseUrlPrd.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        /// <summary>
        /// Mirrors BuildUrlLive step for step and differs only in using BaseUrlPrd. Edits to the
        /// placeholder or query rules belong in both methods.
        /// </summary>
        public string BuildUrlPrd(
    string endpointKey,
    UrlParamMode mode = UrlParamMode.SLASH,
    params (string key, string value)[] parameters)
        {
            if (!Endpoints.TryGetValue(endpointKey, out var endpoint))
                throw new KeyNotFoundException($"ENDPOINT '{endpointKey}' NOT FOUND");

            var template = endpoint;

            // Replace path param
            foreach (var param in parameters)
            {
                endpoint = endpoint.Replace($"{{{param.key}}}", Uri.EscapeDataString(param.value));
            }

            var fullUrl = BaseUrlPrd.TrimEnd('/') + "/" + endpoint.TrimStart('/');

            if (mode == UrlParamMode.SLASH)
                return fullUrl;

            // Add query param (not used path)
            var queryParams = parameters
                .Where(p => !template.Contains($"{{{p.key}}}"))  // không bị thay vào path
                .Select(p => $"{Uri.EscapeDataString(p.key)}={Uri.EscapeDataString(p.value)}")
                .ToList();

            if (queryParams.Count == 0)
                return fullUrl;

            return fullUrl + "?" + string.Join("&", queryParams);
        }
    }
}
