/*
 * Code-behind whose only handler swallows every mouse press on the button it is attached to.
 */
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

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Always handled, so the press never reaches the button as a mouse click.
            e.Handled = true;
        }
    }
}
