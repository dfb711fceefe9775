using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using Wpf.Ui.Controls;
using TextBlock = Wpf.Ui.Controls.TextBlock;

namespace ValleVia.Helpers
{
    public static class GPATextBlockHelper // tells the class it only contains static members such as methods and properties
    {
        public static readonly DependencyProperty AutoWrapWidthProperty = DependencyProperty.RegisterAttached( // its an extention property, used to auto update control widths
            "AutoWrapWidth", // Attached Property name
            typeof(bool), // Type
            typeof(GPATextBlockHelper), //Owner
            new PropertyMetadata(false, OnAutoWrapWidthChanged) // default value; what happens when changed
        );

        private static readonly DependencyProperty IconRefreshPendingProperty = DependencyProperty.RegisterAttached( // exists to coalesce multiple icon refresh requests into one queued refresh
            "IconRefreshPending",
            typeof(bool),
            typeof(GPATextBlockHelper),
            new PropertyMetadata(false));

        public static readonly DependencyProperty SymbolIconProperty = DependencyProperty.RegisterAttached(
            "SymbolIcon",
            typeof(SymbolIcon),
            typeof(GPATextBlockHelper),
            new PropertyMetadata(null, OnSymbolIconChanged)
        );

        public static readonly DependencyProperty IconPositionProperty = DependencyProperty.RegisterAttached(
            "IconPosition",
            typeof(GPAIconPosition),
            typeof(GPATextBlockHelper),
            new PropertyMetadata(GPAIconPosition.Left, OnIconOptionChanged)
        );

        public static readonly DependencyProperty IconSpacingProperty = DependencyProperty.RegisterAttached(
            "IconSpacing",
            typeof(double),
            typeof(GPATextBlockHelper),
            new PropertyMetadata(10.0, OnIconOptionChanged)
        );

        private static readonly DependencyProperty IconHostProperty = DependencyProperty.RegisterAttached(
            "IconHost",
            typeof(Grid),
            typeof(GPATextBlockHelper),
            new PropertyMetadata(null)
        );

        public enum GPAIconPosition
        {
            Left,
            Right
        }

        public static readonly DependencyProperty IconForegroundProperty = DependencyProperty.RegisterAttached(
            "IconForeground",
            typeof(Brush), // generic type for colours and brushes
            typeof(GPATextBlockHelper),
            new PropertyMetadata(null, OnIconForegroundChanged)
        );

        /// <summary>
        /// Helper function to calculate ideal wrap width using common formatted-text sizing practices.
        /// </summary>
        /// <param name="text">
        /// How large the actual text itself is after being formated according to the properties of <paramref name="reference"/>,
        /// even before wrapping time comes in to play
        /// </param>
        /// <param name="reference">
        /// Used for properties: FontFamily; FontSize; FontStyle; FontWeight
        /// </param>
        /// <param name="maxWidth">
        /// The maximum usable width.
        /// </param>
        /// <param name="padding">
        /// Any extra space the control may need to cater for, i.e. any margins / padding
        /// </param>
        /// <returns>
        /// Math.Min(used text width, maxWidth) <br />
        /// which tells the caller how much horizontal space they should assign to the control and
        /// if more is added or removed, to wrap or expand to fit the rest of the words available in the string.<br /><br />
        /// TL;DR : returns ideal width to tell the control how much space it requires to display the text properly
        /// </returns>
        public static double CalculateWrapWidth(
            string text,
            TextBlock reference,
            double maxWidth = 300,
            double padding = 12)
        {
            // MaxTextWidth is passed here too, so text longer than maxWidth wraps during
            // measurement and the measured width stays at or below maxWidth.
            Size size = MeasureText(
                text,
                reference.FontFamily,
                reference.FontSize,
                reference.FontStyle,
                reference.FontWeight,
                maxWidth
            );

            // Padding is added before clamping, so maxWidth is a hard ceiling: a 150 wide text
            // gives 162, but a 295 wide text gives 300, not 307.
            return Math.Min(size.Width + padding, maxWidth);
        }

        
        /* get and set little holders for value of attached property (true/false) */
        public static bool GetAutoWrapWidth(TextBlock obj)
            => (bool)obj.GetValue(AutoWrapWidthProperty);

        public static void SetAutoWrapWidth(TextBlock obj, bool value)
            => obj.SetValue(AutoWrapWidthProperty, value);

        private static void OnAutoWrapWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBlock tb)
                return;

            if (!(bool)e.NewValue)
                return;

            void Update()
            {
                // Skip if no text
                if (string.IsNullOrEmpty(tb.Text))
                    return;
                // Wrapping has to be on so that text wider than the computed width breaks onto new
                // lines instead of being clipped.
                tb.TextWrapping = TextWrapping.Wrap;
                tb.Width = CalculateWrapWidth(
                    tb.Text,
                    tb,
                    300,   // max width
                    12     // padding
                );
            }

