/*
 * Page whose title comes from localized strings; each time it appears it caps the content width on
 * UWP, passes the profile toolbar item to Profile.ShowInHeader, then awaits the view model's
 * appearing step.
 */
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileSwitchPage : ContentPage
    {
        public ProfileSwitchPage()
        {
            InitializeComponent();
            Title = AppStrings.ChangeUser;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Only UWP gets the fixed 500 width; other platforms keep the layout's own width.
            if (Device.RuntimePlatform == Device.UWP)
            {
                ContentPanel.WidthRequest = 500;
            }

            Profile.ShowInHeader(ProfileToolBarItem, false);

            // Runs after the header setup, so the view model starts its work once the toolbar item
            // is configured.
            await ViewModel.OnPageAppearing();
        }

        private void Profile_Clicked(object sender, EventArgs e)
        {
        }
    }
}
