/*
 * Lets a WPF Grid switch between its authored layout and a stacked two-row layout whenever its
 * width falls to or below a threshold. Setting BreakWidth on a Grid hooks its SizeChanged and
 * Loaded events, and both events feed the current width into UpdateLayout. UpdateLayout takes a
 * one-time snapshot of the grid's columns, rows and child placement, then acts only when the
 * small/wide state flips. When small, the first two FrameworkElement children are stacked in one
 * star column and aligned by LeftAlign and RightAlign; when wide, the snapshot is written back.
 * Each flip also plays a slide-and-fade on the second child, and the snapshot and current state
 * are kept in private attached properties on the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValleVia.Helpers
{
    using System.Windows;
    using System.Windows.Media.Animation;
    using ValleVia.Enums;

    public static class GPAGridHelper
    {
        /// <summary>
        /// Alignment given to the first child, and only while the grid is in the small layout; the
        /// STRETCH default maps to HorizontalAlignment.Stretch.
        /// </summary>
        public static readonly DependencyProperty LeftAlignProperty =
            DependencyProperty.RegisterAttached(
                "LeftAlign",
                typeof(GPAGUIEnum.HorizontalAlignMode),
                typeof(GPAGridHelper),
                new PropertyMetadata(GPAGUIEnum.HorizontalAlignMode.STRETCH));

        /// <summary>
        /// Alignment given to the second child while the grid is in the small layout.
        /// </summary>
        public static readonly DependencyProperty RightAlignProperty =
            DependencyProperty.RegisterAttached(
                "RightAlign",
                typeof(GPAGUIEnum.HorizontalAlignMode),
                typeof(GPAGridHelper),
                new PropertyMetadata(GPAGUIEnum.HorizontalAlignMode.STRETCH));

        /// <summary>
        /// The last state UpdateLayout applied. Because it defaults to false, a grid that starts
        /// wider than BreakWidth is left untouched until it first drops to or below it, since
        /// wasSmall and isSmall are then both false.
        /// </summary>
        private static readonly DependencyProperty IsSmallLayoutProperty =
            DependencyProperty.RegisterAttached(
                "IsSmallLayout",
                typeof(bool),
                typeof(GPAGridHelper),
                new PropertyMetadata(false));

        /// <summary>
        /// Width threshold. A value of 0 or less makes UpdateLayout return at once, so the grid
        /// keeps whatever layout it currently has.
        /// </summary>
        public static readonly DependencyProperty BreakWidthProperty =
            DependencyProperty.RegisterAttached(
                "BreakWidth",
                typeof(double),
                typeof(GPAGridHelper),
                new PropertyMetadata(0d, OnBreakWidthChanged));

        /// <summary>
        /// Per-grid snapshot of the authored layout; it stays null until the first UpdateLayout
        /// call with a positive BreakWidth.
        /// </summary>
        private static readonly DependencyProperty OriginalLayoutStateProperty =
            DependencyProperty.RegisterAttached(
                "OriginalLayoutState",
                typeof(OriginalLayoutState),
                typeof(GPAGridHelper),
                new PropertyMetadata(null));

        public static GPAGUIEnum.HorizontalAlignMode GetLeftAlign(DependencyObject obj)
            => (GPAGUIEnum.HorizontalAlignMode)obj.GetValue(LeftAlignProperty);

        public static void SetLeftAlign(DependencyObject obj, GPAGUIEnum.HorizontalAlignMode value)
            => obj.SetValue(LeftAlignProperty, value);

        public static GPAGUIEnum.HorizontalAlignMode GetRightAlign(DependencyObject obj)
            => (GPAGUIEnum.HorizontalAlignMode)obj.GetValue(RightAlignProperty);

        public static void SetRightAlign(DependencyObject obj, GPAGUIEnum.HorizontalAlignMode value)
            => obj.SetValue(RightAlignProperty, value);

        private static bool GetIsSmallLayout(DependencyObject obj)
            => (bool)obj.GetValue(IsSmallLayoutProperty);

        private static void SetIsSmallLayout(DependencyObject obj, bool value)
            => obj.SetValue(IsSmallLayoutProperty, value);

        public static double GetBreakWidth(DependencyObject obj)
            => (double)obj.GetValue(BreakWidthProperty);

        public static void SetBreakWidth(DependencyObject obj, double value)
            => obj.SetValue(BreakWidthProperty, value);

        private static OriginalLayoutState GetOriginalLayoutState(DependencyObject obj)
            => (OriginalLayoutState)obj.GetValue(OriginalLayoutStateProperty);

        private static void SetOriginalLayoutState(DependencyObject obj, OriginalLayoutState value)
            => obj.SetValue(OriginalLayoutStateProperty, value);

        private static void OnBreakWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // BreakWidth on anything other than a Grid is stored but has no effect.
            if (d is not Grid grid)
                return;

            // Removing before adding keeps exactly one subscription per event even if BreakWidth
            // changes many times. Changing BreakWidth does not itself relayout; that waits for the
            // next SizeChanged or Loaded.
            grid.SizeChanged -= Grid_SizeChanged;
            grid.SizeChanged += Grid_SizeChanged;

            grid.Loaded -= Grid_Loaded;
            grid.Loaded += Grid_Loaded;
        }

        private static void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is not Grid grid)
                return;

            UpdateLayout(grid, e.NewSize.Width);
        }

        private static void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not Grid grid)
                return;

            // Uses ActualWidth on Loaded so a grid first shown already narrow is stacked without
            // waiting for a resize.
            UpdateLayout(grid, grid.ActualWidth);
        }

        private static void UpdateLayout(Grid grid, double width)
        {
            double breakWidth = GetBreakWidth(grid);
            if (breakWidth <= 0)
                return;

            // The snapshot must exist before any definitions are cleared. It is taken only once,
            // so it reflects the layout at the first update, and later edits to the definitions
            // are not captured.
            SaveOriginalLayout(grid);

            // With BreakWidth 600, a width of 600 counts as small and 601 counts as wide.
            bool isSmall = width <= breakWidth;
            bool wasSmall = GetIsSmallLayout(grid);

            if (wasSmall == isSmall)
                return;

            // The state is recorded before the child count check, so with fewer than two children
            // the flip is remembered but nothing is rearranged or animated.
            SetIsSmallLayout(grid, isSmall);

            // Only FrameworkElement children count, in Children order. Any further children keep
            // their Row and Column values, which Grid clamps into the new single column and two
            // rows.
            var children = grid.Children.OfType<FrameworkElement>().ToList();
            if (children.Count < 2)
                return;

            var leftalign = children[0];
            var rightalign = children[1];

            if (isSmall)
            {
                // Clearing drops the authored proportions; the only way back is the snapshot.
                grid.ColumnDefinitions.Clear();
                grid.RowDefinitions.Clear();

                // Single full-width column
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });

                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                // Leftalign → row 0
                Grid.SetRow(leftalign, 0);
                Grid.SetColumn(leftalign, 0);
                // Explicit spans of 1 keep each child in its own cell whatever its authored spans
                // were.
                Grid.SetRowSpan(leftalign, 1);
                Grid.SetColumnSpan(leftalign, 1);

                // Rightalign → row 1
                Grid.SetRow(rightalign, 1);
                Grid.SetColumn(rightalign, 0);
                Grid.SetRowSpan(rightalign, 1);
                Grid.SetColumnSpan(rightalign, 1);

                // Smart sizing
                leftalign.HorizontalAlignment = ToHorizontalAlignment(GetLeftAlign(grid));
                // Only HorizontalAlignment is changed here, but restoring resets VerticalAlignment
                // as well.
                rightalign.HorizontalAlignment = ToHorizontalAlignment(GetRightAlign(grid));

                // The second child animates on both transitions, sliding in from above when it
                // stacks.
                AnimateWrap(rightalign, true);
            }
            else
            {
                // Restore also sets the alignments back, undoing the alignments applied in the small
                // layout.
                RestoreOriginalLayout(grid);

                AnimateWrap(rightalign, false);
            }
        }

        /// <summary>
        /// Holds the snapshot values so the grid can be rebuilt from scratch after its definitions
        /// are cleared.
        /// </summary>
        private sealed class OriginalLayoutState
        {
            public List<ColumnState> Columns { get; } = new();
            public List<RowState> Rows { get; } = new();
            /// <summary>
            /// Keyed by element instance. Children added after the snapshot are not in it, so a
            /// restore leaves their attached values as they are.
            /// </summary>
            public Dictionary<FrameworkElement, ChildState> Children { get; } = new();
        }

        private sealed class ColumnState
        {
            public GridLength Width { get; set; }
            public double MinWidth { get; set; }
            public double MaxWidth { get; set; }
        }

        private sealed class RowState
        {
            public GridLength Height { get; set; }
            public double MinHeight { get; set; }
            public double MaxHeight { get; set; }
        }

        private sealed class ChildState
        {
            public int Row { get; set; }
            public int Column { get; set; }
            public int RowSpan { get; set; }
            public int ColumnSpan { get; set; }
            public HorizontalAlignment HorizontalAlignment { get; set; }
            public VerticalAlignment VerticalAlignment { get; set; }
        }

        private static void SaveOriginalLayout(Grid grid)
        {
            // The early return makes the snapshot write-once for the life of the grid.
            if (GetOriginalLayoutState(grid) != null)
                return;

            var state = new OriginalLayoutState();

            foreach (ColumnDefinition col in grid.ColumnDefinitions)
            {
                state.Columns.Add(new ColumnState
                {
                    Width = col.Width,
                    MinWidth = col.MinWidth,
                    MaxWidth = col.MaxWidth
                });
            }

            foreach (RowDefinition row in grid.RowDefinitions)
            {
                state.Rows.Add(new RowState
                {
                    Height = row.Height,
                    MinHeight = row.MinHeight,
                    MaxHeight = row.MaxHeight
                });
            }

            foreach (FrameworkElement child in grid.Children.OfType<FrameworkElement>())
            {
                state.Children[child] = new ChildState
                {
                    Row = Grid.GetRow(child),
                    Column = Grid.GetColumn(child),
                    RowSpan = Grid.GetRowSpan(child),
                    ColumnSpan = Grid.GetColumnSpan(child),
                    HorizontalAlignment = child.HorizontalAlignment,
                    VerticalAlignment = child.VerticalAlignment
                };
            }

            SetOriginalLayoutState(grid, state);
        }

        private static void RestoreOriginalLayout(Grid grid)
        {
            var state = GetOriginalLayoutState(grid);
            // With no snapshot the grid is left as it is.
            if (state == null)
                return;

            // Restore columns
            grid.ColumnDefinitions.Clear();
            foreach (var col in state.Columns)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = col.Width,
                    MinWidth = col.MinWidth,
                    MaxWidth = col.MaxWidth
                });
            }

            // Restore rows
            grid.RowDefinitions.Clear();
            foreach (var row in state.Rows)
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = row.Height,
                    MinHeight = row.MinHeight,
                    MaxHeight = row.MaxHeight
                });
            }

            // Restore children positions
            foreach (var kvp in state.Children)
            {
                var child = kvp.Key;
                var childState = kvp.Value;

                Grid.SetRow(child, childState.Row);
                Grid.SetColumn(child, childState.Column);
                Grid.SetRowSpan(child, childState.RowSpan);
                Grid.SetColumnSpan(child, childState.ColumnSpan);
                child.HorizontalAlignment = childState.HorizontalAlignment;
                child.VerticalAlignment = childState.VerticalAlignment;
            }
        }

        /// <summary>
        /// Replaces the element's RenderTransform on every call, so any transform it already had is
        /// discarded. The slide starts at -20 (above) when stacking and at +20 (below) when
        /// widening, easing out to 0 over 220 ms while opacity fades in from 0 to 1.
        /// </summary>
        private static void AnimateWrap(UIElement element, bool isSmall)
        {
            // Ensure the element can be animated
            var translate = new TranslateTransform();
            element.RenderTransform = translate;
            element.RenderTransformOrigin = new Point(0.5, 0.5);

            var storyboard = new Storyboard();

            var slideAnim = new DoubleAnimation
            {
                From = isSmall ? -20 : 20,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(220),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            Storyboard.SetTarget(slideAnim, element);
            Storyboard.SetTargetProperty(
                slideAnim,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

            var fadeAnim = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(220)
            };

            Storyboard.SetTarget(fadeAnim, element);
            Storyboard.SetTargetProperty(
                fadeAnim,
                new PropertyPath("Opacity"));

            storyboard.Children.Add(slideAnim);
            storyboard.Children.Add(fadeAnim);

            // With the default HoldEnd fill behavior, Opacity and Y stay held by the animation at
            // 1 and 0 after it ends.
            storyboard.Begin();
        }

        private static HorizontalAlignment ToHorizontalAlignment(GPAGUIEnum.HorizontalAlignMode mode)
        {
            // STRETCH and any other value fall through to Stretch.
            return mode switch
            {
                GPAGUIEnum.HorizontalAlignMode.LEFT => HorizontalAlignment.Left,
                GPAGUIEnum.HorizontalAlignMode.CENTER => HorizontalAlignment.Center,
                GPAGUIEnum.HorizontalAlignMode.RIGHT => HorizontalAlignment.Right,
                _ => HorizontalAlignment.Stretch,
            };
        }
    }
}
