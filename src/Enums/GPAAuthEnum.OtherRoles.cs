using System.ComponentModel;

namespace ValleVia.Enums
{
    public partial class GPAAuthEnum
    {
        public enum UserRole : int
        {
            PERSONAL = 1,
            ENTERPRISE = 2
        }
        /// <summary>
        /// The numbers do not follow declaration order: NO_PLAN is 46 and the paid levels run from
        /// 11 to 15, so code must compare by name and never assume an order. UNKNOWN_ROLE (0) is
        /// also the default for an uninitialised value.
        /// </summary>
        public enum UserRoleLevel : int
        {
            UNKNOWN_ROLE = 0,
            NO_PLAN = 46,
            LEVEL_1 = 11,
            LEVEL_2 = 12,
            LEVEL_3 = 13,
            LEVEL_4 = 14,
            LEVEL_5 = 15,

        }
        /// <summary>
        /// The descriptions are the labels shown to the user. Members have no explicit numbers, so
        /// inserting a new one shifts every value stored as an integer. TC_BH is the model's
        /// default.
        /// </summary>
        public enum EnterpriseIndustry
        {
            [Description("Tư vấn - Bảo hiểm")]
            TC_BH, //DỊCH VỤ - Tài Chính - Bảo Hiểm
            [Description("Ngân hàng")]
            NHANG, // CÔNG THƯƠNG - Ngân hàng
            [Description("Y tế - Dược")]
            YT_DUOC, //Y TẾ - Dược
            [Description("Giáo dục - Đào tạo")]
            GD_DT, //GIÁO DỤC - Đào Tạo
            [Description("Du lịch - Khách sạn")]
            DL_KS, //DU LỊCH - Khách Sạn
            [Description("Vận tải - Logistics")]
            VT_LG, //VẬN TẢI - Logistics
            [Description("Luật")]
            LUAT, //LUẬT
            [Description("Bất động sản")]
            BDS, //BẤT ĐỘNG SẢN
            [Description("Công nghệ thông tin (Đi vào sản phẩm)")]
            CNTT, //CÔNG NGHỆ THÔNG TIN (Đi vào sản phẩm)
            [Description("Kế toán - Kiểm toán")]
            KE_TOAN, //KẾ TOÁN - Kiểm Toán
            [Description("Khác")]
            KHAC, //KHÁC
        }
        /// <summary>
        /// No explicit values are set, so OWNER is 0 and is also the default; reordering the
        /// members changes the meaning of values that have been saved or sent.
        /// </summary>
        public enum EnterpriseUserType
        {
            OWNER, // Chủ doanh nghiệp
            ADMIN, // Quản trị viên
            USER // Người dùng
        }
    }
}
