using System.Windows.Controls;

namespace ValleVia.Views.Windows;

public partial class GPABalloonMessageUControl : UserControl
{
    /// <summary>
    /// Shows the icon and message of the hint (GPASystemTrayDataModel) it gets as DataContext.
    /// </summary>
    public GPABalloonMessageUControl()
    {
        InitializeComponent();
    }
}