            // The handlers are added on every change to true and never removed, and setting false
            // does not stop them, so toggling the property stacks extra Update calls.
            tb.Loaded += (_, _) => Update();
            // Setting Width inside Update can raise SizeChanged again; it settles because the same
            // text and font always give the same width.
            tb.SizeChanged += (_, _) => Update();
        }

        private static void QueueIconRefresh(TextBlock tb)
        {
            // A refresh is already queued, so this request is folded into it; several option
            // changes in one pass cause only one rebuild.
            if ((bool)tb.GetValue(IconRefreshPendingProperty))
                return;

            tb.SetValue(IconRefreshPendingProperty, true);

            tb.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    // The flag is cleared before the refresh so that a change made during or after
                    // this refresh can queue a new one.
                    tb.SetValue(IconRefreshPendingProperty, false);

                    // An element unloaded before the queued work runs is skipped; its Loaded
                    // handler queues the refresh again when it comes back.
                    if (!tb.IsLoaded)
                        return;

                    RefreshSymbolIcon(tb);
                }));
        }

        public static SymbolIcon GetSymbolIcon(DependencyObject obj)
            => (SymbolIcon)obj.GetValue(SymbolIconProperty);

        public static void SetSymbolIcon(DependencyObject obj, SymbolIcon value)
            => obj.SetValue(SymbolIconProperty, value);

        public static GPAIconPosition GetIconPosition(DependencyObject obj)
            => (GPAIconPosition)obj.GetValue(IconPositionProperty);

        public static void SetIconPosition(DependencyObject obj, GPAIconPosition value)
            => obj.SetValue(IconPositionProperty, value);

        public static double GetIconSpacing(DependencyObject obj)
            => (double)obj.GetValue(IconSpacingProperty);

        public static void SetIconSpacing(DependencyObject obj, double value)
            => obj.SetValue(IconSpacingProperty, value);

        private static Grid? GetIconHost(DependencyObject obj)
            => (Grid?)obj.GetValue(IconHostProperty);

        private static void SetIconHost(DependencyObject obj, Grid? value)
            => obj.SetValue(IconHostProperty, value);

        private static void OnSymbolIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBlock tb)
                return;

            RegisterIconBehavior(tb);
        }

        private static void OnIconOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBlock tb)
                return;

            RegisterIconBehavior(tb);
        }

        private static void RegisterIconBehavior(TextBlock tb)
        {
            // Before loading, the element usually has no visual parent, so the host cannot be
            // inserted yet; the work waits for Loaded.
            if (!tb.IsLoaded)
            {
                // Removing before adding keeps at most one copy of the handler, however many
                // properties change before load.
                tb.Loaded -= TextBlockIcon_Loaded; // avoid multiple attachments
                tb.Loaded += TextBlockIcon_Loaded; // run after lifecycle steps
                return;
            }

            QueueIconRefresh(tb); // do it now
        }
        private static void TextBlockIcon_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBlock tb) // sets tb var and stores control value in it if it is a textblock
                return;

            tb.Loaded -= TextBlockIcon_Loaded; // avoid multiple attachments

            QueueIconRefresh(tb); // do icon now
        }

        private static void RefreshSymbolIcon(TextBlock tb)
        {
            SymbolIcon? icon = GetSymbolIcon(tb);

            // A host that already exists must be rebuilt even with no icon, so that clearing the
            // icon removes it from view.
            bool hadCompositionHost = GetIconHost(tb) is not null;

            if (icon is null && !hadCompositionHost) // Nothing to do currently
                return;

            Grid? host = EnsureIconHost(tb);

            if (host is null)
                return; // The TextBlock has not yet been composed into a parent visual tree, retry again on the next layout pass

            // Clearing Children detaches the TextBlock from the host, which must happen before it
            // is added back in a new column.
            host.Children.Clear();
            host.ColumnDefinitions.Clear();

            if (icon is null) // icon was removed by binding, put back the plain TextBlock
            {
                host.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Grid.SetColumn(tb, 0);
                host.Children.Add(tb);
                return;
            }

            var position = GetIconPosition(tb);
            var spacing = GetIconSpacing(tb);

            host.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Icon and spacing column
            host.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Text column

            icon.VerticalAlignment = VerticalAlignment.Center;
            tb.VerticalAlignment = VerticalAlignment.Center;

            // IconForeground takes precedence; without it the icon matches the text colour.
            icon.Foreground = GetIconForeground(tb) ?? tb.Foreground;

            if (position == GPAIconPosition.Left)
            {
                // Spacing sits on the side facing the text; the extra bottom 2 moves the icon
                // slightly up relative to the centred text.
                icon.Margin = new Thickness(0, 0, spacing, 2);

                Grid.SetColumn(icon, 0);
                Grid.SetColumn(tb, 1);

                host.Children.Add(icon);
                host.Children.Add(tb);
            }
            else
            {
                icon.Margin = new Thickness(spacing, 0, 0, 2);

                Grid.SetColumn(tb, 0);
                Grid.SetColumn(icon, 1);

                host.Children.Add(tb);
                host.Children.Add(icon);
            }
        }

        private static Grid? EnsureIconHost(TextBlock tb)
        {
            Grid? existingHost = GetIconHost(tb); // see if host if available

            if (existingHost is not null)
                return existingHost;

            // The parent is read from the visual tree, so this only works once the element has
            // been composed; before that the caller gets null and stops.
            DependencyObject? parent = VisualTreeHelper.GetParent(tb);

            if (parent is null)
                return null; // not in visual tree... doesn't exist...

            /* The new host essentially acts as a wrapper for the TextBlock, keeps all the positional behaviours(e.g., margin, alignment, grid placement)
             * relative to the siblings within the container itself and centres up the two elements; TextBlock and SymbolIcon,
             * In effect makes sure the parent container really sees the combined block as if it were the original textblock; now the textblock and icon,
             * reporting their desiredsize — the size the control says it needs
             */

            var host = new Grid
            {
                Margin = tb.Margin,
                HorizontalAlignment = tb.HorizontalAlignment,
                VerticalAlignment = tb.VerticalAlignment,
                SnapsToDevicePixels = tb.SnapsToDevicePixels
            };

            // Preserve common layout placement, not everything contained in the FrameworkElement Container included, like height, width, ActualHeight... LayoutRound etc
            Grid.SetRow(host, Grid.GetRow(tb));
            // The host takes over every attached placement value so the parent panel lays it out
            // exactly where the TextBlock was.
            Grid.SetColumn(host, Grid.GetColumn(tb));
            Grid.SetRowSpan(host, Grid.GetRowSpan(tb));
            Grid.SetColumnSpan(host, Grid.GetColumnSpan(tb));

            DockPanel.SetDock(host, DockPanel.GetDock(tb));

            Canvas.SetLeft(host, Canvas.GetLeft(tb));
            Canvas.SetTop(host, Canvas.GetTop(tb));
            Canvas.SetRight(host, Canvas.GetRight(tb));
            Canvas.SetBottom(host, Canvas.GetBottom(tb));

            Panel.SetZIndex(host, Panel.GetZIndex(tb));

            // Replace the TextBlock in its current parent
            if (parent is Panel panel)
            {
                // The host goes into the same index, so sibling order and z-order in the panel are
                // kept.
                int index = panel.Children.IndexOf(tb);
                if (index < 0)
                    return null; // something went very wrong

                panel.Children.RemoveAt(index);
                panel.Children.Insert(index, host);
            }
            else if (parent is Decorator decorator)
            {
                if (!ReferenceEquals(decorator.Child, tb)) // something went very wrong
                    return null;

                // The old child is cleared first so the TextBlock is free of its old parent before
                // the host is set; the TextBlock is only added to the host later, in
                // RefreshSymbolIcon.
                decorator.Child = null;
                decorator.Child = host;
            }
            else if (tb.Parent is ContentControl contentControl)
            {
                if (!ReferenceEquals(contentControl.Content, tb)) // something went very wrong
                    return null;

                // As with Decorator, the content is released before the host is set, so the
                // TextBlock has only one parent at a time.
                contentControl.Content = null;
                contentControl.Content = host;
            }
            else
            {
                // A TextBlock hosted by any other kind of parent cannot be wrapped, so it never
                // gets an icon.
                return null;
            }

            // The host now holds the margin and placement; they are reset on the TextBlock so they
            // are not applied twice inside the host.
            tb.Margin = new Thickness(0);
            Grid.SetRow(tb, 0);
            Grid.SetColumn(tb, 0);
            Grid.SetRowSpan(tb, 1);
            Grid.SetColumnSpan(tb, 1);

            // The host is stored only after a successful swap, so a failed attempt leaves nothing
            // stored and the next refresh tries again.
            SetIconHost(tb, host);

            return host;
        }

        public static Brush? GetIconForeground(DependencyObject obj)
        => (Brush?)obj.GetValue(IconForegroundProperty);

        public static void SetIconForeground(DependencyObject obj, Brush? value)
            => obj.SetValue(IconForegroundProperty, value);

        private static void OnIconForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBlock tb)
                return;

            // This is deferred so the icon colour is set after any pending refresh, and it falls
            // back to the text colour when cleared to null.
            tb.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    SymbolIcon? icon = GetSymbolIcon(tb);

                    if (icon is null)
                        return;

                    icon.Foreground = GetIconForeground(tb) ?? tb.Foreground;
                }));
        }

        // Helper function to measure text.
        public static Size MeasureText(
            string text,
            FontFamily fontFamily,
            double fontSize,
            FontStyle fontStyle,
            FontWeight fontWeight,
            double maxWidth = double.PositiveInfinity)
        {
            // Size.Empty has negative infinity for Width, so CalculateWrapWidth would return
            // negative infinity here; the AutoWrapWidth path checks for empty text before calling.
            if (string.IsNullOrEmpty(text))
                return Size.Empty;

            var formattedText = new FormattedText(
                text,                                  // string text
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,             // left to right = basic
                new Typeface(fontFamily, fontStyle, fontWeight, FontStretches.Normal), // face values of current font from tb
                fontSize,                              // font size
                Brushes.Black,                         // brush necessary but unused
                VisualTreeHelper.GetDpi(Application.Current.MainWindow).PixelsPerDip)
            {
                MaxTextWidth = maxWidth,
                Trimming = TextTrimming.None
            };

            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
