/*
 * Adds an extension that lazily walks a WPF visual tree depth first and yields every descendant of
 * a given type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ValleVia.Extensions {
    public static class GPAVisualTreeHelperExtensions {
        /// <summary>
        /// Find all children element 
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject {
            // A null root yields an empty sequence instead of throwing.
            if (depObj != null) {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++) {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T result) {
                        yield return result;
                    }

                    // The walk continues below a matching child, so nested matches are returned
                    // too, each parent before its descendants.
                    foreach (T childOfChild in child.FindVisualChildren<T>()) {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
