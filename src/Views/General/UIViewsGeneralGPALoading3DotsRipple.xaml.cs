/*
 * Code-behind for a loading animation control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ValleVia.Views.General;

public partial class GPALoading3DotsRipple : UserControl
{
    public GPALoading3DotsRipple()
    {
        InitializeComponent();
    }
}
