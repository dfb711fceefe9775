/*
 * Tests drive the OAuth receiver and the workflow API against LocalServer, a local HTTP responder
 * that each test sets with Reset before it makes any call. A test sets the responses, signs in
 * through ApiClientTests.SignInAsync when it needs a session, and calls the client. It then checks
 * the parsed results and looks up the recorded request for each path with LocalServer.Single,
 * asserting on its body, query string or method. Session state lives in the GPASessionService
 * singleton, so every test shares it. The workflow tests also answer /workflow/info with a server
 * timestamp before signing in.
 */
using System.Net;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.Configurations.OAuth;
using ValleVia.Enums;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.ViewModels.Dialogs.Auth;
using static ValleVia.Constants.GPAAPIConstants.WorkflowEndpoints;
using ValleVia.Services;

namespace ValleVia.Tests;

/// <summary>
/// The browser sign-in's token exchange, the sign-out and the profile update from the citizen ID
/// service, through the OAuth receiver; the role switch, company, members and invitations that
/// follow sign-in on the workflow server.
/// </summary>
public class SignInTests
{
    [Fact]
    public async Task CodeIsExchangedForTokensAndTheSessionIsSaved()
    {
        // The access JWT expires in one hour and the refresh JWT in one day.
        var accessJwt = LocalServer.Jwt(DateTimeOffset.UtcNow.AddHours(1));
        // Only the token path answers; any other request gets a 404, so a call to an unexpected
        // endpoint cannot pass as a success.
        LocalServer.Reset(request => request.PathAndQuery == "/keycloak/token"
            ? (200, $"{{\"access_token\":\"{accessJwt}\",\"refresh_token\":\"{LocalServer.Jwt(DateTimeOffset.UtcNow.AddDays(1))}\",\"token_type\":\"Bearer\"}}", null)
            : (404, string.Empty, null));

        var token = await GPAOAuth2ReceiverV2.Instance.GetTokenAsync("code-1");

        Assert.Equal("Bearer " + accessJwt, token.AccessToken);
        // The response's token_type is joined to the JWT with a space, giving "Bearer " +
        // accessJwt on both the returned token and the saved session.
        Assert.Equal("Bearer " + accessJwt, GPASessionService.Instance.AccessTokenWithType);
        // The form is URL-decoded first so that redirect_uri and its lang query can be matched as
        // plain text.
        var form = WebUtility.UrlDecode(LocalServer.Single("/keycloak/token").Body);
        Assert.Contains("grant_type=authorization_code", form);
        Assert.Contains("code=code-1", form);
        // The redirect repeats the language the login page was opened with.
        Assert.Contains("redirect_uri=http://127.0.0.1", form);
        // Either language is accepted, whichever one the language service is set to.
        Assert.Matches("callback-deep-link-hosted\\?lang=(en|vi)", form);
        // The page the browser gets back says so, also where no logo is installed beside the program.
        Assert.Contains(GPALanguageService.Instance.GetValue("WebLoginSuccessTitle"), GPAHtmlPageBuilder.BuildSuccessPage());
    }

    [Fact]
    public async Task SignOutRevokesTheRefreshTokenAndDeletesTheSessionOnlyWhenAccepted()
    {
        // Signing in first creates a saved session whose refresh token the logout can revoke.
        await ApiClientTests.SignInAsync(LocalServer.Jwt(DateTimeOffset.UtcNow.AddHours(1)));
        var refreshToken = GPASessionService.Instance.SessionLoaded!.Token.RefreshToken;
        // Every path answers 500, so this first logout is refused.
        LocalServer.Reset(_ => (500, "{}", null));

        var refused = await GPAOAuth2ReceiverV2.Instance.LogoutAsync();

        Assert.False(refused.IsSuccess);
        // Reloading the session from storage shows that a refused logout leaves the saved session
        // in place.
        await GPASessionService.Instance.LoadSession(true);
        Assert.NotNull(GPASessionService.Instance.SessionLoaded);

        // Every path now answers 204 with an empty body, which LogoutAsync reports as success.
        LocalServer.Reset(_ => (204, string.Empty, null));
        var accepted = await GPAOAuth2ReceiverV2.Instance.LogoutAsync();

        Assert.True(accepted.IsSuccess);
        await GPASessionService.Instance.LoadSession(true);
        Assert.Null(GPASessionService.Instance.SessionLoaded);
        // The revoke form carries the refresh token that was read before either logout attempt.
        Assert.Contains("refresh_token=" + refreshToken, LocalServer.Single("/keycloak/logout").Body);
    }

