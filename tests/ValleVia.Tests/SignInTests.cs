using System.Net;
using ValleVia.Configurations.OAuth;
using ValleVia.Services;

namespace ValleVia.Tests;

/// <summary>
/// The browser sign-in's token exchange and the sign-out, through the OAuth receiver.
/// </summary>
public class SignInTests
{
    [Fact]
    public async Task CodeIsExchangedForTokensAndTheSessionIsSaved()
    {
        var accessJwt = LocalServer.Jwt(DateTimeOffset.UtcNow.AddHours(1));
        LocalServer.Reset(request => request.PathAndQuery == "/keycloak/token"
            ? (200, $"{{\"access_token\":\"{accessJwt}\",\"refresh_token\":\"{LocalServer.Jwt(DateTimeOffset.UtcNow.AddDays(1))}\",\"token_type\":\"Bearer\"}}", null)
            : (404, string.Empty, null));

        var token = await GPAOAuth2ReceiverV2.Instance.GetTokenAsync("code-1");

        Assert.Equal("Bearer " + accessJwt, token.AccessToken);
        Assert.Equal("Bearer " + accessJwt, GPASessionService.Instance.AccessTokenWithType);
        var form = WebUtility.UrlDecode(LocalServer.Single("/keycloak/token").Body);
        Assert.Contains("grant_type=authorization_code", form);
        Assert.Contains("code=code-1", form);
        // The redirect repeats the language the login page was opened with.
        Assert.Contains("redirect_uri=http://127.0.0.1", form);
        Assert.Matches("callback-deep-link-hosted\\?lang=(en|vi)", form);
    }

    [Fact]
    public async Task SignOutRevokesTheRefreshTokenAndDeletesTheSessionOnlyWhenAccepted()
    {
        await ApiClientTests.SignInAsync(LocalServer.Jwt(DateTimeOffset.UtcNow.AddHours(1)));
        var refreshToken = GPASessionService.Instance.SessionLoaded!.Token.RefreshToken;
        LocalServer.Reset(_ => (500, "{}", null));

        var refused = await GPAOAuth2ReceiverV2.Instance.LogoutAsync();

        Assert.False(refused.IsSuccess);
        await GPASessionService.Instance.LoadSession(true);
        Assert.NotNull(GPASessionService.Instance.SessionLoaded);

        LocalServer.Reset(_ => (204, string.Empty, null));
        var accepted = await GPAOAuth2ReceiverV2.Instance.LogoutAsync();

        Assert.True(accepted.IsSuccess);
        await GPASessionService.Instance.LoadSession(true);
        Assert.Null(GPASessionService.Instance.SessionLoaded);
        Assert.Contains("refresh_token=" + refreshToken, LocalServer.Single("/keycloak/logout").Body);
    }
}
