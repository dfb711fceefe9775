/*
 * Code-behind that routes input on a member list to the view model in DataContext. The options
 * button opens its context menu, whose items run the edit and delete commands. Enter in the search
 * box runs the reload command with "Search", and a mouse press on the search button is blocked
 * while IsCanSearch is false. Refresh clears the keyword. Every handler catches and logs
 * exceptions and does nothing when DataContext is not the expected view model type.
 */
using CommunityToolkit.Mvvm.Input;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.Setting.Enterprise;
using log4net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace ValleVia.Views.Controls.Setting.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAManagerDetailMemberSettingUControl.xaml
    /// </summary>
    public partial class GPAManagerDetailMemberSettingUControl : UserControl
    {
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(MethodBase.GetCurrentMethod()!.DeclaringType!));

        public GPAManagerDetailMemberSettingUControl()
        {
            InitializeComponent();
        }

        private void MenuItemEit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is GPAManagerDetailMemberSettingViewModel viewModel)
                {
                    // Executes with a null parameter, so the clicked menu item passes no data to
                    // the command.
                    viewModel.EditMemberCommand.Execute(null);
                }
            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }

        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is GPAManagerDetailMemberSettingViewModel viewModel)
                {
                    viewModel.DeleteMemberCommand.Execute(null);
                }
            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }

        private void BtnOptionsMember_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is System.Windows.Controls.Button btn)
                {
                    // Opens the menu on left click without setting PlacementTarget. If the sender
                    // is not a Button, nothing happens. If the button has no ContextMenu, the
                    // resulting exception is caught and logged below.
                    btn.ContextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void TxtMemberSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter triggers the search, and the key is not marked handled, so the text
                // box still sees it.
                if (e.Key == Key.Enter)
                {
                    if (this.DataContext is GPAManagerDetailMemberSettingViewModel viewModel)
                    {
                        if (viewModel.IsCanSearch)
                        {
                            viewModel.ReloadCommand.Execute("Search");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void BtnSearch_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.DataContext is GPAManagerDetailMemberSettingViewModel oViewModel)
                {
                    if (oViewModel.IsCanSearch is false)
                    {
                        // Handling the preview press stops the button from being clicked while
                        // searching is disallowed, matching the Enter-key guard above.
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is GPAManagerDetailMemberSettingViewModel oViewModel)
                {
                    // Refresh only resets the keyword to empty; it runs no command itself.
                    oViewModel.SearchKeyword = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
