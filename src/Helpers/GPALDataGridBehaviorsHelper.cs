/*
 * Binds ICommands to a DataGrid's row double-click and right-button-down through attached
 * properties. Setting either command property subscribes a Preview mouse handler on the grid. That
 * handler walks up the visual tree from the clicked element to its DataGridRow, selects and
 * focuses that row, and then executes the command. The argument is the matching parameter property
 * when it is set, otherwise the row's item. Commands run only when CanExecute returns true, and
 * clicks that land outside any row are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValleVia.Helpers
{
    public static class GPALDataGridBehaviorsHelper
    {
        // --- DoubleClickCommand ---
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.RegisterAttached(
                "DoubleClickCommand",
                typeof(ICommand),
                typeof(GPALDataGridBehaviorsHelper),
                new PropertyMetadata(null, OnDoubleClickCommandChanged));

        public static void SetDoubleClickCommand(DependencyObject obj, ICommand value) => obj.SetValue(DoubleClickCommandProperty, value);
        public static ICommand GetDoubleClickCommand(DependencyObject obj) => (ICommand)obj.GetValue(DoubleClickCommandProperty);

        // --- DoubleClickCommandParameter ---
        public static readonly DependencyProperty DoubleClickCommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "DoubleClickCommandParameter",
                typeof(object),
                typeof(GPALDataGridBehaviorsHelper),
                new PropertyMetadata(null));

        public static void SetDoubleClickCommandParameter(DependencyObject obj, object value) => obj.SetValue(DoubleClickCommandParameterProperty, value);
        public static object GetDoubleClickCommandParameter(DependencyObject obj) => obj.GetValue(DoubleClickCommandParameterProperty);

        /// <summary>
        /// Removing before adding keeps at most one subscription per grid. Replacing command A with
        /// command B leaves one handler, and setting null leaves none. On elements other than a
        /// DataGrid the value is stored but never wired.
        /// </summary>
        private static void OnDoubleClickCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid dataGrid)
                return;

            // Unsubscribe first (to avoid duplicate attachments)
            dataGrid.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;

            // If new command isn’t null, subscribe
            if (e.NewValue is not null)
                dataGrid.PreviewMouseDoubleClick += OnPreviewMouseDoubleClick;
        }

        /// <summary>
        /// Handles the grid's PreviewMouseDoubleClick; e.Handled is never set, so the grid's own
        /// processing still follows.
        /// </summary>
        private static void OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is not DataGrid dataGrid)
                return;

            // The command is read from the grid on each click, so rebinding it to another command
            // needs no resubscription.
            var command = GetDoubleClickCommand(dataGrid);
            if (command == null)
                return;

            // Only process if the double-click occurred in a DataGridRow
            var row = FindParent<DataGridRow>((DependencyObject)e.OriginalSource);
            if (row == null)
                return;

            // Ensure the row is selected before executing the command.
            row.IsSelected = true;
            row.Focus();
            // Setting SelectedItem and CurrentItem as well as IsSelected lets bindings on the grid
            // reflect the clicked row before the command runs, so a command that reads the
            // selection sees this row.
            dataGrid.SelectedItem = row.Item;
            dataGrid.CurrentItem = row.Item;

            // An explicit parameter takes priority; the row item is used only when the parameter
            // is null. A grid with no parameter set therefore passes the clicked record itself.
            var param = GetDoubleClickCommandParameter(dataGrid);
            if (param != null)
            {
                if (command.CanExecute(param))
                    command.Execute(param);
            }
            else
            {
                var item = row.Item;
                // A row whose Item is null executes nothing, and the selection changes above
                // remain.
                if (item == null)
                    return;

                if (command.CanExecute(item))
                    command.Execute(item);
            }
        }

        private static void OnPreviewMouseDoubleClickBak(object sender, MouseButtonEventArgs e)
        {
            if (sender is not DataGrid dataGrid)
                return;

            var command = GetDoubleClickCommand(dataGrid);
            if (command == null)
                return;

            var param = GetDoubleClickCommandParameter(dataGrid);
            if (param != null)
            {
                if (command.CanExecute(param))
                    command.Execute(param);
            }
            else
            {
                // Only process if the double-click occurred in a DataGridRow
                var row = FindParent<DataGridRow>((DependencyObject)e.OriginalSource);
                if (row == null)
                    return;

                var item = row.Item;
                if (item == null)
                    return;

                if (command.CanExecute(item))
                    command.Execute(item);
            }
        }

        /// <summary>
        /// Walks from the element upward with VisualTreeHelper.GetParent and returns the first
        /// instance of T. The element itself counts, so a click directly on a row returns that row.
        /// Null comes back when the walk passes the root or the start is null.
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

        // --- RightClickCommand ---
        public static readonly DependencyProperty RightClickCommandProperty =
            DependencyProperty.RegisterAttached(
                "RightClickCommand",
                typeof(ICommand),
                typeof(GPALDataGridBehaviorsHelper),
                new PropertyMetadata(null, OnRightClickCommandChanged));

        public static void SetRightClickCommand(DependencyObject obj, ICommand value) => obj.SetValue(RightClickCommandProperty, value);
        public static ICommand GetRightClickCommand(DependencyObject obj) => (ICommand)obj.GetValue(RightClickCommandProperty);

        // --- RightClickCommandParameter ---
        public static readonly DependencyProperty RightClickCommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "RightClickCommandParameter",
                typeof(object),
                typeof(GPALDataGridBehaviorsHelper),
                new PropertyMetadata(null));

        public static void SetRightClickCommandParameter(DependencyObject obj, object value) => obj.SetValue(RightClickCommandParameterProperty, value);
        public static object GetRightClickCommandParameter(DependencyObject obj) => obj.GetValue(RightClickCommandParameterProperty);

        /// <summary>
        /// Uses the same remove-then-add pattern as the double-click property, on
        /// PreviewMouseRightButtonDown.
        /// </summary>
        private static void OnRightClickCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid dataGrid)
                return;

            dataGrid.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            if (e.NewValue is not null)
                dataGrid.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
        }

        /// <summary>
        /// The event is never marked handled, so the grid and anything else listening for the right
        /// button still receive the press after the command runs.
        /// </summary>
        private static void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not DataGrid dataGrid)
                return;

            var command = GetRightClickCommand(dataGrid);
            if (command == null)
                return;

            // Only process if the click occurred in a DataGridRow
            var row = FindParent<DataGridRow>((DependencyObject)e.OriginalSource);
            if (row == null)
                return;

            // Ensure the row is selected before executing the command.
            row.IsSelected = true;
            row.Focus();
            dataGrid.SelectedItem = row.Item;
            dataGrid.CurrentItem = row.Item;


            // Parameter resolution matches the double-click path: the explicit parameter first,
            // then the row item.
            var param = GetRightClickCommandParameter(dataGrid);
            if (param != null)
            {
                if (command.CanExecute(param))
                    command.Execute(param);
            }
            else
            {
                var item = row.Item;
                if (item == null)
                    return;

                if (command.CanExecute(item))
                    command.Execute(item);
            }
        }
    }
}
