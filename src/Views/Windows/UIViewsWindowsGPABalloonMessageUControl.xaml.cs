using System.Windows.Controls;

namespace ValleVia.Views.Windows;

public partial class GPABalloonMessageUControl : UserControl
{
    /// <summary>
    /// Holds an icon and a browser area that ignores focus and input.
    /// </summary>
    public GPABalloonMessageUControl()
    {
        InitializeComponent();
    }
}
