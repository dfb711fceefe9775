/*
 * Backs a user control whose constructor only calls InitializeComponent to build the element tree
 * from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.Auth.Signup
{
    /// <summary>
    /// Interaction logic for GPASignupCreatePassowrdUControl.xaml
    /// </summary>
    public partial class GPASignupCreatePassowrdUControl : UserControl
    {
        public GPASignupCreatePassowrdUControl()
        {
            InitializeComponent();
        }
    }
}
