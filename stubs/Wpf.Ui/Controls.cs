// Stand-in for the WPF-UI library (Wpf.Ui.Controls): each control is the WPF control it extends, with
// only the members ValleVia sets or reads. Icons are blank placeholders of the icon's size.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

namespace Wpf.Ui.Controls;

public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args)
    where TSender : DependencyObject
    where TArgs : RoutedEventArgs;

public enum ControlAppearance { Primary, Secondary, Info, Dark, Light, Danger, Success, Caution, Transparent }

public enum SymbolRegular
{
    /// <summary>
    /// These members count up from 1. In WPF-UI each SymbolRegular value is its glyph's code point,
    /// so numbers cast to or from this enum do not carry over.
    /// </summary>
    Alert24 = 1, AlertSnooze24, CalendarLtr24, Checkmark20, Checkmark24, Checkmark32, ChevronLeft20,
    Dismiss24, Dismiss32, Navigation24, QRCode20, Wallet24,
}

public abstract class IconElement : FrameworkElement
{
    public static readonly DependencyProperty ForegroundProperty = TextElement.ForegroundProperty.AddOwner(
        typeof(IconElement), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.Inherits));

    public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
}

public class SymbolIcon : IconElement
{
    public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
        nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon), new PropertyMetadata(default(SymbolRegular)));
    /// <summary>
    /// Filled is only stored. In WPF-UI it switches the icon to the filled glyph set.
    /// </summary>
    public static readonly DependencyProperty FilledProperty = DependencyProperty.Register(
        nameof(Filled), typeof(bool), typeof(SymbolIcon), new PropertyMetadata(false));
    public static readonly DependencyProperty FontSizeProperty = TextElement.FontSizeProperty.AddOwner(
        typeof(SymbolIcon), new FrameworkPropertyMetadata(14d, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public SymbolIcon() { }
    public SymbolIcon(SymbolRegular symbol) => Symbol = symbol;

    public SymbolRegular Symbol { get => (SymbolRegular)GetValue(SymbolProperty); set => SetValue(SymbolProperty, value); }
    public bool Filled { get => (bool)GetValue(FilledProperty); set => SetValue(FilledProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

    protected override Size MeasureOverride(Size availableSize) => new(FontSize, FontSize);
    protected override void OnRender(DrawingContext drawingContext) =>
        drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
}

public class Button : System.Windows.Controls.Button
{
    /// <summary>
    /// Icon is only stored, and the inherited stock Button style does not show it. WPF-UI's Button
    /// draws the icon beside its content.
    /// </summary>
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(IconElement), typeof(Button), new PropertyMetadata(null));

    public IconElement? Icon { get => (IconElement?)GetValue(IconProperty); set => SetValue(IconProperty, value); }
}

public class TextBlock : System.Windows.Controls.TextBlock { }

public class TextBox : System.Windows.Controls.TextBox { }

/// <summary>A text box whose text is the password; <see cref="PasswordChanged"/> follows each edit.</summary>
public class PasswordBox : TextBox
{
    public static readonly RoutedEvent PasswordChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(PasswordChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PasswordBox));

    public event RoutedEventHandler PasswordChanged
    {
        add => AddHandler(PasswordChangedEvent, value);
        remove => RemoveHandler(PasswordChangedEvent, value);
    }

    /// <summary>
    /// Password is the visible Text, so the characters are shown as typed. WPF-UI's PasswordBox
    /// masks them.
    /// </summary>
    public string Password { get => Text; set => Text = value; }

    protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        RaiseEvent(new RoutedEventArgs(PasswordChangedEvent, this));
    }
}

public class ListView : System.Windows.Controls.ListView
{
    protected override DependencyObject GetContainerForItemOverride() => new ListViewItem();
}

public class ListViewItem : System.Windows.Controls.ListViewItem { }

public class MenuItem : System.Windows.Controls.MenuItem { }

public class Image : System.Windows.Controls.Image { }

public class DataGrid : System.Windows.Controls.DataGrid { }

public class ToggleSwitch : ToggleButton { }

public class Card : System.Windows.Controls.ContentControl { }

public class CardExpander : System.Windows.Controls.Expander { }

/// <summary>A window whose content may run into the title bar area, which a <see cref="TitleBar"/> then fills.</summary>
public class FluentWindow : Window
{
    public bool ExtendsContentIntoTitleBar
    {
        get => WindowChrome.GetWindowChrome(this) is not null;
        set => WindowChrome.SetWindowChrome(this, value ? new WindowChrome { CaptionHeight = 0, GlassFrameThickness = new Thickness(0) } : null);
    }
}

