/*
 * Contract for app-wide actions that close dialogs, disable the UI and announce session expiry.
 */
namespace ValleVia.Interfaces
{
    public interface GPAIGlobalUIService
    {
        void CloseAllDialogs();
        void DisableAppUI();
        void ShowSessionExpiredMessage();
    }
}
