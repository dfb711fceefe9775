/*
 * One pager entry: a page number or an ellipsis, plus whether it is the current page.
 */
namespace ValleVia.Models.Generals
{
    public class GPAPageItemModel
    {
        public int Number { get; set; }  // = -1 means "..."
        public bool IsCurrent { get; set; }

        public override string ToString() => Number == -1 ? "..." : Number.ToString();
    }
}
