namespace ValleVia.PipeServer.Handle.VCSP
{
    /// <summary>
    /// Unsigned 32-bit codes sent back to signing requests; zero is the only success value.
    /// </summary>
    public enum VcspKspErrorCode : uint
    {
        SUCCESS = 0x00000000,             // Thành công
        /// <summary>
        /// Error codes start at 0x3E8 (1000) and rise by one.
        /// </summary>
        SIGN_FAIL = 0x000003E8,           // Chữ ký thất bại
        INTERNAL_ERROR = 0x000003E9,      // Lỗi nội bộ
        SIGN_TIMEOUT = 0x000003EA,        // Hết thời gian chờ
        SIGN_REJECTED = 0x000003EB,       // Người dùng từ chối
    }
}
