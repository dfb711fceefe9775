/*
 * Backs a user control with no logic in this class; the constructor only loads its compiled XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.Auth.Signup
{
    /// <summary>
    /// Interaction logic for GPASignupScanFaceUControl.xaml
    /// </summary>
    public partial class GPASignupScanFaceUControl : UserControl
    {
        public GPASignupScanFaceUControl()
        {
            InitializeComponent();
        }
    }
}
