using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace ValleVia.Helpers
{
  public static class GPATextBoxHelper
  {
    #region NumbersOnly
    /// <summary>
    /// These functions describe the NumbersOnly attached property.
    /// Set this property to True to restrict input fields to numeric input only.
    /// </summary>
    public static readonly DependencyProperty NumbersOnlyProperty =
        DependencyProperty.RegisterAttached("NumbersOnly", typeof(bool), typeof(GPATextBoxHelper), new UIPropertyMetadata(false, OnNumbersOnlyChanged));

    public static bool GetNumbersOnly(DependencyObject obj)
    {
      return (bool)obj.GetValue(NumbersOnlyProperty);
    }

    public static void SetNumbersOnly(DependencyObject obj, bool value)
    {
      obj.SetValue(NumbersOnlyProperty, value);
    }

    private static void OnNumbersOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Only Wpf.Ui TextBox instances are wired. On any other element, setting the property has no
      // effect.
      if (d is Wpf.Ui.Controls.TextBox textBox)
      {
        if ((bool)e.NewValue)
        {
          textBox.PreviewTextInput += NumbersOnly_PreviewTextInput;
          DataObject.AddPastingHandler(textBox, NumbersOnly_OnPaste);
        }
        else
        {
          textBox.PreviewTextInput -= NumbersOnly_PreviewTextInput;
          DataObject.RemovePastingHandler(textBox, NumbersOnly_OnPaste);
        }
      }
    }

    /// <summary>
    /// Only allow input "0" through "9" (used as a PreviewTextInput function)
    /// </summary>
    /// <param name="sender">The target of the event handler.</param>
    /// <param name="e">The event arguments that control what events are handled.</param>
    private static void NumbersOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // A composition containing any non-digit character is rejected whole. char.IsDigit also
      // accepts Unicode decimal digits beyond 0-9.
      e.Handled = !e.Text.All(char.IsDigit);
    }

    /// <summary>
    /// Disable pasting of non-numeric information.
    /// </summary>
    /// <param name="sender">The target of the event handler.</param>
    /// <param name="e">The event arguments that control what events are handled.</param>
    private static void NumbersOnly_OnPaste(object sender, DataObjectPastingEventArgs e)
    {
      if (e.DataObject.GetDataPresent(typeof(string)))
      {
        string data = (string)e.DataObject.GetData(typeof(string));
        // Only text formats are considered. Any non-string clipboard content is cancelled by the
        // else branch.
        if (!data.All(char.IsDigit))
          e.CancelCommand();
      }
      else
        e.CancelCommand();
    }

    #endregion
    #region TaxCodeOnly
    /// <summary>
    /// These functions describe the TaxCodeOnly attached property.
    /// Set this property to True to restrict input fields to tax code input only.
    /// </summary>
    public static readonly DependencyProperty TaxCodeOnlyProperty =
        DependencyProperty.RegisterAttached("TaxCodeOnly", typeof(bool), typeof(GPATextBoxHelper), new UIPropertyMetadata(false, OnTaxCodeOnlyChanged));

    public static bool GetTaxCodeOnly(DependencyObject obj)
    {
      return (bool)obj.GetValue(TaxCodeOnlyProperty);
    }

    public static void SetTaxCodeOnly(DependencyObject obj, bool value)
    {
      obj.SetValue(TaxCodeOnlyProperty, value);
    }

    private static void OnTaxCodeOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is Wpf.Ui.Controls.TextBox textBox)
      {
        if ((bool)e.NewValue)
        {
          textBox.PreviewTextInput += TaxCode_PreviewTextInput;
          DataObject.AddPastingHandler(textBox, TaxCode_OnPaste);
        }
        else
        {
          textBox.PreviewTextInput -= TaxCode_PreviewTextInput;
          DataObject.RemovePastingHandler(textBox, TaxCode_OnPaste);
        }
      }
    }

    /// <summary>
    /// Only allow input that keeps the text in tax code format (used as a PreviewTextInput function)
    /// </summary>
    private static void TaxCode_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      if (sender is Wpf.Ui.Controls.TextBox textBox)
      {
        // The candidate text is the current text with the typed characters inserted at the caret.
        // Any selected text is removed first, so typing over a selection is judged as a replacement.
        var currentText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text);
        // Chỉ chấp nhận nếu chuỗi hiện tại khớp đúng Regex (hoặc đang trong quá trình gõ)
        e.Handled = !Regex.IsMatch(currentText, @"^(?:\d{0,12}|\d{0,10}-\d{0,3})$");
      }
    }

    /// <summary>
    /// Disable pasting of information that is not in tax code format.
    /// </summary>
    private static void TaxCode_OnPaste(object sender, DataObjectPastingEventArgs e)
    {
      if (e.DataObject.GetDataPresent(typeof(string)))
      {
        string data = (string)e.DataObject.GetData(typeof(string));
        // Pasted text is checked on its own, not merged with the existing text. A paste that is
        // valid by itself can therefore still produce a combined text that breaks the pattern.
        if (!Regex.IsMatch(data, @"^(?:\d{0,12}|\d{0,10}-\d{0,3})$"))
          e.CancelCommand();
      }
      else
        e.CancelCommand();
    }
    #endregion
    #region OtpNavigation
    /// <summary>
    /// These functions describe the OtpNavigation attached property.
    /// Set this property to True to move focus between single-character OTP input fields.
    /// </summary>
    public static readonly DependencyProperty OtpNavigationProperty =
        DependencyProperty.RegisterAttached("OtpNavigation", typeof(bool), typeof(GPATextBoxHelper), new UIPropertyMetadata(false, OnOtpNavigationChanged));

    public static bool GetOtpNavigation(DependencyObject obj)
    {
      return (bool)obj.GetValue(OtpNavigationProperty);
    }

    public static void SetOtpNavigation(DependencyObject obj, bool value)
    {
      obj.SetValue(OtpNavigationProperty, value);
    }

    private static void OnOtpNavigationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is Wpf.Ui.Controls.TextBox textBox)
      {
        if ((bool)e.NewValue)
        {
          textBox.PreviewTextInput += Otp_PreviewTextInput;
          textBox.PreviewKeyDown += Otp_PreviewKeyDown;
        }
        else
        {
          textBox.PreviewTextInput -= Otp_PreviewTextInput;
          textBox.PreviewKeyDown -= Otp_PreviewKeyDown;
        }
      }
    }

    private static void Otp_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      if (sender is not Wpf.Ui.Controls.TextBox tb) return;

      // Nếu ô hiện tại đã có chữ, thực hiện "ghi đè" ký tự mới
      if (tb.Text.Length >= 1)
      {
        // The box keeps one character: new input replaces the existing text rather than appending
        // to it. Setting Text here raises TextChanged before the keystroke is marked handled.
        tb.Text = e.Text;
        tb.CaretIndex = 1;

        // Ngăn sự kiện nhập lại ký tự mặc định của hệ thống (để không bị cộng dồn)
        e.Handled = true;
      }

      // Đẩy việc Focus sang ô sau ra khỏi luồng sự kiện gõ phím hiện tại để tránh lỗi nhảy 2 ô
      // Sử dụng Dispatcher để đảm bảo ký tự vừa gõ đã kịp render vào TextBox
      if (e.Text.Length == 1)
      {
        // Focus is moved after the current input event finishes, so the typed character is
        // committed first. Moving it synchronously could pass the same keystroke on to the next
        // box. Focus moves for every single-character composition, including one that the first
        // branch has just swallowed.
        tb.Dispatcher.BeginInvoke(() =>
        {
          var requestNext = new TraversalRequest(FocusNavigationDirection.Next);
          tb.MoveFocus(requestNext);
        });
      }
    }

    private static void Otp_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (sender is not Wpf.Ui.Controls.TextBox tb) return;

      // Phím BackSpace để quay lại ô trước
      if (e.Key == Key.Back && string.IsNullOrEmpty(tb.Text))
      {
        tb.Dispatcher.BeginInvoke(() =>
        {
          var request = new TraversalRequest(FocusNavigationDirection.Previous);
          tb.MoveFocus(request);
        });
      }
    }

    #endregion
    #region DisableCopyPaste

    public static void SetDisableCopyPaste(UIElement element, bool value) =>
        element.SetValue(DisableCopyPasteProperty, value);

    public static bool GetDisableCopyPaste(UIElement element) =>
        (bool)element.GetValue(DisableCopyPasteProperty);

    public static readonly DependencyProperty DisableCopyPasteProperty =
        DependencyProperty.RegisterAttached(
            "DisableCopyPaste",
            typeof(bool),
            typeof(GPATextBoxHelper),
            new PropertyMetadata(false, OnDisableCopyPasteChanged));

    private static void OnDisableCopyPasteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is not Wpf.Ui.Controls.TextBox textBox) return;

      if ((bool)e.NewValue)
      {
        // Vẫn nên giữ lại chặn Paste ở cấp độ thủ tục cho chắc chắn
        DataObject.AddPastingHandler(textBox, OnPaste);
        // Blocking the Copy, Cut and Paste commands also covers context-menu actions and command
        // bindings, which the key handler alone would miss.
        CommandManager.AddPreviewCanExecuteHandler(textBox, OnPreviewCanExecute);
        textBox.PreviewKeyDown += OnPreviewKeyDown;
      }
      else
      {
        DataObject.RemovePastingHandler(textBox, OnPaste);
        CommandManager.RemovePreviewCanExecuteHandler(textBox, OnPreviewCanExecute);
        textBox.PreviewKeyDown -= OnPreviewKeyDown;
      }
    }

    private static void OnPaste(object sender, DataObjectPastingEventArgs e)
    {
      e.CancelCommand(); // Ngăn dán bằng cách kéo thả hoặc lệnh hệ thống
    }

    private static void OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (e.Command == ApplicationCommands.Copy ||
          e.Command == ApplicationCommands.Cut ||
          e.Command == ApplicationCommands.Paste)
      {
        e.CanExecute = false;
        e.Handled = true;
      }
    }

    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Chặn phím tắt Ctrl + V, Ctrl + C, Ctrl + X trên bàn phím
      if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
      {
        if (e.Key == Key.C || e.Key == Key.X || e.Key == Key.V)
        {
          e.Handled = true;
        }
      }
    }

    #endregion
    #region EnterButton

    public static void SetEnterButton(UIElement element, Wpf.Ui.Controls.Button value) =>
        element.SetValue(EnterButtonProperty, value);

    public static Wpf.Ui.Controls.Button GetEnterButton(UIElement element) =>
        (Wpf.Ui.Controls.Button)element.GetValue(EnterButtonProperty);

    public static readonly DependencyProperty EnterButtonProperty =
        DependencyProperty.RegisterAttached(
            "EnterButton",
            typeof(Wpf.Ui.Controls.Button),
            typeof(GPATextBoxHelper),
            new PropertyMetadata(null, OnEnterButtonChanged));

    private static void OnEnterButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      if (d is not Wpf.Ui.Controls.TextBox textBox) return;

      if (e.NewValue is Wpf.Ui.Controls.Button targetButton)
      {
        // A new lambda is attached each time a Button value is assigned and is never detached.
        // Reassigning the button leaves the earlier handlers active, and setting the property to
        // null removes nothing.
        textBox.KeyDown += (s, ev) =>
        {
          if (ev.Key == Key.Enter)
          {
            // Nếu nút có Command, thực thi Command
            if (targetButton.Command != null && targetButton.Command.CanExecute(targetButton.CommandParameter))
            {
              targetButton.Command.Execute(targetButton.CommandParameter);
            }
            else
            {
              // Nếu không có Command, kích hoạt sự kiện Click mặc định
              targetButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            // Marking Enter as handled stops it from reaching other KeyDown listeners further up
            // the tree.
            ev.Handled = true; // Ngăn việc xuống dòng trong TextBox nếu là nhập liệu modal
          }
        };
      }
    }

    #endregion
    #region MinLength & MaxLength

    // 1. Đăng ký các Attached Property
    // Ép kiểu là object? để nhận vào cả string (từ XAML) và int
    public static readonly DependencyProperty MinLengthProperty =
        DependencyProperty.RegisterAttached("MinLength", typeof(object), typeof(GPATextBoxHelper), new PropertyMetadata(null, OnMinLengthChanged));

    public static readonly DependencyProperty MaxLengthProperty =
        DependencyProperty.RegisterAttached("MaxLength", typeof(object), typeof(GPATextBoxHelper), new PropertyMetadata(null, OnMaxLengthChanged));

    // Property ẩn để lưu trữ giá trị min đã ép kiểu thành int
    private static readonly DependencyProperty ActualMinLengthProperty =
        DependencyProperty.RegisterAttached("ActualMinLength", typeof(int), typeof(GPATextBoxHelper), new PropertyMetadata(0));

    public static void SetMinLength(DependencyObject element, object value)
        => element.SetValue(MinLengthProperty, value);

    public static object GetMinLength(DependencyObject element)
        => element.GetValue(MinLengthProperty);

    public static void SetMaxLength(DependencyObject element, object value)
        => element.SetValue(MaxLengthProperty, value);

    public static object GetMaxLength(DependencyObject element)
        => element.GetValue(MaxLengthProperty);

    // 2. Trigger khi MinLength bị thay đổi
    private static void OnMinLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is not Wpf.Ui.Controls.TextBox textBox) return;

      int newMinLength = GetTextLength(e.NewValue);
      SetActualMinLength(textBox, newMinLength);
    }

    // 3. Trigger khi MaxLength bị thay đổi
    private static void OnMaxLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is not Wpf.Ui.Controls.TextBox textBox) return;

      int newMaxLength = GetTextLength(e.NewValue);

      // Kích hoạt trực tiếp thuộc tính MaxLength gốc của WPF TextBox
      textBox.MaxLength = newMaxLength;
    }

    // 4. Hàm phụ trợ ép kiểu an toàn từ object sang int
    private static int GetTextLength(object value)
    {
      string? strVal = value?.ToString();
      if (string.IsNullOrEmpty(strVal)) return 0;
      // Unparsable, zero and negative values all become 0. For example "15" gives 15, while "-3"
      // and "abc" give 0.
      return int.TryParse(strVal, out int length) && length > 0 ? length : 0;
    }

    #endregion
    #region Validation

    public static void SetActualMinLength(DependencyObject element, int value)
        => element.SetValue(ActualMinLengthProperty, value);

    public static int GetActualMinLength(DependencyObject element)
        => (int)element.GetValue(ActualMinLengthProperty);

    public static void SetValidate(DependencyObject element, string value)
        => element.SetValue(ValidateProperty, value);

    public static string GetValidate(DependencyObject element)
        => (string)element.GetValue(ValidateProperty);

    public static readonly DependencyProperty ValidateProperty =
        DependencyProperty.RegisterAttached("Validate", typeof(string), typeof(GPATextBoxHelper),
            new PropertyMetadata(defaultValue: null, OnValidateChanged));

    public static readonly DependencyProperty ExternalHasErrorProperty =
        DependencyProperty.RegisterAttached("ExternalHasError", typeof(bool), typeof(GPATextBoxHelper),
            new PropertyMetadata(false, OnExternalHasErrorChanged));

    public static void SetExternalHasError(DependencyObject element, bool value)
              => element.SetValue(ExternalHasErrorProperty, value);

    public static bool GetExternalHasError(DependencyObject element)
        => (bool)element.GetValue(ExternalHasErrorProperty);

    private static readonly DependencyPropertyKey HasErrorPropertyKey =
        DependencyProperty.RegisterAttachedReadOnly("HasError", typeof(bool), typeof(GPATextBoxHelper),
            new PropertyMetadata(false));

    public static readonly DependencyProperty HasErrorProperty = HasErrorPropertyKey.DependencyProperty;

    public static bool GetHasError(DependencyObject element)
        => (bool)element.GetValue(HasErrorProperty);

    //--------------------------------------------------------
    public static readonly DependencyProperty ExternalErrorTextProperty =
      DependencyProperty.RegisterAttached("ExternalErrorText", typeof(string), typeof(GPATextBoxHelper),
          new PropertyMetadata(defaultValue: null, OnExternalErrorTextChanged));

    public static void SetExternalErrorText(DependencyObject element, string value)
              => element.SetValue(ExternalErrorTextProperty, value);

    public static string GetExternalErrorText(DependencyObject element)
        => (string)element.GetValue(ExternalErrorTextProperty);

    private static readonly DependencyPropertyKey ErrorTextPropertyKey =
        DependencyProperty.RegisterAttachedReadOnly("ErrorText", typeof(string), typeof(GPATextBoxHelper),
            new PropertyMetadata());

    public static readonly DependencyProperty ErrorTextProperty = ErrorTextPropertyKey.DependencyProperty;

    public static string GetErrorText(DependencyObject element)
        => (string)element.GetValue(ErrorTextProperty);
    //--------------------------------------------------------

    private static void OnExternalErrorTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is Wpf.Ui.Controls.TextBox textBox)
        Validate(textBox);
    }

    private static void OnValidateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is not Wpf.Ui.Controls.TextBox textBox) return;

      // Handlers are always detached first, so repeated changes never subscribe them twice. They
      // are reattached only when the new value is non-blank.
      textBox.TextChanged -= TextBox_TextChanged;
      textBox.Loaded -= TextBox_Loaded;

      if (!string.IsNullOrWhiteSpace(e.NewValue as string))
      {
        textBox.TextChanged += TextBox_TextChanged;
        textBox.Loaded += TextBox_Loaded;
      }

      // Runs immediately as well, so that clearing Validate also clears any internal error state.
      Validate(textBox);
    }

    private static void OnExternalHasErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is Wpf.Ui.Controls.TextBox textBox)
        Validate(textBox);
    }

    private static void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
      if (sender is Wpf.Ui.Controls.TextBox textBox)
        Validate(textBox);
    }

    private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (sender is Wpf.Ui.Controls.TextBox textBox)
        Validate(textBox);
    }

    private static void Validate(Wpf.Ui.Controls.TextBox textBox)
    {
      // 1. Lấy giá trị từ Property Attached
      var validateValue = GetValidate(textBox)?.Trim().ToUpperInvariant();
      var externalHasError = GetExternalHasError(textBox);
      var externalErrorText = GetExternalErrorText(textBox);

      bool internalHasError = false;
      string? internalErrorText = null;

      // 2. Logic Nội bộ: Legacy _required
      if (validateValue == "NULL" && string.IsNullOrWhiteSpace(textBox.Text))
      {
        internalHasError = true;
        internalErrorText = "Vui lòng nhập thông tin";
      }

      // 6. Tổng hợp trạng thái cuối cùng
      bool finalHasError = internalHasError || externalHasError;
      // An external error overrides the internal message, even when its own text is null. If there
      // is no external error, the internal message is used, or null when the text is valid.
      string? finalErrorText = externalHasError ? externalErrorText : internalErrorText;

      // 7. Ghi giá trị vào Attached Property của TextBox
      textBox.SetValue(HasErrorPropertyKey, finalHasError);
      // Ghi thông báo phối hiệp lỗi vào Property ErrorText
      textBox.SetValue(ErrorTextPropertyKey, finalErrorText);
    }
    #endregion
  }
}
