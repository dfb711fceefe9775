/*
 * Hosts a dialog window whose content is driven by a main dialog view model. The constructor
 * builds that view model from a new shared certificate data model, a new navigation service and
 * DialogAction.NONE, makes it the DataContext, and registers the window with the dialog stack
 * service. On Closing it re-enables a window through the helper and may broadcast that the
 * enterprise invitation list was closed. On Closed it refocuses the tray window. Every handler
 * catches and logs its own exceptions, so a failure in one handler does not stop the window from
 * opening or closing.
 */
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Auth;
using log4net;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Controls;
using static ValleVia.Enums.GPAGUIEnum;
using static ValleVia.Enums.GPAMVVMEnum;

namespace ValleVia.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for GPAGeneralDialog.xaml
    /// </summary>
    public partial class GPAGeneralDialog : FluentWindow
    {
        /// <summary>
        /// Logger named after the type with its namespace stripped, shared by all handlers' catch
        /// blocks.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAGeneralDialog)));

        /// <summary>
        /// Stays unassigned if InitializeComponent throws, because the constructor catches the
        /// exception and the window still exists.
        /// </summary>
        private readonly GPAMainDigalogViewModel mainDialogVM;

        private readonly GPAIDialogStackService _dialogStackService;

        public GPAGeneralDialog(GPAIDialogStackService dialogStackService)
        {
            try
            {
                InitializeComponent();

                var dialogActionCertSharedDataModel = new GPADialogActionCertSharedDataModel();
                var navigationService = new GPANavigationService();

                // Each dialog instance gets its own shared data model and navigation service;
                // nothing here is shared with other dialogs.
                mainDialogVM = new GPAMainDigalogViewModel(dialogActionCertSharedDataModel, navigationService, DialogAction.NONE);

                DataContext = mainDialogVM;

                _dialogStackService = dialogStackService;
                // A null service skips registration and leaves the field null, so any later use
                // must also allow null.
                _dialogStackService?.Register(this);
            }
            catch (Exception ex) { Logger.Error(ex); }
        }

        private void FluentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex) { Logger.Error(ex); }
        }

        private void FluentWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Runs before any view model check, so the other window is re-enabled whatever the
                // current content is.
                GPAHelper.EnableWindow();

                if (DataContext is GPAMainDigalogViewModel mainViewModel)
                {
                    if (mainViewModel.CurrentDialogViewModel is GPAEnterpriseInvitationViewModel dialogVM)
                    {
                        // The message carries an empty object payload and is sent only when the
                        // invitation view is showing with no invitation selected, or with no
                        // shared data model at all.
                        if (dialogVM.DialogAuthSharedDataModel?.SelectedEnterpriseInvitation == null)
                        {
                            WeakReferenceMessenger.Default.Send(
                                new GPAMessageViewModelService(
                                    MessageType.CLOSED_ENTERPRISE_INVITAION_LIST, new object()));
                        }
                    }
                }
            }
            catch (Exception ex) { Logger.Error(ex); }
        }

        private void FluentWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                if (DataContext is GPAMainDigalogViewModel viewModel)
                {
                    // When this flag is false, closing the dialog leaves focus where it is.
                    if (viewModel.IsWindowFocusWhenClose.Value)
                    {
                        if (GPAHelper.WindowIsInSysTray())
                        {
                            GPAHelper.WindowFocus(false);
                        }
                    }
                }
                else
                {
                    if (GPAHelper.WindowIsInSysTray())
                    {
                        GPAHelper.WindowFocus(false);
                    }
                }
            }
            catch (Exception ex) { Logger.Error(ex); }
        }

        private void FluentWindow_ContentRendered(object sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception ex) { Logger.Error(ex); }
        }

        private void FluentWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
            }
            catch (Exception ex) { Logger.Error(ex); }
        }
    }
}
