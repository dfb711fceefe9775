/*
 * Tests the application guard against a test-side GPAITrustedSICGuardContext, which reports a
 * fixed guard state, records every cancel request and answers it with a fixed result.
 * ExitWhileAsync registers the context, asks the guard whether the app may exit and unregisters it
 * in finally, so a failed assertion cannot leave it registered for later tests. A second test
 * checks how algorithm names map to the dotted identifiers a signing request carries.
 */
using ValleVia.Enums;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.TrustedSIC;
using ValleVia.Services;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.Tests;

/// <summary>
/// The remote signing rules below the screens: the guard that a running signing puts in front of
/// leaving, and the algorithm identifiers a signing request carries.
/// </summary>
public class TrustedSICTests
{
    private sealed class Signing(ApplicationGuardState state, bool cancels) : GPAITrustedSICGuardContext
    {
        public List<TrustedSICCancelReason> Cancels { get; } = [];
        public ApplicationGuardState ApplicationGuardState => state;
        /// <summary>
        /// Any state other than NONE counts as an active signing, and only the cancelable state
        /// allows cancelling.
        /// </summary>
        public bool HasActiveTrustedSICSigning => state != ApplicationGuardState.NONE;
        public bool CanCancelTrustedSICSigning => state == ApplicationGuardState.TRUSTED_SIC_CANCELABLE;
        public Task<bool> CancelTrustedSICSigningAsync(TrustedSICCancelReason cancelReason)
        {
            Cancels.Add(cancelReason);
            return Task.FromResult(cancels);
        }
        public Task ReturnTrustedSICToManagementAsync() => Task.CompletedTask;
    }

    private static async Task<(bool Exits, Signing Signing)> ExitWhileAsync(ApplicationGuardState state, bool cancels)
    {
        var signing = new Signing(state, cancels);
        GPAApplicationActionGuardService.Instance.RegisterTrustedSICContext(signing);
        try
        {
            return (await GPAApplicationActionGuardService.Instance.PrepareApplicationExitAsync(), signing);
        }
        finally
        {
            GPAApplicationActionGuardService.Instance.UnregisterTrustedSICContext(signing);
        }
    }

    [Fact]
    public async Task QuitCancelsACancelableSigningAndWaitsForOneThatIsNot()
    {
        var idle = await ExitWhileAsync(ApplicationGuardState.NONE, false);
        Assert.True(idle.Exits);
        Assert.Empty(idle.Signing.Cancels);
        // With no signing registered, logout is allowed as well.
        Assert.Equal(ApplicationGuardResult.ALLOWED, await GPAApplicationActionGuardService.Instance.CanExecuteAsync(ApplicationAction.LOGOUT, null!));

        var cancelable = await ExitWhileAsync(ApplicationGuardState.TRUSTED_SIC_CANCELABLE, true);
        Assert.True(cancelable.Exits);
        // Exactly one cancel, with the user-cancel reason, is requested before exit is allowed.
        Assert.Equal([TrustedSICCancelReason.USER_CANCEL], cancelable.Signing.Cancels);
        // When the context refuses the cancel, exit is refused too.
        Assert.False((await ExitWhileAsync(ApplicationGuardState.TRUSTED_SIC_CANCELABLE, false)).Exits);

        // A signing that cannot be cancelled blocks exit, and no cancel is even attempted.
        var waiting = await ExitWhileAsync(ApplicationGuardState.TRUSTED_SIC_NON_CANCELABLE, true);
        Assert.False(waiting.Exits);
        Assert.Empty(waiting.Signing.Cancels);
    }

    [Fact]
    public void SigningRequestNamesTheClientsAlgorithmsByTheirIdentifiers()
    {
        var request = new GPATrustedSICSharedDataModel { Alorithm = "RSA", HashAlorithm = "SHA256" };
        Assert.Equal(("1.2.840.113549.1.1.1", "2.16.840.1.101.3.4.2.1"), (request.SignAlorithmOID, request.HashAlorithmOID));

        request.Alorithm = "ECDSA_P256";
        // Hash names are matched as given, whether hyphenated like SHA-1 or not like SHA256 and
        // SHA384.
        request.HashAlorithm = "SHA-1";
        Assert.Equal(("1.2.840.10045.4", "1.3.14.3.2.26"), (request.SignAlorithmOID, request.HashAlorithmOID));
        request.HashAlorithm = "SHA384";
        Assert.Equal("2.16.840.1.101.3.4.2.2", request.HashAlorithmOID);
    }
}
