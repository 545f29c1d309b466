/*
 * Gates adding a person profile to the app. On appearing, the page first stops with a notice on
 * UWP in organization mode and does nothing without a host member. It then either forwards to
 * EnrolPage during a language-change flow, or switches back to the owner profile and, if that
 * changed the language, restarts home navigation instead of showing its controls.
 * App.IsToNavigateToAddProfilePage is the shared marker for these flows. Proceeding resets
 * App.BuildProfile and navigates to EnrolPage.
 */
using Newtonsoft.Json;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [QueryProperty(nameof(NavigationParameter), "param")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProfilePage : ContentPage
    {
        /// <summary>
        /// Holds the unescaped "param" query value, set by Shell through QueryProperty or by the
        /// constructor.
        /// </summary>
        private string navigationParameter;

        public string NavigationParameter
        {
            get { return navigationParameter; }
            // Shell passes query values URL-encoded, so unescaping lets the later comparison with
            // "EnrolPage" match.
            set { navigationParameter = Uri.UnescapeDataString(value); }
        }

        public AddProfilePage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// With isEnrol true the page behaves as if Shell had passed param=EnrolPage, so
        /// OnAppearing can forward to enrolment during the language-change flow.
        /// </summary>
        public AddProfilePage(bool isEnrol = false)
        {
            this.InitializeComponent();

            if (isEnrol)
                this.NavigationParameter = "EnrolPage";
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await Task.Delay(100);

            // In this mode the page only shows the notice and returns, so the panel and buttons
            // are never made visible here.
            if (Device.RuntimePlatform == "UWP"
                && AppSettings.IsOrganizationEntity
                && !(System.Diagnostics.Debugger.IsAttached))
            {
                await DisplayAlert(
                    AppStrings.AppName,
                    "This App is configured as a standalone for an organization and no persons can be added as for the smartphone App.",
                    AppStrings.OK);

                return;
            }

            var isLanguageChanged = false;

            // A zero host member id returns before the marker is cleared or any control is shown.
            if (AppSettings.HostMemberId == 0)
                return;

            // The EnrolPage parameter together with the "LanguageChangeOnAddProfile" marker sends
            // the user straight on to enrolment instead of showing this page.
            if (NavigationParameter == "EnrolPage" && App.IsToNavigateToAddProfilePage == "LanguageChangeOnAddProfile")
            {
                await Shell.Current.GoToAsync("EnrolPage");

                return;
            }
            else if (string.IsNullOrEmpty(App.IsToNavigateToAddProfilePage) && AppSettings.HostMemberId != App.BuildProfile.MemberId)
                isLanguageChanged = await Profile.ChangeToOwner(true).ConfigureAwait(true);

            // A true result from ChangeToOwner means switching back to the owner changed the
            // language. The marker is then stored and home navigation restarts, and this page's
            // controls stay hidden.
            if (isLanguageChanged == true)
            {
                App.IsToNavigateToAddProfilePage = "LanguageChangeOnOwnerSwitch";
                App.Instance.RestartHomeNavigation(true, true);
            }
            else
            {
                // Clearing the marker ends any pending flow, so the next appearance evaluates from
                // scratch.
                App.IsToNavigateToAddProfilePage = string.Empty;
                ContentPanel.IsVisible = true;
                ButtonEnrolProceed.IsVisible = true;
                ButtonEnrolCancel.IsVisible = true;

                Title = AppStrings.AddProfile;

                if (Device.RuntimePlatform == "UWP")
                    ContentPanel.WidthRequest = 500;
            }

            // Runs on both branches, so the header profile item is refreshed whether or not
            // navigation restarted.
            Profile.ShowInHeader(ProfileToolBarItem, false);
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
        }


        private async void ButtonProceedToAddProfile_Clicked(object sender, EventArgs e)
        {
            await this.ProceedToAddProfile();
        }

        private void EnrolCancelButton_Clicked(object sender, EventArgs e)
        {
            // Only a Button sender cancels; any other sender is ignored.
            if (!(sender is Button button))
                return;

            Profile.CancelAddPerson();
        }


        private async Task ProceedToAddProfile()
        {
            // Starts a new profile build before the assignments below overwrite App.BuildProfile
            // fields.
            Profile.InitProfileCreation(false);

            AppSettings.HasStartedAddingProfile = true;

            // With a debugger attached and setup not completed, fixed sample values are filled in
            // and calendar type and gender are marked as selected. Otherwise the name, body and
            // address fields are blanked; telephone number and gender are left as they were.
            if (System.Diagnostics.Debugger.IsAttached && AppSettings.IsProfileSetupCompleted == false)
            {
                App.BuildProfile.FirstName = "Jane";
                App.BuildProfile.SecondName = "Sample";
                App.BuildProfile.LastName = "Doe";
                App.BuildProfile.TelNumber = "000 000 0000";
                App.BuildProfile.Weight = 75;
                App.BuildProfile.Height = 178;
                AppSettings.IsCalendarTypeSelected = true;
                AppSettings.IsGenderSelected = true;
                App.BuildProfile.DateOfBirth = "12/01/1994";
                App.BuildProfile.Locality = "Moomoo Shokii";
                App.BuildProfile.District = "Lumee";
                App.BuildProfile.Zone = "Shawaa Bahaa";
                App.BuildProfile.Region = "Oromia";
                App.BuildProfile.Gender = 1;
            }
            else
            {
                App.BuildProfile.FirstName = string.Empty;
                App.BuildProfile.SecondName = string.Empty;
                App.BuildProfile.LastName = string.Empty;
                App.BuildProfile.Weight = 0;
                App.BuildProfile.Height = 0;
                App.BuildProfile.DateOfBirth = string.Empty;
                App.BuildProfile.Locality = string.Empty;
                App.BuildProfile.District = string.Empty;
                App.BuildProfile.Zone = string.Empty;
                App.BuildProfile.Region = string.Empty;
            }

            // Applied on both branches. The language is copied from the active profile, so the new
            // person starts in the current language.
            App.BuildProfile.HouseNumber = string.Empty;
            App.BuildProfile.CityOrTown = string.Empty;
            App.BuildProfile.PreferredLanguage = App.ActiveProfile.PreferredLanguage;

            await Shell.Current.GoToAsync("EnrolPage");
        }

        private void Profile_Clicked(object sender, EventArgs e)
        {
        }
    }
}
