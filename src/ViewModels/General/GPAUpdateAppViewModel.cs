/*
 * Runs the update dialog. Update checks connectivity and downloads the installer, with progress
 * pushed into bound properties, then launches the installer and closes the dialog when it starts
 * successfully. Cancel cancels the shared download token, which aborts an in-flight download, then
 * reports CANCEL and closes the dialog. The button text follows the download state and is re-read
 * from the language table when the language changes. A NOT_RUN_INSTALLER_UPDATE_APP message from
 * the messenger resets the progress display.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Connection.Normal;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Generals;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using System.Windows;
using static ValleVia.Enums.GPAGUIEnum;
using static ValleVia.Enums.GPAMVVMEnum;

namespace ValleVia.ViewModels.General;

public partial class GPAUpdateAppViewModel : GPABaseDialogViewModel
{
    #region Services
    private readonly GPANavigationService _navigationService;
    /// <summary>
    /// Created fresh on each online Update run and cancelled by Cancel; it is null until the first
    /// such run.
    /// </summary>
    private CancellationTokenSource? _downloadCts;
    #endregion
    #region Properties 
    public Action? CloseAction { get; set; }
    public Action<DialogResultType>? OnCloseResult { get; set; }
    #endregion

    #region Loggers
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAUpdateAppViewModel)));
    #endregion

    #region ObservableProperty
    [ObservableProperty]
    private GPAUpdateAppModel _updateAppModel = new GPAUpdateAppModel();
    [ObservableProperty]
    private bool _isShowProcesring = false;
    [ObservableProperty]
    private double _percentDownload = 0;
    [ObservableProperty]
    private string _sizeText = string.Empty;
    [ObservableProperty]
    private string _contentBtnUpdate = GPALanguagesHelper.Instance.Text["UpdateStatus"];
    #endregion

    #region Constructors
    public GPAUpdateAppViewModel(GPANavigationService navigationService, GPAUpdateAppModel updateAppModel)
    {
        try
        {
            this._navigationService = navigationService;
            this.UpdateAppModel = updateAppModel;
            // Every GPAMessageViewModelService sent through the default messenger is routed to
            // Receive.
            StrongReferenceMessenger.Default.Register<GPAMessageViewModelService>(this, (r, m) => this.Receive(m));
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        catch (Exception ex)
        {
            this.Logger.Error(ex);
        }

    }
    #endregion

    #region Commands

    /// <summary>
    /// With AllowConcurrentExecutions set to true, the command stays enabled during a download, and
    /// each new run replaces _downloadCts.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    public async Task Update()
    {
        try
        {
            // When offline, nothing happens and the dialog stays open.
            if (await GPAHelper.HasInternetAsync(true, 1))
            {
                _downloadCts = new CancellationTokenSource();

                // Progress<T> captures the synchronization context current at construction, so
                // callbacks run on that context rather than on the download thread.
                var progress = new Progress<GPAUpdateAppModel>(async p =>
                {
                    this.ContentBtnUpdate = GPALanguagesHelper.Instance.Text["DownloadingUpdatePackage"];
                    this.IsShowProcesring = true;
                    this.PercentDownload = p.Percentage;
                    this.SizeText = GPAHelper.ToMBText(p.BytesReceived, p.TotalBytes);

                    // Example: a report of 100 switches the text to DownloadComplete, then hides
                    // the progress panel after 1000 ms. Because the lambda is async, that delay
                    // does not hold up the download.
                    if (this.PercentDownload >= 100)
                    {
                        this.ContentBtnUpdate = GPALanguagesHelper.Instance.Text["DownloadComplete"];
                        await Task.Delay(1000);
                        this.IsShowProcesring = false;
                    }

                    OnPropertyChanged(nameof(this.PercentDownload));
                    OnPropertyChanged(nameof(this.SizeText));
                });

                // The URL is the helper's base URL followed by the installer file name; the token
                // lets Cancel abort the transfer.
                string filePath = await GPAConnectionNormal.Instance.DownloadFileUpdateAppAsync(GPAUpdateAppHelper.Instance.URL + "GoPaperlessAgentInstaller.exe", progress, _downloadCts.Token);
                // When isSuccess is false, nothing further happens here and the dialog stays open
                // with the last progress shown.
                GPAUpdateAppHelper.Instance.RunInstaller(filePath, out bool isSuccess);

                if (isSuccess)
                {
                    // CancelCommand is used to close the dialog, so OnCloseResult also receives
                    // CANCEL after a successful launch.
                    this.CancelCommand.Execute(null);
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            // A user cancel is only logged as a warning, while any other failure also shows an
            // error balloon in the tray for 5000 ms.
            if (ex is not OperationCanceledException)
            {
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                this.Logger.Error(ex.Message);
            }
            else
            {
                this.Logger.Warn("STOPPED UPDATE APP");
            }

            // Both failure kinds close the dialog and restore the button to its idle state.
            this.CancelCommand.Execute(null);

            this.IsShowProcesring = false;
            this.ContentBtnUpdate = GPALanguagesHelper.Instance.Text["Update"];
        }
    }

    [RelayCommand]
    public void Cancel()
    {
        // The null check covers a Cancel that comes before any online Update run.
        if (_downloadCts != null && !_downloadCts.IsCancellationRequested)
            _downloadCts.Cancel();

        this.OnCloseResult?.Invoke(DialogResultType.CANCEL);

        this.CloseAction?.Invoke();
    }
    #endregion

    #region Commands change event language 

    /// <summary>
    /// Thay đổi khi sự kiện thay đổi ngôn ngữ trên giao diện
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // The text is chosen from the current state: while the panel is visible it shows the
        // downloading text, otherwise the idle text.
        if (this.IsShowProcesring)
        {
            this.ContentBtnUpdate = GPALanguagesHelper.Instance.Text["DownloadingUpdatePackage"];
        }
        else
        {
            this.ContentBtnUpdate = GPALanguagesHelper.Instance.Text["UpdateStatus"];
        }
    }
    #endregion
    #region Message
    public void Receive(GPAMessageViewModelService messageViewModelService)
    {
        switch (messageViewModelService.MessageType)
        {
            // Only this message type is handled; all others are ignored.
            case MessageType.NOT_RUN_INSTALLER_UPDATE_APP:
                {
                    this.PercentDownload = 0;
                    this.SizeText = string.Empty;
                    this.ContentBtnUpdate = GPALanguagesHelper.Instance.Text["UpdateStatus"];

                    break;
                }
        }
    }
    #endregion
}
