/*
 * Code-behind that forwards input on an invitation list to the view model found in DataContext.
 * Menu clicks run its resend and delete commands, and Enter in the search box runs its reload
 * command with the argument "Search". A mouse press on the search button is swallowed while the
 * view model reports that searching is not allowed. The refresh button only resets the view
 * model's keyword. Each handler does nothing when DataContext is not the expected view model type,
 * and most catch and log exceptions rather than letting them escape.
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
    /// Interaction logic for GPAManagerDetailInvitaionsSettingUControl.xaml
    /// </summary>
    public partial class GPAManagerDetailInvitaionsSettingUControl : UserControl
    {
        /// <summary>
        /// The logger is named after this class with its namespace removed. Inside a field
        /// initializer, GetCurrentMethod resolves to the constructor, so DeclaringType is this
        /// control.
        /// </summary>
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(MethodBase.GetCurrentMethod()!.DeclaringType!));

        public GPAManagerDetailInvitaionsSettingUControl()
        {
            InitializeComponent();

            // The shared language service holds this handler, and through it this control, for as
            // long as the subscription lasts.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        private void BtnOptionsInvitation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the button's own ContextMenu anchored to the button, so a left click shows
                // a menu that WPF would otherwise open only on right click. Senders without a
                // ContextMenu are skipped by the pattern check.
                if (sender is FrameworkElement btn && btn.ContextMenu is System.Windows.Controls.ContextMenu contextMenu)
                {
                    contextMenu.PlacementTarget = btn;
                    contextMenu.IsOpen = true;
                }
            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }

        private void BtnSearch_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is GPAManagerDetailInvitaionsSettingViewModel oViewModel)
            {
                if (oViewModel.IsCanSearch is false)
                {
                    // Marking the tunnelling preview event as handled keeps the button from
                    // receiving the press, so its click does not run while IsCanSearch is false.
                    e.Handled = true;
                }
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is GPAManagerDetailInvitaionsSettingViewModel oViewModel)
            {
                // Refresh sets the search text to empty instead of executing a command directly.
                oViewModel.SearchKeyword = string.Empty;
            }
        }

        private void MenuItemResend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is GPAManagerDetailInvitaionsSettingViewModel oViewModel)
                {
                    // The command gets a null parameter, so nothing about the clicked menu item is
                    // passed to it.
                    oViewModel.ResendInvitationCommand.Execute(null);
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
                if (this.DataContext is GPAManagerDetailInvitaionsSettingViewModel oViewModel)
                {
                    oViewModel.DeleteInvitationCommand.Execute(null);
                }
            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }

        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }

        private void TxtInvitationSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter starts a search. The event is not marked handled, so the key still
                // reaches the text box.
                if (e.Key == Key.Enter)
                {
                    if (this.DataContext is GPAManagerDetailInvitaionsSettingViewModel viewModel)
                    {
                        // This repeats the IsCanSearch guard used on the search button, so Enter
                        // cannot bypass it.
                        if (viewModel.IsCanSearch)
                        {
                            viewModel.ReloadCommand.Execute("Search");
                        }
                    }
                }
            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }
    }
}
