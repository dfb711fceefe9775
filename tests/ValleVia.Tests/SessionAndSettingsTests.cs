/*
 * Drives the program's session store, ini settings and enterprise member and invitation dialogs
 * through their shared singletons and data models. Files land under the temporary folder that
 * LocalServer sets up, and any network call is answered by its listener. Signing in goes through
 * ApiClientTests.SignInAsync, and dialogs reach the main window through WeakReferenceMessenger's
 * default instance.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Interfaces;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Models.Settings;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.Setting.Enterprise;
using ValleVia.ViewModels.Dialogs.Auth;
using ValleVia.ViewModels.Dialogs.Setting.Enterprise;

namespace ValleVia.Tests;

public class SessionAndSettingsTests
{
    /// <summary>
    /// Where the tests expect session.json and settings.ini: the temporary data folder, set as
    /// XDG_DATA_HOME before any test, joined with the log root directory name.
    /// </summary>
    private static readonly string AppFolder = Path.Combine(LocalServer.DataFolder, GPALogConstants.ROOT_LOG_DIRECTORY_NAME);

    [Fact]
    public async Task SessionIsSavedLoadedWithItsRefreshStateAndDeleted()
    {
        var accessJwt = LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(1));
        await ApiClientTests.SignInAsync(accessJwt);

        Assert.Equal("Bearer " + accessJwt, GPASessionService.Instance.AccessTokenWithType);
        Assert.False(GPASessionService.Instance.RefreshTokenExpired);
        Assert.True(File.Exists(Path.Combine(AppFolder, "session.json")));

        // Once the file is deleted, loading finds nothing, so both values read null (no session)
        // rather than false.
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

        // Spaces around '=' and a ';' line: the lower-case lookups below show that keys are
        // trimmed and matched without regard to case, and the comment line is not kept.
        await File.WriteAllTextAsync(iniFile, "[APP]\nTHEME = Light\n; comment=ignored\n");
        // It completes before WPF could make the startup window; its save finishes later.
        Assert.True(settings.InitializeAsync().IsCompleted);
        // Awaited so the save that the reload started is on disk before the file is read below.
        await settings.SaveWaitForQuitAppAsync();

        Assert.Equal("Light", settings.GetValue("app", "theme"));
        // WINDOW_HELLO was not in the written file, so this value and the saved line come from the
        // added defaults.
        Assert.Equal("false", settings.GetValue("APP", "WINDOW_HELLO"));
        Assert.Equal(string.Empty, settings.GetValue("APP", "UNKNOWN"));
        var saved = await File.ReadAllTextAsync(iniFile);
        Assert.Contains("WINDOW_HELLO=false", saved);
        Assert.DoesNotContain("comment", saved);
    }

    [Fact]
    public void AMemberDeletedInTheDialogLeavesThePageShown()
    {
        var shared = new GPASettingSharedDataModel();
        GPAISelectionCacheService cache = null!;
        var members = new GPAManagerDetailMemberSettingViewModel(new GPANavigationService(), shared, ref cache);
        var member = new GPASettingManageMemberInfoModel { MemberId = 7, FullName = "An" };
        members.PagedMembers.Add(member);
        // Set as the member screen does before it opens the dialog.
        shared.SelectedManageMember = member;

        // The delete dialog is given only the shared model, yet the member disappears from the
        // other view model's page, so the two are linked through that model.
        new GPAManagerDeleteMemberSettingViewModel(new GPANavigationService(), shared).DeleteMemberConfirmCommand.Execute(null);

        Assert.DoesNotContain(member, members.PagedMembers);

        // A keyword that leaves no member on the first page refreshes the counter and the pager.
        shared.ManageMembers = new(Enumerable.Range(1, 6).Select(i => new GPASettingManageMemberInfoModel { MemberId = i, FullName = "An" }));
        shared.ApplyFilterMember();
        var raised = new List<string?>();
        // Handlers are attached after ApplyFilterMember so that only what the keyword change
        // raises is recorded.
        shared.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        shared.NextPageMemberCommand.CanExecuteChanged += (_, _) => raised.Add("Next");
        shared.SearchKeywordMember = "Binh";
        Assert.Contains(nameof(shared.TotalItemsMember), raised);
        Assert.Contains("Next", raised);
    }

    [Fact]
    public async Task AnInvitationDeletedInTheDialogIsDeletedOnTheWorkflowServer()
    {
        // Answers /workflow/info with a server timestamp and every other path with an empty JSON
        // object.
        LocalServer.Reset(request => request.PathAndQuery.StartsWith("/workflow/info")
            ? (200, "{\"server_timestamp\":\"2026-12-13T10:00:00.000Z\"}", null)
            : (200, "{}", null));
        await ApiClientTests.SignInAsync(LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(50)));
        var shared = new GPASettingSharedDataModel();
        GPAISelectionCacheService cache = null!;
        var invitations = new GPAManagerDetailInvitaionsSettingViewModel(new GPANavigationService(), shared, ref cache);
        shared.SelectedInvitation = new GPASettingManageMemberInfoModel { InvitationId = 31 };

        new GPAManagerDeleteInvitationSettingViewModel(new GPANavigationService(), shared).DeleteInvitationConfirmCommand.Execute(null);

        // The delete is sent in the background, so this polls up to 50 times at 100 ms (about 5 s)
        // before checking that exactly one such request was made.
        for (var i = 0; i < 50 && !LocalServer.Requests.Any(r => r.PathAndQuery.StartsWith("/workflow/delete-enterprise-invitation")); i++)
            await Task.Delay(100);
        Assert.Equal("DELETE", LocalServer.Single("/workflow/delete-enterprise-invitation/31").Method);
        // Keeps the invitations view model reachable until the request has been checked, so it is
        // not collected while the delete runs.
        GC.KeepAlive(invitations);
    }

    [Fact]
    public void EachDeclinedOrAcceptedInvitationIsHandedOnWithItsToken()
    {
        var declined = new GPAEnterpriseInvitationModel { InviteTokenHash = "tok" };
        var accepted = new GPAEnterpriseInvitationModel { InviteTokenHash = "tok2" };
        var shared = new GPADialogAuthharedDataModel { EnterpriseInvitations = new ObservableCollection<GPAEnterpriseInvitationModel> { declined, accepted } };
        var dialog = new GPAEnterpriseInvitationViewModel(new GPANavigationService(), shared);
        // The main window reads the selected invitation's token when the message arrives.
        var mainWindow = new object();
        // Each entry holds the message type and the token selected at the moment the message
        // arrives, and only messages carrying this shared model are counted.
        var told = new List<(GPAMVVMEnum.MessageType, string?)>();
        WeakReferenceMessenger.Default.Register<GPAMessageViewModelService>(mainWindow, (_, m) =>
        {
            if (m.Payload == shared) told.Add((m.MessageType, shared.SelectedEnterpriseInvitation?.InviteTokenHash));
        });

        // One of several invitations: the dialog stays open, the server is still told. The tray
        // hint after the two-second animation needs WPF, so the test does not wait for it.
        _ = dialog.DeclineCommand.ExecuteAsync(declined);
        dialog.AcceptCommand.Execute(accepted);

        // Unregistered before asserting, so the handler does not outlive this test. The expected
        // order requires the decline message to be sent before its command first yields.
        WeakReferenceMessenger.Default.UnregisterAll(mainWindow);
        Assert.Equal([(GPAMVVMEnum.MessageType.REJECT_ENTERPIRSE_INVITATION, "tok"), (GPAMVVMEnum.MessageType.ACCEPT_ENTERPIRSE_INVITATION, "tok2")], told);
    }
}
