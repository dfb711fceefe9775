/*
 * Backs a plan-billing filter dialog. The constructor stores the shared dialog data model and
 * builds the list of distinct, non-empty status descriptions from its FilteredBillings, selecting
 * the first one. It then subscribes to language changes so that the list is rebuilt. StartDate and
 * EndDate are formatted into DisplayRange whenever either one changes. Cancel only invokes
 * CloseAction, and Dispose detaches the language handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Dialogs.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBilling;
using ValleVia.Views.Dialogs.PlanBilling;
using log4net;
using Wpf.Ui.Controls;

namespace ValleVia.ViewModels.Dialogs.PlanBilling
{
    public partial class GPAPlanBillingFilterViewModel : GPABaseDialogViewModel
    {
        #region Private Fields
        private readonly GPANavigationService? _navigationService;
        #endregion

        #region Dialog Options
        /// <summary>
        /// Set by whoever shows the dialog; Cancel does nothing when it is null.
        /// </summary>
        public Action? CloseAction { get; set; }
        #endregion

        #region Observable Properties
        [ObservableProperty]
        private GPADialogPlanBillingSharedDataModel? _dialogPlanBillingSharedDataModel;

        /// <summary>
        /// Replaced with a new collection on each Initilize call rather than changed in place.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> _filteredStatusBillings = new ObservableCollection<string>();

        /// <summary>
        /// Reset to the first entry on every rebuild, so a language change discards the user's
        /// choice.
        /// </summary>
        [ObservableProperty]
        private string? _selectedFilteredStatusBillings;

        [ObservableProperty]
        private DateTime? _startDate;

        [ObservableProperty]
        private DateTime? _endDate;

        /// <summary>
        /// Empty when neither date is set.
        /// </summary>
        [ObservableProperty]
        private string _displayRange = string.Empty;
        #endregion

        #region Private Methods
        partial void OnStartDateChanged(DateTime? value) => UpdateDisplayRange();

        partial void OnEndDateChanged(DateTime? value) => UpdateDisplayRange();

        /// <summary>
        /// Example: if only EndDate is set, that day appears on both sides; if StartDate is later
        /// than EndDate, the two are swapped so the earlier day prints first.
        /// </summary>
        private void UpdateDisplayRange()
        {
            if (StartDate == null && EndDate == null)
            {
                DisplayRange = string.Empty;
                return;
            }

            DateTime? displayStartDate;
            DateTime? displayEndDate;
            // Each end falls back to the other, so after the early return both are non-null and
            // the comparison below is meaningful.
            displayStartDate = StartDate ?? EndDate;
            displayEndDate = EndDate ?? StartDate;

            if (displayStartDate > displayEndDate)
            {
                var temp = displayEndDate;
                displayEndDate = displayStartDate;
                displayStartDate = temp;
            }

            // The quoted slashes print a literal '/' instead of the culture's date separator, and
            // any time of day is dropped.
            DisplayRange = $"{displayStartDate:dd'/'MM'/'yyyy} - {displayEndDate:dd'/'MM'/'yyyy}";
        }
        #endregion

        #region Logger
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingFilterViewModel)));
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public GPAPlanBillingFilterViewModel()
        {
        }

        /// <summary>
        /// Constructor for dependency injection with navigation service and model.
        /// </summary>
        /// <param name="navigationService">The navigation service</param>
        /// <param name="sharedDataModel">The dialog shared data model</param>
        public GPAPlanBillingFilterViewModel(
            GPANavigationService? navigationService,
            GPADialogPlanBillingSharedDataModel sharedDataModel)
        {
            _navigationService = navigationService;
            DialogPlanBillingSharedDataModel = sharedDataModel;
            // Runs before the language subscription, so the list already exists when the dialog
            // first binds to it.
            Initilize();

            // Subscribes to a singleton event; Dispose detaches it so the singleton does not keep
            // a reference to this instance.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        #endregion

        #region Interaction Logic Methods
        #region Commands
        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }
        #endregion
        #endregion

        #region Basic Method
        /// <summary>
        /// Close dialog and dispose resources
        /// </summary>
        public override void Dispose()
        {
            try
            {
                GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
            }
            catch (Exception ex)
            {
                Logger.Error($"DISPOSE FAILED CAUSE", ex);
            }
            finally
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// A null Status becomes the enum's default value through GetValueOrDefault before it is
        /// described. Empty descriptions are dropped, and Distinct keeps first-seen order. If
        /// FilteredBillings is null, the list is empty and the selection is null. On an exception
        /// the error is logged, and any step already done stays in place.
        /// </summary>
        private void Initilize()
        {
            try
            {
                // Filtered Status Billings
                FilteredStatusBillings = new ObservableCollection<string>
                    (DialogPlanBillingSharedDataModel?.FilteredBillings?
                        .Select(x => x.Status.GetValueOrDefault().GetDescription())
                        .Where(s => !string.IsNullOrEmpty(s))
                        .Cast<string>()
                        .Distinct()
                        .ToList() ?? new List<string>());

                // Null when no billing has a non-empty status description.
                SelectedFilteredStatusBillings = FilteredStatusBillings?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion

        #region Language
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                // Rebuilds the status list by calling GetDescription again and resets the
                // selection to the first entry.
                Initilize();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion
    }
}
