/*
 * Presents the confirmation step of sign-up. Confirm closes the current dialog through
 * CloseAction, then opens a new modal general dialog owned by the main window. That dialog's main
 * view model navigates to the face-scan step, which gets the same navigation service and shared
 * auth data. Cancel only runs CloseAction. Whoever shows this view model must set CloseAction; the
 * face-scan view model is given one that closes the new dialog.
 */
using System;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.Views.Dialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using log4net;

namespace ValleVia.ViewModels.Dialogs.Auth.Signup;

public partial class GPASignupConfirmInfoViewModel : GPABaseDialogViewModel
{
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASignupConfirmInfoViewModel)));
    private readonly GPANavigationService? _navigationService;
    public Action? CloseAction { get; set; }
    
    [ObservableProperty] private GPAAuthSharedDataModel? _authSharedDataModel;
    
    public GPASignupConfirmInfoViewModel() : base()
    {
        
    }
    
    public GPASignupConfirmInfoViewModel(GPANavigationService? navigationService, GPAAuthSharedDataModel? sharedDataModel) : base()
    {
        _navigationService = navigationService;
        AuthSharedDataModel = sharedDataModel;
    }

    [RelayCommand]
    public void Confirm()
    {
        try
        {
            // Without both dependencies, for instance when built with the parameterless
            // constructor, the command silently does nothing and the current dialog stays open.
            if (_navigationService is null || AuthSharedDataModel is null) return;

            CloseAction?.Invoke();
            var mainDialog = new GPAMainDigalogViewModel(_navigationService, Enums.GPAGUIEnum.DialogAction.NONE);
            var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = mainDialog,
                Owner = System.Windows.Application.Current.MainWindow
            };
            generalDialog.TextBlockTitle.Text = "Sign up";
            var signupScanFaceVM = new GPASignupScanFaceViewModel(_navigationService, AuthSharedDataModel)
            {
                CloseAction = () => generalDialog.Close()
            };
            generalDialog.TitleBar.ShowClose = true;
            mainDialog.NavigateToDialog(signupScanFaceVM);
            // ShowDialog blocks until the new dialog closes, so the log line below is written only
            // after the face-scan flow ends.
            generalDialog.ShowDialog();
            Logger.Info("GO TO SCAN FACE");
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }
    
    [RelayCommand] public void Cancel()
    {
        CloseAction?.Invoke();
    }
}
