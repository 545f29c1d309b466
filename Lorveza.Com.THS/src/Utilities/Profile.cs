/*
 * Manages which member profile is active on the device, using state shared through
 * App.ActiveProfile, AppSettings flags and App.UserInterfaceLanguage. ChangeToUser does the core
 * switch: it replaces the active profile, works out the clinician roles, and marks profile setup
 * as done. ChangeToOwner finds the install owner's record and passes it to ChangeToUser, and
 * RestoreOwnerProfile then restarts home navigation. The other methods reset setup flags, cancel
 * adding a person, label the toolbar for the active profile, and remove an added account with a
 * message and a log entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using Lorveza.Com.THS.Views;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Settings;


namespace Lorveza.Com.THS.Utilities
{
    public static class Profile
    {
        /// <summary>
        /// Clears every setup-progress flag so the profile setup flow starts again. The active
        /// profile's symptom-report date becomes one day after DateTime.MinValue and its code
        /// becomes empty. A reinstall also marks app startup and clears the pilot terms agreement.
        /// </summary>
        public static void InitProfileCreation(bool isReInstall = false)
        {
            AppSettings.HasStartedAddingProfile = false;

            AppSettings.IsConsentTermsAgreed = false;
            AppSettings.IsNameCompleted = false;
            AppSettings.IsVitalStatCompleted = false;
            AppSettings.IsContactDetailsCompleted = false;
            AppSettings.IsVaxHistoryCompleted = false;
            AppSettings.IsProfileSetupCompleted = false;
            AppSettings.HasConsentedToDataPrivacy = false;
            AppSettings.IsLanguageSelected = false;

            App.ActiveProfile.LastSymptomReportAt = DateTime.MinValue.AddDays(1);
            App.ActiveProfile.LastSymptomReportCode = string.Empty;

            if (isReInstall)
            {
                App.IsAppStartUp = true;
                AppSettings.IsPilotTermsAgreed = false;
            }
        }

        /// <summary>
        /// The UI language is reset to the saved preference only when the switch changed the
        /// language. Home navigation is restarted in every case, with the change flag passed on.
        /// </summary>
        public static async Task RestoreOwnerProfile()
        {
            var isChanged = await Profile.ChangeToOwner();

            if (isChanged)
            {
                App.UserInterfaceLanguage = AppSettings.PreferredLanguage;
            }

            App.Instance.RestartHomeNavigation(isChanged, true);
        }

        /// <summary>
        /// Returns false and changes nothing when there is no local record for the install's
        /// HostMemberId.
        /// </summary>
        public static async Task<bool> ChangeToOwner(bool isToStartAddProfile = false)
        {
            var user = await DbLocalAddedMembers.Instance.GetItemByIdAsync(AppSettings.HostMemberId);

            if (user is null)
            {
                return false;
            }

            return await ChangeToUser(user, isToStartAddProfile: isToStartAddProfile);
        }

        public static async Task<bool> ChangeToUser(AddedMember user, Member dbMember = null, bool isToStartAddProfile = false)
        {
            // Both roles are cleared first, so an added profile, or a profile without a member
            // record, ends with both flags false.
            App.IsClinicianPlus = false;
            App.IsClinician = false;

            // Read before ActiveProfile is replaced; after the assignment below the comparison
            // would always be with the new profile.
            var langBefore = App.ActiveProfile.PreferredLanguage;

            App.ActiveProfile = user;

            // HostMemberId 0 marks a profile that is not an added member. Only such a profile gets
            // its member record from DbMembers, and the code then waits one second.
            if (App.ActiveProfile.HostMemberId == 0 && dbMember is null)
            {
                dbMember = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                await Task.Delay(1000);
            }

            if (App.ActiveProfile.HostMemberId == 0 && !(dbMember is null))
            {
                // Each role is a separate bit test. Flags that hold only the IsClinician bit make
                // IsClinician true and IsClinicianPlus false.
                App.IsClinicianPlus = (dbMember.PermissionFlags & (long)MemberGroups.IsClinicianPlus) == (long)MemberGroups.IsClinicianPlus;
                App.IsClinician = (dbMember.PermissionFlags & (long)MemberGroups.IsClinician) == (long)MemberGroups.IsClinician;
            }
            var isLanguageChanged = false;

            // The interface language changes only for the owner, whose MemberId equals the
            // install's HostMemberId; the return value tells callers whether to restart.
            if (langBefore != user.PreferredLanguage)
            {
                isLanguageChanged = true;
                if (user.MemberId == AppSettings.HostMemberId)
                {
                    App.UserInterfaceLanguage = user.PreferredLanguage;
                }
            }

            // The part of the code before the first '-' becomes the selected ailment, for example
            // "12-3" gives 12.
            if (!(App.ActiveProfile.LastSymptomReportCode is null) && App.ActiveProfile.LastSymptomReportCode.Contains("-"))
            {
                AppSettings.SelectedAilmentCode = Convert.ToInt32(App.ActiveProfile.LastSymptomReportCode.Split('-')[0]);
            }


            AppSettings.HasStartedAddingProfile = false;
            App.IsAddMemberCancelled = false;

            // Marks every setup step as done so the switched-to profile doesn't go into the setup
            // flow; data-privacy consent is set to false.
            AppSettings.IsConsentTermsAgreed = true;
            AppSettings.IsNameCompleted = true;
            AppSettings.IsVitalStatCompleted = true;
            AppSettings.IsContactDetailsCompleted = true;
            AppSettings.IsVaxHistoryCompleted = true;
            AppSettings.IsProfileSetupCompleted = true;
            AppSettings.HasConsentedToDataPrivacy = false;

            return isLanguageChanged;
        }

        /// <summary>
        /// The added-profile list is reloaded on every call. The method navigates to
        /// ProfileSwitchPage only when a clinician is logged in or at least one added profile
        /// exists; otherwise it returns without doing anything.
        /// </summary>
        public static async Task TestAndSwitchPerson()
        {
            var appInstance = App.Instance;

            appInstance.AddedProfileList = await DbLocalAddedMembers.Instance.GetProfileItems();

            if (!AppShell.Instance.IsClinicianLoggedIn && (appInstance.AddedProfileList is null || appInstance.AddedProfileList.Count == 0))
            {
                return;
            }

            await Shell.Current.GoToAsync("ProfileSwitchPage");
        }

        /// <summary>
        /// Abandons adding a person: it puts back the owner's preferred language, marks setup and
        /// language selection as done, clears the pending add-profile target, and restarts
        /// navigation.
        /// </summary>
        public static void CancelAddPerson()
        {
            AppSettings.IsProfileSetupCompleted = true;

            App.UserInterfaceLanguage = AppSettings.PreferredLanguage;
            App.IsAddMemberCancelled = true;
            App.IsToNavigateToAddProfilePage = string.Empty;
            AppSettings.IsLanguageSelected = true;

            App.Instance.RestartHomeNavigation(true, false);
        }

        /// <summary>
        /// A logged-in clinician sees the full title and name. Another member's profile shows its
        /// first name. The owner sees either the first name or a person icon, depending on
        /// isNameOnly.
        /// </summary>
        public static void ShowInHeader(ToolbarItem tbi, bool isNameOnly = false)
        {
            if (AppShell.Instance.IsClinicianLoggedIn)
            {
                tbi.Text = App.ActiveProfile.Title + " " + App.ActiveProfile.FirstName + " " + App.ActiveProfile.SecondName;
                tbi.IconImageSource = null;
                return;
            }

            // When HostMemberId is 0 or negative and no clinician is logged in, the toolbar item
            // is left as it is.
            if (AppSettings.HostMemberId > 0)
            {
                if (AppSettings.HostMemberId != App.ActiveProfile.MemberId)
                {
                    tbi.Text = App.ActiveProfile.FirstName;
                    tbi.IconImageSource = null;

                    return;
                }
                else
                {
                    if (isNameOnly)
                    {
                        tbi.Text = App.ActiveProfile.FirstName;
                        tbi.IconImageSource = null;
                    }
                    else
                    {
                        tbi.Text = string.Empty;
                        tbi.IconImageSource = Device.RuntimePlatform == "UWP" ? "Assets/Icons/person.png" : "person";
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the account row was deleted and the follow-up message to the host
        /// was saved.
        /// </summary>
        public static async Task<bool> RemoveAddedAccount(AddedMember user, bool doPrompt = false)
        {
            // HostMemberId 0 means the profile is not an added member, so removal is refused with
            // an alert.
            if (user.HostMemberId == 0)
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, "Only added users can be removed this way.", AppStrings.OK);
                return false;
            }


            var fullName = user.FirstName + " " + user.SecondName + " " + user.LastName;

            // With doPrompt false the account is deleted at once. With doPrompt true it is deleted
            // only after the user confirms with OK.
            if (!doPrompt || await Application.Current.MainPage.DisplayAlert(AppStrings.AreYouSureToRemoveAccount, string.Format(AppStrings.AreYouSureToRemoveAccountMore, fullName), AppStrings.OK, AppStrings.Cancel))
            {
                // The row is loaded again by MemberId, and that stored row, not the passed-in
                // object, is what gets deleted.
                var userItem = await DbLocalAddedMembers.Instance.GetItemByIdAsync(user.MemberId);
                var result = await DbLocalAddedMembers.Instance.DeleteItemAsync(userItem);

                if (result > 0)
                {
                    await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, string.Format("{0}'s Account access has been removed from this device.", fullName), AppStrings.OK);

                    // The code comes from AppExtensions.MD5HashKey applied to the removed member's
                    // id, and it is sent to the host in the message below.
                    var restoringCode = AppExtensions.MD5HashKey(user.MemberId);

                    var infoToHost = new LocalMessage
                    {
                        MessageFrom = "From: System Admin",
                        MessageFrom2 = "",
                        CreatedAt = DateTime.UtcNow.Ticks,
                        MemberIdTo = AppSettings.HostMemberId,
                        MessageSubject = "Account Removal from Your Device",
                        MessageBody = fullName + "'s Account access was removed from your device. "
                                    + fullName + " can use the same account on another device.\n\n" +
                                    "Please give the code " + restoringCode + " to " + fullName + " for restoring the Account on to another device.",
                        MessageTo = "",
                        MessageReceivedAt = DateTime.UtcNow.Ticks,
                        MessageGuid = Guid.NewGuid().ToString()
                    };

                    // result is assigned again here, so the return value reflects whether the
                    // message was saved, not the earlier delete.
                    result = await DbLocalMessages.Instance.SaveItemAsync(infoToHost);


                    var logDate = DateTime.Now;

                    var log = new SystemLog
                    {
                        LogCreatorId = user.MemberId,
                        CreatedAt = logDate,
                        UpdatedAt = logDate,
                        EntryName = "AddedMemberAccountRemoval",
                        LogEntry = $"Added Member Account MemberId {user.MemberId} with HostMemberId {user.HostMemberId} was removed."
                    };

                    // The log records the removed member as its creator, with both the MemberId
                    // and the HostMemberId in the text.
                    await DbSystemLogs.Instance.SaveSystemLogAsync(log, true);

                    return result > 0;
                }
                else
                {
                    // The failure alert appears only when the user was prompted; otherwise the
                    // method just returns false.
                    if (doPrompt)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, string.Format("Failed to remove {0}'s account.", fullName), AppStrings.OK);
                    }

                }
            }

            return false;
        }
    }
}
