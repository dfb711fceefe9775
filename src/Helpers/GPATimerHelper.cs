/*
 * Holds wait durations as integer constants in two groups, milliseconds and whole seconds, plus a
 * helper that converts a day count to seconds. The constants need no instance; callers read them
 * directly from the class.
 */
#nullable disable
namespace ValleVia.Helpers
{
    /// <summary>
    /// Chứa các hăng số được dùng trong xây dựng time đếm đợi.
    /// </summary>
    public class GPATimerHelper
  {
		/// <summary>
		/// Values in this group are milliseconds, from 100 up to 180000, which is three minutes.
		/// </summary>
		public const int WAIT_TIEM_100MS = 100;
		public const int WAIT_TIEM_200MS = 200;
		public const int WAIT_TIEM_300MS = 300;
		public const int WAIT_TIEM_400MS = 400;
		public const int WAIT_TIEM_500MS = 500;
		public const int WAIT_TIEM_1KMS = 1000;
		public const int WAIT_TIEM_2KMS = 2000;
		public const int WAIT_TIEM_3KMS = 3000;
		public const int WAIT_TIEM_4KMS = 4000;
		public const int WAIT_TIEM_5KMS = 5000;
		public const int WAIT_TIEM_10KMS = 10000;
		public const int WAIT_TIEM_15KMS = 15000;
		public const int WAIT_TIEM_20KMS = 20000;
		public const int WAIT_TIEM_25KMS = 25000;
		public const int WAIT_TIEM_30KMS = 30000;
		public const int WAIT_TIEM_35KMS = 35000;
		public const int WAIT_TIEM_40KMS = 40000;
		public const int WAIT_TIEM_45KMS = 45000;
		public const int WAIT_TIEM_50KMS = 50000;
		public const int WAIT_TIEM_55KMS = 55000;
		public const int WAIT_TIEM_60KMS = 60000;
		public const int WAIT_TIEM_65KMS = 65000;
		public const int WAIT_TIEM_70KMS = 70000;
		public const int WAIT_TIEM_75KMS = 75000;
		public const int WAIT_TIEM_80KMS = 80000;
		public const int WAIT_TIEM_85KMS = 85000;
		public const int WAIT_TIEM_90KMS = 90000;
		public const int WAIT_TIEM_95KMS = 95000;
		public const int WAIT_TIEM_100KMS = 100000;
		public const int WAIT_TIEM_120KMS = 120000;
		public const int WAIT_TIEM_180KMS = 180000;
		/// <summary>
		/// Đây là đơn vị để đi chung với l ogic chạy INT.
		/// </summary>
		public const int WAIT_TIEM_1SEC = 1;
		/// <summary>
		/// This continues the seconds group started by WAIT_TIEM_1SEC, so these numbers are whole
		/// seconds, not milliseconds; 3600 is one hour.
		/// </summary>
		public const int WAIT_TIEM_2SEC = 2;
		public const int WAIT_TIEM_3SEC = 3;
		public const int WAIT_TIEM_5SEC = 5;
		public const int WAIT_TIEM_10SEC = 10;
		public const int WAIT_TIEM_15SEC = 15;
		public const int WAIT_TIEM_20SEC = 20;
		public const int WAIT_TIEM_25SEC = 25;
		public const int WAIT_TIEM_30SEC = 30;
		public const int WAIT_TIEM_60SEC = 60;
		public const int WAIT_TIEM_120SEC = 120;
		public const int WAIT_TIEM_180SEC = 180;
		public const int WAIT_TIEM_300SEC = 300;
		public const int WAIT_TIEM_330SEC = 330;
		public const int WAIT_TIEM_600SEC = 600;
		public const int WAIT_TIEM_900SEC = 900;
		public const int WAIT_TIEM_3600SEC = 3600;

        /// <summary>
        /// Logger is an instance field, so the static DaysToSeconds cannot use it, and each
        /// GPATimerHelper object holds its own reference.
        /// </summary>
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPATimerHelper)));

        /// <summary>Chuyển số ngày sang số giây tương ứng</summary>
        public static long DaysToSeconds(int days)
        {
            // Zero or negative input is raised to one day, so the result is never below 86400; for
            // example, -5 gives 86400.
            if (days <= 0) days = 1;
            // The cast to long comes before multiplying so large day counts don't overflow int;
            // for example, 30 days gives 2592000.
            return (long)days * 24 * 60 * 60;
        }
	}
}
