namespace ValleVia.Constants
{
    /// <summary>
    /// Names for locating log files: the environment variable to read, and the root and sub folder
    /// names beneath it.
    /// </summary>
    public class GPALogConstants
    {
        /// <summary>
        /// Biến môi trường.
        /// </summary>
        public const string ENVIRONMENT_LOG_NAME = "LOG_FOLDER";

        /// <summary>
        /// Tên thư mục log gốc.
        /// </summary>
        public const string ROOT_LOG_DIRECTORY_NAME = "GoPaperlessAgent";

        /// <summary>
        /// Tên thư mục chứa thông tin log của công ty.
        /// </summary>
        public const string SUB_LOG_DIRECTORY_NAME = "Logs";
    }

}
