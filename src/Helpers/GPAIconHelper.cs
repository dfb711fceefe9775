/*
 * Shows a vector drawing from the application resources in an Image, found by resource key and
 * optionally recolored with a brush. Both attached properties share one change callback. Setting
 * either one rebuilds Image.Source from the current values of both, so they can be set in any
 * order. The resource's DrawingGroup is cloned before any brush is applied, which leaves the
 * shared resource unchanged for other images using the same key.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Wpf.Ui.Controls;

namespace ValleVia.Helpers
{
    /// <summary>
    /// 全局图标处理。
    /// </summary>
    public static class GPAIconHelper
    {
        /// <summary>
        /// Together with SvgBrushProperty, this routes changes to OnSvgPropertyChanged. A change
        /// here re-reads the brush too.
        /// </summary>
        public static readonly DependencyProperty SvgKeyProperty =
            DependencyProperty.RegisterAttached("SvgKey", typeof(string), typeof(GPAIconHelper), new PropertyMetadata(default(string), OnSvgPropertyChanged));

        public static readonly DependencyProperty SvgBrushProperty =
            DependencyProperty.RegisterAttached("SvgBrush", typeof(Brush), typeof(GPAIconHelper), new PropertyMetadata(default(Brush), OnSvgPropertyChanged));

        /// <summary>
        /// 设置图标的SVG资源键值。
        /// </summary>
        /// <param name="obj">依赖项对象</param>
        public static void SetSvgKey(DependencyObject obj, string value) => obj.SetValue(SvgKeyProperty, value);

        /// <summary>
        /// 获取图标的SVG资源键值。
        /// </summary>
        /// <param name="obj">依赖项对象</param>
        public static string GetSvgKey(DependencyObject obj) => (string)obj.GetValue(SvgKeyProperty);

        /// <summary>
        /// 设置图标的SVG画刷。
        /// </summary>
        /// <param name="obj">依赖项对象</param>
        /// <param name="value">要设置的画刷值</param>
        public static void SetSvgBrush(DependencyObject obj, Brush value) => obj.SetValue(SvgBrushProperty, value);

        /// <summary>
        /// 获取图标的SVG画刷。
        /// </summary>
        /// <param name="obj">依赖项对象</param>
        public static Brush GetSvgBrush(DependencyObject obj) => (Brush)obj.GetValue(SvgBrushProperty);

        /// <summary>
        /// 当SVG属性发生变化时的处理方法。
        /// </summary>
        private static void OnSvgPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets other than the Image control are ignored.
            if (d is not Image image) return;

            string svgKey = GetSvgKey(image);
            // A blank key returns early and leaves the existing Source in place, so clearing the
            // key does not clear the picture. If the brush is set before the key, the callback
            // also exits here, and the rebuild happens when the key arrives.
            if (string.IsNullOrWhiteSpace(svgKey)) return;

            // The resource must be a DrawingImage that wraps a DrawingGroup. A missing key or any
            // other resource shape returns without touching Source.
            if (Application.Current.TryFindResource(svgKey) is not DrawingImage drawingImage || drawingImage.Drawing is not DrawingGroup drawingGroup) return;

            // 克隆资源防止修改全局共享资源
            var clonedGroup = drawingGroup.Clone();

            // 获取主画刷
            var customBrush = GetSvgBrush(image);
            // With no brush, the clone keeps the resource's original colors.
            if (customBrush is not null) 
            {
                // 应用自定义画刷
                var firstPath = clonedGroup.Children.OfType<GeometryDrawing>().FirstOrDefault();
                if (firstPath != null) 
                {
                    firstPath.Brush = customBrush;
                }
            }

            // Each change wraps a fresh clone in a new DrawingImage.
            image.Source = new DrawingImage(clonedGroup);
        }
    }
}
