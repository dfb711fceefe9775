/*
 * Backs a user control with no logic in this class; the constructor only loads the compiled XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.Auth.Signup
{
    /// <summary>
    /// Interaction logic for GPASignupConfirmInfoUControl.xaml
    /// </summary>
    public partial class GPASignupConfirmInfoUControl : UserControl
    {
        public GPASignupConfirmInfoUControl()
        {
            InitializeComponent();
        }
    }
}
