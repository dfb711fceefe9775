using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.Dialogs.Certificate
{
    /// <summary>
    /// Interaction logic for GPAAuthenCertificateUControl.xaml
    /// </summary>
    public partial class GPAAuthenCertificateUControl : UserControl
    {


        public GPAAuthenCertificateUControl()
        {
            this.InitializeComponent();
        }

    }
}
