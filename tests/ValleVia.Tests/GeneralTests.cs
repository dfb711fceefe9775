/*
 * Tests the update check against LocalServer, with GPAUpdateAppHelper's private address pointed
 * there by reflection. It also tests the language-filled texts of a certificate notification, and
 * the certificate registration that the registration view model starts and counts down. These
 * tests share the singleton notification service and session with ApiClientTests, which supplies
 * the sign-in.
 */
using System.Reflection;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Certificates;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Models.Generals;
using ValleVia.Services;
using ValleVia.ViewModels.Dialogs.Certificate;

namespace ValleVia.Tests;

/// <summary>
/// The update check behind the tray, About and start, against LocalServer instead of the
/// address the program names; the texts a notification fills; the certificate registration's wait.
/// </summary>
public class GeneralTests
{
    [Fact]
    public async Task UpdateCheckComparesTheServersVersionAndNotifiesOnceWhenNewer()
    {
        // Only the exact path of the version file is served; the probe path is answered as well.
        LocalServer.Reset(request => request.PathAndQuery switch
        {
            "/updates/GoPaperlessAgentVersion.ini" => (200, "99.0.0.0\n", null),
            _ when request.PathAndQuery.StartsWith("/workflow/info") => (200, "{\"server_timestamp\":\"2026-12-13T10:00:00.000Z\"}", null),
            _ => (404, string.Empty, null),
        });
        var updates = GPAUpdateAppHelper.Instance;
        // Overwrites the private _url field so the check reads the version file from LocalServer.
        typeof(GPAUpdateAppHelper).GetField("_url", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(updates, LocalServer.BaseUrl + "/updates/");

        Assert.True(await updates.CheckForUpdateAsyncWithoutDialog());
        Assert.True(await updates.CheckForUpdateAsyncWithoutDialog());

        Assert.Equal("99.0.0.0", updates.NewVersion);
        var hint = Assert.Single(GPANotificationsService.Instance.Notifications, n => n.SubTitleKey == "UpdateHint");
        Assert.True(hint.IsNew);

        // Every path now answers "0.0.1", and the check must report false.
        LocalServer.Reset(request => (200, "0.0.1", null));
        Assert.False(await updates.CheckForUpdateAsyncWithoutDialog());
    }

    [Fact]
    public void ACertificateNotificationNamesTheCertificateItsEndAndTheDaysLeft()
    {
        // Initialized first so the notification's keys resolve to the English texts asserted
        // below.
        GPALanguagesHelper.Instance.Initialize();

        // As the login's certificate check adds it.
        GPANotificationsService.Instance.Add(new GPANotificationModel
        {
            TitleKey = "NotificationsCertWillExpiredTitle",
            SubTitleKey = "NotificationsCertWillExpiredSubTitle",
            DateTime = "13/12/2026 10:00:00",
            Data = new GPACertInfoModel { IssuedTo = "NGUYEN VAN AN", ValidTo = "23/12/2026 10:00:00" },
            IsNew = true,
            Type = GPASettingsEnum.NotifiationsType.CERTIFICATE,
        });

        // Read at index 0, where the test expects the notification it has just added.
        var notification = GPANotificationsService.Instance.Notifications[0];
        // The ten days are counted from the notification's DateTime to the certificate's ValidTo.
        Assert.Equal("Certificate expires in 10 days", notification.Title);
        Assert.Contains("NGUYEN VAN AN", notification.SubTitle);
        Assert.Contains("23/12/2026 10:00:00", notification.SubTitle);
    }

    [Fact]
    public async Task CertificateRegistrationIsAskedAndWaitedForWhileTheCountdownRuns()
    {
        GPALanguagesHelper.Instance.Initialize();
        // Only the probe is answered, so the registration request itself gets a 404.
        LocalServer.Reset(request => request.PathAndQuery.StartsWith("/workflow/info")
            ? (200, "{\"server_timestamp\":\"2026-12-13T10:00:00.000Z\"}", null)
            : (404, string.Empty, null));
        await ApiClientTests.SignInAsync(LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(50)));

        // Constructing the view model starts the registration on its own, with no further call;
        // CloseAction is set to a no-op.
        var registration = new GPAAuthenCertViewModel(new(), new GPADialogActionCertSharedDataModel()) { CloseAction = () => { } };
        // Polls for up to 100 × 50 ms = 5 s. ToList takes a snapshot because requests may be
        // recorded while the list is being read.
        for (var i = 0; i < 100 && !LocalServer.Requests.ToList().Any(r => r.PathAndQuery.StartsWith("/workflow/certificate-register")); i++)
            await Task.Delay(50);

        Assert.Contains(LocalServer.Requests.ToList(), r => r.PathAndQuery.StartsWith("/workflow/certificate-register"));
        // The countdown covers the finish call's 330 s, not a wait of none.
        Assert.InRange(registration.RemainingSeconds, 300, 330);
        // Cancels the registration, ending the wait and the countdown the constructor started.
        await registration.CancelCommand.ExecuteAsync(null);
    }
}
