using System.Windows.Controls;

namespace ValleVia.Views.General;

/// <summary>
/// Interaction logic for GPAQuitAppUControl.xaml
/// </summary>
public partial class GPAQuitAppUControl : UserControl
{
    public GPAQuitAppUControl()
    {
        InitializeComponent();
    }
}
