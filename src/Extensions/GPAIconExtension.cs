using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace ValleVia.Extensions;

[MarkupExtensionReturnType(typeof(ImageSource))]
public class GPAIconExtension : MarkupExtension
{
    #region Constructor / Destructor
    public GPAIconExtension()
    {
    }

    public GPAIconExtension(string key) => Key = key;
    #endregion

    #region Properties
    public string? Key { get; set; }
    public Brush? Brush { get; set; }
    #endregion

    #region Methods
    /// <summary>
    /// Returns null for a missing key or for a resource that is not a DrawingImage wrapping a
    /// DrawingGroup.
    /// </summary>
    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        if (string.IsNullOrWhiteSpace(Key)) return null;

        // Get the DrawingImage from Application resources
        if (Application.Current.TryFindResource(Key) is not DrawingImage drawingImage || drawingImage.Drawing is not DrawingGroup originalGroup) return null;

        // Clone the DrawingGroup so we don't modify the global resource
        DrawingGroup newGroup = originalGroup.Clone();

        // Find the first GeometryDrawing (only if exactly one exists)
        int geometryCount = 0;
        GeometryDrawing? geometryDrawing = null;

        // Only direct children are counted; GeometryDrawings nested in subgroups are never
        // recoloured.
        foreach (Drawing child in newGroup.Children)
        {
            if (child is GeometryDrawing gd)
            {
                geometryCount++;
                if (geometryCount == 1) geometryDrawing = gd;
            }

            // Stop if more than one found, no replacement needed
            if (geometryCount > 1)
            {
                break;
            }
        }

        // Only replace if exactly one GeometryDrawing exists
        if (geometryCount == 1 && geometryDrawing != null && Brush != null)
        {
            // The brush is set on the clone, so other users of the shared resource keep their
            // colours.
            geometryDrawing.Brush = Brush;
        }

        // Return a new DrawingImage with the modified clone
        return new DrawingImage(newGroup);
    }
    #endregion
}
