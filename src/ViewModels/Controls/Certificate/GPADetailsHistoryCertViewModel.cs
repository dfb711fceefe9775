using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Certificates;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Controls.Certificate
{
    public partial class GPADetailsHistoryCertViewModel : GPABaseDialogViewModel
    {
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// Object chứa giá trị của các giá trị Nullable 
        /// </summary>
        [ObservableProperty]
        private GPADialogActionCertSharedDataModel? _dialogAddCertSharedDataModel;

        /// <summary>
        /// Lấy thời gian ký từ model đã chọn < Apply cho việc hiển thị thời gian ban đầu > 
        /// </summary>
        public string? SelectedCertificateTime
        {
            //Nếu type của filter là Signing certificate thì hiển thị thời gian ký
            //Ngược lại filter là History Certificate thì hiển thị thời gian hết hạn
            get
            {
                // The filter name is compared, ignoring case, with the description text of the
                // SIGNING enum value. A match shows the signing time, and anything else, including
                // a null filter or model, falls back to the certificate's history time. Changing
                // that enum description changes which time is shown.
                return DialogAddCertSharedDataModel?.FilterName?
                    .Equals(GPAEnumExtension.GetDescription(GPAGUIEnum.CertificateHistoryType.SIGNING)!, StringComparison.OrdinalIgnoreCase) == true
                    ? DialogAddCertSharedDataModel?.CertSharedDataModel?.SelectedCertificate?.HistorySigningTime
                    : DialogAddCertSharedDataModel?.CertSharedDataModel?.SelectedCertificate?.HistoryCertTime;
            }
        }

        public Action CloseAction { get; set; }
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(MethodBase.GetCurrentMethod()!.DeclaringType!));

        /// <summary>
        /// Danh sách chươm trình ký
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPACertInfoModel> _selectedCertificates = new();
        //Properties to show DetailCert
        [ObservableProperty]
        private bool? _isShowDetailCert = false;
        [ObservableProperty]
        private bool? _isShowIssueTo = false;
        [ObservableProperty]
        private bool? _isShowIssueBy = false;
        [ObservableProperty]
        private bool? _isShowSerialCert = false;

        /// <summary>
        /// Leaves the navigation service null and the shared model unset, so no row is added and
        /// every section stays hidden.
        /// </summary>
        public GPADetailsHistoryCertViewModel() // Paramaterless Contructor
        {

        }

        /// <summary>
        /// Khởi tạo viewmodel thông tin ký
        /// </summary>
        /// <param name="navigationService">Service điều hướng</param>
        /// <param name="sharedDataModel">Dữ liệu được truyền từ View init trước đó</param>
        public GPADetailsHistoryCertViewModel(GPANavigationService navigationService, GPADialogActionCertSharedDataModel sharedDataModel)
        {
            _navigationService = navigationService;
            DialogAddCertSharedDataModel = sharedDataModel;

            // Đổ dữ liệu lên bảng
            SelectedCertificates?.Add(DialogAddCertSharedDataModel?.CertSharedDataModel?.SelectedCertificate ?? new GPACertInfoModel());
            // Each section is shown only when its field has non-whitespace text. The empty
            // fallback model therefore hides all four sections.
            IsShowDetailCert = !string.IsNullOrWhiteSpace(SelectedCertificates?.FirstOrDefault()?.CertData);
            IsShowIssueBy = !string.IsNullOrWhiteSpace(SelectedCertificates?.FirstOrDefault()?.IssuerBy);
            IsShowIssueTo = !string.IsNullOrWhiteSpace(SelectedCertificates?.FirstOrDefault()?.IssuedTo);
            IsShowSerialCert = !string.IsNullOrWhiteSpace(SelectedCertificates?.FirstOrDefault()?.SerialNumber);
        }

        /// <summary>
        /// Thoát dialog
        /// </summary>
        /// <returns></returns>
        [RelayCommand]
        public async Task Cancel()
        {
            // Closes the dialog before the loading overlay is dismissed. If CloseAction was never
            // assigned, only the overlay is closed.
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }

        /// <summary>
        /// Xem chi tiết chứng thư số
        /// </summary>
        [RelayCommand]
        public void DetailCertificate()
        {
            try
            {
                if (DialogAddCertSharedDataModel != null)
                {
                    var certData = DialogAddCertSharedDataModel?.CertSharedDataModel?.SelectedCertificate?.CertData;
                    // Opens the viewer only for a non-empty string. Whitespace-only data still
                    // reaches ShowCertFromBase64, and any exception it throws is logged rather
                    // than shown.
                    if (!string.IsNullOrEmpty(certData))
                    {
                        GPAHelper.ShowCertFromBase64(certData!);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
