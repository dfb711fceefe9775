/*
 * Checks pieces that sign-in and certificate handling share. These are the authorize URL built
 * from configuration, whose base LocalServer has pointed at itself, and the deep-link route that
 * completes a pending authorization-code wait. The test also covers token parsing and reading
 * fields from a self-signed certificate.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ValleVia.Configurations.Api;
using ValleVia.Configurations.OAuth;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;

namespace ValleVia.Tests;

public class SharedInfrastructureTests
{
    [Fact]
    public void AuthorizeUrlIsBuiltFromTheKeycloakConfiguration()
    {
        var keycloak = GPAAPIConfigurations.Instance.Keycloak;

        var url = new GPAOAuth2UrlBuilder(GPAOAuth2ProviderFactory.Create(GPAAuthEnum.OAuthProvider.MID_LOGIN))
            .WithLanguage("vi").WithThemeFromService().Build();

        // client_id comes straight after auth?, and the trailing & shows that more parameters
        // follow.
        Assert.StartsWith(keycloak.BaseUrlLive + "/auth?client_id=vallevia-agent&", url);
        Assert.Contains("&kc_locale=vi&", url);
        // The language rides on the redirect too, as the token exchange repeats it.
        Assert.Contains("redirect_uri=" + Uri.EscapeDataString(keycloak.Endpoints["CallbackDeepLinkHostedLive"] + "?lang=vi"), url);
        Assert.Contains("&gp_theme=", url);
    }

    [Fact]
    public async Task DeepLinkCallbackCompletesTheWaitingSignInAndOtherLinksAreDropped()
    {
        // The wait starts before any link arrives. Only a link on the configured callback
        // completes it, with the code and state from its query.
        var pending = GPAOAuth2ReceiverV2.Instance.GetAuthorizationCodeAsync(string.Empty);

        GPADeepLinkService.HandleProtocolUrl("https://elsewhere.example/cb?code=other&state=x");
        Assert.False(pending.IsCompleted);
        GPADeepLinkService.HandleProtocolUrl(GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLink"] + "?code=abc123&state=s-1");

        Assert.Equal(("abc123", "s-1"), await pending.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void JwtCryptoAndCertificateHelpersReadWhatTheTestMade()
    {
        var jwt = GPAJwtHelper.Parse("Bearer " + LocalServer.Jwt(DateTimeOffset.UtcNow.AddSeconds(20), "\"identity_provider_alias\":\"vneid\""))!;
        Assert.True(jwt.NeedLogoutVNeID);
        // Within 30 seconds of its exp a token counts as expired already.
        Assert.True(jwt.IsExpiredBak);
        Assert.ThrowsAny<ArgumentException>(() => GPAJwtHelper.Parse("not-a-jwt"));

        using var rsa = RSA.Create(2048);
        // The subject's CN holds a comma, so it is quoted in the name and must come back unquoted
        // as one value. The certificate is self-signed, so issuer and subject match and C reads VN
        // from the issuer.
        using var made = new CertificateRequest("CN=\"Nguyen, An\", O=ValleVia, C=VN", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(new DateTimeOffset(2026, 1, 2, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2027, 1, 2, 0, 0, 0, TimeSpan.Zero));
        var certificate = new GPACertificateHelper(Convert.ToBase64String(made.RawData));
        Assert.Equal("Nguyen, An", certificate.GetSubjectField("CN"));
        Assert.Equal("VN", certificate.GetIssuerField("C"));
        // The serial is compared in upper case. The expiry is checked by prefix as day/month/year
        // text.
        Assert.Equal(made.SerialNumber.ToUpper(), certificate.GetCertificateInfo()["SerialNumber"]);
        Assert.StartsWith("02/01/2027", certificate.GetCertificateInfo()["NotAfter"]);
    }
}
