/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ValleVia.Views.General;

public partial class GPAConfirmUCotrol : UserControl
{
    public GPAConfirmUCotrol()
    {
        InitializeComponent();
    }
}
