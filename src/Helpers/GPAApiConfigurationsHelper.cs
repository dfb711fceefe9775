/*
 * Builds endpoint URLs for six configured API sections and exposes two global HTTP settings. Each
 * section object is read once from the GPAAPIConfigurations singleton into a static field when the
 * class is first used. Each public method passes its endpoint key, parameter mode and name/value
 * pairs to that section's BuildUrlLive and returns the result unchanged. The timeout and retry
 * properties read the singleton on every access.
 */
using ValleVia.Configurations.Api;
using static ValleVia.Enums.GPAAPIEnum;

namespace ValleVia.Helpers;

/// <summary>
/// Provides access and helper methods to Http Api Configurations.
/// </summary>
public class GPAAPIConfigurationsHelper
{
    #region API Sections #
    /// <summary>
    /// These section references are captured at type initialization, so if Instance is later
    /// replaced they still point at the earlier sections, unlike TimeoutSeconds and RetryCount
    /// below.
    /// </summary>
    private static readonly ApiSection KeycloakSection = GPAAPIConfigurations.Instance.Keycloak;
    private static readonly ApiSection WorkflowSection = GPAAPIConfigurations.Instance.Workflow;
    private static readonly ApiSection GetwaySection = GPAAPIConfigurations.Instance.Getway;
    private static readonly ApiSection TrustedBillingsSecction = GPAAPIConfigurations.Instance.TrustedBillings;
    private static readonly ApiSection TaxInfoSection = GPAAPIConfigurations.Instance.TaxInfo;
    private static readonly ApiSection TrustedSICSection = GPAAPIConfigurations.Instance.TrustedSIC;

    /// <summary>
    /// Parameters are (name, value) tuples, and mode defaults to SLASH. How each mode places the
    /// pairs in the URL is decided by BuildUrlLive, not here. The other five section methods follow
    /// the same pattern.
    /// </summary>
    public static string Keycloak(string endpointKey, UrlParamMode mode = UrlParamMode.SLASH, params (string, string)[] parameters)
    {
        return KeycloakSection.BuildUrlLive(endpointKey, mode, parameters);
    }

    public static string Workflow(string endpointKey, UrlParamMode mode = UrlParamMode.SLASH, params (string, string)[] parameters)
    {
        return WorkflowSection.BuildUrlLive(endpointKey, mode, parameters);
    }

    public static string Getway(string endpointKey, UrlParamMode mode = UrlParamMode.SLASH, params (string, string)[] parameters)
    {
        return GetwaySection.BuildUrlLive(endpointKey, mode, parameters);
    }

    public static string TrustedBillings(string endpointKey, UrlParamMode mode = UrlParamMode.SLASH, params (string, string)[] parameters)
    {
        return TrustedBillingsSecction.BuildUrlLive(endpointKey, mode, parameters);
    }

    public static string TaxInfo(string endpointKey, UrlParamMode mode = UrlParamMode.SLASH, params (string, string)[] parameters)
    {
        return TaxInfoSection.BuildUrlLive(endpointKey, mode, parameters);
    }

    public static string TrustedSIC(string endpointKey, UrlParamMode mode = UrlParamMode.SLASH, params (string, string)[] parameters)
    {
        return TrustedSICSection.BuildUrlLive(endpointKey, mode, parameters);
    }
    #endregion

    #region API Properties #
    /// <summary>
    /// Read through Instance on each access rather than cached, so it always reflects the current
    /// singleton.
    /// </summary>
    public static int TimeoutSeconds => GPAAPIConfigurations.Instance.TimeoutSeconds;

    public static int RetryCount => GPAAPIConfigurations.Instance.RetryCount;
    #endregion
}
