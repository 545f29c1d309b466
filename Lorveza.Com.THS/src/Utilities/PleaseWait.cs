/*
 * Shows a modal waiting page over the app's main page and removes it again. Start pushes a new
 * PleaseWaitModalPage carrying the given title, extra message and dismiss-button choice. Finish
 * pops the top modal page without animation, so it removes whatever modal is on top, and calls
 * must be paired with nothing else pushed in between.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using Newtonsoft.Json;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Views;


namespace Lorveza.Com.THS.Utilities
{
    public static class PleaseWait
    {
        public static async Task Start(string messageTitle = "", string extraMessage = "", bool showDismissButton = false)
        {
            var pwPage = new PleaseWaitModalPage(showDismissButton);
            pwPage.MessageTitle = messageTitle;
            pwPage.ExtraMessage = extraMessage;
            await Application.Current.MainPage.Navigation.PushModalAsync(pwPage);
        }

        public static async Task Finish()
        {
            await Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
    }
}
