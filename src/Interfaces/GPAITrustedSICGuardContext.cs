/*
 * Contract a trusted-signing screen exposes to the guard: its guard state, whether a signing is
 * active and cancellable, and async cancel and return operations.
 */
using ValleVia.Enums;
using System.Threading.Tasks;

namespace ValleVia.Interfaces
{
    public interface GPAITrustedSICGuardContext
    {
        GPAGUIEnum.ApplicationGuardState ApplicationGuardState { get; }
        bool HasActiveTrustedSICSigning { get; }
        bool CanCancelTrustedSICSigning { get; }
        Task<bool> CancelTrustedSICSigningAsync(GPAGUIEnum.TrustedSICCancelReason cancelReason);
        Task ReturnTrustedSICToManagementAsync();
    }
}
