/*
 * Keeps a stack of open dialog windows and raises OverlayChanged with true when a new window is
 * registered and with false once the stack is empty. Each registered window unregisters itself
 * when it closes, so callers only need to call Register.
 */
using ValleVia.Helpers;
using ValleVia.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;

namespace ValleVia.Services
{
    public class GPADialogStackService : GPAIDialogStackService
    {
        private readonly ILog Logger =
            LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPADialogStackService)));

        public event Action<bool>? OverlayChanged;

        private readonly Stack<Window> _dialogs = new();

        public bool HasActiveDialogs => _dialogs.Count > 0;

        public void Register(Window window)
        {
            // A duplicate registration is ignored, so each window gets one Closed handler and
            // raises one true event.
            if (!_dialogs.Contains(window))
            {
                _dialogs.Push(window);
                OverlayChanged?.Invoke(true);

                window.Closed += (_, _) =>
                {
                    Unregister(window);
                };
            }
        }

        public void Unregister(Window window)
        {
            if (_dialogs.Contains(window))
            {
                // Rebuilds the stack without the window, so it can be removed from any position,
                // not only from the top.
                var stack = new Stack<Window>(_dialogs.Where(w => w != window));
                _dialogs.Clear();
                foreach (var item in stack.Reverse()) _dialogs.Push(item);
            }

            // This check runs even when the window was not in the stack, so calling Unregister on
            // an empty stack still raises false.
            if (_dialogs.Count == 0)
            {
                OverlayChanged?.Invoke(false);
            }
        }
    }
}
