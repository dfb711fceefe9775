using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Helpers;
using static ValleVia.VCSP.VcspUtils;
using WorkflowEndpoints = ValleVia.Constants.GPAAPIConstants.WorkflowEndpoints;

namespace ValleVia.Models.Certificates
{
    public partial class GPACertInfoModel : ObservableObject
    {

        /// <summary>
        /// Tên kế hợp đồng
        /// </summary>
        [ObservableProperty]
        private string _tag = string.Empty;

        /// <summary>
        /// Tên người. Tên tổ chức
        /// </summary>
        [ObservableProperty]
        private string? _issuedTo;

        /// <summary>
        /// Phiên bản scope
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// Mã sử dụng mà Smart CA quản lý
        /// </summary>
        public string? CredentialId { get; set; }

        /// <summary>
        /// Dữ liệu gốc của CTS
        /// </summary>
        public string? CertData { get; set; }

        /// <summary>
        /// Người/Tổ chức cấp CTS
        /// </summary>
        public string? IssuerBy { get; set; }

        /// <summary>
        /// Số sê ri của đối tượng nhận chứng thư số 
        /// </summary>
        public string? SerialNumber { get; set; }

        /// <summary>
        /// Ngày bắt đầu của CTS
        /// </summary>
        public string? ValidFrom { get; set; }

        /// <summary>
        /// Ngày kết thúc của CTS
        /// </summary>
        public string? ValidTo { get; set; }

        /// <summary>
        /// Ngày hiệu lực [ From - To ]
        /// </summary>
        public string? ValidTime
        {
            // Derived from ValidFrom and ValidTo on each read; neither setter notifies, so the
            // view does not refresh this value by itself.
            get
            {
                // Local helper keeps the placeholder in one place, because the null check on the
                // next lines compares against that same "?" text.
                string NullToQuestionMark(string? str)
                {
                    // Empty and null are treated alike, so an empty date string also prints as
                    // "?".
                    return (string.IsNullOrEmpty(str) ? "?" : str);
                }
                // Any change to the placeholder text must match the "?" comparison below, or a
                // certificate with no dates would render " ? - ? " instead of null.
                string fromStr = NullToQuestionMark(ValidFrom);
                string toStr = NullToQuestionMark(ValidTo);
                // Returns null only when both ends are missing, so the view can hide the row; if
                // just one end is known the gap shows as "?", e.g. ValidFrom "01/01" with no
                // ValidTo gives "01/01 - ?".
                return (fromStr == "?" && toStr == "?" ? null : fromStr + " - " + toStr);
            }
        }

        /// <summary>
        /// Chủ thể cấp CTS 
        /// </summary>
        public string? Subject { get; set; }

        /// <summary>
        /// Đường dẫn hình ảnh nếu có
        /// Nếu Null = Đăng ký giấy 
        /// </summary>
        public string? ImagePath { get; set; }

        /// <summary>
        /// ClientId của Người/Tổ chức đăng ký
        /// </summary>
        public string? Application { get; set; }

        /// <summary>
        /// Thời gian ký
        /// </summary>
        public string? HistorySigningTime { get; set; }

        /// <summary>
        /// Thời gian cấp CTS
        /// </summary>
        public string? HistoryCertTime { get; set; }


        #region Định dạng trạng thái cho Display trong History 

