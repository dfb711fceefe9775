/*
 * Backs the dialog shown when a plan payment is abandoned or its QR code is invalid. The
 * constructor picks the title and body text from the dialog action and refreshes them whenever the
 * app language changes. Confirm, for an invalid QR, walks from the payment view model up to its
 * Personal or Enterprise plan selection, clears its policy checkbox and navigates back there.
 * Cancel records the payment view on the back stack. Each command reports a result through
 * OnCloseResult before asking the host to close through CloseAction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using log4net;
using System;
using static ValleVia.ViewModels.Bases.GPABaseViewModel;


namespace ValleVia.ViewModels.General
{
    public partial class GPACancelPaymentViewModel : GPABaseDialogViewModel
    {
        /// <summary>
        /// Confirm calls this with a null-conditional, so a null service only skips the navigation
        /// back to plan selection.
        /// </summary>
        private readonly GPANavigationService _navigationService;

        #region Private Variables (ObservableProperty)
        [ObservableProperty]
        private GPAGUIEnum.DialogAction _dialogAction;
        [ObservableProperty]
        private object _parentViewModel;
        [ObservableProperty]
        private string _titleText;
        [ObservableProperty]
        private string _contentText;
        /// <summary>
        /// Set in the constructor to true only for CANCEL_PAYMENT_BUY_PLAN; every other action
        /// hides the cancel button.
        /// </summary>
        [ObservableProperty]
        private bool? _isShowBtnCancel = false;
        #endregion

        #region Action Variables
        /// <summary>
        /// Set by whoever shows the dialog; each command invokes it last to close the dialog.
        /// </summary>
        public Action? CloseAction { get; set; }
        /// <summary>
        /// Receives CONFIRM or CANCEL before the dialog closes.
        /// </summary>
        public Action<GPAGUIEnum.DialogResultType>? OnCloseResult { get; set; }
        #endregion

        #region Constructor
        public GPACancelPaymentViewModel(GPANavigationService navigationService, GPAGUIEnum.DialogAction dialogAction, object parentViewModel)
        {
            _navigationService = navigationService;

            ParentViewModel = parentViewModel;
            // DialogAction must be assigned before the next two lines, because both the button
            // flag and InitializeText read it.
            DialogAction = dialogAction;
            IsShowBtnCancel = DialogAction == GPAGUIEnum.DialogAction.CANCEL_PAYMENT_BUY_PLAN;
            InitializeText();


            // Keeps the title and content in the current language by re-running InitializeText on
            // every language change.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        #endregion

        #region Command
        [RelayCommand]
        public void Confirm()
        {
            try
            {
                // Only the invalid-QR action needs extra work; any other action just reports
                // CONFIRM and closes.
                switch (DialogAction)
                {
                    case GPAGUIEnum.DialogAction.CANCEL_PAYMENT_QR_INVALID:

                        // Navigation goes up two levels, from this dialog's parent payment view
                        // model to that view model's own parent. Personal and Enterprise are
                        // checked separately, and nothing happens if the parent is of neither
                        // type.
                        if (ParentViewModel is GPAPlanPricingPaymentV2ViewModel planPricingPaymentV2ViewModel)
                        {
                            // Handler back to select plan for Personal
                            if (planPricingPaymentV2ViewModel.ParentViewModel is GPAPlanPricingPersonalSelectedV2ViewModel planPricingPersonalSelectedV2ViewModel)
                            {
                                // Clear state checkbox Agree with Policy Action
                                planPricingPersonalSelectedV2ViewModel.CheckedPolicy = false;

                                // Navigate to Personal
                                _navigationService?.NavigateTo(planPricingPersonalSelectedV2ViewModel);
                            }

                            // Handler back to select plan for Enterprise
                            if (planPricingPaymentV2ViewModel.ParentViewModel is GPAPlanPricingEnterpriseSelectedV2ViewModel planPricingEnterpriseSelectedV2ViewModel)
                            {
                                // Clear state checkbox Agree with Policy Action
                                planPricingEnterpriseSelectedV2ViewModel.CheckedPolicy = false;

                                // Navigate to Enterprise
                                _navigationService?.NavigateTo(planPricingEnterpriseSelectedV2ViewModel);
                            }
                        }

                        break;
                }

                // Reported after any navigation, and only when nothing above has thrown.
                OnCloseResult?.Invoke(GPAGUIEnum.DialogResultType.CONFIRM);
            }
            catch (Exception ex)
            {
                // On failure the user gets a tray error hint instead of a result callback.
                GPAHelper.ShowHintErrorBaseSystemtray(5000);
                Logger.Error(ex);
            }
            finally
            {
                // In finally, so the dialog closes whether or not confirming succeeded.
                CloseAction?.Invoke();
            }
        }

        [RelayCommand]
        public void Cancel()
        {
            // CANCEL is reported before the back-stack entry is pushed, and the dialog then
            // closes.
            OnCloseResult?.Invoke(GPAGUIEnum.DialogResultType.CANCEL);

            // The back-stack entry only makes sense when the dialog sits over the payment view, so
            // any other parent pushes nothing.
            if (ParentViewModel is GPAPlanPricingPaymentV2ViewModel planPricingPaymentV2ViewModel)
            {
                // Add Back Stack
                BackStack?.Push(new BackToViewArgs(new GPANavigationService(), planPricingPaymentV2ViewModel));
            }

            CloseAction?.Invoke();
        }
        #endregion

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPACancelPaymentViewModel)));

        private void InitializeText()
        {
            try 
            {
                switch (DialogAction)
                {
                    // An invalid QR gets its own wording; every other action, including
                    // CANCEL_PAYMENT_BUY_PLAN, takes the default branch.
                    case GPAGUIEnum.DialogAction.CANCEL_PAYMENT_QR_INVALID:

                        TitleText = GPALanguagesHelper.Instance.Text["QRPaymentInvalidTitle"];
                        ContentText = GPALanguagesHelper.Instance.Text["QRPaymentInvalidContent"];
                        break;

                    default:

                        TitleText = GPALanguagesHelper.Instance.Text["CanPaymentTitle"];
                        ContentText = GPALanguagesHelper.Instance.Text["CanPaymentContent"];
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failed text lookup is only logged, and the title and content keep their
                // previous values.
                Logger.Error(ex);
            }
        }

        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try 
            {
                InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
