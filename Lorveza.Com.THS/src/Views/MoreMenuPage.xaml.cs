/*
 * Builds and runs the "More" tab menu, whose entries change with the platform, the active profile,
 * admin or debugger state, the UWP license and clinician permissions. The constructor builds the
 * list of MoreMenu entries and binds it once. OnAppearing switches temporary profiles back to the
 * owner, runs a one-time license lookup and refreshes clinician permissions. It may then add the
 * clinicians' entry late. Taps dispatch on MenuName to actions or Shell routes.
 * UpdateAccessPermisions is shared: OnAppearing calls it silently and the "permission" entry calls
 * it with prompts, and both write the shared App.IsClinician and App.IsClinicianPlus flags.
 */
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreMenuPage : ContentPage {
        /// <summary>
        /// The entries behind the list view; MenuName is the key the tap handler switches on, so
        /// each name must match a case there or fall to the generic command page.
        /// </summary>
        public ObservableCollection<MoreMenu> MoreMenuItems;
        public MoreMenuPage () {
            InitializeComponent ();

            // Binding to the page itself lets the XAML reach page members such as this collection.
            Title           = AppStrings.MenuMore;
            BindingContext  = this;

            MoreMenuItems = new ObservableCollection<MoreMenu> () {
                new MoreMenu() {
                    // UWP loads icons by asset path, while other platforms use bare resource
                    // names.
                    MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/about.png" : "about",
                    MenuLabel       = AppStrings.AboutThisApp,
                    MenuName        = "about"
                },
                new MoreMenu() {
                    MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/device_info.png" : "device_info",
                    MenuLabel       = AppStrings.AboutThisDevice,
                    MenuName        = "device"
                },
                new MoreMenu() {
                    MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/sycamore.png" : "sycamore",
                    MenuLabel       = AppStrings.OromoTechTerms,
                    MenuName        = "glossary"
                },
                new MoreMenu() {
                    MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/share.png" : "share",
                    MenuLabel       = AppStrings.ShareThisApp,
                    MenuName        = "share"
                },
                new MoreMenu() {
                    MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/tech_support.png" : "tech_support",
                    MenuLabel       = AppStrings.TechSupport,
                    MenuName        = "support"
                },
                new MoreMenu() {
                    MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/update.png" : "location",
                    MenuLabel       = Device.RuntimePlatform == "UWP" ? "Update Access Permissions" : AppStrings.UpdateMyLocation,
                    MenuName        = Device.RuntimePlatform == "UWP" ? "permission" : "location"
                },
                new MoreMenu() {
                    MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/exit.png" : "exit",
                    MenuLabel       = AppStrings.CloseThisApp,
                    MenuName        = "exit"
                }
            };

            //Adds 'Close Account' option to the menu page if the active account is not for the Owner 
            if (App.ActiveProfile.HostMemberId > 0) {
                // Only profiles with a host member get this entry; the owner's own profile never
                // shows it.
                MoreMenu acct   = new MoreMenu() {
                    MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/close_account.png" : "close_account",
                    MenuLabel       = string.Format(AppStrings.CloseAccount, App.ActiveProfile.FirstName),
                    MenuName        = "close"
                };

                //Inserts the menu item position before the last 'exit' menu position
                MoreMenuItems.Insert(MoreMenuItems.Count - 1, acct);
            }

            // Once the flag is set it persists in AppSettings, so the device lookup below runs
            // only until a match is found.
            if (!AppSettings.IsAdminModeEnabled) {
                // A missing service yields a null id, which matches neither id and leaves admin
                // mode off.
                string  deviceId    = DependencyService.Get<IAppAndDeviceInfo>()?.GetDeviceId();

                AppSettings.IsAdminModeEnabled  = deviceId == "ADMIN_DEVICE_ID_1" || deviceId == "ADMIN_DEVICE_ID_2";
            }

            // An attached debugger shows the admin entries without turning on admin mode.
            if (System.Diagnostics.Debugger.IsAttached || AppSettings.IsAdminModeEnabled) {
                MoreMenu mapPoints  = new MoreMenu() {
                    MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/map.png" : "map",
                    MenuLabel       = "Map Locations",
                    MenuName        = "maps"
                };

                // Inserting at Count appends, so these entries land after "exit".
                MoreMenuItems.Insert(MoreMenuItems.Count, mapPoints);

                MoreMenu admin = new MoreMenu() {
                    MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/admin.png" : "admin",
                    MenuLabel       = "Admin Dashboard",
                    MenuName        = "admin"
                };

                MoreMenuItems.Insert(MoreMenuItems.Count, admin);
            }

            if (Device.RuntimePlatform == "UWP" && AppSettings.IsAppLisensedForUWP) {
                if (App.IsClinician || AppSettings.IsAdminModeEnabled) {
                    MoreMenu medic      = new MoreMenu() {
                        MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/medical.png" : "medical",
                        MenuLabel       = "Clinicians' Dashboard",
                        MenuName        = "medic"
                    };

                    // The same entry can also be added later by OnAppearing, which checks for an
                    // existing "medic" first.
                    MoreMenuItems.Insert(MoreMenuItems.Count, medic);
                }
            }

            // Assigned after every conditional insertion so the list starts with its final set of
            // entries.
            MoreMenuContainer.ItemsSource   = MoreMenuItems;
        }

        protected override async void OnAppearing () {
            base.OnAppearing ();

            // A temporary profile is not left active on this tab: clinician login is cleared and
            // the owner profile is restored, skipping the rest of this method.
            if (App.ActiveProfile.IsTemporaryProfile) {
                AppShell.Instance.IsClinicianLoggedIn = false;
                await Utilities.Profile.RestoreOwnerProfile ();
                return;
            }

            // Other branches hide the tab bar before pushing a page, and it is shown again here on
            // return.
            Shell.SetTabBarIsVisible (this, true);
            Utilities.Profile.ShowInHeader (ProfileToolBarItem, false);

            CopyRightToDate.Text    = DateTime.Now.ToString ("yyyy");

            // The flag is set only after the lookup completes, so the lookup runs once per app
            // session.
            if (!App.IsWindowsLicenseChecked) {
                await DbWinLicenses.Instance.IsWindowsLicenseExistsAsync (App.ActiveProfile.HealthCenterId);
                App.IsWindowsLicenseChecked = true;
            }

            // Silent refresh: the flags are updated without prompts, but a failed member lookup
            // still shows its alert.
            await UpdateAccessPermisions ();

            if (Device.RuntimePlatform == "UWP" && !AppSettings.IsAppLisensedForUWP) {
                // The key has day and AM/PM precision, so the alert shows at most once per
                // half-day. For example, a morning visit stores the AM key, and the first
                // afternoon visit differs and alerts again.
                if (AppSettings.DateString != DateTime.Now.ToString ("yyMMdd tt")) {
                    AppSettings.DateString = DateTime.Now.ToString ("yyMMdd tt");

                    await DisplayAlert (AppStrings.AppName, "'Fayyaa Ko' App is not licensed for use on Windows 10 platform and some of the features will not be available until the license is activated.\n\nGo to App Settings to check or request for your license.", AppStrings.OK);
                    return;
                }
            }

            if (Device.RuntimePlatform == "UWP" && AppSettings.IsAppLisensedForUWP) {
                if (App.IsClinician || AppSettings.IsAdminModeEnabled) {
                    // Guards against a second entry when the constructor or an earlier appearance
                    // already added one.
                    if (MoreMenuItems.Where (x => x.MenuName.Contains ("medic")).Any ()) {
                        return;
                    }

                    MoreMenu medic      = new MoreMenu() {
                        MenuIconSource  = Device.RuntimePlatform == "UWP" ? "Assets/Icons/medical.png" : "medical",
                        MenuLabel       = "Clinicians' Dashboard",
                        MenuName        = "medic"
                    };

                    MoreMenuItems.Insert (MoreMenuItems.Count, medic);
                    // Clearing and reassigning ItemsSource makes the list rebuild from the
                    // collection with the new entry.
                    MoreMenuContainer.ItemsSource = null;
                    MoreMenuContainer.ItemsSource = MoreMenuItems;
                }
            }
        }

        private async void MoreMenuListView_ItemTapped (object sender, ItemTappedEventArgs e) {
            // Ignores taps from anything other than a ListView carrying a MoreMenu item.
            if (!(sender is ListView lView)) {
                return;
            }

            if (!(e.Item is MoreMenu menuItem)) {
                return;
            }

            switch (menuItem.MenuName) {
                case "share":
                    await ShareThisApp ();
                    break;

                case "exit":
                    // A missing exit service makes this a no-op.
                    DependencyService.Get<IExitApplication>()?.ExitApp ();
                    break;

                case "location":
                    await Utilities.Utils.UpdateMyLocation (true, true);
                    break;

                case "permission":
                    // Runs the refresh with a wait indicator and a result alert.
                    await UpdateAccessPermisions (true);
                    break;

                case "support":
                    await Shell.Current.GoToAsync ($"TechSupportPage?memberId={App.ActiveProfile.MemberId}");
                    break;

                case "close":
                    // When removal of the added account reports failure, the current profile stays
                    // active.
                    if (!await Utilities.Profile.RemoveAddedAccount (App.ActiveProfile, true)) {
                        break;
                    }

                    await Utilities.Profile.RestoreOwnerProfile ();
                    break;

                case "medic":
                    // Without a clinician login the user is sent to the login route first; "//"
                    // makes it an absolute Shell route.
                    if (!AppShell.Instance.IsClinicianLoggedIn) {
                        await Shell.Current.GoToAsync ("//LoginPage");
                        return;
                    }

                    // Being logged in is not enough: the dashboard also needs clinician-plus
                    // permission or admin mode, otherwise the tap does nothing.
                    if (!App.IsClinicianPlus && !AppSettings.IsAdminModeEnabled) {
                        return;
                    }

                    await Shell.Current.GoToAsync ("CliniciansDashBoardPage");
                    break;

                case "maps":
                    Shell.SetTabBarIsVisible (this, false);
                    await Shell.Current.GoToAsync ("MapPage");
                    break;

                case "admin":
                    Shell.SetTabBarIsVisible (this, false);
                    await Shell.Current.GoToAsync ("AdminPage");
                    break;

                // Entries with no own case, such as "about", "device" and "glossary", go to one
                // page that receives the name as its cmd query value.
                default:
                    Shell.SetTabBarIsVisible (this, false);
                    await Shell.Current.GoToAsync ($"MoreCmdsPage?cmd={menuItem.MenuName}");
                    break;
            }
        }

        /// <summary>
        /// Reads the member record again and derives the clinician flags from its permission bits.
        /// When isToShowPrompt is true, it also shows progress and an alert describing the result.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateAccessPermisions (bool isToShowPrompt = false) {
            // The earlier values let the prompts tell a newly granted permission from one already
            // held.
            bool isClinicianPlusBefore	= App.IsClinicianPlus;
            bool isClinicianBefore		= App.IsClinician;

            if (isToShowPrompt) {
                await Utilities.PleaseWait.Start ("Updating Access Permissions", "", false);
            }

            var member  = await DbMembers.Instance.GetMemberByIdAsync (App.ActiveProfile.MemberId);

            if (isToShowPrompt) {
                // The wait indicator closes before the null check, so it is gone whether or not
                // the lookup succeeded.
                await Utilities.PleaseWait.Finish ();
            }

            // A null member leaves both flags unchanged.
            if (member == null) {
                await DisplayAlert ("Updating Access Permissions", "There was a problem connecting to the database. This could be a network problem. Please try in a while.", AppStrings.OK);
                return;
            }

            // Each flag is true only when every bit of its enum value is set in PermissionFlags.
            App.IsClinicianPlus			= (member.PermissionFlags & (long) ProfilePermissions.IsClinicianPlus) == (long) ProfilePermissions.IsClinicianPlus;
            App.IsClinician				= (member.PermissionFlags & (long) ProfilePermissions.IsClinician) == (long)ProfilePermissions.IsClinician;

            // Clinician-plus implies clinician, even if the plain clinician bit is absent.
            if (App.IsClinicianPlus) {
                App.IsClinician	= true;
            }

            if (!isToShowPrompt) {
                return;
            }

            // Checked from the strongest permission down, so a clinician-plus holder never gets
            // the plain clinician messages.
            if (App.IsClinicianPlus && !isClinicianPlusBefore) {
                await DisplayAlert ("Updating Access Permissions", "You now have a CLINICIAN PLUS access permission. Please use this responsibly by logging out when you no more need it or not at this PC.", AppStrings.OK);
                return;
            } else if (App.IsClinicianPlus) {
                await DisplayAlert ("Updating Access Permissions", "You already have a CLINICIAN PLUS access permission and nothing has changed. Please use this responsibly by logging out when you no more need it or not at this PC.", AppStrings.OK);
                return;
            } else if (App.IsClinician && !isClinicianBefore) {
                await DisplayAlert ("Updating Access Permissions", "You now have a CLINICIAN access permission. Please use this responsibly by logging out when you no more need it or not at this PC.", AppStrings.OK);
                return;
            } else if (App.IsClinician) {
                await DisplayAlert ("Updating Access Permissions", "You already have a CLINICIAN access permission and nothing has changed. Please use this responsibly by logging out when you no more need it or not at this PC.", AppStrings.OK);
                return;
            }  else {
                await DisplayAlert ("Updating Access Permissions", "You do not have CLINICIAN PLUS or CLINICIAN access permission to access the Clinicians' Dashboard.", AppStrings.OK);
                return;
            }
        }

        private async System.Threading.Tasks.Task ShareThisApp () {
            // The package name comes from the platform service and forms the store listing address
            // in the shared text; a missing service leaves it empty.
            string  packageName = DependencyService.Get<IAppAndDeviceInfo>()?.GetPackageName ();

            Xamarin.Essentials.ShareTextRequest shareText   = new Xamarin.Essentials.ShareTextRequest {
                Title   = AppStrings.AppName,
                Text    = "\n" + AppStrings.ShareThisAppInfo + "\n",
                Uri     = "https://play.google.com/store/apps/details?id=" + packageName + "\n\n"
            };

            // Opens the platform share sheet with the title, text and address.
            await Xamarin.Essentials.Share.RequestAsync (shareText);
        }
        
        private async void Profile_Clicked (object sender, EventArgs e) {
            // Ignores header taps while a profile is being added.
            if (AppSettings.HasStartedAddingProfile) {
                return;    
            }

            await Utilities.Profile.TestAndSwitchPerson ();
        }
    } //End of Class
}//End of Namespace
