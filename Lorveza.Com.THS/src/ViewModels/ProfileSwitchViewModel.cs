/*
 * Backs the profile switching page, where added profiles are listed and can be switched to,
 * selected or removed. ProfileItems is the same collection object as
 * App.Instance.AddedProfileList, so removals here change that shared list. A tap-and-hold toggles
 * checkbox selection mode, a plain tap switches the active profile and restarts home navigation,
 * and the action command selects all or removes the selected accounts. Selection and removal
 * require the active profile to be the host member. A separate sign-out command ends a clinician
 * session.
 */
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.Views;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Linq;
using Lorveza.Com.THS.Data;

namespace Lorveza.Com.THS.ViewModels
{
    public class ProfileSwitchViewModel: BaseViewModel
    {
        // Commands
        public System.Windows.Input.ICommand TapHoldCommand { get; set; }
        public System.Windows.Input.ICommand ProfileActionCommand { get; set; }
        public System.Windows.Input.ICommand DashboardSignOutCommand { get; set; }

        //For Observable collections

        public ObservableCollection<ProfileItem> ProfileItems { get; set; }

        private bool isSignOutButtonVisible=false;
        private bool isMessageNotExist=false;
        private bool isCheckBoxVisible=false;

        /// <summary>
        /// Nothing in this class changes this value, so plain taps are ignored while checkboxes are
        /// showing.
        /// </summary>
        private bool NoNavigationInSelectionMode = true;

        public ProfileSwitchViewModel()
        {
            ProfileItems = App.Instance.AddedProfileList;
            DashboardSignOutCommand = new Command(OnDashBoardSignOut);
            TapHoldCommand = new Command<ProfileItem>(OnTapAndHold);
            ProfileActionCommand = new Command<string>(OnProfileActionCommand);

            // Clears the shared static hold flag so a value left over from another page is not
            // read as a hold on the first tap.
            App.IsTapHoldEvent = false;
        }

        public async Task OnPageAppearing()
        {
            // Read from the shell each time the page appears, so the button follows the current
            // clinician login state.
            IsSignOutButtonVisible = AppShell.Instance.IsClinicianLoggedIn;
        }
        public bool IsSignOutButtonVisible
        {
            get { return isSignOutButtonVisible; }
            set { SetProperty<bool>(ref isSignOutButtonVisible, value); }
        }

        public bool IsMessageNotExist
        {
            get { return isMessageNotExist; }
            set { SetProperty<bool>(ref isMessageNotExist, value); }
        }

        public bool IsCheckBoxVisible
        {
            get { return isCheckBoxVisible; }
            set { SetProperty<bool>(ref isCheckBoxVisible, value); }
        }


        public async void OnTapAndHold(ProfileItem profileObject)
        {

            if (profileObject == null) return;

            if (App.IsTapHoldEvent)
            {
                // Only the host member's own profile may enter selection mode. The flag is cleared
                // before returning so the next tap is not treated as a hold.
                if(App.ActiveProfile.MemberId != AppSettings.HostMemberId)
                {
                    await Application.Current.MainPage.DisplayAlert(AppStrings.MustBeOwnerForCommand, "", AppStrings.OK);
                    App.IsTapHoldEvent = false;
                    return;
                }

                if (IsCheckBoxVisible)
                {
                    this.IsCheckBoxVisible = false;
                }
                else
                {
                    this.IsCheckBoxVisible = true;
                }
                await Task.Delay(500);
            }
            else
            {
                if (IsCheckBoxVisible && NoNavigationInSelectionMode) { }
                else
                {
                    this.IsCheckBoxVisible = false;

                    bool switchSuccess = await Profile.ChangeToUser(profileObject.AddedUserObject);
                    if (switchSuccess)
                    {
                        // The interface language follows the new profile only when the switch
                        // succeeded; home navigation restarts either way and is given the result.
                        App.UserInterfaceLanguage = profileObject.AddedUserObject.PreferredLanguage;
                    }

                    App.Instance.RestartHomeNavigation(switchSuccess, false);
                }
            }
            App.IsTapHoldEvent = false;
        }

        public async void OnDashBoardSignOut()
        {
            AppShell.Instance.IsClinicianLoggedIn = false;

            // A temporary profile is replaced by the owner's profile. Otherwise navigation unwinds
            // the stack and goes to the absolute MoreMenuPage route.
            if (App.ActiveProfile.IsTemporaryProfile)
            {
                await Profile.RestoreOwnerProfile();
            }
            else
            {
                await Shell.Current.Navigation.PopToRootAsync();
                await Shell.Current.GoToAsync("//MoreMenuPage");
            }
        }

        public async void OnProfileActionCommand(string action)
        {
            if (ProfileItems == null || ProfileItems.Count == 0) return;

            // Selection mode is switched off before the alert, so a non-owner is left with no
            // checkboxes showing.
            if (App.ActiveProfile.MemberId != AppSettings.HostMemberId)
            {
                this.IsCheckBoxVisible = false;
                await Application.Current.MainPage.DisplayAlert(AppStrings.MustBeOwnerForCommand, "", AppStrings.OK);
                return;
            }

            if (action == "select")
            {
                ProfileItem item = ProfileItems.Where(x => x.IsProfileSelected == false).FirstOrDefault();

                bool selectAll = item != null;

                foreach (var account in ProfileItems)
                {
                    account.IsProfileSelected = selectAll;
                }
            }
            else
            {
                ProfileItem item = ProfileItems.Where(x => x.IsProfileSelected == true).FirstOrDefault();
                if (item == null) { await Application.Current.MainPage.DisplayAlert(AppStrings.NoAddedPersonSelected, "", AppStrings.OK); return; }

                int deleteCount = 0;

                // Walks backwards so RemoveAt does not shift the indexes not yet visited. For
                // example, with A, B and C where A and C are selected: i=2 removes C, i=1 skips B,
                // i=0 removes A, leaving B and a count of 2. A failed removal leaves its item in
                // place and still selected.
                for (int i = (ProfileItems.Count - 1); i > -1; i--)
                {
                    if (ProfileItems[i].IsProfileSelected)
                    {
                        bool isSuccess = await Profile.RemoveAddedAccount(ProfileItems[i].AddedUserObject, true);

                        if (isSuccess)
                        {
                            ProfileItems.RemoveAt(i);
                            deleteCount++;
                        }
                    }
                }

                if (ProfileItems.Count == 0)
                {
                    this.IsCheckBoxVisible = false;
                    this.IsMessageNotExist = true;
                }

                // Any successful removal ends with the owner profile restored as the active one.
                if (deleteCount > 0)
                {
                    await Profile.RestoreOwnerProfile();
                }
            }
        }

    }
}
