/*
 * Groups the app's enumerations as nested types of a partial class, so callers write names such as
 * GPAAuthEnum.AuthClosedType.Status. Members of AuthClosedType carry System.ComponentModel
 * Description attributes that hold user-facing Vietnamese messages.
 */
using System.ComponentModel;

namespace ValleVia.Enums
{
    public partial class GPAAuthEnum
    {
        public enum WrapMode
        {
            NoWrap,
            Wrap,
            WrapWithOverflow,
            Ellipsis
        }
        public enum AppWindowType
        {
            MainWindow,
            SignInWindow,
            ConsentWindow,
        }
        public enum InitialState
        {
            CLOSED,
            MINIMIZED,
            SHOW
        }
        public enum AuthClosedType
        {
            /// <summary>
            /// Each close reason has a fixed integer value, so stored or transmitted numbers keep
            /// their meaning if members are reordered. NonClose has an empty description, so it
            /// carries no message.
            /// </summary>
            [Description("")]
            NonClose = 0,
            [Description("Hệ thống cập nhật thông tin kết nối.\nVui lòng đăng nhập lại")]
            FromLogout = 1,
            [Description("Ứng dụng ngừng hoạt động.\nVui lòng đăng nhập lại để tiếp tục sử dụng")]
            FromSessionTimeout = 2,
            /// <summary>
            /// FromServerReLogin has the same message text as FromLogout.
            /// </summary>
            [Description("Hệ thống cập nhật thông tin kết nối.\nVui lòng đăng nhập lại")]
            FromServerReLogin = 3,
            [Description("Bạn đã đăng nhập vào ứng dụng trên thiết bị khác.\nVui lòng đăng nhập lại để tiếp tục sử dụng!")]
            HasLoginOnOther = 4,
            [Description("Phiên đăng nhập hết hạn. Vui lòng đăng nhập lại")]
            FromSessionExpired = 5,
            [Description("Phiên đăng nhập bị lỗi, vui lòng đăng nhập lại")]
            FromLoginFailure = 6,
            [Description("Vui lòng đăng nhập lại")]
            AccountIsActive = 7,
        }
        public enum SettingsGroupType
        {
            Account,
            OCR,
            App,
            ADMIN,
        }
        /// <summary>
        /// Status values are pinned to 0, 1 and 2.
        /// </summary>
        public enum Status
        {
            PROCESSING = 0,
            APPROVED = 1,
            REJECTED = 2
        }
    }
}
