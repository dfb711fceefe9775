/*
 * Holds the state shared by a plan billing dialog as observable properties, so bound views are
 * told whenever a generated property is reassigned. It links to the auth, certificate and plan
 * billing V2 shared models, keeps payment and billing collections, and builds a fixed list of
 * invoice statuses in its constructor.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Models.PlanBillingV2;
using ValleVia.Models.Payment;
using log4net;

namespace ValleVia.Models.Dialogs.PlanBilling;

public partial class GPADialogPlanBillingSharedDataModel : ObservableObject
{
	private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPADialogPlanBillingSharedDataModel)));

	/// <summary>
	/// The toolkit generates a public BankInfo property from this field that raises change
	/// notifications; it starts null until assigned, unlike FilteredBillings, which starts empty.
	/// </summary>
	[ObservableProperty] 
	private ObservableCollection<GPAPaymentInformations> _bankInfo;
    
	[ObservableProperty] 
	private ObservableCollection<GPAPaymentInformations> _payMethodInfo;

	[ObservableProperty]
	private ObservableCollection<GPABillingInfoModel> _filteredBillings = new ObservableCollection<GPABillingInfoModel>();

	/// <summary>
	/// Get-only, so only the constructor can replace this collection; views bound to it see later
	/// item changes but never a new instance.
	/// </summary>
	public ObservableCollection<GPAPlanInvoicesV2Model> BillingByStatus { get; } = new ObservableCollection<GPAPlanInvoicesV2Model>();
	/// <summary>
	/// Starts empty, and the constructor leaves it empty.
	/// </summary>
	public ObservableCollection<GPAPaymentInformations> BillingByBank { get; } = new ObservableCollection<GPAPaymentInformations>();
    
	[ObservableProperty] 
	private GPAAuthSharedDataModel _authSharedDataModel;
    
	[ObservableProperty] 
    private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;

    [ObservableProperty]
    private GPACertSharedDataModel _certsharedDataModel;

    [ObservableProperty] private string _pricePerSignature = string.Empty;

    /// <summary>
    /// Null until a billing is assigned, so code reading SelectedBilling must allow for null.
    /// </summary>
    [ObservableProperty] private GPAPlanInvoicesV2Model _selectedBilling;

    [ObservableProperty] private string _urlViewPricing = "https://agent.signing-vendor.example/pricing";
    
    public GPADialogPlanBillingSharedDataModel()
    {
	    // Each entry carries only a Status, seven in all with ALL first, and their order is fixed
	    // by this initializer.
	    BillingByStatus = new ObservableCollection<GPAPlanInvoicesV2Model>()
	    {
		    new GPAPlanInvoicesV2Model()
		    {
			    Status = GPAPlanBillingV2Enum.InvoiceStatus.ALL
		    },
		    new GPAPlanInvoicesV2Model()
		    {
			    Status = GPAPlanBillingV2Enum.InvoiceStatus.PAID
		    },
		    new GPAPlanInvoicesV2Model()
		    {
			    Status = GPAPlanBillingV2Enum.InvoiceStatus.CLOSED
		    },
		    new GPAPlanInvoicesV2Model()
		    {
			    Status = GPAPlanBillingV2Enum.InvoiceStatus.IN_PROCESS
		    },
		    new GPAPlanInvoicesV2Model()
		    {
			    Status = GPAPlanBillingV2Enum.InvoiceStatus.SCHEDULED
		    },
		    new GPAPlanInvoicesV2Model()
		    {
			    Status = GPAPlanBillingV2Enum.InvoiceStatus.DRAFT
		    },
		    new GPAPlanInvoicesV2Model()
		    {
			    Status = GPAPlanBillingV2Enum.InvoiceStatus.POSTPAID
		    }
	    };
    }
}
