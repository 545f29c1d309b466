using System;
using System.Diagnostics;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BCrypt.Net;

using Plugin.LatestVersion;

using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.ViewModels;
using Lorveza.Com.THS.Data;

namespace Lorveza.Com.THS.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
        private async void SaveMemberTitle(object sender, EventArgs e)
        {

            if (TitleEntry.Text != null)
            {
                // The trimmed text is written back so the field shows what is checked, but a
                // dropped trailing dot is not written back.
                TitleEntry.Text = TitleEntry.Text.Trim();
                string Title = TitleEntry.Text;

                //Validation: Stop inverted or unacceptable member titles
                if (Title.Length > 1 && Title.EndsWith("."))
                {
                    Title = Title.Substring(0, Title.Length - 1);
                }

                // Padding both the list and the title with spaces makes only whole entries match,
                // so "M" or "Nurs" is refused even though the list contains them as fragments. An
                // empty title becomes two spaces, which never occurs in the list. The match is
                // case-sensitive, so "mr" is refused.
                if(" Ob Ad Du Ato Mr Mrs Ms Dr Nurse Pr ኦቦ ኣዴ ዱ/ሬ አቶ ወ/ሮ ወ/ት ዶ/ር ነርስ ፕ/ር ".Contains(" "+Title+" "))
                {
                    await PleaseWait.Start(AppStrings.UpdatingTitle, AppStrings.UpdatingTitleMore);

                    Member? TheMemberRecord = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);

                    bool SavedSuccessfully = false;

                    // A missing member record is only logged. SavedSuccessfully stays false, so
                    // the user still sees the error alert.
                    if (TheMemberRecord == null)
                    {
                        DateTime DateTimeNow = DateTime.Now;

                        SystemLog ErrorLogInformation = new SystemLog
                        {
                            LogCreatorId = App.ActiveProfile.MemberId,
                            CreatedAt = DateTimeNow,
                            UpdatedAt = DateTimeNow,
                            EntryName = "MissingMemberAccount",
                            Comments = "This can be ignored for Debug Member IDs that start with 9xxxxxxxxx.",
                            LogEntry = String.Format("GetMemberByIdAsync({0}) returned a null result.", App.ActiveProfile.MemberId)
                        };

                        await DbSystemLogs.Instance.SaveSystemLogAsync(ErrorLogInformation);
                    }
                    else
                    {
                        TheMemberRecord.Title = Title;
                        SavedSuccessfully = await DbMembers.Instance.SaveMemberAsync(TheMemberRecord);
                    }

                    // The wait indicator is closed on both outcomes before any alert is shown.
                    await PleaseWait.Finish();

                    if (SavedSuccessfully)
                    {
                        App.ActiveProfile.Title = Title;
                        TitleEntry.IsReadOnly = true;
                        TitleSaveButton.IsVisible = false;

                        App.ActiveProfile.Title = Title;
                        await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);

                        await DisplayAlert(AppStrings.AppName, AppStrings.TitleSuccessfullyUpdated, AppStrings.OK);
                    }
                    else
                    {
                        TitleEntry.Text = String.Empty;
                        await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                    }

                    return;
                }

                // This is reached only when the title is not in the list. The titles shown here
                // must match the list above.
                await DisplayAlert(AppStrings.AppName, string.Format(AppStrings.AcceptableTitles, "Ob Ad Du Ato Mr Mrs Ms Dr Nurse Pr",
                    "ኦቦ ኣዴ ዱ/ሬ አቶ ወ/ሮ ወ/ት ዶ/ር ነርስ ፕ/ር", AppStrings.PleaseCorrectAndTryAgain), AppStrings.OK);
            }
        }
	}
}
