using CommunityToolkit.Mvvm.ComponentModel; // Thư viện hỗ trợ MVVM
using CommunityToolkit.Mvvm.Input; // Thư viện hỗ trợ Command trong MVVM
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers; // Hỗ trợ thao tác giao diện
using ValleVia.Models.Controls.PlanBilling; // Mô hình dữ liệu cho PlanBilling
using ValleVia.Models.Settings; // Mô hình dữ liệu liên quan đến Settings
using ValleVia.Models.Windows;
using ValleVia.Services; // Dịch vụ hỗ trợ ứng dụng
using ValleVia.ViewModels.Bases; // ViewModel cơ sở của ứng dụng
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Windows; // ViewModel cho cửa sổ chính của ứng dụng
using ValleVia.Views.Windows; // View chính của ứng dụng
using Hardcodet.Wpf.TaskbarNotification; // Tích hợp thông báo hệ thống từ thư viện Hardcodet
using log4net; // Thư viện ghi log
using Microsoft.Win32; // Thư viện làm việc với Windows Registry
using System; // Thư viện cơ bản của .NET
using System.Collections; // Thư viện làm việc với các kiểu dữ liệu dạng collection
using System.Collections.Generic; // Thư viện làm việc với các collection generic
using System.Data; // Thư viện làm việc với CSDL (không dùng trong file này)
using System.Diagnostics; // Thư viện làm việc với tiến trình và chẩn đoán
using System.IO; // Thư viện làm việc với file và thư mục
using System.Linq; // Thư viện hỗ trợ LINQ
using System.Security.Cryptography; // Thư viện mã hóa (không dùng trong file này)
using System.Text; // Thư viện xử lý chuỗi
using System.Threading.Tasks; // Thư viện xử lý bất đồng bộ
using System.Windows; // Thư viện hỗ trợ thao tác với giao diện WPF
using System.Windows.Media; // Thư viện hỗ trợ đồ họa

