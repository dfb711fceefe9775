/*
 * Declares a string dependency property Text, defaulting to an empty string, so markup can bind
 * text into this control; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.General;

/// <summary>
/// Interaction logic for GPAMarqueeUControl.xaml
/// </summary>
public partial class GPAMarqueeUControl : UserControl
{
    public static readonly DependencyProperty TextProperty =
       DependencyProperty.Register(nameof(Text), typeof(string), typeof(GPAMarqueeUControl), new PropertyMetadata(string.Empty));
    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }
    public GPAMarqueeUControl()
    {
        InitializeComponent();
    }
}
