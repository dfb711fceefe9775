/*
 * Holds the bindable state shared by the settings screen and implements search and paging over the
 * member list. A keyword change runs ApplyFilterMember, which rebuilds FilteredManageMembers from
 * ManageMembers by a case- and accent-insensitive match on name or email. It then calls
 * UpdatePagingMember, which slices the filtered list into PagedMembers and numbers the rows. The
 * page commands and page-size changes also go through UpdatePagingMember, which clamps the current
 * page and re-raises the derived counters and command states.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Settings;
using ValleVia.API.Object.Normal.Workflow;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.Models.Controls.Setting
{
    public partial class GPASettingSharedDataModel : ObservableObject
    {
        #region Variables
        /// <summary>
        /// The logger name is the type name with its namespace removed by the helper.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASettingSharedDataModel)));

        [ObservableProperty]
        public partial bool NeedAppSettings { get; set; } = false;


        [ObservableProperty]
        public partial GPAAuthSharedDataModel? AuthSharedData { get; set; }

        [ObservableProperty]
        public partial bool? IsUseWindowHello { get; set; }


        [ObservableProperty]
        public partial GPASettingManageMemberInfoModel? SelectedInvitation { get; set; }

        [ObservableProperty]
        public partial GPASettingManageMemberInfoModel? SelectedManageMember { get; set; }

        [ObservableProperty]
        public partial ObservableCollection<GPASettingManageMemberInfoModel>? ManageMembers { get; set; } = new ObservableCollection<GPASettingManageMemberInfoModel>();

        [ObservableProperty]
        public partial ObservableCollection<GPASettingManageMemberInfoModel>? FilteredManageMembers { get; set; } = new ObservableCollection<GPASettingManageMemberInfoModel>();

        [ObservableProperty]
        public partial string? SearchKeywordMember { get; set; }

        [ObservableProperty]
        public partial bool? IsShowCheckForUpdate { get; set; } = true;

        [ObservableProperty]
        public partial bool? IsNoResultMember { get; set; }

        [ObservableProperty]
        public partial ObservableCollection<GPASettingManageMemberInfoModel>? PagedMembers { get; set; } = new ObservableCollection<GPASettingManageMemberInfoModel>();

        /// <summary>
        /// Changing the page re-raises the derived range and navigation flags so bound labels and
        /// buttons follow the page.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanPrevMember))]
        [NotifyPropertyChangedFor(nameof(CanNextMember))]
        [NotifyPropertyChangedFor(nameof(StartItemMember))]
        [NotifyPropertyChangedFor(nameof(EndItemMember))]
        public partial int CurrentPageMember { get; set; } = 1;

        [ObservableProperty]
        public partial int TotalPagesMember { get; set; } = 1;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(StartItemMember))]
        [NotifyPropertyChangedFor(nameof(EndItemMember))]
        [NotifyPropertyChangedFor(nameof(CanPrevMember))]
        [NotifyPropertyChangedFor(nameof(CanNextMember))]
        public partial int PageSizeMember { get; set; } = 5;

        [ObservableProperty]
        public partial ObservableCollection<int>? PageSizeOptionsMember { get; set; } = new ObservableCollection<int> { 5, 10, 20, 50, 100 };
        #region Refresh Svg Logo Name
        public string? RefreshSVGLogoName { get; set; } = SvgIconName.REFESH.GetDescription();
        #endregion

        #region Enterprise Roles
        [ObservableProperty]
        public partial ObservableCollection<GPAWorkflowGetEnterpriseRolesDataObj>? EnterpriseRoles { get; set; } = new ObservableCollection<GPAWorkflowGetEnterpriseRolesDataObj>();

        [ObservableProperty]
        public partial GPAWorkflowGetEnterpriseRolesDataObj? SelectedEnterpriseRole { get; set; }
        #endregion
        #endregion
        #region Properties
        /// <summary>
        /// These range values are computed on each read from the current page, the page size and
        /// the filtered count.
        /// </summary>
        public bool CanPrevMember => CurrentPageMember > 1;

        public bool CanNextMember => CurrentPageMember < TotalPagesMember;

        public int TotalItemsMember => FilteredManageMembers?.Count ?? 0;
        /// <summary>
        /// For example, 12 filtered items, page 3 and size 5 give a start of 11 and an end of
        /// min(15, 12) = 12; with no items both are 0.
        /// </summary>
        public int StartItemMember => TotalItemsMember == 0 ? 0 : ((CurrentPageMember - 1) * PageSizeMember) + 1;
        public int EndItemMember => TotalItemsMember == 0 ? 0 : Math.Min(CurrentPageMember * PageSizeMember, TotalItemsMember);
        #endregion
        #region Constructor
        public GPASettingSharedDataModel()
        {
            try
            {

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion
        #region Public Methods
        #endregion
        #region Private Methods
        [RelayCommand]
        public void ApplyFilterMember()
        {
            try
            {
                // With no source list the method returns before clearing, so the previous filtered
                // and paged results stay as they are.
                if (ManageMembers == null) return;

                FilteredManageMembers?.Clear();

                IEnumerable<GPASettingManageMemberInfoModel> filtered;

                if (string.IsNullOrWhiteSpace(SearchKeywordMember))
                {
                    filtered = ManageMembers;
                }
                else
                {
                    // The keyword is lowercased and stripped of diacritics once, and each field
                    // gets the same treatment, so "Jose" finds "José".
                    var keywordNoDiacritics = GPAHelper.RemoveDiacritics(SearchKeywordMember.ToLower());

                    // Because && binds tighter than ||, each null check guards only its own field,
                    // and a member matches on a substring of either name or email.
                    filtered = ManageMembers.Where(member =>
                        !string.IsNullOrEmpty(member.FullName) &&
                        GPAHelper.RemoveDiacritics(member.FullName.ToLower()).Contains(keywordNoDiacritics) ||
                        !string.IsNullOrEmpty(member.Email) &&
                        GPAHelper.RemoveDiacritics(member.Email.ToLower()).Contains(keywordNoDiacritics)
                    );
                }

                foreach (var proc in filtered)
                    FilteredManageMembers?.Add(proc);

                // If FilteredManageMembers is null, the comparison is null == 0, which is false,
                // so the no-result flag is not set.
                IsNoResultMember = FilteredManageMembers?.Count == 0;

                // Paging is rebuilt after each filter so the current page is clamped to the new
                // page count.
                UpdatePagingMember();
            }
            catch (Exception ex)
            {
                Logger.Error("FILTER LIST SETTING MANAGER MEMBER FAILED CAUSE", ex);
            }
        }

        [RelayCommand(CanExecute = nameof(CanPrevMember))]
        private void PrevPageMember() => GoToPageMember(CurrentPageMember - 1);

        [RelayCommand(CanExecute = nameof(CanNextMember))]
        private void NextPageMember() => GoToPageMember(CurrentPageMember + 1);

        private void GoToPageMember(int page)
        {
            // Out-of-range requests are ignored, which keeps the current page within 1 to
            // TotalPagesMember.
            if (page < 1 || page > TotalPagesMember)
                return;

            CurrentPageMember = page;
            PrevPageMemberCommand.NotifyCanExecuteChanged();
            NextPageMemberCommand.NotifyCanExecuteChanged();
            UpdatePagingMember();
        }

        [RelayCommand]
        private void SetPageSizeMember(string size)
        {
            // Text that is not a number leaves the page size unchanged. Setting a different value
            // also triggers OnPageSizeMemberChanged, while the explicit update still repaginates
            // when the value is the same.
            if (int.TryParse(size, out var newSize))
            {
                PageSizeMember = newSize;
                UpdatePagingMember();
            }
        }

        private void UpdatePagingMember()
        {
            var totalItems = FilteredManageMembers?.Count ?? 0;
            // For example, 12 items at size 5 give ceiling(2.4) = 3 pages, and an empty list gives
            // 0, which the next branch handles.
            TotalPagesMember = (int)Math.Ceiling((double)totalItems / PageSizeMember);
            if (TotalPagesMember == 0)
            {
                CurrentPageMember = 1;
                PagedMembers?.Clear();
            }
            else
            {
                // A narrower filter can leave the current page past the end, so it is pulled back
                // to the last page.
                if (CurrentPageMember > TotalPagesMember)
                    CurrentPageMember = TotalPagesMember;

                var startIndex = (CurrentPageMember - 1) * PageSizeMember;
                var pagedItems = FilteredManageMembers?.Skip(startIndex).Take(PageSizeMember).ToList();
                PagedMembers?.Clear();
                // Row numbers count across the whole filtered list, not per page, so page 2 at
                // size 5 starts at 6. They are written onto the shared member objects themselves.
                int startIndexNumOrd = (CurrentPageMember - 1) * PageSizeMember + 1;
                foreach (var item in pagedItems)
                {
                    item.NumericalOrder = startIndexNumOrd++;
                    PagedMembers?.Add(item);
                }
            }
            // These values depend on the filtered count, which is not an observable property,
            // so they are raised by hand after every rebuild, an empty one too.
            OnPropertyChanged(nameof(StartItemMember));
            OnPropertyChanged(nameof(EndItemMember));
            OnPropertyChanged(nameof(TotalItemsMember));
            PrevPageMemberCommand.NotifyCanExecuteChanged();
            NextPageMemberCommand.NotifyCanExecuteChanged();
        }

        partial void OnSearchKeywordMemberChanged(string? value)
        {
            // Every keyword change refilters at once. The current page is kept and is only
            // clamped, not reset to 1.
            ApplyFilterMember();
        }

        partial void OnPageSizeMemberChanged(int oldValue, int value)
        {
            // This keeps the previously first visible item on screen. For example, page 3 at old
            // size 5 starts at index 10, and a new size of 20 gives 10 / 20 + 1 = page 1.
            var currentFirstItem = (CurrentPageMember - 1) * oldValue;
            // Assigning the value the property already holds does not raise a change, so this does
            // not re-enter the handler.
            PageSizeMember = value;
            CurrentPageMember = currentFirstItem / PageSizeMember + 1;

            UpdatePagingMember();
        }
        #endregion
    }
}