namespace ValleVia.ViewModels.Controls.PlanBillingV2.General
{
    public partial class GPAPlanPricingPaymentInvoiceV2ViewModel : GPABaseViewModel
    {
        // Ghi log
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPaymentInvoiceV2ViewModel)));

        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private GPABaseViewModel _parentViewModel;

        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;

        [ObservableProperty]
        private string _textBillCycleOrNumOfSig;

        [ObservableProperty]
        private string _textBillCycleOrNumOfSigValue;

        [ObservableProperty]
        private string _textPriceValue;

        [ObservableProperty]
        private string _textDescribe;

        [ObservableProperty]
        private string _textInvoiceNumver;

        /// <summary>
        /// Khởi tạo điều khiển
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="parentViewModel"></param>
        public GPAPlanPricingPaymentInvoiceV2ViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel, GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model)
        {
            // The back button is hidden while this screen is shown, so the only way to leave is
            // GoToDashboard.
            AppModelBase.IsBackButtonVisible = false;
            _navigationService = navigationService;
            ParentViewModel = parentViewModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;
            // The text is set before subscribing, and it is built again on every language change
            // so all labels follow the current language.
            InitializeText();
            // Đăng ký event đổi ngôn ngữ
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        [RelayCommand]
        public async Task GoToDashboard()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(_navigationService);
                // The loading indicator is shown before navigating and is not hidden here; if no
                // login screen is on the stack, nothing else happens after it appears.
                await GPAHelper.ShowLoadingAsync(0);
                // Truy ngược về màn Login
                if (GPABaseViewModel.BackStack != null && GPABaseViewModel.BackStack.Count > 0)
                {
                    // The back stack is walked from the start and stops at the first login screen
                    // found, either directly or as the parent of a certificate screen; login is
                    // re-run there to reach the dashboard.
                    foreach (var back in GPABaseViewModel.BackStack)
                    {
                        Logger.Debug("==> " + back.ViewModelToBack.GetType().Name);
                        if (back.ViewModelToBack is GPAMainLoginViewModel mainLoginViewModel)
                        {
                            mainLoginViewModel.LoginCommand.Execute(null);
                            break;
                        }
                        else if (back.ViewModelToBack is GPAMainCertViewModel mainCertViewModel)
                        {
                            if (mainCertViewModel.ParentViewModel is GPAMainLoginViewModel mainLoginVM)
                            {
                                mainLoginVM.LoginCommand.Execute(null);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintErrorBaseSystemtray();
            }
        }

        [RelayCommand]
        public void DownloadBill(FrameworkElement element)
        {
            try
            {
                // msgSaveQR starts as the failure text so the inner catch shows the failure
                // balloon; it is switched to the success text only after the PNG has been written.
                var msgSaveQR = GPALanguagesHelper.Instance.Text["SaveInvoiceImageFail"];
                try
                {
                    // The timestamp name, for example 20240131_154500.png, is kept only when there
                    // is no invoice or the invoice number is empty.
                    string defaultFileName = $"{DateTime.Now:yyyyMMdd_HHmmss}" + ".png";
                    if (PlanBillingSharedDataV2Model?.PlanInvoices != null)
                    {
                        string? invN = PlanBillingSharedDataV2Model?.PlanInvoices.InvoiceNumber;
                        if (!string.IsNullOrEmpty(invN))
                        {
                            // The file name uses the localized "BillNumber" label as its prefix,
                            // so the suggested name follows the current language, e.g. label + "_"
                            // + invoice number + ".png".
                            defaultFileName = TextInvoiceNumver + "_" + invN + ".png";
                        }
                    }
                    var pathSave = GPAVisualHelper.ShowSaveQRDialog(defaultFileName);
                    // A null path means the user cancelled the dialog, so nothing is saved and no
                    // tray notice is shown.
                    if (pathSave == null) return;
                    // The 1.5 factor renders the control at one and a half times its size, so the
                    // saved image is larger than it is on screen.
                    GPAVisualHelper.SaveControlToPng(element, pathSave, 1.5);
                    msgSaveQR = GPALanguagesHelper.Instance.Text["SaveInvoiceCodeImageSuccess"];
                    // The balloon is built on the UI thread through the dispatcher, and the main
                    // window is made clickable again once saving has finished.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var customBalloon = new GPASystemTrayDataModel
                        {
                            BalloonMessage = msgSaveQR,
                            BalloonType = BalloonIcon.Info,
                            BalloonWaitTime = 10000,
                            TagBalloon = "OpenFolder",
                            PathToOpenfolder = pathSave
                        };
                        // If there is no shared tray icon, no success notice is shown, but the
                        // file is still saved.
                        GPAMainViewModel.SharedSystemtray?.ShowCustomBalloon(customBalloon);
                        Application.Current.MainWindow.IsHitTestVisible = true;
                    });
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    // Có lỗi trong quá trình lưu ảnh
                    GPAHelper.ShowHintSystemtray(
                        msgSaveQR,
                        BalloonIcon.Error);
                    // The outer try only catches failures of the text lookup before the inner try
                    // begins, such as a missing resource key.
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Lắng nghe sự kiện Thay đổi ngôn ngữ
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Hàm khởi tạo giá trị Text
        /// </summary>
        private void InitializeText()
        {
            try
            {
                TextInvoiceNumver = GPALanguagesHelper.Instance.Text["BillNumber"];
                // The cast to bool throws when PlanBillingSharedDataV2Model is null, so every
                // label below stays unset and the catch only logs; SelectedPlanInfo must be
                // non-null before this runs.
                if ((bool)PlanBillingSharedDataV2Model?.SelectedPlanInfo.IsPayAsYouGo) { 
                    TextBillCycleOrNumOfSig = GPALanguagesHelper.Instance.Text["NumberOfSignatures"];
                    TextBillCycleOrNumOfSigValue = PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalSignatures + " " + GPALanguagesHelper.Instance.Text["SignaturesLowerCase"];
                    // VND / chữ ký
                    TextPriceValue = $"{GPAHelper.FormatCommaNumbers(PlanBillingSharedDataV2Model?.SelectedPlanInfo?.OnDemand ?? 0)} {GPALanguagesHelper.Instance.Text["VND"]}/{GPALanguagesHelper.Instance.Text["SignaturesLowerCase"]}";
                }
                else
                {
                    TextBillCycleOrNumOfSig = GPALanguagesHelper.Instance.Text["PlanBillingsBillingCycle"];
                    TextBillCycleOrNumOfSigValue = PlanBillingSharedDataV2Model?.SelectedPlanInfo?.Mode.GetDescription();
                    // A mode not listed below leaves TextPriceValue unchanged, so it keeps its
                    // earlier value or stays null.
                    switch (PlanBillingSharedDataV2Model?.SelectedPlanInfo?.Mode)
                    {
                        case GPAPlanBillingV2Enum.BillingMode.MONTHLY:
                            TextPriceValue = $"{GPAHelper.FormatCommaNumbers(PlanBillingSharedDataV2Model?.SelectedPlanInfo?.MonthlyPrice ?? 0)} {GPALanguagesHelper.Instance.Text["VND"]}"; 
                            break;
                        case GPAPlanBillingV2Enum.BillingMode.YEARLY:
                            TextPriceValue = $"{GPAHelper.FormatCommaNumbers(PlanBillingSharedDataV2Model?.SelectedPlanInfo?.YearlyPrice ?? 0)} {GPALanguagesHelper.Instance.Text["VND"]}";
                            break;
                        case GPAPlanBillingV2Enum.BillingMode.TOPUP:
                            TextPriceValue = $"{GPAHelper.FormatCommaNumbers(PlanBillingSharedDataV2Model?.SelectedPlanInfo?.TotalAmountAPI ?? 0)} {GPALanguagesHelper.Instance.Text["VND"]}";
                            break;
                    }
                }

                // CHANGE, INVITAION and any unlisted action leave TextDescribe unchanged, so it
                // can keep the text from the previous language.
                switch (PlanBillingSharedDataV2Model?.PlanActionShowType)
                {
                    case GPAPlanBillingV2Enum.PlanActionShowType.NEW:
                        TextDescribe = GPALanguagesHelper.Instance.Text["PlanBillingsNewPlan"];
                        break;
                    case GPAPlanBillingV2Enum.PlanActionShowType.CHANGE:
                        break;
                    case GPAPlanBillingV2Enum.PlanActionShowType.UPGRADE:
                    case GPAPlanBillingV2Enum.PlanActionShowType.DOWNGRADE:
                    case GPAPlanBillingV2Enum.PlanActionShowType.RENEW:
                    case GPAPlanBillingV2Enum.PlanActionShowType.TOPUP:
                        // Upgrade, downgrade and renew all share the top-up description text.
                        TextDescribe = GPALanguagesHelper.Instance.Text["PlanBillingsTopUp"];
                        break;
                    case GPAPlanBillingV2Enum.PlanActionShowType.INVITAION:
                        break;
                }


            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        
    }
}