    [Fact]
    public async Task RoleSwitchCompanyAndInvitationsPostToTheirWorkflowEndpoints()
    {
        // Every workflow path other than info answers an empty JSON object, which is enough for
        // IsSuccess.
        LocalServer.Reset(request => request.PathAndQuery.StartsWith("/workflow/info")
            ? (200, "{\"server_timestamp\":\"2026-12-13T10:00:00.000Z\"}", null)
            : (200, "{}", null));
        // A token that expires in fifty years stays valid for the whole test.
        await ApiClientTests.SignInAsync(LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(50)));
        var workflow = GPAAPIManagement.Workflow.Instance;
        // The company dialog's confirm hands the request on to the main window.
        var dialog = new GPACreateCompanyViewModel(new GPANavigationService(), GPAMVVMEnum.MessageType.NONE)
        {
            TaxCode = "0101234567", CompanyName = "Acme", ContactAddress = "1 Road", InvoiceAddress = "1 Road", InvoiceEmail = "a@acme.vn"
        };
        // The bare object is only a recipient key, so UnregisterAll can drop the handler right
        // after the command runs.
        var mainWindow = new object();
        GPAWorkflowCreateCompanyDataReq? company = null;
        // The handler takes the create-company request out of the message payload and leaves
        // company null if the payload is some other type.
        WeakReferenceMessenger.Default.Register<GPAMessageViewModelService>(mainWindow, (_, m) => company = (m.Payload as GPAPlanBillingSharedDataV2Model)?.WorkflowCreateCompanyDataReq);
        dialog.CreateCompanyConfirmCommand.Execute(null);
        WeakReferenceMessenger.Default.UnregisterAll(mainWindow);

        Assert.True((await workflow.SwitchAccountAsync(new GPAWorkflowAccountSwitchDataReq { ProfileId = 42 })).IsSuccess);
        // The null-forgiving operator assumes the confirm command sent its message during Execute.
        Assert.True((await workflow.CreateCompany(company!))!.IsSuccess);
        Assert.True((await workflow.GetEnterpriseInvitationPendingList("inv-7"))!.IsSuccess);
        await workflow.ActionInvitation(new() { InvitationActionType = RequestActionInvitationType.ACCEPT, InvitationToken = "t-1" });
        await workflow.ActionInvitation(new() { InvitationActionType = RequestActionInvitationType.REJECT, InvitationToken = "t-2" });

