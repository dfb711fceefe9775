/*
 * Contract that tracks open windows and raises OverlayChanged with the new active-dialog state.
 */
using System;
using System.Windows;

namespace ValleVia.Interfaces
{
    public interface GPAIDialogStackService
    {
        void Register(Window window);
        void Unregister(Window window);
        bool HasActiveDialogs { get; }
        event Action<bool>? OverlayChanged;
    }
}
