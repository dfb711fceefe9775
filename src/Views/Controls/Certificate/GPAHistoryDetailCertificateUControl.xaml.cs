/*
 * Code-behind for a user control that only builds its XAML layout, since its constructor calls
 * InitializeComponent and declares no other logic.
 */
using ValleVia.Models.Controls.Certificate;
using Newtonsoft.Json;
using System.Reflection.Metadata;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.Certificate
{
    /// <summary>
    /// Interaction logic for GPAHistoryDetailCertificateUControl.xaml
    /// </summary>
    public partial class GPAHistoryDetailCertificateUControl : UserControl
    {
        public GPAHistoryDetailCertificateUControl()
        {
            InitializeComponent();
        }


    }
}
