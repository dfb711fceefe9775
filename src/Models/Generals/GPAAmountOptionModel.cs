/*
 * Wraps a long amount and shows it as culture-formatted text with thousand separators and no
 * decimals.
 */
namespace ValleVia.Models.Generals
{
	public class GPAAmountOptionModel
	{
		public long Value { get; set; }
		public string Display => Value.ToString("N0");
	}
}
