/*
 * Loads the share data settings layout and swallows every mouse press on the wired button. Setting
 * Handled in the preview phase also marks the matching bubbling MouseDown handled, so the button's
 * click and any listeners without handledEventsToo skip it.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.ViewModels.Dialogs.Setting.Personal;
using log4net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.Views.Dialogs.Setting.Personal
{
    /// <summary>
    /// Interaction logic for GPAAuthenShareDataSettingUControl.xaml
    /// </summary>
    public partial class GPAAuthenShareDataSettingUControl : UserControl
    {
        public GPAAuthenShareDataSettingUControl()
        {
            InitializeComponent();
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //prevent forward click event to parent control
            e.Handled = true;
        }

    }
}
