using ValleVia.Constants;
using ValleVia.Services;

namespace ValleVia.Tests;

public class SessionAndSettingsTests
{
    private static readonly string AppFolder = Path.Combine(LocalServer.DataFolder, GPALogConstants.ROOT_LOG_DIRECTORY_NAME);

    [Fact]
    public async Task SessionIsSavedLoadedWithItsRefreshStateAndDeleted()
    {
        var accessJwt = LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(1));
        await ApiClientTests.SignInAsync(accessJwt);

        Assert.Equal("Bearer " + accessJwt, GPASessionService.Instance.AccessTokenWithType);
        Assert.False(GPASessionService.Instance.RefreshTokenExpired);
        Assert.True(File.Exists(Path.Combine(AppFolder, "session.json")));

        GPASessionService.Instance.DeleteSession();
        await GPASessionService.Instance.LoadSession(true);

        Assert.Null(GPASessionService.Instance.SessionLoaded);
        Assert.Null(GPASessionService.Instance.RefreshTokenExpired);
        Assert.False(File.Exists(Path.Combine(AppFolder, "session.json")));

        // A refresh token that cannot be read counts as expired.
        GPASessionService.Instance.SaveSession("{\"token\":{\"access_token\":\"Bearer x\",\"refresh_token\":\"not-a-jwt\"}}");
        await GPASessionService.Instance.LoadSession(true);
        Assert.True(GPASessionService.Instance.RefreshTokenExpired);
    }

    [Fact]
    public async Task SettingsAreSavedAndReloadedWithTheMissingDefaultsAdded()
    {
        var settings = GPAIniService.Instance;
        var iniFile = Path.Combine(AppFolder, "settings.ini");

        settings.SetValue("APP", "LANG", "vi-VN");
        await settings.SaveAsync();
        Assert.Contains("LANG=vi-VN", await File.ReadAllTextAsync(iniFile));

        await File.WriteAllTextAsync(iniFile, "[APP]\nTHEME = Light\n; comment=ignored\n");
        await settings.InitializeAsync();

        Assert.Equal("Light", settings.GetValue("app", "theme"));
        Assert.Equal("false", settings.GetValue("APP", "WINDOW_HELLO"));
        Assert.Equal(string.Empty, settings.GetValue("APP", "UNKNOWN"));
        var saved = await File.ReadAllTextAsync(iniFile);
        Assert.Contains("WINDOW_HELLO=false", saved);
        Assert.DoesNotContain("comment", saved);
    }
}