/// <summary>The caption: shows <see cref="Header"/>, drags the window, and has a close button while <see cref="ShowClose"/>.</summary>
public class TitleBar : System.Windows.Controls.Control
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        nameof(Header), typeof(object), typeof(TitleBar), new PropertyMetadata(null));
    public static readonly DependencyProperty ShowCloseProperty = DependencyProperty.Register(
        nameof(ShowClose), typeof(bool), typeof(TitleBar), new PropertyMetadata(true));
    public static readonly RoutedCommand CloseCommand = new(nameof(CloseCommand), typeof(TitleBar));

    static TitleBar() => DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleBar), new FrameworkPropertyMetadata(typeof(TitleBar)));

    public TitleBar() => CommandBindings.Add(new CommandBinding(CloseCommand, (_, _) => Window.GetWindow(this)?.Close()));

    public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public bool ShowClose { get => (bool)GetValue(ShowCloseProperty); set => SetValue(ShowCloseProperty, value); }

    /// <summary>
    /// Only dragging is handled here. WPF-UI's title bar also maximizes or restores the window on a
    /// double click and has minimize and maximize buttons.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        if (e.ButtonState == MouseButtonState.Pressed)
            Window.GetWindow(this)?.DragMove();
    }
}

public class NavigatedEventArgs : RoutedEventArgs
{
    public NavigatedEventArgs(RoutedEvent routedEvent, object source, object? page) : base(routedEvent, source) => Page = page;

    public object? Page { get; }
}

/// <summary>A pane of menu items above footer items; a click on an item selects it and raises the navigation events.</summary>
public class NavigationView : System.Windows.Controls.Control
{
    public static readonly DependencyProperty PaneHeaderProperty = DependencyProperty.Register(
        nameof(PaneHeader), typeof(object), typeof(NavigationView), new PropertyMetadata(null));
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
        nameof(SelectedItem), typeof(object), typeof(NavigationView), new PropertyMetadata(null));
    public static readonly RoutedEvent NavigatedEvent = EventManager.RegisterRoutedEvent(
        nameof(Navigated), RoutingStrategy.Bubble, typeof(TypedEventHandler<NavigationView, NavigatedEventArgs>), typeof(NavigationView));
    public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(SelectionChanged), RoutingStrategy.Bubble, typeof(TypedEventHandler<NavigationView, RoutedEventArgs>), typeof(NavigationView));
    /// <summary>
    /// PaneOpened and PaneClosed can be subscribed but are never raised here, since this stub's
    /// pane neither opens nor closes. WPF-UI raises them when the pane is toggled.
    /// </summary>
    public static readonly RoutedEvent PaneOpenedEvent = EventManager.RegisterRoutedEvent(
        nameof(PaneOpened), RoutingStrategy.Bubble, typeof(TypedEventHandler<NavigationView, RoutedEventArgs>), typeof(NavigationView));
    public static readonly RoutedEvent PaneClosedEvent = EventManager.RegisterRoutedEvent(
        nameof(PaneClosed), RoutingStrategy.Bubble, typeof(TypedEventHandler<NavigationView, RoutedEventArgs>), typeof(NavigationView));

    static NavigationView() => DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationView), new FrameworkPropertyMetadata(typeof(NavigationView)));

    public IList MenuItems { get; } = new ObservableCollection<object>();
    public IList FooterMenuItems { get; } = new ObservableCollection<object>();
    public object? PaneHeader { get => GetValue(PaneHeaderProperty); set => SetValue(PaneHeaderProperty, value); }
    public object? SelectedItem { get => GetValue(SelectedItemProperty); private set => SetValue(SelectedItemProperty, value); }

    public event TypedEventHandler<NavigationView, NavigatedEventArgs> Navigated
    { add => AddHandler(NavigatedEvent, value); remove => RemoveHandler(NavigatedEvent, value); }
    public event TypedEventHandler<NavigationView, RoutedEventArgs> SelectionChanged
    { add => AddHandler(SelectionChangedEvent, value); remove => RemoveHandler(SelectionChangedEvent, value); }
    public event TypedEventHandler<NavigationView, RoutedEventArgs> PaneOpened
    { add => AddHandler(PaneOpenedEvent, value); remove => RemoveHandler(PaneOpenedEvent, value); }
    public event TypedEventHandler<NavigationView, RoutedEventArgs> PaneClosed
    { add => AddHandler(PaneClosedEvent, value); remove => RemoveHandler(PaneClosedEvent, value); }

    internal void Select(NavigationViewItem item)
    {
        foreach (var other in MenuItems.OfType<NavigationViewItem>().Concat(FooterMenuItems.OfType<NavigationViewItem>()))
            other.IsActive = ReferenceEquals(other, item);
        SelectedItem = item;
        // A new page instance is made on each click and only handed out in Navigated's arguments;
        // this stub displays it nowhere. WPF-UI's NavigationView hosts the page in its own content
        // area.
        RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        // As in the library, only an item with a page navigates; Page is that page.
        if (item.TargetPageType != null)
            RaiseEvent(new NavigatedEventArgs(NavigatedEvent, this, Activator.CreateInstance(item.TargetPageType)));
    }
}

