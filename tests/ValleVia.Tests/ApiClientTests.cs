/*
 * Tests each server client of the program, signed in, against LocalServer, whose handler is
 * replaced per test and which records every request it receives. ServeAsync installs a handler
 * that answers the token check's server-time probe plus a list of path-prefixed answers, then
 * signs in through SignInAsync. Each test calls the real client methods and then checks two
 * things: the parsed result, and the request that was recorded, looked up with LocalServer.Single.
 * GeneralTests reuses SignInAsync, and the tests share singleton clients and the singleton session
 * service.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using ValleVia.API;
using ValleVia.API.Connection.Normal;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Getway;
using ValleVia.API.Request.Normal.TrustedSIC;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Configurations.OAuth;
using ValleVia.Enums;
using ValleVia.Services;

namespace ValleVia.Tests;

/// <summary>
/// Each server section through GPAAPIManagement, as the program calls it, against LocalServer.
/// </summary>
public class ApiClientTests
{
    /// <summary>
    /// Expires fifty years ahead, so a check of this token against the server's clock never calls
    /// for renewal. The renewal test instead signs in with a token that expired ten years ago.
    /// </summary>
    private static readonly string AccessJwt = LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(50));
    /// <summary>
    /// The fixed clock reading that every probe to /workflow/info gets back, whatever else the test
    /// serves.
    /// </summary>
    private const string ServerTime = "{\"server_timestamp\":\"2026-12-13T10:00:00.000Z\"}";

    /// <summary>
    /// The session as the receiver saves it after a sign-in: the access token prefixed by its type.
    /// </summary>
    internal static async Task SignInAsync(string accessJwt)
    {
        // The test at 85 expects the Authorization header to equal this AccessToken exactly, so
        // this is where the single "Bearer " goes.
        GPASessionService.Instance.SaveSession(JsonConvert.SerializeObject(new GPAKeycloakSessionObj
        {
            Token = new GPAKeycloakTokenObj { AccessToken = "Bearer " + accessJwt, TokenType = "Bearer", RefreshToken = LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(50)) },
        }));
        // Loads back the session that was just saved, so every call made later in the test runs
        // under this token.
        await GPASessionService.Instance.LoadSession(true);
    }

    /// <summary>
    /// Answers the token check's server-time probe, and each path with its body.
    /// </summary>
    private static async Task ServeAsync(params (string Path, int Status, string Body, Dictionary<string, string>? Headers)[] answers)
    {
        // Replaces the whole handler. The timeout test counts exactly two requests after its own
        // Reset.
        LocalServer.Reset(request =>
        {
            // The probe is answered before the listed answers are searched, so no test has to list
            // it.
            if (request.PathAndQuery.StartsWith("/workflow/info"))
                return (200, ServerTime, null);
            // Matching is by prefix, and the first answer in listed order wins. For example,
            // "/workflow/certificate-finish/" matches the escaped path
            // "/workflow/certificate-finish/s%201%2Fa".
            var answer = answers.FirstOrDefault(a => request.PathAndQuery.StartsWith(a.Path));
            // A tuple array's FirstOrDefault gives a default tuple whose Path is null, and that
            // case becomes a 404 with an empty body.
            return answer.Path is null ? (404, string.Empty, null) : (answer.Status, answer.Body, answer.Headers);
        });
        // Signing in comes after the handler is set, because the sign-in may already reach the
        // server.
        await SignInAsync(AccessJwt);
    }

    [Fact]
    public async Task KeycloakUserInfoIsAskedWithTheSessionsBearerToken()
    {
        await ServeAsync(("/keycloak/user-info", 200, "{\"name\":\"Nguyen An\",\"identity\":{\"citizen_pid\":\"001090000001\"}}", null),
            ("/keycloak/vneid-citizen-check", 200, "{}", null));

        // The JSON maps "name" to Name and "identity.citizen_pid" to Identity.CitizenPid.
        var userInfo = await GPAOAuth2ReceiverV2.Instance.GetUserInfoAsync(false);

        Assert.True(userInfo.IsSuccess);
        Assert.Equal("Nguyen An", userInfo.Name);
        Assert.Equal("001090000001", userInfo.Identity.CitizenPid);
        var request = LocalServer.Single("/keycloak/user-info");
        Assert.Equal("GET", request.Method);
        Assert.Equal("Bearer " + AccessJwt, request.Headers["Authorization"]);
        // The token was checked against the server's clock first.
        Assert.Contains(LocalServer.Requests, r => r.PathAndQuery.StartsWith("/workflow/info"));
    }

    [Fact]
    public async Task WorkflowCertificateListPostsTheConnectorAndParsesTheCredentials()
    {
        // The credentials arrive as objects whose "credential_id" becomes CredentialId.
        await ServeAsync(("/workflow/credentials-list", 200, "{\"credentialIDs\":[{\"credential_id\":\"cred-1\",\"cert\":\"MIIB\"}]}", null));

        var certificates = await GPAAPIManagement.Workflow.Instance.GetCredentialListAsync();

        Assert.True(certificates.IsSuccess);
        Assert.Equal("cred-1", Assert.Single(certificates.CredentialIDs).CredentialId);
        var request = LocalServer.Single("/workflow/credentials-list");
        Assert.Equal("POST", request.Method);
        // GetCredentialListAsync takes no arguments, so the client supplies the connector name and
        // document type itself.
        Assert.Contains("\"connector_name\":\"SMART_ID_RSS_VNeID\"", request.Body);
        Assert.Contains("\"document_type\":\"CITIZEN-IDENTITY-CARD\"", request.Body);
    }

    [Fact]
    public async Task TrustedBillingsBillsSendPagingAndFilterAsHeadersAndReadTheTotal()
    {
        // The total comes only from the x-total-records header, and the string "25" is read as the
        // number 25.
        await ServeAsync(("/trusted-billings/get-bills", 200, "{\"data\":[{\"id\":\"bill-1\",\"status\":\"PAID\"}]}", new() { ["x-total-records"] = "25" }));

        // The billing client's constructor only reads the WPF application's services, which cannot
        // load here; the calls themselves do not use them.
        var trustedBillings = (GPAAPIManagement.TrustedBillings)RuntimeHelpers.GetUninitializedObject(typeof(GPAAPIManagement.TrustedBillings));
        // The page number, page size, customer and document filter are all sent as headers, not in
        // the query (see 120).
        var bills = await trustedBillings.GetBillsAysnc("2", "10", "customer-1", new GPATrustedBillingBilllDataObj { DocumentIdSearch = "DOC-9" });

        Assert.True(bills.IsSuccess);
        Assert.Equal(25, bills.TotalRecords);
        // The "status" string "PAID" is converted into the InvoiceStatus enum.
        Assert.Equal(Enums.GPAPlanBillingV2Enum.InvoiceStatus.PAID, Assert.Single(bills.Data!).StatusConverted);
        var request = LocalServer.Single("/trusted-billings/get-bills");
        Assert.Equal("GET", request.Method);
        Assert.Equal(("2", "10", "customer-1", "DOC-9"), (request.Headers["x-page-no"], request.Headers["x-records-per-page"], request.Headers["x-customer-id"], request.Headers["x-document-id-search"]));
        // The listing was given no folder, so no folder header is sent.
        Assert.False(request.Headers.ContainsKey("x-bill-folder-id"));
    }

    [Fact]
    public async Task ABillIsCreatedInTheActiveGatheringFolderPolledUntilPaidAndDeleted()
    {
        // The first folder is inactive. The client must pick the folder whose status is "Active"
        // and whose folder_type is BillingGathering, here "f-2" (checked at 140).
        await ServeAsync(
            ("/trusted-billings/get-bill-folders", 200, "{\"data\":[{\"id\":\"old\",\"status\":\"inactive\"},{\"id\":\"f-2\",\"status\":\"Active\",\"folder_type\":\"BillingGathering\"}]}", null),
            ("/trusted-billings/create-bill", 200, "{\"data\":{\"id\":\"bill-7\",\"status\":\"NEW\"}}", null),
            ("/trusted-billings/get-bill-detail", 200, "{\"data\":{\"id\":\"bill-7\",\"bill_no\":\"B-7\",\"status\":\"PAID\"}}", null),
            ("/trusted-billings/delete-bills", 200, "{}", null));
        var trustedBillings = (GPAAPIManagement.TrustedBillings)RuntimeHelpers.GetUninitializedObject(typeof(GPAAPIManagement.TrustedBillings));

        // Only the customer is given; the folder id is found by the client through
        // get-bill-folders before create-bill is sent.
        var created = await trustedBillings.CreateBillAysnc(new GPATrustedBillingBilllDataObj { CustomerId = "c-1" });
        var detail = await trustedBillings.GetBillDetailAysnc(new GPATrustedBillingBilllDataObj { Id = "bill-7" });
        // The id is passed as a plain string and sent as the x-bill-id header of a DELETE request.
        // The result is nullable, hence the ! at 143.
        var deleted = await trustedBillings.DeleteBillAysnc("bill-7");

        Assert.True(created.IsSuccess);
        var create = LocalServer.Single("/trusted-billings/create-bill");
        Assert.Equal(("f-2", "c-1"), (create.Headers["x-bill-folder-id"], create.Headers["x-customer-id"]));
        Assert.Equal(("B-7", Enums.GPAPlanBillingV2Enum.InvoiceStatus.PAID), (detail.Data!.BillNo, detail.Data.StatusConverted));
        Assert.Equal("bill-7", LocalServer.Single("/trusted-billings/get-bill-detail").Headers["x-bill-id"]);
        Assert.True(deleted!.IsSuccess);
        var delete = LocalServer.Single("/trusted-billings/delete-bills");
        Assert.Equal(("DELETE", "bill-7"), (delete.Method, delete.Headers["x-bill-id"]));
    }

    [Fact]
    public async Task TaxInfoFindsTheCompanyByTheTaxCodeHeader()
    {
        await ServeAsync(("/tax-info/get-tax-info", 200, "{\"tax_informations\":[{\"company_information\":{\"official_name\":\"Cong ty A\"}}]}", null));

        // The tax code goes in the x-tax-code header, not in the path.
        var taxInfo = await GPAAPIManagement.TaxInfo.Instance.GetTaxInfoAsync("0101234567");

        Assert.True(taxInfo.IsSuccess);
        Assert.Equal("Cong ty A", Assert.Single(taxInfo.TaxInformations!).CompanyInfo.OfficialName);
        Assert.Equal("0101234567", LocalServer.Single("/tax-info/get-tax-info").Headers["x-tax-code"]);
    }

    [Fact]
    public async Task TrustedSICListsTheCredentialsThenSignsAHash()
    {
        await ServeAsync(("/trusted-sic/get-credentials-v2", 200, "{\"credentialIDs\":[\"cred-1\"],\"credentialInfos\":[{\"credentialID\":\"cred-1\"}]}", null),
            ("/trusted-sic/sign-hash-v2", 200, "{\"signatures\":[\"c2lnbmF0dXJl\"],\"responseID\":\"r-1\"}", null));

        var credentials = await GPAAPIManagement.TrustedSIC.Instance.GetCredentialsAysnc();
        // Takes the credential id from the first credentialInfos entry of the list call, so
        // signing depends on that call succeeding first.
        var signed = await GPAAPIManagement.TrustedSIC.Instance.SignHashAysnc(new GPATrustedSICSignHashDataReq
        {
            CredentialID = credentials.CredentialInfos[0].CredentialID!,
            SAD = "sad-1",
            Hashes = ["aGFzaA=="],
            HashAlgorithmOID = "2.16.840.1.101.3.4.2.1",
        });

        Assert.True(credentials.IsSuccess);
        // GetCredentialsAysnc takes no arguments, so the client sets certInfo to true itself.
        Assert.Contains("\"certInfo\":true", LocalServer.Single("/trusted-sic/get-credentials-v2").Body);
        Assert.True(signed.IsSuccess);
        Assert.Equal(["c2lnbmF0dXJl"], signed.Signatures!);
        var signRequest = LocalServer.Single("/trusted-sic/sign-hash-v2");
        Assert.Equal("POST", signRequest.Method);
        Assert.Contains("\"credentialID\":\"cred-1\"", signRequest.Body);
        Assert.Contains("\"hashes\":[\"aGFzaA==\"]", signRequest.Body);
    }

    [Fact]
    public async Task GetwayUploadsTheFileThenCreatesTheWorkflowWithItsAccessToken()
    {
        await ServeAsync(("/getway/upload-file", 200, "{\"status\":\"OK\",\"token\":\"upload-1\"}", null),
            ("/getway/create-workflow", 200, "{\"status\":\"OK\",\"token\":\"workflow-1\"}", null));

        // A nested object initializer sets properties on the FileUpload instance the request
        // already holds. It does not create a new one, so the request type must create FileUpload
        // itself.
        var uploaded = await GPAAPIManagement.Getway.Instance.UploadFileAsync(new GPAGetwayUploadFileDataReq
        {
            FileUpload = { FileName = "contract.pdf", FileDigest = "digest", FileContent = "JVBERi0=" },
        });
        var workflow = await GPAAPIManagement.Getway.Instance.CreateWorkflowAsync(new GPAGetwayCreateWorkflowDataReq { Name = "contract.pdf" });

        Assert.Equal(("upload-1", "workflow-1"), (uploaded.Token, workflow.Token));
        var upload = LocalServer.Single("/getway/upload-file");
        // The client adds the access_token query to each Getway call; create-workflow carries the
        // same value (201).
        Assert.Equal("/getway/upload-file?access_token=getway-access-token", upload.PathAndQuery);
        Assert.Contains("\"name\":\"contract.pdf\"", upload.Body);
        // Single is given the full path and query here, so it checks the token as well as the
        // path.
        Assert.Equal("POST", LocalServer.Single("/getway/create-workflow?access_token=getway-access-token").Method);
    }

    [Fact]
    public async Task AFailedStatusIsAFailureExceptTheWorkflowsCode4539()
    {
        // Three failure shapes: a JSON error with status 500, the workflow's code 4539 with status
        // 400, and an HTML page with status 502. "/getway/upload" would also prefix-match
        // "/getway/upload-file".
        await ServeAsync(("/tax-info/get-tax-info", 500, "{\"error_code\":\"9\"}", null),
            ("/workflow/credentials-list", 400, "{\"error_code\":\"4539\",\"credentialIDs\":[]}", null),
            ("/getway/upload", 502, "<html>Bad Gateway</html>", null));

        // The type parameter only shapes the body. At 218 the error body is still parsed into Data
        // even though the status failed.
        var failed = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowCredentialsCertDataResp>(LocalServer.BaseUrl + "/tax-info/get-tax-info");
        // Despite the 400, code 4539 is turned into success (219).
        var noCertificate = await GPAAPIManagement.Workflow.Instance.GetCredentialListAsync();
        // A status whose body is a page, not JSON, is still the server's own status.
        var htmlPage = await GPAConnectionNormal.Instance.CallApiAsync<GPAWorkflowCredentialsCertDataResp>(LocalServer.BaseUrl + "/getway/upload");

        Assert.False(failed.IsSuccess);
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, failed.StatusCode);
        Assert.Equal("9", failed.Data!.ErrorCode);
        Assert.True(noCertificate.IsSuccess);
        Assert.Equal((System.Net.HttpStatusCode.BadGateway, null), (htmlPage.StatusCode, htmlPage.Data));
    }

    [Fact]
    public async Task AnUnreachableHostAndATimeOutEndAfterTheRetries()
    {
        // Every request is held for 1500 ms, well beyond the 200 ms timeout below.
        LocalServer.Reset(_ => { Thread.Sleep(1500); return (200, "{}", null); });
        var watch = Stopwatch.StartNew();

        // With retryCount 1 there are two attempts in all.
        var timedOut = await GPAConnectionNormal.Instance.SendAsync(LocalServer.BaseUrl + "/slow", Enums.GPAAPIEnum.HttpMethod.GET, retryCount: 1, timeout: TimeSpan.FromMilliseconds(200));
        // Nothing listens on loopback port 1, so the connection is refused at once. retryCount 0
        // means a single try.
        var unreachable = await GPAConnectionNormal.Instance.SendAsync("http://127.0.0.1:1/", Enums.GPAAPIEnum.HttpMethod.GET, retryCount: 0);

        Assert.Equal("REQUEST TIMED OUT", timedOut.RawResponse);
        // One try, a wait of 500 ms, one retry.
        Assert.Equal(2, LocalServer.Requests.Count);
        // The lower bound of 900 ms is two timeouts of 200 ms plus the 500 ms wait between them.
        Assert.InRange(watch.ElapsedMilliseconds, 900, 5000);
        Assert.False(unreachable.IsSuccess);
        Assert.StartsWith("NETWORK ERROR", unreachable.RawResponse);
    }

    [Fact]
    public async Task AnExpiredAccessTokenIsRenewedOnceAndARefusedRenewalEndsTheCall()
    {
        // Every path except the probe gets 400 invalid_grant, and that includes the renewal at
        // /keycloak/token.
        LocalServer.Reset(request => request.PathAndQuery.StartsWith("/workflow/info") ? (200, ServerTime, null) : (400, "{\"error\":\"invalid_grant\"}", null));
        // The access token expired ten years ago, so the token check must try a renewal before the
        // tax call.
        await SignInAsync(LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(-10)));
        // The refused renewal reaches the sign-in screen's session-expired flow.
        var loginScreen = new object();
        var told = new List<GPAMessageViewModelService>();
        // loginScreen is held in a local variable while the call runs, which keeps the messenger's
        // weak registration alive.
        WeakReferenceMessenger.Default.Register<GPAMessageViewModelService>(loginScreen, (_, m) => told.Add(m));

        var result = await GPAAPIManagement.TaxInfo.Instance.GetTaxInfoAsync("0101234567");

        // Unregisters before the assertions, so a failing assertion cannot leave the handler
        // registered for later tests on the shared messenger.
        WeakReferenceMessenger.Default.UnregisterAll(loginScreen);
        Assert.False(result.IsSuccess);
        Assert.True(result.IsExpiredRefreshToken);
        Assert.Contains(told, m => m.MessageType == GPAMVVMEnum.MessageType.RenewalSessionAccessTokenFailed && m.Payload is GPAConnectionNormalResp);
        // Single expects exactly one renewal request; the refused renewal is not retried.
        var renewal = LocalServer.Single("/keycloak/token");
        // The renewal is sent as a form body with the refresh_token grant.
        Assert.Contains("grant_type=refresh_token", renewal.Body);
        // Once the renewal is refused, the original tax request is never sent.
        Assert.DoesNotContain(LocalServer.Requests, r => r.PathAndQuery.StartsWith("/tax-info"));
        // The certificate list, which answers with no body here, tells its caller the same.
        Assert.True((await GPAAPIManagement.Workflow.Instance.GetCredentialListAsync()).IsExpiredRefreshToken);
    }

    [Fact]
    public async Task SigningHistoryPagesInTheQueryAndSendsOnlyCompleteFiltersAsHeaders()
    {
        await ServeAsync(("/workflow/signing-transactions", 200, "{\"signing_transactions\":[{\"status\":{\"name\":\"SUCCESS\"}}]}", new() { ["x-total-records"] = "3" }));

        // The page number and page size go in the query (278). The filter goes in headers, and a
        // header is sent only for a filter that is complete.
        var history = await GPAAPIManagement.Workflow.Instance.SPManualLoadLocationHistoryDataAsync("2", "20", new GPAWorkflowHistoryDataObj
        {
            FromDateToSearch = "01/12/2026",
            CAName = "VNPT",
            Status = new GPAWorkflowHistoryDataObj.GPAWorkflowSigningStatus { Name = "FAILED" },
        });

        Assert.Equal(3, history.TotalRecords);
        Assert.Equal("SUCCESS", Assert.Single(history.SigningTransactions).Status!.Name);
        var request = LocalServer.Single("/workflow/signing-transactions");
        // The query names are pageNo and recordPerPage, in that order.
        Assert.Equal("/workflow/signing-transactions?pageNo=2&recordPerPage=20", request.PathAndQuery);
        Assert.Equal(("VNPT", "FAILED"), (request.Headers["x-ca-name"], request.Headers["x-criteria-status"]));
        // A date range with one end only is not sent.
        Assert.False(request.Headers.ContainsKey("x-from-date"));
    }

    [Fact]
    public async Task CertificateAndConsumptionHistoriesAndTheBalanceComeFromTheWorkflowServer()
    {
        await ServeAsync(
            ("/workflow/certificate-transactions", 200, "{}", new() { ["x-total-records"] = "4" }),
            ("/workflow/consume-history", 200, "{}", new() { ["x-total-records"] = "23" }),
            ("/workflow/account-statistics", 200, "{\"balance\":{\"available_balance\":\"120000\"}}", null));

        // GetCertificateTransactionsAsync is called on the type, not on Instance. With a null
        // filter the status header falls back to "All" (298).
        var certificates = await GPAAPIManagement.Workflow.GetCertificateTransactionsAsync("1", "10", null!);
        // With a null filter, paging still ends up in the query (301).
        var consumption = await GPAAPIManagement.Workflow.Instance.GetConsumeHistoryAsync("3", "10", null!);
        var statistics = await GPAAPIManagement.Workflow.Instance.GetAccountStatisticsAsync();

        Assert.Equal(4, certificates.TotalRecords);
        var certificateRequest = LocalServer.Single("/workflow/certificate-transactions");
        Assert.Equal("All", certificateRequest.Headers["x-criteria-status"]);
        Assert.Contains("\"connector_name\"", certificateRequest.Body);
        Assert.Equal(23, consumption.TotalRecords);
        Assert.Equal("/workflow/consume-history?pageNo=3&recordPerPage=10", LocalServer.Single("/workflow/consume-history").PathAndQuery);
        // The balance stays a string, exactly as the JSON gives it.
        Assert.Equal("120000", statistics.BalanceAccount.AvailableBalance);
    }

    [Fact]
    public async Task CertificateRegistrationStartsFinishesOnItsSessionAndCancels()
    {
        // The session id holds a space and a slash, to test escaping. The cancel endpoint answers
        // with an empty body, and that still counts as success (316).
        await ServeAsync(("/workflow/certificate-register", 200, "{\"session_id\":\"s 1/a\"}", null),
            ("/workflow/certificate-finish/", 200, "{\"session_id\":\"s 1/a\"}", null),
            ("/workflow/certificate-cancel-register", 200, string.Empty, null));

        var started = await GPAAPIManagement.Workflow.Instance.RegisterCertificateAsync();
        // The finish call is fed the session id taken from the start response.
        var finished = await GPAAPIManagement.Workflow.Instance.FinishRegisterCertificateAsync(new() { SessionId = started.SessionId });
        var cancelled = await GPAAPIManagement.Workflow.Instance.CancelRegisterCertificateAsync(started.SessionId);

        Assert.True(started.IsSuccess && finished.IsSuccess && cancelled.IsSuccess);
        // The session id lands in the path, escaped.
        Assert.Equal("POST", LocalServer.Single("/workflow/certificate-finish/s%201%2Fa").Method);
        // In the cancel request's JSON body the id is sent as it is, not escaped.
        Assert.Contains("\"session_id\":\"s 1/a\"", LocalServer.Single("/workflow/certificate-cancel-register").Body);
    }
}
