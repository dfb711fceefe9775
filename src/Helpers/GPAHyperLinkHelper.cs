/*
 * Lets XAML bind an ICommand to a Hyperlink through an attached property. Each change of the
 * property runs OnCommandChanged, which rewires one shared static Click handler. On a click, that
 * handler reads the property's current value and runs the command with a null parameter.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace ValleVia.Helpers
{
    /// <summary>
    /// 处理超链接的可绑定事件。
    /// </summary>
    public static class GPAHyperLinkHelper
    {
        /// <summary>
        /// The change callback makes every new value, including null, detach and possibly reattach
        /// the Click handler.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(GPAHyperLinkHelper), new PropertyMetadata(
                default(ICommand),
                OnCommandChanged));

        /// <summary>
        /// 设置超链接绑定的命令。
        /// </summary>
        public static void SetCommand(DependencyObject target, ICommand value)
        {
            target.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// 获取超链接绑定的命令。
        /// </summary>
        public static ICommand GetCommand(DependencyObject target)
        {
            return (ICommand)target.GetValue(CommandProperty);
        }

        /// <summary>
        /// 超链接的绑定值发生变化。
        /// </summary>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A target that is not a Hyperlink still stores the value, but nothing reacts to it.
            if (d is Hyperlink hyperlink) 
            {
                // 取消超链接的点击事件
                hyperlink.Click -= Hyperlink_Click;
                // The type pattern fails for null, so clearing the binding leaves the link with no
                // handler.
                if (e.NewValue is ICommand) 
                {
                    // 当绑定值不为空时才绑定超链接的点击事件
                    hyperlink.Click += Hyperlink_Click;
                }
            }
        }

        /// <summary>
        /// 超链接的点击事件。
        /// </summary>
        private static void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink hyperlink) 
            {
                // The command is looked up at click time, so the latest bound value is the one
                // used.
                var command = GetCommand(hyperlink);
                // Null is passed as the parameter to both CanExecute and Execute. A command whose
                // CanExecute returns false is skipped without notice.
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }
    }
}
