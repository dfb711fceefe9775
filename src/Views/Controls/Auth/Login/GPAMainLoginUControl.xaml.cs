using ValleVia.ViewModels.Controls.Auth.Login;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.Controls.Auth.Login
{
    /// <summary>
    /// Interaction logic for GPAMainLoginUControl.xaml
    /// </summary>
    public partial class GPAMainLoginUControl : UserControl
    {
        public GPAMainLoginUControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sign-up text runs the view model's sign-up command; with another or no DataContext
        /// the click does nothing.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GPAMainLoginViewModel viewModel = DataContext as GPAMainLoginViewModel; // là nơi bạn cấu hình thực thể lớp GPAMainLoginViewModel cho UserControl này
            viewModel?.SignupCommand.Execute(null);
        }
    }
}
