/*
 * Lists two horizontal directions; LeftToRight is 0, the default.
 */
namespace ValleVia.Helpers
{
    public enum MarqueeDirection
    {
        LeftToRight,
        RightToLeft
    }
}