/// <summary>An item of a <see cref="NavigationView"/>; its template holds the "ActiveRectangle" indicator.</summary>
public class NavigationViewItem : ButtonBase
{
    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
        nameof(IsActive), typeof(bool), typeof(NavigationViewItem), new PropertyMetadata(false));
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(IconElement), typeof(NavigationViewItem), new PropertyMetadata(null));

    static NavigationViewItem() => DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationViewItem), new FrameworkPropertyMetadata(typeof(NavigationViewItem)));

    public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
    public IconElement? Icon { get => (IconElement?)GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public Type? TargetPageType { get; set; }
    /// <summary>
    /// Child items are held but not shown, and Select does not reset their IsActive. WPF-UI shows
    /// them as an expandable sub-list under the item.
    /// </summary>
    public IList MenuItems { get; } = new ObservableCollection<object>();

    protected override void OnClick()
    {
        base.OnClick();
        DependencyObject? parent = this;
        while (parent is not null and not NavigationView)
            parent = VisualTreeHelper.GetParent(parent) ?? LogicalTreeHelper.GetParent(parent);
        (parent as NavigationView)?.Select(this);
    }
}

public class AutoSuggestBoxSuggestionChosenEventArgs : RoutedEventArgs
{
    public AutoSuggestBoxSuggestionChosenEventArgs(RoutedEvent routedEvent, object source, object selectedItem) : base(routedEvent, source) => SelectedItem = selectedItem;

    public object SelectedItem { get; }
}

/// <summary>
/// These arguments carry neither the new text nor a reason. WPF-UI's arguments have Text and
/// Reason, which tells user typing apart from a chosen suggestion or a change made in code.
/// </summary>
public class AutoSuggestBoxTextChangedEventArgs : RoutedEventArgs
{
    public AutoSuggestBoxTextChangedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
}

/// <summary>A text box over a drop-down list of its items; the template's list is the part "PART_SuggestionsList".</summary>
public class AutoSuggestBox : System.Windows.Controls.ItemsControl
{
    public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(TextChanged), RoutingStrategy.Bubble, typeof(TypedEventHandler<AutoSuggestBox, AutoSuggestBoxTextChangedEventArgs>), typeof(AutoSuggestBox));
    public static readonly RoutedEvent SuggestionChosenEvent = EventManager.RegisterRoutedEvent(
        nameof(SuggestionChosen), RoutingStrategy.Bubble, typeof(TypedEventHandler<AutoSuggestBox, AutoSuggestBoxSuggestionChosenEventArgs>), typeof(AutoSuggestBox));
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(AutoSuggestBox),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, _) => ((AutoSuggestBox)d).RaiseEvent(new AutoSuggestBoxTextChangedEventArgs(TextChangedEvent, d))));
    public static readonly DependencyProperty IsSuggestionListOpenProperty = DependencyProperty.Register(
        nameof(IsSuggestionListOpen), typeof(bool), typeof(AutoSuggestBox), new PropertyMetadata(false));

    static AutoSuggestBox() => DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoSuggestBox), new FrameworkPropertyMetadata(typeof(AutoSuggestBox)));

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public bool IsSuggestionListOpen { get => (bool)GetValue(IsSuggestionListOpenProperty); set => SetValue(IsSuggestionListOpenProperty, value); }

    public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxTextChangedEventArgs> TextChanged
    { add => AddHandler(TextChangedEvent, value); remove => RemoveHandler(TextChangedEvent, value); }
    public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxSuggestionChosenEventArgs> SuggestionChosen
    { add => AddHandler(SuggestionChosenEvent, value); remove => RemoveHandler(SuggestionChosenEvent, value); }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild("PART_SuggestionsList") is Selector list)
            list.SelectionChanged += (_, _) =>
            {
                if (list.SelectedItem is not { } item)
                    return;
                Text = item.ToString() ?? string.Empty;
                IsSuggestionListOpen = false;
                RaiseEvent(new AutoSuggestBoxSuggestionChosenEventArgs(SuggestionChosenEvent, this, item));
            };
    }
}
