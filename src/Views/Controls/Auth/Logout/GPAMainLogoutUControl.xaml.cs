/*
 * Code-behind for the logout user control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ValleVia.Views.Controls.Auth.Logout
{
    /// <summary>
    /// Interaction logic for GPAMainLogoutUControl.xaml
    /// </summary>
    public partial class GPAMainLogoutUControl : UserControl
    {
        public GPAMainLogoutUControl()
        {
            InitializeComponent();
        }
    }
}
