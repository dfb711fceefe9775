/*
 * Holds nullable member and signature totals, and how many of each are used, as generated
 * observable properties a view can bind to.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValleVia.Models.PlanBilling
{
    public partial class GPAPlanUsageInfoModel : ObservableObject
    {
        [ObservableProperty]
        private int? _totalMembers;

        [ObservableProperty]
        private int? _membersUsed;

        [ObservableProperty]
        private int? _totalSignatures;

        [ObservableProperty]
        private int? _signaturesUsed;

        public GPAPlanUsageInfoModel()
        {

        }
    }
}
