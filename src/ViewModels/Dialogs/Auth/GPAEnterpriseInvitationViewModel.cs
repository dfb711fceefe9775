/*
 * Drives a dialog that lists enterprise invitations. Accepting or declining one stores it as
 * SelectedEnterpriseInvitation on the shared dialog model. It then broadcasts that whole model
 * through WeakReferenceMessenger with an accept or reject message type. Accept always ends by
 * closing the dialog through CancelCommand, which runs CloseAction and then closes the loading
 * overlay. Decline keeps the dialog open while more than one invitation remains, and closes it
 * otherwise. The code that opens the dialog must set CloseAction, or no window is closed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;

namespace ValleVia.ViewModels.Dialogs.Auth;

public partial class GPAEnterpriseInvitationViewModel : GPABaseDialogViewModel
{
    #region LOGGING INSTANCE
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAEnterpriseInvitationViewModel)));
    #endregion

    #region GPANAVIGATION SERVICE
    private readonly GPANavigationService _navigationService;
    #endregion

    #region DEPENDENCY PROPERTIES

    [ObservableProperty]
    private GPAAuthSharedDataModel? _sharedControlAuthhDataModel;

    [ObservableProperty]
    private GPADialogAuthharedDataModel? _dialogAuthSharedDataModel;

    [ObservableProperty]
    private bool _isEnabled = true;

    #endregion

    #region ACTIONS
    /// <summary>
    /// Invoked by Cancel to close the hosting window; skipped when null.
    /// </summary>
    public Action? CloseAction { get; set; }
    #endregion


    #region CONTRUCTORS

    public GPAEnterpriseInvitationViewModel(
        GPANavigationService navigationService,
        GPADialogAuthharedDataModel sharedDataModel
    )
    {
        _navigationService = navigationService;
        DialogAuthSharedDataModel = sharedDataModel;
    }

    #endregion

    #region ICOMMANDS

    /// <summary>
    /// Selection and broadcast happen only when a shared model was injected, so the recipient
    /// receives the selected invitation through that model.
    /// </summary>
    [RelayCommand]
    public void Accept(GPAEnterpriseInvitationModel selectedInvitation)
    {
        try
        {
            if (DialogAuthSharedDataModel != null)
            {
                DialogAuthSharedDataModel.SelectedEnterpriseInvitation = selectedInvitation;

                Logger.Debug("ACCEPT >> " + selectedInvitation?.InvitedBy);

                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.ACCEPT_ENTERPIRSE_INVITATION, DialogAuthSharedDataModel));
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            return;
        }
        finally
        {
            // This runs even after the catch block's return and when the shared model is null, so
            // Accept closes the dialog on every path; Execute starts the asynchronous Cancel
            // without awaiting it.
            CancelCommand.Execute(null);
        }

    }

    /// <summary>
    /// Each declined invitation is handed to the message recipient. With several pending
    /// invitations the declined one is animated out and removed while the dialog stays open;
    /// declining the last one closes it.
    /// </summary>
    [RelayCommand]
    public async Task Decline(GPAEnterpriseInvitationModel selectedInvitation)
    {
        try
        {
            if (DialogAuthSharedDataModel != null)
            {
                DialogAuthSharedDataModel.SelectedEnterpriseInvitation = selectedInvitation;

                // Every declined invitation is reported by message; the recipient reads its token
                // before its first await.
                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.REJECT_ENTERPIRSE_INVITATION, DialogAuthSharedDataModel));

                // A null list makes this comparison false, so it falls to the else branch and
                // closes the dialog as for a last invitation. For example, with three pending
                // invitations the chosen one is flagged as rejecting for two seconds and then
                // removed, leaving two and the dialog still open.
                if (DialogAuthSharedDataModel.EnterpriseInvitations?.Count > 1)
                {
                    // Blocks further input during the two-second delay; the finally block turns it
                    // back on whether the method succeeds or fails.
                    IsEnabled = false;

                    if (selectedInvitation != null)
                        selectedInvitation.IsRejecting = true;

                    await Task.Delay(2000);

                    if (selectedInvitation != null)
                        selectedInvitation.IsRejecting = false;

                    DialogAuthSharedDataModel.EnterpriseInvitations?.Remove(selectedInvitation);
                }
                else
                {
                    // The dialog starts closing at once, but the system-tray hint and the log
                    // entry below still run afterwards.
                    CancelCommand.Execute(null);
                }


                string title = GPALanguagesHelper.Instance.Text["RejectedAnInvitation"] + " " + selectedInvitation?.CompanyName ?? "";

                GPAHelper.ShowHintSystemtray(title, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning, 5000);

                Logger.Debug("REJECTED >> " + selectedInvitation?.InvitedBy);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            // On failure the invitation's rejecting flag is cleared so the invitation does not
            // stay in its animated state.
            GPAHelper.ShowHintErrorBaseSystemtray(5000);

            if (selectedInvitation != null)
                selectedInvitation.IsRejecting = false;

            return;
        }
        finally
        {
            IsEnabled = true;
        }
    }

    [RelayCommand]
    public async Task Cancel()
    {
        CloseAction?.Invoke();
        await GPAHelper.CloseLoadingAsync();
    }

    #endregion
}
