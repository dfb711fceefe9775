/*
 * Copies the bound Text to the clipboard when Copy_Click fires, and does nothing when Text is null
 * or empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.General;

public partial class GPACopyableTextBlockIconOnlyUControl : UserControl
{
    #region Dependency Properties

    /// <summary>
    /// Defaults to an empty string, so an unbound control copies nothing until Text is set.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(GPACopyableTextBlockIconOnlyUControl), new PropertyMetadata(string.Empty));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    #endregion

    public GPACopyableTextBlockIconOnlyUControl()
    {
        InitializeComponent();
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        // The empty check means a click never overwrites the clipboard with an empty value.
        if (!string.IsNullOrEmpty(Text))
        {
            Clipboard.SetDataObject(Text);
        }
    }
}