        Assert.Contains("\"profile_id\":42", LocalServer.Single("/workflow/account-switch").Body);
        Assert.Contains("\"enterprise_name\":\"Acme\"", LocalServer.Single("/workflow/create-company").Body);
        // The new account's password is not the company's public tax code.
        Assert.DoesNotContain("\"user_password\":\"0101234567\"", LocalServer.Single("/workflow/create-company").Body);
        // The pending-invitation list is a GET that carries the invitation id in its path.
        Assert.Equal("GET", LocalServer.Single("/workflow/get-invitaion-pending/inv-7").Method);
        Assert.Contains("\"invitation_token\":\"t-1\"", LocalServer.Single("/workflow/accept-invitation").Body);
        Assert.Contains("\"invitation_token\":\"t-2\"", LocalServer.Single("/workflow/reject-invitation").Body);
    }

    [Fact]
    public async Task EnterpriseMembersAndInvitationsAreListedSentAndResent()
    {
        // Both list paths return two records with an x-total-records header of 23, so a total of
        // 23 can only come from the header and not from the array length.
        LocalServer.Reset(request => request.PathAndQuery.StartsWith("/workflow/info")
            ? (200, "{\"server_timestamp\":\"2026-12-13T10:00:00.000Z\"}", null)
            : request.PathAndQuery.StartsWith("/workflow/enterprise-memmbers") || request.PathAndQuery.StartsWith("/workflow/enterprise-invitations")
            ? (200, "[{\"id\":7},{\"id\":8}]", new() { ["x-total-records"] = "23" })
            : (200, "{}", null));
        await ApiClientTests.SignInAsync(LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(50)));
        var workflow = GPAAPIManagement.Workflow.Instance;

        var members = await workflow.GetEnterpriseMemmberList("1", "10");
        var invitations = await workflow.GetEnterpriseInvitationList("2", "5");
        await workflow.GetEnterpriseRolesAsync(false, "1", "50");
        Assert.True((await workflow.EnterpriseAgentInvite(new() { Username = "An", UserEmail = "an@example.com", EnterpriseRole = "ADMIN" })).IsSuccess);
        Assert.True((await workflow.ResendEnterpriseInvitaion(31)).IsSuccess);

        // Members parse into EnterpriseInvitationData: the second record's id is 8, and the total
        // of 23 comes from the header.
        Assert.Equal((true, 23L, 8L), (members.IsSuccess, members.TotalRecords, members.EnterpriseInvitationData[1].Id));
        Assert.Equal((true, 23L, 2), (invitations.IsSuccess, invitations.TotalRecords, invitations.EnterpriseInvitationData.Count));
        // The page arguments go into the query as pageNumber and pageSize.
        Assert.Contains("pageNumber=1", LocalServer.Single("/workflow/enterprise-memmbers").PathAndQuery);
        Assert.Contains("pageSize=5", LocalServer.Single("/workflow/enterprise-invitations").PathAndQuery);
        // The roles call names its paging pageNo and recordPerPage, and this exact match shows the
        // false argument adds nothing to the query.
        Assert.Equal("/workflow/enterprise-roles?pageNo=1&recordPerPage=50", LocalServer.Single("/workflow/enterprise-roles").PathAndQuery);
        Assert.Contains("\"enterprise_role\":\"ADMIN\"", LocalServer.Single("/workflow/enterprise-agent-invite").Body);
        LocalServer.Single("/workflow/resend-enterprise-invitation/31");
    }

    [Fact]
    public async Task ProfileUpdateFromTheCitizenIdServiceStartsThenReadsItsStatus()
    {
        // The sync paths match exactly, info matches by prefix, and anything else gets a 404.
        LocalServer.Reset(request => request.PathAndQuery switch
        {
            "/keycloak/vneid-citizen-auto-sync" => (200, "{\"state\":\"STARTED\",\"transactionId\":\"t-5\"}", null),
            "/keycloak/vneid-citizen-get-status-auto-sync" => (200, "{\"status\":\"SUCCESS\"}", null),
            _ when request.PathAndQuery.StartsWith("/workflow/info") => (200, "{\"server_timestamp\":\"2026-12-13T10:00:00.000Z\"}", null),
            _ => (404, string.Empty, null),
        });
        await ApiClientTests.SignInAsync(LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(50)));

        var started = await GPAOAuth2ReceiverV2.Instance.AutoUpdateUserAsync(new() { CitizenPid = "001099000111", Mode = "POSTBACK" });
        var status = await GPAOAuth2ReceiverV2.Instance.GetStatusAutoUpdateUserAsync();

        // The transactionId field of the start response comes back as TransactionId.
        Assert.Equal((true, "t-5"), (started.IsSuccess, started.TransactionId));
        Assert.Contains("\"citizenPid\":\"001099000111\"", LocalServer.Single("/keycloak/vneid-citizen-auto-sync").Body);
        // The status call takes no arguments and reads the status field from the response.
        Assert.Equal((true, "SUCCESS"), (status.IsSuccess, status.Status));
    }
}
