/*
 * Checks how configuration is built. The embedded API configuration is loaded,
 * ApiSection.BuildUrlLive and BuildUrlPrd join a base, an endpoint and parameters in each
 * UrlParamMode, and log4net is configured from the embedded logging configuration into a
 * repository of the test's own.
 */
using log4net;
using ValleVia.Configurations.Api;
using ValleVia.Configurations.Log4Net;
using ValleVia.Constants;
using static ValleVia.Enums.GPAAPIEnum;

namespace ValleVia.Tests;

public class ConfigurationTests
{
    /// <summary>
    /// BaseUrlLive ends in a slash and BaseUrlPrd does not; "Finish" holds a {session} placeholder
    /// and "List" has no leading slash. The join must give exactly one slash in each case, e.g.
    /// ".../base/" with "/certificate/..." gives ".../base/certificate/...".
    /// </summary>
    private static ApiSection Section() => new()
    {
        BaseUrlLive = "http://127.0.0.1:9/base/",
        BaseUrlPrd = "http://127.0.0.1:9/prd",
        Endpoints = { ["Finish"] = "/certificate/{session}/finish", ["List"] = "list" },
    };

    [Fact]
    public void EmbeddedConfigurationLoadsEverySectionOnThisMachine()
    {
        var config = GPAAPIConfigurations.Instance;

        // The embedded file itself points every section at this machine (the tests' own listener
        // replaces these before any test runs).
        using var stream = typeof(GPAAPIConfigurations).Assembly.GetManifestResourceStream("ValleVia.Configurations.Api.api.config.json")!;
        var embedded = Newtonsoft.Json.Linq.JObject.Parse(new StreamReader(stream).ReadToEnd());
        Assert.All(new[] { "Keycloak", "Workflow", "Getway", "TrustedBillings", "TaxInfo", "TrustedSIC" },
            name => Assert.StartsWith("http://127.0.0.1:", (string?)embedded[name]?["BaseUrlLive"]));
        // The Keycloak endpoints are read once into static fields; a missing key would fail the type.
        Assert.Equal(config.Keycloak.BaseUrlLive + "/token", GPAOAuthConstants.TOKEN_ENPOINT);
        Assert.Equal(config.Workflow.BaseUrlLive + "/info", config.Workflow.BuildUrlLive(GPAAPIConstants.WorkflowEndpoints.GET_INFO_SERVICE));
        // Assert.Contains(substring, text) checks that the configured deep link appears within the
        // literal on the right, not the other way round.
        Assert.Contains(config.Keycloak.Endpoints["CallbackDeepLink"], "vallevia://oauth/callback?code=1");
    }

    [Fact]
    public void PathPlaceholderIsReplacedEscapedAndSlashModeDropsTheRest()
    {
        var section = Section();

        // In SLASH mode "a b/c" fills {session} escaped as "a%20b%2Fc", and the leftover
        // ("unused", "x") is dropped.
        Assert.Equal("http://127.0.0.1:9/base/certificate/a%20b%2Fc/finish",
            section.BuildUrlLive("Finish", UrlParamMode.SLASH, ("session", "a b/c"), ("unused", "x")));
        Assert.Equal("http://127.0.0.1:9/prd/certificate/s1/finish", section.BuildUrlPrd("Finish", UrlParamMode.SLASH, ("session", "s1")));
    }

    [Fact]
    public void QueryModesAppendOnlyTheParametersThatFillNoPlaceholder()
    {
        var section = Section();

        // QUERY mode appends only the parameters no placeholder took, each escaped: the space
        // becomes %20 and "&" becomes %26.
        Assert.Equal("http://127.0.0.1:9/base/certificate/s1/finish?page%20no=1&rows=a%26b",
            section.BuildUrlLive("Finish", UrlParamMode.QUERY, ("session", "s1"), ("page no", "1"), ("rows", "a&b")));
        // Even in NONE mode a parameter that fills no placeholder is appended as a query.
        Assert.Equal("http://127.0.0.1:9/base/list?pageNo=2", section.BuildUrlLive("List", UrlParamMode.NONE, ("pageNo", "2")));
        // When every parameter fills a placeholder, no "?" is added.
        Assert.Equal("http://127.0.0.1:9/base/certificate/s1/finish", section.BuildUrlLive("Finish", UrlParamMode.QUERY, ("session", "s1")));
    }

    [Fact]
    public void EmbeddedLoggingConfigurationConfiguresTheRepository()
    {
        // Set before Configure, so any use of LOG_FOLDER by the configuration resolves to a folder
        // under the temp path.
        Environment.SetEnvironmentVariable("LOG_FOLDER", Path.Combine(Path.GetTempPath(), "ValleVia.Tests", "Logs"));
        // A separate repository named after the test, so the default repository is left alone.
        var repository = LogManager.CreateRepository(nameof(EmbeddedLoggingConfigurationConfiguresTheRepository));

        GPAConfigureLogging.Configure(repository);

        Assert.True(repository.Configured);
        Assert.NotEmpty(repository.GetAppenders());
    }
}
