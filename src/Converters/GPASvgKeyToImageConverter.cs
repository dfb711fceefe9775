/*
 * Builds a recolored icon for a multi-binding. The first bound value names a DrawingImage
 * resource. The optional second value supplies a brush, either directly, as a color string or as a
 * resource key. The resource's root DrawingGroup is cloned so the shared resource stays untouched,
 * and when the clone has exactly one direct GeometryDrawing child, that drawing takes the brush. A
 * failed lookup or a non-group drawing yields null, later failures fall back to the uncolored
 * clone, and the designer gets a gray placeholder square.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ValleVia.Converters
{
    public class GPASvgKeyToImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The designer has no application resources loaded, so a fixed 20 by 20 gray square is
            // returned before any bound value is read.
            if (DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
            {
                return new DrawingImage(new GeometryDrawing(Brushes.LightGray, new Pen(Brushes.Gray, 1), Geometry.Parse("M0,0 L20,0 20,20 0,20 Z")));
            }

            // A missing or null first value leaves the key null, which ends the conversion with
            // null after the brush has been worked out.
            string? svgKey = values.Length > 0 ? values[0]?.ToString() : null;

            System.Windows.Media.Brush? defaultColorBrush = null;
            if (values.Length > 1)
            {
                if (values[1] is Brush brushFromValues)
                {
                    defaultColorBrush = brushFromValues;
                }
                else if (values[1] is string stringFromValues)
                {
                    if (!string.IsNullOrEmpty(stringFromValues))
                    {
                        // Strings starting with '#' or made only of letters, such as "#FF0000" or
                        // "Red", are parsed as colors, and anything else, such as "Accent.Brush",
                        // is looked up as a resource. An unknown letters-only name throws inside
                        // the converter, the exception is swallowed and no brush is used, so such
                        // a string is never tried as a resource key.
                        if (stringFromValues.StartsWith("#") || System.Text.RegularExpressions.Regex.IsMatch(stringFromValues, @"^[A-Za-z]+$"))
                        {
                            try
                            {
                                defaultColorBrush = (Brush?)new BrushConverter().ConvertFromString(stringFromValues);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            var resource = System.Windows.Application.Current?.TryFindResource(stringFromValues);
                            if (resource is Brush res) defaultColorBrush = res;
                        }
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(svgKey)) return null;

            DrawingImage? resolved = System.Windows.Application.Current?.TryFindResource(svgKey) as DrawingImage;
            // Only images whose root drawing is a DrawingGroup are handled; an unknown key, a
            // resource that is not a DrawingImage, or a single-drawing image gives null.
            if (resolved?.Drawing is not DrawingGroup originalGroup)
                return null;

            DrawingGroup group;
            try
            {
                // The clone is a separate, modifiable copy, so setting a child's brush below does
                // not alter the resource shared by every other user of the key.
                group = originalGroup.Clone();
            }
            catch (Exception)
            {
                return null;
            }

            // Without a usable brush the icon keeps its own colors.
            if (defaultColorBrush == null)
            {
                return new DrawingImage(group);
            }

            // A frozen brush, such as one from Brushes or a frozen resource, is replaced by an
            // unfrozen copy of its current value; if copying fails, black is used instead.
            if (defaultColorBrush.IsFrozen)
            {
                try
                {
                    defaultColorBrush = defaultColorBrush.CloneCurrentValue();
                }
                catch
                {
                    defaultColorBrush = Brushes.Black;
                }
            }

            // Only direct children are counted, so geometries inside nested groups are not seen;
            // all that matters is whether exactly one is present.
            int geometryCount = 0;
            GeometryDrawing? onlyGeometry = null;
            try
            {
                foreach (var child in group.Children)
                {
                    if (child is GeometryDrawing gd)
                    {
                        geometryCount++;
                        if (geometryCount == 1) onlyGeometry = gd;
                    }
                    if (geometryCount > 1) break; // stop scanning early
                }
            }
            catch (Exception)
            {
                return new DrawingImage(group);
            }

            // Icons with no direct geometry or with several keep their original colors, so
            // recoloring applies to single-shape icons only.
            if (geometryCount == 1 && onlyGeometry != null)
            {
                bool hasTranslate = false;
                try
                {
                    HasTranslateTransform(onlyGeometry.Geometry.Transform);
                }
                catch (Exception)
                {
                    hasTranslate = false;
                }

                if (!hasTranslate)
                {
                    try
                    {
                        // The brush replaces the fill of the cloned geometry, not of the
                        // resource's own drawing.
                        onlyGeometry.Brush = defaultColorBrush;
                    }
                    catch (Exception)
                    {
                        // ignore brush assignment failure and return the clone
                    }
                }
                return new DrawingImage(group);
            }

            return new DrawingImage(group);
        }

        /// <summary>
        /// Only one-way binding is supported; converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotImplementedException();

        /// <summary>
        /// Reports whether a transform moves content: a TranslateTransform, one nested at any depth
        /// inside a TransformGroup, or a MatrixTransform whose offset is not near zero. Every other
        /// transform type returns false.
        /// </summary>
        private static bool HasTranslateTransform(System.Windows.Media.Transform? transform)
        {
            if (transform == null) return false;
            if (transform is TranslateTransform) return true;
            if (transform is TransformGroup group)
            {
                foreach (var child in group.Children)
                {
                    if (HasTranslateTransform(child)) return true;
                }
            }
            if (transform is MatrixTransform matrixTransform)
            {
                var matrix = matrixTransform.Matrix;
                // For example, offsets of (0.0000005, 0) count as no translation, while (0.5, 0)
                // counts as one.
                if (!DoubleUtil.AreClose(matrix.OffsetX, 0) || !DoubleUtil.AreClose(matrix.OffsetY, 0))
                    return true;
            }
            return false;
        }

        private static class DoubleUtil
        {
            /// <summary>
            /// Absolute tolerance for comparing offsets; differences below one millionth are
            /// treated as equal.
            /// </summary>
            private const double Epsilon = 1e-6;
            public static bool AreClose(double a, double b) => Math.Abs(a - b) < Epsilon;
        }
    }
}
