/*
 * Keeps the start and end date pickers of a certificate history filter in a valid range: neither
 * may go past today, and the end may not come before the start. Each picker's SelectedDateChanged
 * recomputes the other picker's blackout ranges, and each Loaded handler computes its own picker's
 * ranges the first time. Before every blackout update, a selection that the new ranges would
 * exclude is cleared, because WPF throws when a blackout range covers the selected date. Mouse
 * handlers close whichever calendar drop-down should not stay open and set each calendar's
 * culture, and a language-change event re-cultures both pickers.
 */
using ValleVia.Helpers;
using ValleVia.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.Dialogs.Certificate
{
    /// <summary>
    /// Interaction logic for GPAHistoryFilterCertificateUControl.xaml
    /// </summary>
    public partial class GPAHistoryFilterCertificateUControl : UserControl
    {
        /// <summary>
        /// The handlers below log caught exceptions here, most of them only the message text and
        /// not the stack trace.
        /// </summary>
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(Helpers.GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAHistoryFilterCertificateUControl)));
        public GPAHistoryFilterCertificateUControl()
        {
            InitializeComponent();
            // From here on, each language change reported by GPALanguageService calls
            // OnCultureNameChanged with the new culture name.
            GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;
        }

        /// <summary>
        /// A mouse press on the control that reaches this handler closes both calendar drop-downs.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (StartDatePicker != null) StartDatePicker.IsDropDownOpen = false;
                if (EndDatePicker != null) EndDatePicker.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Pressing the start picker closes the end picker's calendar, then sets the start calendar
        /// to vi-VN or en-US according to GPAHelper.IsVNLang; as a Preview handler it runs before
        /// the picker itself handles the press.
        /// </summary>
        private void StartDatePicker_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (EndDatePicker != null) EndDatePicker.IsDropDownOpen = false;
                var isVNLang = GPAHelper.IsVNLang();
                if (isVNLang)
                {
                    GPADatePickerHelper.SetCalendarLanguage(StartDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(StartDatePicker, "en-US");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Same culture choice as the preview handler, then both drop-downs are forced shut, this
        /// picker's own included.
        /// </summary>
        private void StartDatePicker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var isVNLang = GPAHelper.IsVNLang();
                if (isVNLang)
                {
                    GPADatePickerHelper.SetCalendarLanguage(StartDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(StartDatePicker, "en-US");
                }
                if (EndDatePicker != null) EndDatePicker.IsDropDownOpen = false;
                if (StartDatePicker != null) StartDatePicker.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Sets the calendar culture and an initial blackout from tomorrow onward;
        /// UpdateStartDateBlackoutDates then clears that and replaces it with a range starting
        /// after the earlier of today and the selected end date.
        /// </summary>
        private void StartDatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GPAHelper.IsVNLang())
                {
                    GPADatePickerHelper.SetCalendarLanguage(StartDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(StartDatePicker, "en-US");
                }

                var startDatePicker = sender as DatePicker;
                if (startDatePicker != null)
                {
                    DateTime tomorrow = DateTime.Today.AddDays(1);

                    startDatePicker.BlackoutDates.Add(
                        new CalendarDateRange(tomorrow, DateTime.MaxValue));

                }
                UpdateStartDateBlackoutDates();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// A new start date moves the earliest allowed end date, so the end picker's ranges are
        /// redone.
        /// </summary>
        private void StartDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                UpdateEndDateBlackoutDates();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Caps the start date at the earlier of today and the selected end date, or at today when
        /// no end date is chosen. Example: with the end date three days ago, maxDateValue is three
        /// days ago, a start date two days ago is cleared, and every day from two days ago onward
        /// is blacked out.
        /// </summary>
        private void UpdateStartDateBlackoutDates()
        {
            try
            {
                DateTime today = DateTime.Today;

                DateTime? maxDate = EndDatePicker.SelectedDate?.Date;

                DateTime maxDateValue = maxDate ?? today;

                if (maxDateValue > today)
                {
                    maxDateValue = today;
                }

                // Clearing comes before the blackout Add so the Add cannot cover the selection and
                // throw ArgumentOutOfRangeException; the clear raises SelectedDateChanged, which
                // redoes the end picker's ranges.
                if (StartDatePicker.SelectedDate?.Date > maxDateValue)
                {
                    StartDatePicker.SelectedDate = null;
                }

                StartDatePicker.BlackoutDates.Clear();

                // Guards AddDays(1), which would throw past DateTime.MaxValue; since maxDateValue
                // never exceeds today, the condition holds in practice.
                if (maxDateValue < DateTime.MaxValue.Date)
                {
                    StartDatePicker.BlackoutDates.Add(
                        new CalendarDateRange(maxDateValue.AddDays(1), DateTime.MaxValue.Date));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Sets the end calendar's culture before the picker handles the press and closes the start
        /// drop-down.
        /// </summary>
        private void EndDatePicker_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var isVNLang = GPAHelper.IsVNLang();
                if (isVNLang)
                {
                    GPADatePickerHelper.SetCalendarLanguage(EndDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(EndDatePicker, "en-US");
                }
                if (StartDatePicker != null) StartDatePicker.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors StartDatePicker_MouseLeftButtonDown: set the culture, then shut both drop-downs.
        /// </summary>
        private void EndDatePicker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var isVNLang = GPAHelper.IsVNLang();
                if (isVNLang)
                {
                    GPADatePickerHelper.SetCalendarLanguage(EndDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(EndDatePicker, "en-US");
                }
                if (StartDatePicker != null) StartDatePicker.IsDropDownOpen = false;
                if (EndDatePicker != null) EndDatePicker.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Initial culture and blackout setup for the end picker; unlike the start picker's Loaded
        /// handler, this one logs the whole exception.
        /// </summary>
        private void EndDatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GPAHelper.IsVNLang())
                {
                    GPADatePickerHelper.SetCalendarLanguage(EndDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(EndDatePicker, "en-US");
                }
                UpdateEndDateBlackoutDates();

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// A new end date moves the latest allowed start date, so the start picker's ranges are
        /// redone. This handler and StartDatePicker_SelectedDateChanged trigger each other only
        /// through actual selection changes, and the chain stops once the picker being cleared is
        /// already null.
        /// </summary>
        private void EndDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                UpdateStartDateBlackoutDates();

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }
        /// <summary>
        /// Cập nhật blackout dates cho EndDatePicker dựa trên StartDatePicker.
        /// </summary>
        private void UpdateEndDateBlackoutDates()
        {
            // Allowed end dates run from the start date, or from any past day when no start is
            // chosen, through today. Example: with the start date three days ago and the end date
            // five days ago, the end is cleared; afterwards every day before three days ago and
            // every day after today is blacked out.
            try
            {
                DateTime today = DateTime.Today;
                // Đảm bảo lấy giá trị hiện tại của StartDatePicker
                DateTime? startDate = StartDatePicker.SelectedDate?.Date;

                // Reset EndDatePicker nếu giá trị chọn hiện tại không phù hợp
                if (EndDatePicker.SelectedDate != null)
                {
                    var endDate = EndDatePicker.SelectedDate.Value.Date;
                    // Invalid means later than today or earlier than the chosen start; clearing it
                    // here keeps the blackout Adds below from covering the selection and throwing.
                    bool isInvalidEndDate = endDate > today || (startDate.HasValue && endDate < startDate.Value);

                    if (isInvalidEndDate)
                    {
                        EndDatePicker.SelectedDate = null; // Reset nếu ngày không hợp lệ
                    }
                }

                // Xóa blackout cũ
                EndDatePicker.BlackoutDates.Clear();

                // Thêm phạm vi blackout dựa trên StartDatePicker
                if (startDate.HasValue && startDate.Value > DateTime.MinValue.Date)
                {
                    // The check against DateTime.MinValue keeps AddDays(-1) from going below the
                    // minimum date and throwing.
                    EndDatePicker.BlackoutDates.Add(
                        new CalendarDateRange(DateTime.MinValue.Date, startDate.Value.AddDays(-1)));
                }

                // Thêm blackout cho các ngày sau hôm nay
                if (today < DateTime.MaxValue.Date)
                {
                    EndDatePicker.BlackoutDates.Add(
                        new CalendarDateRange(today.AddDays(1), DateTime.MaxValue.Date));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// A press on the issuer combo box closes both calendar drop-downs before the combo box
        /// handles it.
        /// </summary>
        private void CmbIssuedBy_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (StartDatePicker != null) StartDatePicker.IsDropDownOpen = false;
                if (EndDatePicker != null) EndDatePicker.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Hàm thay đổi ngôn ngữ khi người dùng chọn ngôn ngữ
        /// </summary>
        private void OnCultureNameChanged(string cultureName)
        {
            // When a picker has no date, setting it to today and back to null makes two selection
            // changes, each running that picker's SelectedDateChanged handler and so the other
            // picker's blackout update; a picker that has a date gets its own value assigned
            // again. The new culture is applied after that, and any exception here is swallowed
            // without logging.
            try
            {
                if (StartDatePicker.SelectedDate != null)
                {
                    StartDatePicker.SelectedDate = StartDatePicker.SelectedDate; // Refresh StartDatePicker
                }
                else
                {
                    StartDatePicker.SelectedDate = DateTime.Today;
                    StartDatePicker.SelectedDate = null;
                }

                if (EndDatePicker.SelectedDate != null)
                {
                    EndDatePicker.SelectedDate = EndDatePicker.SelectedDate; // Refresh EndDatePicker
                }
                else
                {
                    EndDatePicker.SelectedDate = DateTime.Today;
                    EndDatePicker.SelectedDate = null;
                }

                GPADatePickerHelper.SetCalendarLanguage(StartDatePicker, cultureName);
                GPADatePickerHelper.SetCalendarLanguage(EndDatePicker, cultureName);
            }
            catch (Exception)
            {
            }
        }
    }
}
