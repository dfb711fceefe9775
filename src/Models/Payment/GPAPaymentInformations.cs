/*
 * Carries the bank and payment-method details of one payment as settable text properties, and
 * derives a short prefix from the bank name.
 */
using System.Text.RegularExpressions;

namespace ValleVia.Models.Payment
{
	public class GPAPaymentInformations
	{
		public int? Id { get; set; } = 1;

		public string BankIcon { get; set; }

		public string BankIconFull { get; set; }

		public string BankIconScaleX { get; set; } = "1.5";
		public string BankIconScaleY { get; set; } = "1.5";

		public string BankName { get; set; }

		public string BankNamePrefix
		{
			get
			{
				if (string.IsNullOrEmpty(BankName)) return string.Empty;

				// The lazy match takes only the first bracketed part, so "Bank (ABC) Ltd (X)"
				// gives "ABC"; a name without brackets gives an empty string.
				Match match = Regex.Match(BankName, @"\((.*?)\)");
				string value = match.Success ? match.Groups[1].Value : "";

				return value;
			}
		}

		public string BankNameAPI { get; set; }

		public string BankCode { get; set; }

		public string BankAccountPrefixVAAPI { get; set; }

		public string BankAccountIdAPI { get; set; }

		public string BankAccountNumber { get; set; }

		public string BankBeneficiary { get; set; }

		public string BankPaymentReference { get; set; }

		public string PayMethodIcon { get; set; }

		public string PayMethodName { get; set; }
	}
}
