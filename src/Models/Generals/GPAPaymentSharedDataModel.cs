/*
 * Shared state bound by the payment screens. It holds the current message type, the shared models
 * of the certificate and plan-billing dialogs, the bank and payment-method lists, and the QR
 * bitmap. It also exposes fixed SVG icon names. The generated observable properties raise change
 * notifications when reassigned. The icon names are read-only.
 */
using System.Collections.ObjectModel;
using ValleVia.Enums;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Models.Dialogs.PlanBilling;
using ValleVia.Models.Payment;
using ValleVia.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Media.Imaging;

namespace ValleVia.Models.Generals
{
    public partial class GPAPaymentSharedDataModel : ObservableObject
    {
        [ObservableProperty]
        private GPAMVVMEnum.MessageType _messageType = GPAMVVMEnum.MessageType.NONE;
        [ObservableProperty]
        private GPADialogActionCertSharedDataModel _dialogAddCertSharedDataModel;
        [ObservableProperty]
        private GPADialogPlanBillingSharedDataModel _dialogPlanBillingSharedDataModel;
        /// <summary>
        /// Starts null; no collection is created here, so binders see null until one is assigned.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPAPaymentInformations> _bankInfo;
        [ObservableProperty]
        private ObservableCollection<GPAPaymentInformations> _payMethodInfo;
        /// <summary>
        /// Starts null until a QR bitmap is assigned.
        /// </summary>
        [ObservableProperty]
        private BitmapImage _qrImage;
        /// <summary>
        /// Each icon name is the enum member's description, resolved once when the instance is
        /// built; the properties are get-only.
        /// </summary>
        public string Napas247SVGLogoName { get; } = GPAGUIEnum.SvgIconName.NAPAS247.GetDescription();
        public string TimerSVGLogoName { get; } = GPAGUIEnum.SvgIconName.TIMER.GetDescription();
        public string CopySVGLogoName { get; } = GPAGUIEnum.SvgIconName.COPY.GetDescription();
        public string DownloadSVGLogoName { get; } = GPAGUIEnum.SvgIconName.DOWNLOAD.GetDescription();
        public string VNeIDSVGLogoName { get; } = GPAGUIEnum.SvgIconName.VNeID.GetDescription();
        public string MIDSVGLogoName { get; } = GPAGUIEnum.SvgIconName.LOGO_MID.GetDescription();
        public string RefreshSVGLogoName { get; } = GPAGUIEnum.SvgIconName.REFESH.GetDescription();
    }
}
