/*
 * Attaches three behaviors to the Wpf.Ui ListView: focus clearing on outside clicks, a click
 * command and a double-click command. When ClearSelectionOnClickOutside is true and the list is
 * loaded, a handler is added to the containing Window. Any mouse press whose source lies outside
 * the list's visual subtree then clears keyboard focus. That Window and handler are kept in
 * private attached properties so they can be removed on Unloaded or when the flag turns false.
 * ClickCommand and DoubleClickCommand add handled-events-too handlers on the list, find the
 * ListViewItem under the pointer and run the command with its DataContext, falling back to
 * SelectedItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ValleVia.Helpers
{
    /// <summary>
    /// Behaviors for Wpf.Ui.Controls.ListView
    /// </summary>
    public static class GPAListViewBehaviorsHelper
    {
        /// <summary>
        /// Only Wpf.Ui ListView targets react. The default false hooks nothing until the flag is
        /// set true.
        /// </summary>
        public static readonly DependencyProperty ClearSelectionOnClickOutsideProperty =
            DependencyProperty.RegisterAttached(
                "ClearSelectionOnClickOutside",
                typeof(bool),
                typeof(GPAListViewBehaviorsHelper),
                new PropertyMetadata(false, OnChanged));

        /// <summary>
        /// Records the Window the handler was added to, so DetachFromWindow removes it from that
        /// same window.
        /// </summary>
        private static readonly DependencyProperty HostWindowProperty =
            DependencyProperty.RegisterAttached(
                "HostWindow",
                typeof(Window),
                typeof(GPAListViewBehaviorsHelper));

        /// <summary>
        /// Holds the exact lambda instance that was added. RemoveHandler needs that same delegate,
        /// because a newly created lambda would not match it.
        /// </summary>
        private static readonly DependencyProperty MouseHandlerProperty =
            DependencyProperty.RegisterAttached(
                "MouseHandler",
                typeof(MouseButtonEventHandler),
                typeof(GPAListViewBehaviorsHelper));

        public static bool GetClearSelectionOnClickOutside(DependencyObject d)
            => (bool)d.GetValue(ClearSelectionOnClickOutsideProperty);
        public static void SetClearSelectionOnClickOutside(DependencyObject d, bool v)
            => d.SetValue(ClearSelectionOnClickOutsideProperty, v);

        /// <summary>
        /// The callback fires only when the value actually changes, so setting true twice does not
        /// subscribe Loaded twice. Attaching right away covers a list that is already loaded, whose
        /// Loaded event has already passed.
        /// </summary>
        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Wpf.Ui.Controls.ListView lv) return;

            if ((bool)e.NewValue)
            {
                lv.Loaded += OnListViewLoaded;
                lv.Unloaded += OnListViewUnloaded;

                if (lv.IsLoaded)
                    AttachToWindow(lv);
            }
            else
            {
                lv.Loaded -= OnListViewLoaded;
                lv.Unloaded -= OnListViewUnloaded;
                DetachFromWindow(lv);
            }
        }

        private static void OnListViewLoaded(object s, RoutedEventArgs e)
        {
            if (s is Wpf.Ui.Controls.ListView lv)
                AttachToWindow(lv);
        }

        private static void OnListViewUnloaded(object s, RoutedEventArgs e)
        {
            if (s is Wpf.Ui.Controls.ListView lv)
                DetachFromWindow(lv);
        }

        /// <summary>
        /// With no containing Window yet, nothing is attached and the next Loaded tries again.
        /// </summary>
        private static void AttachToWindow(Wpf.Ui.Controls.ListView lv)
        {
            var win = Window.GetWindow(lv);
            if (win == null) return;

            // Avoid double-attaching (quick idempotency guard)
            if (Equals(lv.GetValue(HostWindowProperty), win) &&
                lv.GetValue(MouseHandlerProperty) is not null)
                return;

            // Each list gets its own handler capturing that list. It is added with
            // handledEventsToo, so it runs even when an inner control has marked the press
            // handled. A press on an item, scrollbar or any template part of the list counts as
            // inside.
            MouseButtonEventHandler handler = (sender, ev) =>
            {
                var src = ev.OriginalSource as DependencyObject;

                // If click is within this ListView, let normal item selection happen.
                if (IsDescendantOf(src, lv))
                {
                    return;
                }

                // Click was OUTSIDE the ListView: clear keyboard focus.
                global::System.Windows.Input.Keyboard.ClearFocus();
            };

            // Tunnel so we catch before the ListView’s own handling
            win.AddHandler(UIElement.PreviewMouseDownEvent, handler, true);

            // store for unhooking
            lv.SetValue(HostWindowProperty, win);
            lv.SetValue(MouseHandlerProperty, handler);
        }

        /// <summary>
        /// When nothing was attached, both stored values are null, so the removal is skipped and
        /// ClearValue only resets defaults. A call on Unloaded or on flag-off without a prior
        /// attach therefore does nothing.
        /// </summary>
        private static void DetachFromWindow(Wpf.Ui.Controls.ListView lv)
        {
            var win = (Window)lv.GetValue(HostWindowProperty);
            var handler = (MouseButtonEventHandler)lv.GetValue(MouseHandlerProperty);

            if (win != null && handler != null)
                win.RemoveHandler(UIElement.PreviewMouseDownEvent, handler);

            lv.ClearValue(HostWindowProperty);
            lv.ClearValue(MouseHandlerProperty);
        }

        /// <summary>
        /// The ancestor itself counts as inside. A null node, such as a press source that is not a
        /// DependencyObject, returns false and is treated as outside.
        /// </summary>
        private static bool IsDescendantOf(DependencyObject node, DependencyObject ancestor)
        {
            while (node != null)
            {
                if (Equals(node, ancestor)) return true;
                node = VisualTreeHelper.GetParent(node);
            }
            return false;
        }

        // Command to perform when a list item is double-clicked
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.RegisterAttached(
                "DoubleClickCommand",
                typeof(ICommand),
                typeof(GPAListViewBehaviorsHelper),
                new PropertyMetadata(null, OnUiListViewDoubleClickChanged));

        public static ICommand GetDoubleClickCommand(DependencyObject obj) => (ICommand)obj.GetValue(DoubleClickCommandProperty);
        public static void SetDoubleClickCommand(DependencyObject obj, ICommand value) => obj.SetValue(DoubleClickCommandProperty, value);

        /// <summary>
        /// The Loaded subscription is added whether the new value is a command or null; removing
        /// first keeps a single subscription. The mouse handler is wired in Loaded, and a null
        /// command is caught at click time.
        /// </summary>
        private static void OnUiListViewDoubleClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Wpf.Ui.Controls.ListView uiList)
                return;

            uiList.Loaded -= UiListView_Loaded;
            uiList.Loaded += UiListView_Loaded;
        }

        /// <summary>
        /// Runs on every Loaded and replaces any earlier double-click handler, so a list that is
        /// unloaded and reloaded executes the command once for a single double-click.
        /// </summary>
        private static void UiListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not Wpf.Ui.Controls.ListView uiList)
                return;

            // Only handle the double-click where it originated.
            uiList.RemoveHandler(Control.MouseLeftButtonDownEvent, new MouseButtonEventHandler(UiListView_MouseLeftButtonDown));
            // Delegates to the same static method compare equal, so RemoveHandler with a new
            // delegate instance removes the earlier one. handledEventsToo lets the handler see
            // presses that the ListViewItem has already marked handled.
            uiList.AddHandler(Control.MouseLeftButtonDownEvent, new MouseButtonEventHandler(UiListView_MouseLeftButtonDown), true);
        }

        private static void UiListView_MouseLeftButtonDown(object s, MouseButtonEventArgs ev)
        {
            if (s is not Wpf.Ui.Controls.ListView uiList)
                return;

            // ClickCount 2 marks the second press of a double-click. First and third presses
            // (ClickCount 1 and 3) do nothing here.
            if (ev.ClickCount == 2)
            {
                // Find the item that was double-clicked.
                var dep = ev.OriginalSource as DependencyObject;
                var listViewItem = FindParent<Wpf.Ui.Controls.ListViewItem>(dep);
                if (listViewItem == null)
                    return;

                var command = GetDoubleClickCommand(uiList);
                // Use the DataContext of the item if available; otherwise fallback to SelectedItem.
                var parameter = listViewItem.DataContext ?? uiList.SelectedItem;
                // Nothing runs without a command, when both DataContext and SelectedItem are null,
                // or when CanExecute returns false.
                if (command != null && parameter != null && command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }

        /// <summary>
        /// Uses the same upward visual-tree walk as the DataGrid helper; a null start returns null,
        /// which callers treat as no item.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child is not null)
            {
                if (child is T typedChild)
                    return typedChild;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }

        // Command to perform when a list item is clicked
        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.RegisterAttached(
                "ClickCommand",
                typeof(ICommand),
                typeof(GPAListViewBehaviorsHelper),
                new PropertyMetadata(null, OnUiListViewClickChanged));

        public static ICommand GetClickCommand(DependencyObject obj) => (ICommand)obj.GetValue(ClickCommandProperty);
        public static void SetClickCommand(DependencyObject obj, ICommand value) => obj.SetValue(ClickCommandProperty, value);

        /// <summary>
        /// Unlike DoubleClickCommand, this hooks the list immediately instead of waiting for
        /// Loaded. A null or non-command value leaves no handler attached.
        /// </summary>
        private static void OnUiListViewClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Wpf.Ui.Controls.ListView uiList)
                return;

            // Remove any already-added handler and then, if the new value is a command,
            // add a handler to detect single (left) clicks on list items.
            uiList.RemoveHandler(Control.MouseLeftButtonUpEvent, new MouseButtonEventHandler(UiListView_MouseLeftButtonUp));
            if (e.NewValue is ICommand)
            {
                uiList.AddHandler(Control.MouseLeftButtonUpEvent, new MouseButtonEventHandler(UiListView_MouseLeftButtonUp), true);
            }
        }

        /// <summary>
        /// Reacts to button-up, after the list has processed the press that may have changed
        /// SelectedItem.
        /// </summary>
        private static void UiListView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Wpf.Ui.Controls.ListView uiList)
                return;

            // Only process single-click events (ClickCount == 1).
            if (e.ClickCount != 1)
                return;

            // Determine which list item was clicked.
            var dep = e.OriginalSource as DependencyObject;
            // A source that is not a DependencyObject cannot be walked, so the click is dropped.
            if (dep is null)
                return;

            // If the clicked element is inside a ButtonBase, do not trigger click command.
            var parentButton = FindParent<ButtonBase>(dep);
            // A press on a button inside an item template, such as a delete button in a row, runs
            // only that button's own action and not the item command.
            if (parentButton is not null)
                return;

            var listViewItem = FindParent<Wpf.Ui.Controls.ListViewItem>(dep);
            if (listViewItem is null)
                return;

            var command = GetClickCommand(uiList);
            // Use the clicked item’s DataContext if available, else fall back to SelectedItem.
            var parameter = listViewItem.DataContext ?? uiList.SelectedItem;

            // The parameter rules match the double-click handler: the item's DataContext first,
            // then SelectedItem, and nothing when both are null.
            if (command is not null && parameter is not null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
