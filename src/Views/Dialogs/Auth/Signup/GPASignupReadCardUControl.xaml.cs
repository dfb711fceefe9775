/*
 * Backs a user control whose constructor only loads its compiled XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.Auth.Signup
{
    public partial class GPASignupReadCardUControl : UserControl
    {
        public GPASignupReadCardUControl()
        {
            InitializeComponent();
        }
    }
}
