/*
 * Backs an admin page that lists license records, with selection on each row and a header "select
 * all" check box. RefreshItemsCommand reloads DataItems from the license store and clears the
 * IsBusy flag that OnPageAppearing sets. Row check changes go through ListCheckedChangedCommand,
 * which works out the header state again from all rows. The header setter pushes its value to
 * every row, unless the change came from one row being unchecked. The fields
 * isUncheckingHeaderCheckBox and count carry that difference from OnListCheckedChanged to
 * SetResetCheckBox, so they must be set before the header property is assigned.
 */
using Lorveza.Com.THS.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Lorveza.Com.THS.ViewModels
{
    public class AdminPageViewModel : BaseViewModel
    {
        private readonly string SelectedIconImageUri;
        private readonly string UnSelectedIconImageUri;
        public ObservableCollection<WinLicense> DataItems { get; }
        public Command RefreshItemsCommand { get; }
        public Command ListCheckedChangedCommand { get; }
        public ObservableCollection<MembersViewModel> MembersCollection { get; set; }
        public ObservableCollection<SupportRequestViewModel> AccessPermissionCollection { get; set; }

        public AdminPageViewModel()
        {
            DataItems = new ObservableCollection<WinLicense>();
            RefreshItemsCommand = new Command(async () => await ExecuteRefreshItemsCommand());
            ListCheckedChangedCommand = new Command<WinLicense>(OnListCheckedChanged);

            // UWP loads images from the Assets/Icons folder and other platforms load them by bare
            // file name, so each icon path is chosen for the platform once, at construction.
            if (Device.RuntimePlatform == "UWP")
            {
                SelectedIconImageUri = "Assets/Icons/selected.png";
                UnSelectedIconImageUri = "Assets/Icons/unselected.png";
            }
            else
            {
                SelectedIconImageUri = "selected.png";
                UnSelectedIconImageUri = "unselected.png";
            }
        }

        public async Task OnPageAppearing()
        {
            // The startup flag is cleared on the first appearance only; IsBusy stays true until
            // RefreshLicenseItems reaches its finally block.
            if (App.IsAppStartUp)
            {
                App.IsAppStartUp = false;
            }
            IsBusy = true;
        }
        /// <summary>
        /// Row model for member records; it inherits IsSelected and its icon from ListViewCheckBox
        /// and returns the fixed text Member from ToString.
        /// </summary>
        public class MembersViewModel : ListViewCheckBox
        {
            public Member MemberObject { get; set; }
            public string EnrolledDateTime { get; set; }
            public int MemberId { get; set; }
            public string TelNumber { get; set; }
            public string Email { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string FullName { get; set; }
            public string Gender { get; set; }
            public bool IsMemberActive { get; set; }
            public string AppVersion { get; set; }
            public string DeviceInfo { get; set; }
            public string Address { get; set; }
            public override string ToString()
            {
                return "Member";
            }
        }
        /// <summary>
        /// Row model for support requests, with selection from ListViewCheckBox; its string
        /// properties start empty rather than null, and MessageLang starts as en.
        /// </summary>
        public class SupportRequestViewModel : ListViewCheckBox
        {
            public Message MessageObject { get; set; }
            public DateTimeOffset? DateTimeRequestPosted { get; set; }
            public int RequestedHealthCenterId { get; set; }
            public string DeviceId { get; set; } = string.Empty;
            public string HealthCenter { get; set; } = string.Empty;
            public int ClinicianId { get; set; }
            public string SupportRequestType { get; set; } = string.Empty;
            public string SupportRequestInfo { get; set; } = string.Empty;
            public string SupportRequestFrom { get; set; } = string.Empty;

            public string AppVersionString { get; set; } = string.Empty;
            public string GroupIdsString { get; set; } = string.Empty;
            public string MessageLang { get; set; } = "en";
            public string MessageFrom2 { get; set; } = string.Empty;
            public string MessageTo { get; set; } = string.Empty;
            public int MessageId { get; set; }
            public int MessageFlags { get; set; }
            public DateTimeOffset? ExpiresAt { get; set; }
            public string MessageLink { get; set; } = string.Empty;

            public int MemberIdFrom { get; set; }
            public int MemberIdTo { get; set; }
            public bool IsDeleted { get; set; }

            public string Comments { get; set; } = string.Empty;
        }
        private bool _isHeaderCheckBoxSelected = false;
        public bool IsHeaderCheckBoxSelected
        {
            get => _isHeaderCheckBoxSelected;
            set
            {
                // This runs before the stored value changes and even when the value is the same,
                // so the row update or flag handling happens on every assignment.
                SetResetCheckBox(value);
                SetProperty(ref _isHeaderCheckBoxSelected, value);
            }
        }
        private int count = 0;
        private bool isUncheckingHeaderCheckBox = false;
        /// <summary>
        /// Decides whether a header change reaches the rows. If isUncheckingHeaderCheckBox is set
        /// and count is 0, it only clears the flag and raises count to 1, leaving the rows alone.
        /// Example: three rows are selected and the user unchecks one; OnListCheckedChanged sets
        /// the flag, the header goes false, and the other two rows stay selected. If count is
        /// already above 0, the call just resets both fields.
        /// </summary>
        void SetResetCheckBox(bool isChecked)
        {
            if (isUncheckingHeaderCheckBox && count == 0)
            {
                count = count + 1;
                isUncheckingHeaderCheckBox = false;
            }
            else if (count > 0)
            {
                count = 0;
                isUncheckingHeaderCheckBox = false;
            }
            else
            {
                // The header was set by the user ("select all"): every row follows it.
                foreach (var item in DataItems)
                {
                    item.IsSelected = isChecked;
                }
            }
        }

        public string ItemSelectionImage => IsSelected ? SelectedIconImageUri : UnSelectedIconImageUri;
        private bool isselected = false;
        public bool IsSelected
        {
            get { return isselected; }
            set
            {
                SetProperty(ref isselected, value);
                OnPropertyChanged(nameof(ItemSelectionImage));
            }
        }

        async Task ExecuteRefreshItemsCommand()
        {
          await RefreshLicenseItems();
        }
        public async Task RefreshLicenseItems()
        {
            try
            {
                // The list is cleared before the load, so if the fetch throws, the catch leaves
                // the list empty or partly filled and the exception is dropped.
                DataItems.Clear();

                var winLicenses = await DbWinLicenses.Instance.GetWinLicensesAsync();
                foreach (var license in winLicenses)
                {
                    DataItems.Add(license);
                }
                OnPropertyChanged(nameof(DataItems));
            }
            catch (Exception)
            {
            }
            finally
            {
                // This runs on success and on failure alike, ending the busy state that
                // OnPageAppearing began.
                IsBusy = false;
            }
        }
        private async void OnListCheckedChanged(WinLicense item)
        {
            // True when no row is unselected; like the next check, it is also true for an empty
            // list, so with no rows and the header off, the first branch below turns the header
            // on.
            var list_all_checked = DataItems.Where(x => !x.IsSelected).Any() == false;
            // True when no row is selected, which also holds for an empty list.
            var list_none_checked = DataItems.Where(x => x.IsSelected).Any() == false;

            // The header is set here with no flag, so SetResetCheckBox takes its else path and
            // sets every row to the new header value; in both of the first two branches the rows
            // already hold that value.
            if (list_all_checked == true && IsHeaderCheckBoxSelected == false)
            {
                IsHeaderCheckBoxSelected = true;
            }
            else if (list_none_checked == true && IsHeaderCheckBoxSelected == true)
            {
                IsHeaderCheckBoxSelected = false;
            }
            else if (IsHeaderCheckBoxSelected == true && list_none_checked == false)
            {
                // The flag must be set before the header assignment so that SetResetCheckBox keeps
                // the remaining selected rows; count is then reset to 0 for the next change.
                isUncheckingHeaderCheckBox = true;
                IsHeaderCheckBoxSelected = false;
                count = 0;
            }
            await Task.Delay(1000);
        }
    }
    public class ListViewCheckBox : BaseViewModel
    {
        private readonly string SelectedIconImageUri;
        private readonly string UnSelectedIconImageUri;
        public ListViewCheckBox()
        {
            if (Device.RuntimePlatform == "UWP")
            {
                SelectedIconImageUri = "Assets/Icons/selected.png";
                UnSelectedIconImageUri = "Assets/Icons/unselected.png";
            }
            else
            {
                SelectedIconImageUri = "selected.png";
                UnSelectedIconImageUri = "unselected.png";
            }
        }
        /// <summary>
        /// Uses the icon paths chosen for the platform in the constructor, so the row icon switches
        /// as IsSelected changes.
        /// </summary>
        public string ItemSelectionImage => IsSelected ? SelectedIconImageUri : UnSelectedIconImageUri;
        private bool isselected = false;
        public bool IsSelected
        {
            get { return isselected; }
            set
            {
                SetProperty(ref isselected, value);
                // ItemSelectionImage is computed, so a bound row icon follows only with this notice.
                OnPropertyChanged(nameof(ItemSelectionImage));
            }
        }
    }
}
