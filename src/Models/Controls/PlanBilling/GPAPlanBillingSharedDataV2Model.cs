/*
 * Holds the state that plan billing screens share: plan data, bank and payment method lists with
 * their selections, a QR image with its expiry, invoices, workflow request data, signature amount
 * options and pay-as-you-go billing items. The fields marked with the attribute become generated
 * properties that raise change notifications, so bound views update when they are set. Selecting a
 * bank sets the icon scale on that bank item. SortAmountOptions reorders the amount options in
 * place, and the terms command opens a terms URL, preferring one returned by the workflow API over
 * the configured default.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static ValleVia.API.GPAAPIManagement;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Object.TrustedBillings.Normal;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Configurations.Api;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Payment;
using ValleVia.Models.PlanBillingV2;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace ValleVia.Models.Controls.PlanBilling
{
    public partial class GPAPlanBillingSharedDataV2Model : ObservableObject
    {
        #region Logger
        /// <summary>
        /// The logger is named after the bare type name without its namespace, and every catch
        /// block in this class writes to it.
        /// </summary>
        readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingSharedDataV2Model)));
        #endregion
        #region String properties
        public string CopySVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.COPY.GetDescription();
        public string DownloadSVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.DOWNLOAD.GetDescription();
        public string TimerSVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.TIMER.GetDescription();

        public string RefreshSVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.REFESH.GetDescription();

        public string Napas247SVGLogo { get; set; } = GPAGUIEnum.SvgIconName.NAPAS247.GetDescription();
        #endregion
        #region Observable properties
        /// <summary>
        /// Starts as UNKNOWN until a screen sets the plan action type.
        /// </summary>
        [ObservableProperty]
        GPAPlanBillingV2Enum.PlanActionShowType _planActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.UNKNOWN;

        [ObservableProperty]
        GPAAuthEnum.EnterpriseIndustry _enterpriseIndustry = GPAAuthEnum.EnterpriseIndustry.TC_BH;

        [ObservableProperty]
        GPAAuthSharedDataModel _authSharedDataModel;

        [ObservableProperty]
        GPAPlanInfoV2Model _planInfo = new();

        [ObservableProperty]
        GPAPlanInfoV2Model _selectedPlanInfo = new();

        [ObservableProperty]
        ObservableCollection<GPAPaymentInformations> _bankInfos = new();

        [ObservableProperty]
        ObservableCollection<GPAPaymentInformations> _paymentMethods = new();

        [ObservableProperty]
        GPAPaymentInformations _selectedBank;

        [ObservableProperty]
        GPAPaymentInformations _selectedPaymentMethod;

        [ObservableProperty]
        BitmapImage _qrImage;

        [ObservableProperty]
        long? _qrExpiredTime;

        [ObservableProperty]
        GPAPlanInvoicesV2Model _planInvoices = new();

        [ObservableProperty]
        GPAWorkflowCreateCompanyDataReq _workflowCreateCompanyDataReq = new();

        /// <summary>
        /// The order of this collection can change at run time, because SortAmountOptions moves its
        /// items.
        /// </summary>
        [ObservableProperty]
        ObservableCollection<GPAPlanBillingAmountSignatureOptionV2Model> _amountOpttions = new();

        [ObservableProperty]
        GPAPlanBillingAmountSignatureOptionV2Model _selectedAmountOption;

        ///
        /// PAYGO Plan
        /// 
        [ObservableProperty]
        public List<GPATrustedBillingsItemDataObj> _apiBillingItemDataList;

        [ObservableProperty]
        private string _relatedBillIdAPI;

        #endregion
        #region Nullable properties for exposing to WP resources
        [ObservableProperty]
        bool? _needShowSwitchRole;
        #endregion
        public GPAPlanBillingSharedDataV2Model() { }
        #region Methods
        /// <summary>
        /// Sorts the collection in place with Move calls instead of assigning a new collection, so
        /// bindings keep the same instance. For example, amounts [30, 10, 20] sort to [10, 20, 30].
        /// At i=0, 10 moves from index 1 to 0, giving [10, 30, 20]. At i=1, 20 moves from index 2
        /// to 1, giving [10, 20, 30]. At i=2, 30 is already in place. OrderBy is stable, so items
        /// with equal amounts keep their relative order.
        /// </summary>
        public void SortAmountOptions()
        {
            try
            {
                // A null or empty collection is left as it is.
                if (AmountOpttions != null && AmountOpttions.Count > 0)
                {
                    var sortedOptions = AmountOpttions.OrderBy(x => x.Amount).ToList();

                    for (int i = 0; i < sortedOptions.Count; i++)
                    {
                        int currentIndex = AmountOpttions.IndexOf(sortedOptions[i]);
                        if (currentIndex != i)
                        {
                            AmountOpttions.Move(currentIndex, i);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the collection can stay partly
                // reordered.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// This generated hook runs after SelectedBank changes and writes the scale onto the
        /// selected item itself. A null selection changes nothing, and a previously selected item
        /// keeps its scale.
        /// </summary>
        partial void OnSelectedBankChanged(GPAPaymentInformations value)
        {
            if (value != null)
            {
                switch (value.Id)
                {
                    // For example, a bank with Id 7 gets "1.2", Id 5 gets "0.7", and an Id not
                    // listed, such as 3, gets "1".
                    case 1:
                    case 2:
                    case 5:
                    case 8:
                    case 11:
                    case 12:
                    case 16:
                    case 18:
                    case 20:
                    case 23:
                    case 25:
                        value.BankIconScaleX = "0.7";
                        value.BankIconScaleY = "0.7";
                        break;
                    case 7:
                    case 14:
                    case 19:
                    case 21:
                        value.BankIconScaleX = "1.2";
                        value.BankIconScaleY = "1.2";
                        break;
                    default:
                        value.BankIconScaleX = "1";
                        value.BankIconScaleY = "1";
                        break;
                }
            }
        }

        #endregion

        #region ICommand handlers
        /// <summary>
        /// The attribute generates an async command for this handler that views can bind to.
        /// </summary>
        [RelayCommand]
        public async Task TermsOfServiceLink()
        {
            try
            {
                // The configured URL is the fallback, used when the API returns no entry, no
                // matching name or an empty URL.
                var termsOfServiceUrl = GPAAPIConfigurations.Instance.TermsOfPolicyUrl;
                var respGetTemrs = await API.GPAAPIManagement.Workflow.Instance.GetTermsOfServiceAsync(false);
                if (respGetTemrs != null)
                {
                    if (respGetTemrs.TermsOfService != null && respGetTemrs.TermsOfService.Count > 0)
                    {
                        // Only the entry name is upper-cased before it is compared with the
                        // provider description, and the first match wins.
                        var terms = respGetTemrs.TermsOfService.FirstOrDefault(t => !string.IsNullOrEmpty(t.Name) && t.Name.ToUpper().Equals(GPAAPIConstants.WorkflowEndpoints.TermsProviderName.MOBILE_ID.GetDescription()));
                        if (terms is not null)
                        {
                            Logger.Debug("TERMS URL FROM API " + terms.TermsOfServiceUrl);
                            if (!string.IsNullOrEmpty(terms.TermsOfServiceUrl))
                            {
                                termsOfServiceUrl = terms.TermsOfServiceUrl;
                            }
                        }
                    }
                }
                // The URL opens whether or not the API lookup found anything, but only if no
                // exception was thrown before this point.
                GPAWebBrowserHelper.Instance.OpenUrl(termsOfServiceUrl);
            }
            catch (Exception ex)
            {
                // When the API call or the browser launch fails, the error is logged and a hint is
                // shown instead of opening any URL.
                Logger.Error(ex);
                GPAHelper.ShowHintErrorBaseSystemtray(5000);
            }
        }
        #endregion
    }
}
