using System.Windows.Controls;

namespace ValleVia.Views.General;

/// <summary>
/// Interaction logic for GPAMessageBoxUControl.xaml
/// </summary>
public partial class GPAMessageBoxUControl : UserControl
{
    /// <summary>
    /// The layout is defined only in the XAML, where a symbol icon sits in the main grid.
    /// </summary>
    public GPAMessageBoxUControl()
    {
        InitializeComponent();
    }
}
