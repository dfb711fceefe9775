/*
 * Backs a user control whose constructor only loads its compiled XAML and connects the named
 * elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.Auth
{
    /// <summary>
    /// Interaction logic for GPAVerifyOTPUControl.xaml
    /// </summary>
    public partial class GPAVerifyOTPUControl : UserControl
    {
        public GPAVerifyOTPUControl()
        {
            InitializeComponent();
        }
    }
}
