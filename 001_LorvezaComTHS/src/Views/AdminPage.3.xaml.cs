using System;
using System.Security.Cryptography;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Lorveza.Com.THS.ViewModels;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Services;
using Lorveza.Com.THS.Settings;
using System.Text.Json;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminPage : TabbedPage
    {
        internal class MessageInfo
        {
            internal string Message { get; set; }
            internal int Count { get; set; }
        };

        static Random rand = new Random();

        /// <summary>
        /// Runs as async void, so an exception thrown while the view model loads cannot be caught
        /// by the caller.
        /// </summary>
        protected override async void OnAppearing()
        {
#pragma warning disable CS0612 //Type or member is obsolete
            base.OnAppearing();
#pragma warning restore CS0612 //Type or member is obsolete
            // Restore the saved sort order before the view model loads, so the logs come in
            // already in that order.
            LogDisplayTimeMode.IsChecked = AppSettings.IsLogDisplayDescending;
            Shell.SetTabBarIsVisible(this, false);
            // Leave the button text as it is while a profile is still being added.
            if (!AppSettings.HasStartedAddingProfile) ProfileToolBarItem.Text = App.BuildProfile.FirstName; // assigns member's first name to profile button
            // Awaited last, after the page state is set.
            await ViewModel.OnPageAppearing();
            return;
        }       
    }
}
