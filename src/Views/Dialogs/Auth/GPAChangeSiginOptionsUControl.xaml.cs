/*
 * Code-behind whose only work is building the control's XAML-defined content when it is
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.Auth;

/// <summary>
/// Interaction logic for GPAChangeSiginOptionsUControl.xaml
/// </summary>
public partial class GPAChangeSiginOptionsUControl : UserControl
{
    public GPAChangeSiginOptionsUControl()
    {
        InitializeComponent();
    }
}
