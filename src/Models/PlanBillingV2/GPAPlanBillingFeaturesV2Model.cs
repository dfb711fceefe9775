/*
 * Describes one feature row: the icon name, whether the icon shows, a brush and the text. By
 * default a row shows the checkmark icon with the success brush, and callers replace these to mark
 * a feature as not supported.
 */
using System.Windows.Media;
using ValleVia.Helpers;

namespace ValleVia.Models.PlanBillingV2
{
    public class GPAPlanBillingFeaturesV2Model
    {
        public const string ICON_NAME_CHECKMARK32 = @"Checkmark32";
        public const string ICON_NAME_DISMISS32 = @"Dismiss32";
        public const string COLOR_KEY_BRUSH_SUPORT = @"GPAStatusSuccessBrush";
        public const string COLOR_KEY_BRUSH_NOT_SUPPORTED = @"GPAStatusErrorBrush";

        public string IconName { get; set; } = ICON_NAME_CHECKMARK32;

        public bool IsVisibleIcon { get; set; } = true;

        /// <summary>
        /// The brush is looked up by resource key when each instance is constructed, not when the
        /// row is displayed.
        /// </summary>
        public Brush ColorBrush { get; set; } = GPAHelper.GetBrushByResouceKey(COLOR_KEY_BRUSH_SUPORT);

        public string Content { get; set; } = string.Empty;
    }
}
