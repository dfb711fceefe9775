using System.Reflection;
using ValleVia.Helpers;
using ValleVia.Services;

namespace ValleVia.Tests;

/// <summary>
/// The update check behind the tray, About and start, against LocalServer instead of the
/// address the program names.
/// </summary>
public class GeneralTests
{
    [Fact]
    public async Task UpdateCheckComparesTheServersVersionAndNotifiesOnceWhenNewer()
    {
        LocalServer.Reset(request => request.PathAndQuery switch
        {
            "/updates/GoPaperlessAgentVersion.ini" => (200, "99.0.0.0\n", null),
            _ when request.PathAndQuery.StartsWith("/workflow/info") => (200, "{\"server_timestamp\":\"2026-12-13T10:00:00.000Z\"}", null),
            _ => (404, string.Empty, null),
        });
        var updates = GPAUpdateAppHelper.Instance;
        typeof(GPAUpdateAppHelper).GetField("_url", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(updates, LocalServer.BaseUrl + "/updates/");

        Assert.True(await updates.CheckForUpdateAsyncWithoutDialog());
        Assert.True(await updates.CheckForUpdateAsyncWithoutDialog());

        Assert.Equal("99.0.0.0", updates.NewVersion);
        var hint = Assert.Single(GPANotificationsService.Instance.Notifications, n => n.SubTitleKey == "UpdateHint");
        Assert.True(hint.IsNew);

        LocalServer.Reset(request => (200, "0.0.1", null));
        Assert.False(await updates.CheckForUpdateAsyncWithoutDialog());
    }
}
