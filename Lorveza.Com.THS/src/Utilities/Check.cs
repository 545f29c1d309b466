using System.Threading.Tasks;
using Lorveza.Com.THS.Strings;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Utilities
{
    public static class Check
    {
        /// <summary>
        /// Asks the server whether a newer app version exists; CheckForNewAppVersion itself shows
        /// the notice when there is one. With showPrompt, the server's answer is also shown when
        /// there is none.
        /// </summary>
        public static async Task ForUpdate(bool showPrompt)
        {
            var cmdObject = await CustomCommands.Instance.CheckForNewAppVersion(showPrompt);
            if (showPrompt && cmdObject != null && !cmdObject.IsSuccess && !string.IsNullOrEmpty(cmdObject.ReturnString))
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, cmdObject.ReturnString, AppStrings.OK);
            }
        }
    }
}
