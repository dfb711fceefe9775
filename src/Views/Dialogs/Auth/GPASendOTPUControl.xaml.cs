using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.Auth;

/// <summary>
/// Interaction logic for GPASendOTPUControl.xaml
/// </summary>
public partial class GPASendOTPUControl : UserControl
{
    /// <summary>
    /// This control only shows the send-code view and has no code-behind logic.
    /// </summary>
    public GPASendOTPUControl()
    {
        InitializeComponent();
    }
}
