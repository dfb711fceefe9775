/*
 * Contract that accepts registration and removal of trusted-signing guard contexts and answers
 * asynchronously whether an application action may run, given a navigation service.
 */
using ValleVia.Enums;
using ValleVia.Services;
using System.Threading.Tasks;

namespace ValleVia.Interfaces
{
    public interface GPAIApplicationActionGuard
    {
        void RegisterTrustedSICContext(GPAITrustedSICGuardContext context);
        void UnregisterTrustedSICContext(GPAITrustedSICGuardContext context);

        Task<GPAGUIEnum.ApplicationGuardResult> CanExecuteAsync(
            GPAGUIEnum.ApplicationAction action,
            GPANavigationService navigationService
        );
    }
}
