/*
 * Code-behind for an invoice filter with start and end date pickers that hold a date range up to
 * today. Each picker's Loaded handler sets its calendar language and its blackout dates. After
 * that, a change to one picker's SelectedDate rebuilds the other picker's blackout list, so the
 * start date can never pass the end date or today, and the end date stays between the start date
 * and today. Presses elsewhere in the control close any open calendar. A culture change from
 * GPALanguageService re-applies the language to both pickers.
 */
using ValleVia.Constants;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Dialogs.PlanBillingV2;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ValleVia.Views.Dialogs.PlanBillingV2
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingInvoiceFilterV2UControl.xaml
    /// </summary>
    public partial class GPAPlanBillingInvoiceFilterV2UControl : UserControl
    {

        #region "Field"
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingInvoiceFilterV2UControl)));
        #endregion

        public GPAPlanBillingInvoiceFilterV2UControl()
        {
            this.InitializeComponent();
            // The handler is attached for the lifetime of this instance, and culture changes are
            // passed to OnCultureNameChanged.
            GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;
        }

        /// <summary>
        /// A press on the control's background closes both calendars. `?.` covers pickers that are
        /// not yet created.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.StartDatePicker?.Let(it => it.IsDropDownOpen = false);
                this.EndDatePicker?.Let(it => it.IsDropDownOpen = false);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.Message);
            }
        }


        private void StartDatePicker_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.EndDatePicker?.Let(it => it.IsDropDownOpen = false);
                // The calendar culture is "vi-VN" when GPAHelper.IsVNLang is true and "en-US"
                // otherwise. It is set in the preview phase, before the press opens the calendar.
                bool bIsVNLang = GPAHelper.IsVNLang();
                if (bIsVNLang == true)
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.StartDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.StartDatePicker, "en-US");
                }

            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// This runs after the press reaches the picker. It sets the language again and closes both
        /// drop-downs.
        /// </summary>
        private void StartDatePicker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool bIsVNLang = GPAHelper.IsVNLang();
                if (bIsVNLang == true)
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.StartDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.StartDatePicker, "en-US");
                }
                this.EndDatePicker?.Let(it => it.IsDropDownOpen = false);
                this.StartDatePicker?.Let(it => it.IsDropDownOpen = false);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.Message);
            }
        }
        private void StartDatePicker_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (GPAHelper.IsVNLang())
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.StartDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.StartDatePicker, "en-US");
                }

                if (sender is DatePicker startPicker)
                {
                    var tomorrow = DateTime.Today.AddDays(1);
                    startPicker.BlackoutDates.Add(new CalendarDateRange(tomorrow, DateTime.MaxValue));
                }

                // This rebuilds the list from the end picker's current selection, replacing the
                // range added just above.
                this.UpdateStartDateBlackoutDates();
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.Message);
            }
        }
        private void StartDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A new start date moves the lower bound of the end picker.
                this.UpdateEndDateBlackoutDates();
            }
            catch (Exception ex) { this.Logger.Error(ex.Message); }
        }
        private void StartDatePicker_CalendarOpened(object sender, RoutedEventArgs e)
        {
            // The template is applied so that its named parts exist before FindName looks them up.
            this.StartDatePicker.ApplyTemplate();

            // "PART_Popup" is the popup part of the DatePicker template. If it is not found, popup
            // is null and no handler is attached.
            var popup = this.StartDatePicker.Template.FindName("PART_Popup", this.StartDatePicker) as Popup;
            if (popup?.Child is UIElement popupChild)
            {
                // The handler is removed before it is added, so repeated openings leave exactly
                // one MouseLeave handler on the popup content.
                popupChild.MouseLeave -= this.CalendarPopup_MouseLeave;
                popupChild.MouseLeave += this.CalendarPopup_MouseLeave;
            }
        }
        /// <summary>
        /// The start calendar closes as soon as the pointer leaves its popup.
        /// </summary>
        private void CalendarPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            this.StartDatePicker.IsDropDownOpen = false;
        }

        private void StartDatePopupChild_MouseLeave(object sender, MouseEventArgs e)
        {
            this.StartDatePicker.IsDropDownOpen = false;
        }

        private void UpdateStartDateBlackoutDates()
        {
            try
            {
                DateTime today = DateTime.Today;

                // The latest allowed start is the end date, or today when no end date is set.
                // Later than today is clamped to today. For example, an end date three days ago
                // makes that day the last selectable start, and later days are blacked out.
                DateTime maxStartDate =
                    this.EndDatePicker.SelectedDate?.Date ?? today;

                if (maxStartDate > today)
                {
                    maxStartDate = today;
                }

                // Nếu StartDate đang chọn vượt quá maxStartDate → reset
                if (this.StartDatePicker.SelectedDate?.Date > maxStartDate)
                {
                    this.StartDatePicker.SelectedDate = null;
                }

                // Xóa blackout cũ
                this.StartDatePicker.BlackoutDates.Clear();

                // Khóa từ ngày tiếp theo maxStartDate → MaxValue
                if (maxStartDate < DateTime.MaxValue.Date)
                {
                    this.StartDatePicker.BlackoutDates.Add(
                        new CalendarDateRange(
                            maxStartDate.AddDays(1),
                            DateTime.MaxValue.Date));
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.Message);
            }
        }

        private void EndDatePicker_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool bIsVNLang = GPAHelper.IsVNLang();
                if (bIsVNLang == true)
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.EndDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.EndDatePicker, "en-US");
                }
                // The press on the end picker closes the start calendar so that only one calendar
                // is open at a time.
                this.StartDatePicker?.Let(it => it.IsDropDownOpen = false);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.Message);
            }
        }

        private void EndDatePicker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool bIsVNLang = GPAHelper.IsVNLang();
                if (bIsVNLang == true)
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.EndDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.EndDatePicker, "en-US");
                }
                this.StartDatePicker?.Let(it => it.IsDropDownOpen = false);
                this.EndDatePicker?.Let(it => it.IsDropDownOpen = false);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.Message);
            }
        }

        private void EndDatePicker_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (GPAHelper.IsVNLang())
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.EndDatePicker, "vi-VN");
                }
                else
                {
                    GPADatePickerHelper.SetCalendarLanguage(this.EndDatePicker, "en-US");
                }

                // The end picker's bounds depend on the start selection, so they are set on
                // Loaded.
                this.UpdateEndDateBlackoutDates();
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        private void EndDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A new end date moves the upper limit of the start picker. This call can run
                // UpdateEndDateBlackoutDates again through a reset, but a cleared date does not
                // trigger a second reset.
                this.UpdateStartDateBlackoutDates();
            }
            catch (Exception ex) { this.Logger.Error(ex.Message); }
        }

        private void UpdateEndDateBlackoutDates()
        {
            try
            {
                DateTime today = DateTime.Today;

                // An unset start date leaves the end picker without a lower bound.
                DateTime? startDate = this.StartDatePicker.SelectedDate?.Date;

                // Nếu EndDate đang chọn vi phạm → reset
                if (this.EndDatePicker.SelectedDate.HasValue)
                {
                    DateTime selected = this.EndDatePicker.SelectedDate.Value.Date;

                    // An end date after today, or before the start date, is cleared. For example,
                    // with a start five days ago, an end seven days ago is reset to null. This
                    // happens before the ranges are added, because a selected date inside a
                    // blackout range would throw.
                    if (selected > today ||
                        (startDate.HasValue && selected < startDate.Value))
                    {
                        this.EndDatePicker.SelectedDate = null;
                    }
                }

                this.EndDatePicker.BlackoutDates.Clear();

                // Khóa trước StartDate
                if (startDate.HasValue && startDate.Value > DateTime.MinValue.Date)
                {
                    this.EndDatePicker.BlackoutDates.Add(
                        new CalendarDateRange(
                            DateTime.MinValue.Date,
                            startDate.Value.AddDays(-1)));
                }

                // Khóa tương lai
                if (today < DateTime.MaxValue.Date)
                {
                    this.EndDatePicker.BlackoutDates.Add(
                        new CalendarDateRange(
                            today.AddDays(1),
                            DateTime.MaxValue.Date));
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.Message);
            }
        }

        private void CmbStatus_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opening the status list closes any open calendar.
                this.StartDatePicker?.Let(it => it.IsDropDownOpen = false);
                this.EndDatePicker?.Let(it => it.IsDropDownOpen = false);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.Message);
            }

        }

        private void CmbType_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The type list closes calendars the same way as the status list.
                this.StartDatePicker?.Let(it => it.IsDropDownOpen = false);
                this.EndDatePicker?.Let(it => it.IsDropDownOpen = false);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex.Message);
            }
        }


        private void OnCultureNameChanged(string cultureName)
        {
            try
            {
                // A picker that has a date gets its own value back. An unset picker is set to
                // today and then cleared, so its SelectedDateChanged fires twice and the other
                // picker's blackout dates are rebuilt.
                var dt = this.StartDatePicker.SelectedDate;
                if (dt.HasValue)
                {
                    this.StartDatePicker.SelectedDate = dt;
                }
                else
                {
                    this.StartDatePicker.SelectedDate = DateTime.Today;
                    this.StartDatePicker.SelectedDate = null;
                }

                var edt = this.EndDatePicker.SelectedDate;
                if (edt.HasValue)
                {
                    this.EndDatePicker.SelectedDate = edt;
                }
                else
                {
                    this.EndDatePicker.SelectedDate = DateTime.Today;
                    this.EndDatePicker.SelectedDate = null;
                }

                // The new culture is applied to both calendars after the dates are reassigned.
                GPADatePickerHelper.SetCalendarLanguage(this.StartDatePicker, cultureName);
                GPADatePickerHelper.SetCalendarLanguage(this.EndDatePicker, cultureName);
            }
            catch
            {

            }
        }

    }
}