        /// <summary>
        /// Trạng trái của ký số
        /// </summary>
        public string? HistorySigningStatus { get; set; }
        /// <summary>
        /// Hiển thị Trạng thái ký số
        /// </summary>
        public GPAGUIEnum.HistorySigningStatusDisplay HistorySigningStatusDisplay
        {
            // Computed on every read from HistorySigningStatus and raises no change notification
            // of its own, so the bound view only updates when the whole item is refreshed.
            get
            {
                // Null or empty short-circuits to UNKNOWN before parsing is attempted.
                if (string.IsNullOrEmpty(HistorySigningStatus))
                {
                    return GPAGUIEnum.HistorySigningStatusDisplay.UNKNOWN;
                }
                // Parsing is case-insensitive (third argument true), so "success" and "SUCCESS"
                // map the same; a string that matches no member falls back to
                // HistorySigningStatus.UNKNOWN rather than throwing.
                var status = GPAHelper.ToEnum(HistorySigningStatus, WorkflowEndpoints.HistorySigningStatus.UNKNOWN, true);
                switch (status)
                {
                    case WorkflowEndpoints.HistorySigningStatus.SUCCESS:
                        return GPAGUIEnum.HistorySigningStatusDisplay.SUCCESS;
                    case WorkflowEndpoints.HistorySigningStatus.FAILED:
                        return GPAGUIEnum.HistorySigningStatusDisplay.FAILED;
                    case WorkflowEndpoints.HistorySigningStatus.REJECTED:
                        return GPAGUIEnum.HistorySigningStatusDisplay.REJECTED;
                    case WorkflowEndpoints.HistorySigningStatus.EXPIRED:
                        return GPAGUIEnum.HistorySigningStatusDisplay.EXPIRED;
                    case WorkflowEndpoints.HistorySigningStatus.CANCELED:
                        return GPAGUIEnum.HistorySigningStatusDisplay.CANCELED;
                    case WorkflowEndpoints.HistorySigningStatus.ALL:
                        return GPAGUIEnum.HistorySigningStatusDisplay.ALL;
                    case WorkflowEndpoints.HistorySigningStatus.UNKNOWN:
                    // The explicit UNKNOWN case and the default share one result, so adding a new
                    // server status without a case here silently shows UNKNOWN.
                    default:
                        return GPAGUIEnum.HistorySigningStatusDisplay.UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Trạng thái cấp CTS
        /// </summary>
        public string? HistoryCertStatus { get; set; }

        /// <summary>
        /// Hiển thị Trạng thái cấp CTS
        /// </summary>
        public GPAGUIEnum.HistoryCertStatusDisplay HistoryCertStatusDisplay
        {
            // Computed from HistoryCertStatus on each read; setting that property does not notify
            // the view of this one.
            get
            {
                // Same empty check as the signing status: no value means UNKNOWN.
                if (string.IsNullOrEmpty(HistoryCertStatus))
                {
                    return GPAGUIEnum.HistoryCertStatusDisplay.UNKNOWN;
                }
                // Case-insensitive parse with HistoryCertStatus.UNKNOWN as the fallback, so an
                // unrecognised status from the server shows as UNKNOWN instead of failing the
                // binding.
                var status = GPAHelper.ToEnum(HistoryCertStatus, WorkflowEndpoints.HistoryCertStatus.UNKNOWN, true);
                switch (status)
                {
                    // DONE on the server side is shown as SUCCESS; every other member maps to the
                    // display member of the same name.
                    case WorkflowEndpoints.HistoryCertStatus.DONE:
                        return GPAGUIEnum.HistoryCertStatusDisplay.SUCCESS;
                    case WorkflowEndpoints.HistoryCertStatus.FAILED:
                        return GPAGUIEnum.HistoryCertStatusDisplay.FAILED;
                    case WorkflowEndpoints.HistoryCertStatus.REJECTED:
                        return GPAGUIEnum.HistoryCertStatusDisplay.REJECTED;
                    case WorkflowEndpoints.HistoryCertStatus.EXPIRED:
                        return GPAGUIEnum.HistoryCertStatusDisplay.EXPIRED;
                    case WorkflowEndpoints.HistoryCertStatus.WAITING_FOR_APPROVAL_IN_VNEID:
                        return GPAGUIEnum.HistoryCertStatusDisplay.WAITING_FOR_APPROVAL_IN_VNEID;
                    case WorkflowEndpoints.HistoryCertStatus.GENERATE_SESSION_SUCCESS:
                        return GPAGUIEnum.HistoryCertStatusDisplay.GENERATE_SESSION_SUCCESS;
                    case WorkflowEndpoints.HistoryCertStatus.WAITING_EMAIL_VERIFY:
                        return GPAGUIEnum.HistoryCertStatusDisplay.WAITING_EMAIL_VERIFY;
                    case WorkflowEndpoints.HistoryCertStatus.WAITING_MOBILE_VERIFY:
                        return GPAGUIEnum.HistoryCertStatusDisplay.WAITING_MOBILE_VERIFY;
                    case WorkflowEndpoints.HistoryCertStatus.NOT_VERIFIED:
                        return GPAGUIEnum.HistoryCertStatusDisplay.NOT_VERIFIED;
                    case WorkflowEndpoints.HistoryCertStatus.ALL:
                        return GPAGUIEnum.HistoryCertStatusDisplay.ALL;
                    case WorkflowEndpoints.HistoryCertStatus.UNKNOWN:
                    // New server statuses need a case here too; otherwise they display as UNKNOWN.
                    default:
                        return GPAGUIEnum.HistoryCertStatusDisplay.UNKNOWN;
                }
            }
        }
        #endregion

        /// <summary>
        /// Loại giấy chứng nhận. Ví dụ: Chứng thư số cá nhân, Chứng thư số tổ chức,...
        /// </summary>
        public string? Package { get; set; }
 
        /// <summary>
        /// Loại yêu cầu. Ví dụ: NEW, TERMINATION
        /// </summary>
        public string? RequestType { get; set; }

        /// <summary>
        /// Hiển thị Loại yêu cầu. Ví dụ: NEW, TERMINATION
        /// </summary>
        public GPAGUIEnum.RequestType RequestTypeDisplay
        {
            // Derived from RequestType on each read, with no change notification when RequestType
            // is set.
            get
            {
                // Null or empty skips the ToUpper call below, which would otherwise throw on null.
                if (string.IsNullOrEmpty(RequestType))
                {
                    return GPAGUIEnum.RequestType.UNKNOWN;
                }
                // Only "NEW" (in any letter case) is recognised and maps to CREATE; TERMINATION
                // and every other value currently fall through to UNKNOWN.
                switch (RequestType.ToUpper())
                {
                    case "NEW":
                        return GPAGUIEnum.RequestType.CREATE;
                    default:
                        return GPAGUIEnum.RequestType.UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Số tiền request vào sẽ phải trả cho 1 ngày
        /// </summary>
        public string? Fee { get; set; }

        /// <summary>
        /// Thời hạn của giấy chứng nhận
        /// </summary>
        public string? Duration { get; set; }

        /// <summary>
        /// Người/Tổ chức cung cấp dịch vụ ký số VCSP 
        /// </summary>
        public string? CertProvider { get; set; }

        /// <summary>
        /// Tên hiển thị của giải pháp đăng ký
        /// </summary>
        public string? SigningAppName { get; set; }

        /// <summary>
        /// Key của tên hiển thị trong toàn cục phần mềm
        /// </summary>
        public string? SigningAppNameKey { get; set; }

        /// <summary>
        /// Số thứ tự hiển thị
        /// </summary>
        [ObservableProperty]
        private int _numericalOrder = 1;

        /// <summary>
        /// Thông tin của tổ chức cấp
        /// </summary>
        public IssuerDN IssuerDN { get; set; } = new IssuerDN();

        /// <summary>
        /// Xác định đăng ký mới hay gia hạn
        /// [NULL = SYSTEM]
        /// </summary>
        [ObservableProperty]
        public bool? _isNew;

        /// <summary>
        /// Xác định loại Chứng thư số cá nhân hay Tổ chức
        /// </summary>
        [ObservableProperty]
        private GPAMVVMEnum.CertificateType? _type = GPAMVVMEnum.CertificateType.UNKNOWN;
    }
}
