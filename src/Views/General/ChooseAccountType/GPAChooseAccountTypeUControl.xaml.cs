using System.Windows.Controls;

namespace ValleVia.Views.General.ChooseAccountType;
/// <summary>
/// Interaction logic for GPAChooseAccountTypeUControl.xaml
/// </summary>
public partial class GPAChooseAccountTypeUControl : UserControl
{
    /// <summary>
    /// The layout lives in the XAML; there is no code-behind logic.
    /// </summary>
    public GPAChooseAccountTypeUControl()
    {
        InitializeComponent();
    }
}
