/*
 * Passes one OAuth2 redirect's code and state to the most recently registered waiter and handler,
 * then clears both so each registration fires at most once.
 */
using ValleVia.Enums;
using System;
using System.Threading.Tasks;

namespace ValleVia.Configurations.OAuth
{
    public static class GPAOAuth2CallbackManager
    {
        private static TaskCompletionSource<(string Code, string State)> _tcs;
        private static Action<string, string> _onCallback;

        public static void RegisterWaiter(TaskCompletionSource<(string, string)> tcs)
        {
            _tcs = tcs;
        }

        public static void RegisterHandler(Action<string, string> handler)
        {
            _onCallback = handler;
        }

        public static void RaiseCallback(string code, string state)
        {
            // TrySetResult does not throw if the task already completed. A new registration before
            // a callback replaces the old one without completing it.
            _tcs?.TrySetResult((code, state));
            _tcs = null;

            _onCallback?.Invoke(code, state);
            _onCallback = null;
        }
    }
}
