using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Models.Payment;
using Newtonsoft.Json;

namespace ValleVia.Models.PlanBillingV2
{
	/// <summary>
	/// Lớp mô tả hoá đơn thanh toán gói cước (plan)
	/// </summary>
	public partial class GPAPlanInvoicesV2Model : ObservableObject
	{
		/// <summary>
		/// Id hoá đơn plan: có dang GG-INVOICE-0000472
		/// </summary>
		[ObservableProperty]
		private string _id;

		/// <summary>
		/// Thứ tụ trong danh sách
		/// </summary>
		[ObservableProperty]
		private int _numericalOrder = 1;

		/// <summary>
		/// Tên hoá đơn: GoPaperless Business
		/// </summary>
		[ObservableProperty]
		private string _invoiceName;

		/// <summary>
		/// Loại hoá đơn gói cước: PlanEnum.InvoiceType.NEW_PRODUCT tức là lần đầu mua gói, PlanEnum.InvoiceType.RENEW_PRODUCT tức là gia hạn gói sợi, 
		/// PlanEnum.InvoiceType.UPGRADE_PRODUCT tức là nâng cấp gói cũ sang gói mới
		/// </summary>
		[ObservableProperty]
		private GPAPlanBillingV2Enum.InvoiceType? _type = GPAPlanBillingV2Enum.InvoiceType.UNKNOWN;

		/// <summary>
		/// Ngày phát hành hoá đơn plan
		/// </summary>
		[ObservableProperty]
		private string _issueDate;

		/// <summary>
		/// Trạng thái hoá đơn plan: draft, open, paid, void. Nếu Trạng thái là open cho phép người dùng bấm vào thanh toán
		/// </summary>
		[ObservableProperty]
		private GPAPlanBillingV2Enum.InvoiceStatus? _status = GPAPlanBillingV2Enum.InvoiceStatus.UNKNOWN;

		/// <summary>
		/// Giảm giá
		/// </summary>
		[ObservableProperty]
		private string _discount = "0";

		/// <summary>
		/// Số tiền chưa bao gồm thuế: 2000000
		/// </summary>
		[ObservableProperty]
		private string _subAmount;

		/// <summary>
		/// Số tiền bao gồm thuế: 2040000
		/// </summary>
		[ObservableProperty]
		private string _amount;

		/// <summary>
		/// [6485A8EF-1DDFC] hóa đơn số 1 cho một lần thanh toán, 
		/// [6485A8EF-1DDFC-001] hóa đơn số 1 cho lần thanh toán lặp lại (ví dụ đơn hàng được chia thành 3 lần thanh toán (3 hóa đơn) do tạm giữ prepaid), 
		/// [6485A8EF-1DDFC-002] hóa đơn số 2 cho lần thanh toán lặp lại
		/// </summary>
		[ObservableProperty]
		private string _invoiceNumber;

		/// <summary>
		/// Ngày tạo hoá đơn plan
		/// </summary>
		[ObservableProperty]
		private string _dateCreated;

		/// <summary>
		/// Ngày thanh toán hoá đơn plan
		/// </summary>
		[ObservableProperty]
		private string _paidDate;

		/// <summary>
		/// Thuế
		/// </summary>
		[ObservableProperty]
		private string _taxValue;

		/// <summary>
		/// Giá trị thuế
		/// </summary>
		[ObservableProperty]
		private string _taxCalculated;

		/// <summary>
		/// Thông tin thanh toán
		/// </summary>
		[ObservableProperty]
		GPAPaymentInformations _bankInfo;
	}
}
