using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Auth;

namespace ValleVia.Models.Controls.Auth
{
    public partial class GPAAuthSharedDataModel : ObservableObject
    {
        // Danh sách tài khoản đã đăng nhập
        [ObservableProperty]
        private ObservableCollection<GPAAccountInfoModel> _personalAccounts = [];

        // Danh sách tài khoản đã đăng nhập trong Doanh Nghiệp (Tổ Chức)
        [ObservableProperty]
        private ObservableCollection<GPAAccountInfoModel> _enterpriseAccounts = [];

        // Tài khoản hiện tại
        [ObservableProperty]
        private GPAAccountInfoModel _currentAccount = new GPAAccountInfoModel();

        // Tài khoản cache
        [ObservableProperty]
        private GPAAccountInfoModel _cacheAccount;

        // Thông in khi đọc thẻ 
        // Thẻ mặt trước/sau
        [ObservableProperty]
        private GPAReadCardInformationModel _readCardInformation = new GPAReadCardInformationModel();

        // Đăng nhập bằng Window Hello
        [ObservableProperty]
        private bool? _isLoginWithWindowHello = false;

        // Đăng nhập giấy mời Hợp tác toàn phần
        [ObservableProperty]
        private bool? _isEnterpriseInvitation = false;

        // Values kept under a name during sign-in, such as the type name of a pending request.
        private readonly System.Collections.Generic.Dictionary<string, string> _values = [];

        public string GetValue(string? key) => key is not null && _values.TryGetValue(key, out var value) ? value : string.Empty;




        // SVG Showing text enum

        [ObservableProperty]
        private string _windowHelloSVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.WINDOW_HELLO);

        /// <summary>
        /// Each icon name is the Description of a GPAGUIEnum.SvgIconName member, read once when
        /// this model is constructed. Changing an enum description changes the name bound here.
        /// These strings are not recomputed later unless a property is reassigned, which raises
        /// change notification through the generated setter.
        /// </summary>
        [ObservableProperty]
        private string _windowHelloPINSVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.WINDOW_HELLO_PIN);

        /// <summary>
        /// This icon is shown separately from the PIN icon, so each Windows Hello login option has
        /// its own icon name.
        /// </summary>
        [ObservableProperty]
        private string _windowHelloFingerprintSVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.WINDOW_HELLO_FINGERPRINT);

        /// <summary>
        /// The generated property is NexArrowSVGLogoName. Bindings must use that spelling.
        /// </summary>
        [ObservableProperty]
        private string _nexArrowSVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.NEXT_ARROW);

        [ObservableProperty]
        private string _midSVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.LOGO_MID);

        /// <summary>
        /// This holds the description of SvgIconName.GOOGLE. The generated property is
        /// GgSVGLogoName.
        /// </summary>
        [ObservableProperty]
        private string _ggSVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.GOOGLE);

        [ObservableProperty]
        private string _vneidSVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.VNeID);

        /// <summary>
        /// This holds the description of SvgIconName.LOGO_GOPAPERLESS, so it changes whenever that
        /// enum description changes.
        /// </summary>
        [ObservableProperty]
        private string _goPaperlessSVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.LOGO_GOPAPERLESS);

    }
}
