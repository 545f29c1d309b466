/*
 * Drives a login page that signs a user in against the member store, and the same page's password
 * change and reset flows. OnLoginClicked checks the typed email and password, looks the member up
 * through DbMembers and verifies the BCrypt hash. It then tests permission bits and an id range,
 * switches the active profile and opens the clinicians dashboard. OnChangeResetPwdClicked runs one
 * of two flows, chosen by the button label: a multi-step change-password sequence tracked in
 * changePasswordStep and advanced by repeated clicks, or a reset/verify-email flow. The dbMember
 * and emailExists values found during login are reused by the reset flow, and the password a
 * successful login keeps in SecureStorage is what the change flow compares against.
 */
using BCrypt.Net;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Security;
using Lorveza.Com.THS.Utilities;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Lorveza.Com.THS.Strings.AppStrings;

namespace Lorveza.Com.THS.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Tracks the change-password sequence: empty means not started, then
        /// "TypeCurrentPassword", "TypeNewPassword" and "ConfirmNewPassword" in that order.
        /// OnTextChanged and OnChangeResetPwdClicked both branch on it, and OnPageAppearing clears
        /// it.
        /// </summary>
        private string changePasswordStep = string.Empty;
        /// <summary>
        /// Holds the trimmed new password between the TypeNewPassword and ConfirmNewPassword
        /// clicks, because the entry is cleared so the user can retype it.
        /// </summary>
        private string pwdToCompareWith = string.Empty;

        public Command LoginCommand { get; }
        public Command CancelCommand { get; }

        public Command ResetPwdCommand { get; }

        public Command TextChangedCommand { get; }

        public Command PageSizeChangedCommand { get; }

        /// <summary>
        /// Captured once at construction as the four-digit current year.
        /// </summary>
        public string CopyRightToDate { get; set; } = DateTime.Now.ToString("yyyy");

        /// <summary>
        /// Set only by OnLoginClicked after a member is found for the email. The reset flow uses it
        /// with hasWarnedEmail to decide whether to warn before sending.
        /// </summary>
        private bool emailExists;
        private bool isClinician;
        private bool isClinicianPlus;
        /// <summary>
        /// Lets the reset warning show once: after the first click sets it, the next click proceeds
        /// even when no login lookup has succeeded.
        /// </summary>
        private bool hasWarnedEmail;
        /// <summary>
        /// The server record from the last lookup. The reset flow reuses it instead of querying
        /// again, and queries only while it is still null.
        /// </summary>
        private Member dbMember;
        /// <summary>
        /// Updated by OnTextChanged during the TypeNewPassword step, and read when that step's
        /// click decides whether the new password is strong enough.
        /// </summary>
        private StrengthScore pwdStrengthScore;

        private bool _isLoginStatusInfoVisible;
        public bool IsLoginStatusInfoVisible
        {
            get => _isLoginStatusInfoVisible;
            set => SetProperty(ref _isLoginStatusInfoVisible, value);
        }

        private bool _isLoginButtonVisible;
        public bool IsLoginButtonVisible
        {
            get => _isLoginButtonVisible;
            set => SetProperty(ref _isLoginButtonVisible, value);
        }

        private bool _isLoginNameEntryVisible;
        public bool IsLoginNameEntryVisible
        {
            get => _isLoginNameEntryVisible;
            set => SetProperty(ref _isLoginNameEntryVisible, value);
        }

        private bool _isCancelButtonVisible = true;
        public bool IsCancelButtonVisible
        {
            get => _isCancelButtonVisible;
            set => SetProperty(ref _isCancelButtonVisible, value);
        }

        private bool _isResetButtonVisible;
        public bool IsChngResetPwdButtonVisible
        {
            get => _isResetButtonVisible;
            set => SetProperty(ref _isResetButtonVisible, value);
        }

        private string _userNameText;
        private string _passWordText;
        private string _loginStatusInfoText = PwdUserNameIncorrect;
        private string _resetPwdButtonLabel = "reset password";

        private Color _resetPwdButtonColor = Color.Pink;
        private Color _loginStatusLabelColor = Color.Red;

        public string LoginStatusInfoLabel { get => _loginStatusInfoText; set => SetProperty(ref _loginStatusInfoText, value); }

        /// <summary>
        /// Normalizes on set, so "  ABC " is stored as "abc"; a null value stays null.
        /// </summary>
        public string LoginName { get => _userNameText; set => SetProperty(ref _userNameText, value?.Trim()?.ToLower()); }

        public string LoginPassWordText { get => _passWordText; set => SetProperty(ref _passWordText, value); }

        public string ResetPwdButtonLabel { get => _resetPwdButtonLabel; set => SetProperty(ref _resetPwdButtonLabel, value); }

        public Color ResetPwdButtonColor { get => _resetPwdButtonColor; set => SetProperty(ref _resetPwdButtonColor, value); }

        public Color LoginStatusLabelColor { get => _loginStatusLabelColor; set => SetProperty(ref _loginStatusLabelColor, value); }

        /// <summary>
        /// Binds each command to its handler; the handlers are async void, so the commands do not
        /// wait for them to finish.
        /// </summary>
        public LoginViewModel()
        {
            LoginCommand = new Command(OnLoginClicked);
            CancelCommand = new Command(OnCancelClicked);
            ResetPwdCommand = new Command(OnChangeResetPwdClicked);
            PageSizeChangedCommand = new Command(OnPageSizeChanged);
            TextChangedCommand = new Command(OnTextChanged);
        }

        /// <summary>
        /// Resets the page to its starting state each time it appears, including clearing the
        /// change-password step so a half-done sequence starts over. With a debugger attached, the
        /// login name is prefilled from the active profile's email. The password button shows only
        /// when a clinician is already logged in, and then carries the change-password label.
        /// </summary>
        public async Task OnPageAppearing()
        {
            LoginName = Debugger.IsAttached ? App.ActiveProfile.Email : string.Empty;
            LoginPassWordText = string.Empty;
            IsLoginStatusInfoVisible = false;
            IsCancelButtonVisible = true;
            IsLoginButtonVisible = true;
            IsLoginNameEntryVisible = true;
            changePasswordStep = string.Empty;

            LoginStatusLabelColor = Color.Red;
            ResetPwdButtonLabel = AppShell.Instance.IsClinicianLoggedIn ? "change password" : "reset password";
            IsChngResetPwdButtonVisible = AppShell.Instance.IsClinicianLoggedIn;
            ResetPwdButtonColor = Color.Pink;
        }

        /// <summary>
        /// Hides the status text and the cancel and password buttons for this attempt, then waits
        /// one second before checking inputs. Checks run in order: empty name, empty password,
        /// email format, member lookup, hash check, permission bits, then the id and barred/deleted
        /// checks. Each failure returns early; the first five re-show cancel, the last two navigate
        /// or alert instead.
        /// </summary>
        private async void OnLoginClicked(object obj)
        {
            IsLoginStatusInfoVisible = false;
            IsCancelButtonVisible = false;
            IsChngResetPwdButtonVisible = false;

            await Task.Delay(1000);

            if (string.IsNullOrWhiteSpace(LoginName))
            {
                LoginStatusInfoLabel = PwdPleaseTypeUserName;
                IsLoginStatusInfoVisible = true;
                IsCancelButtonVisible = true;
                return;
            }

            if (string.IsNullOrWhiteSpace(LoginPassWordText))
            {
                LoginStatusInfoLabel = PwdPleaseTypeYourPwd;
                IsLoginStatusInfoVisible = true;
                IsCancelButtonVisible = true;
                return;
            }

            if (!Utils.IsEmailValid(LoginName))
            {
                await Application.Current.MainPage.DisplayAlert(AppName, string.Format(EmailAddressIsNotValid, LoginName.Trim()), OK);
                IsCancelButtonVisible = true;
                return;
            }

            // Busy state covers the server lookup, and every later exit path clears it before
            // showing an alert or navigating.
            IsBusy = true;
            BusyMessage = PleaseWaitWhileTryingSignIn;

            (dbMember, _) = await DbMembers.Instance.GetMemberByEmailAsync(LoginName);
            if (dbMember == null)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert(AppName, string.Format(EmailAddressIsNotExist, LoginName.Trim()), OK);
                IsCancelButtonVisible = true;
                return;
            }
            emailExists = true;
            // A permission holds only when all of its mask bits are set in PermissionFlags.
            // Because isClinician also counts clinician-plus, a member with only the
            // IsClinicianPlus bits set passes the clinician test too.
            isClinicianPlus = (dbMember.PermissionFlags & (long)MemberGroups.IsClinicianPlus) == (long)MemberGroups.IsClinicianPlus;
            isClinician = isClinicianPlus || (dbMember.PermissionFlags & (long)MemberGroups.IsClinician) == (long)MemberGroups.IsClinician;
            // On a wrong password the button reappears as "reset password", so the user can start
            // a reset for this email straight away.
            if (!await IsLoginValid(dbMember.HashedPassword))
            {
                IsBusy = false;
                LoginStatusInfoLabel = PwdUserNameIncorrect;
                IsLoginStatusInfoVisible = true;
                IsCancelButtonVisible = true;
                IsChngResetPwdButtonVisible = true;
                ResetPwdButtonLabel = "reset password";
                ResetPwdButtonColor = Color.Pink;
                return;
            }

            // Members with valid credentials but neither permission go to the support page, with
            // their member id in the query, or back to the menu, depending on the alert answer.
            if (!isClinicianPlus && !isClinician)
            {
                IsBusy = false;                
                await Task.Delay(50);

                if (await Application.Current.MainPage.DisplayAlert(AppName,
                    "You can login to this App but you have no access permission for the Clinicians Dashboard.\n\nUse the Request Technical Support menu to apply for Access Permission.",
                    "Request Now!",
                    Cancel_en))
                {
                    await Shell.Current.GoToAsync($"TechSupportPage?memberId={dbMember.MemberId}");                    
                }
                else
                {
                    await Shell.Current.GoToAsync("//MoreMenuPage");
                }
                return;                
            }

            // The local copy, if any, is looked up before validation and passed along with the
            // server record.
            var ldbMember = await DbLocalAddedMembers.Instance.GetItemByIdAsync(dbMember.MemberId);

            if (!await IsPassFurtherValidation(dbMember, ldbMember))
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert(AppName, "This Account fails to pass further validation for Clinicians Dashboard.\n\nPlease contact Technical Support quoting Ref 147.", OK);
                return;
            }


            // With no local copy, a temporary profile is built from the server record field by
            // field and is not saved in this method. The change-password flow later skips local
            // saves for temporary profiles.
            if (ldbMember == null)
            {
                ldbMember = new AddedMember
                {
                    // Copy attributes in
                    IsTemporaryProfile = true,
                    EnrolledDateTime = dbMember.EnrolledDateTime,
                    MemberId = dbMember.MemberId,
                    FirstName = dbMember.FirstName,
                    SecondName = dbMember.SecondName,
                    LastName = dbMember.LastName,
                    Title = dbMember.Title,
                    HostMemberId = dbMember.HostMemberId,
                    GroupId = dbMember.GroupId,
                    StationId = dbMember.StationId,
                    OrganizationId = dbMember.OrganizationId,
                    UserName = dbMember.UserName,
                    HashedPassword = dbMember.HashedPassword,
                    Email = dbMember.Email,
                    IsEmailVerified = dbMember.IsEmailVerified,
                    PreferredLanguage = "en",  // Dbmember has not language attributes
                    TelNumber = dbMember.TelNumber,
                    DateOfBirth = dbMember.DateOfBirth,
                    Gender = dbMember.Gender,

                    Height = dbMember.Height,
                    Weight = dbMember.Weight,
                    Occupation = dbMember.Occupation,
                    Setting = dbMember.Setting,
                    IsInPublicContact = dbMember.IsInPublicContact,
                    PictureUrl = dbMember.PictureUrl,
                    HouseNumber = dbMember.HouseNumber,
                    Street = dbMember.Street,
                    Locality = dbMember.Locality,
                    CityOrTown = dbMember.CityOrTown,
                    District = dbMember.District,
                    Zone = dbMember.Zone,
                    Region = dbMember.Region,
                    PostCode = dbMember.PostCode,
                    LocationLatitude = dbMember.LocationLatitude,
                    LocationLongitude = dbMember.LocationLongitude,
                    HealthCenterId = dbMember.HealthCenterId,
                    ContactDoctor = dbMember.ContactDoctor,
                    ClinicalStatus = dbMember.ClinicalStatus,
                    LastSymptomReportCode = dbMember.LastSymptomReportCode,
                    LastSymptomShortMessage = dbMember.LastSymptomShortMessage,
                    PendingUpdateFlags = dbMember.PendingUpdateFlags,

                    LastSymptomReportAt = dbMember.LastSymptomReportAt,
                    AuthCodeSentAt = dbMember.AuthCodeSentAt,
                    TransferCodeGeneratedAt = dbMember.TransferCodeGeneratedAt,
                    MemberBarredAt = dbMember.MemberBarredAt,
                    PasswordUpdatedAt = dbMember.PasswordUpdatedAt,
                    CreatedAt = dbMember.CreatedAt,
                    UpdatedAt = dbMember.UpdatedAt,
                    Comments = dbMember.Comments,
                };
                 
            }

            IsBusy = false;

            // The logged-in flag is set before the profile switch, so it holds even if
            // ChangeToUser returns false. The UI language becomes English only when the switch
            // reports true.
            AppShell.Instance.IsClinicianLoggedIn = true;
            if (await Profile.ChangeToUser(ldbMember, dbMember))
            {
                App.Instance.SetUiLanguage(false, "en");
            }
            await Shell.Current.GoToAsync("CliniciansDashBoardPage");
        }

        /// <summary>
        /// Enters the first change-password step: it hides the name entry and login button, so the
        /// password entry now serves the change sequence.
        /// </summary>
        private void OnChangePassword()
        {
            IsLoginNameEntryVisible = false;
            LoginStatusInfoLabel = "please type in your current password";
            changePasswordStep = "TypeCurrentPassword";
            IsLoginStatusInfoVisible = true;
            IsLoginButtonVisible = false;
        }

        /// <summary>
        /// The branch depends on the button label: the change-password label runs the step
        /// sequence, and any other label runs the reset or email-verification flow. Each click
        /// advances at most one step.
        /// </summary>
        private async void OnChangeResetPwdClicked(object obj)
        {
            if (ResetPwdButtonLabel == ButtonLabelChangePassword)
            {
                if (string.IsNullOrEmpty(changePasswordStep))
                {
                    OnChangePassword();
                    return;
                }
                else if (changePasswordStep == "TypeCurrentPassword")
                {
                    try
                    {
                        // IsLoginValid stored the plain password under the trimmed, lowercased
                        // login name, so this key matches when the profile's email is the one used
                        // to log in. A missing entry counts as incorrect, and a storage exception
                        // shows an alert and leaves the step unchanged.
                        var pwdForCompare = await SecureStorage.GetAsync(App.ActiveProfile.Email.Trim().ToLower());
                        if (pwdForCompare != null && pwdForCompare == LoginPassWordText)
                        {
                            LoginPassWordText = "";
                            LoginStatusInfoLabel = "Now type in your new password";
                            LoginStatusLabelColor = Color.Green;
                            changePasswordStep = "TypeNewPassword";
                        }
                        else
                        {
                            LoginStatusInfoLabel = "Current password is incorrect. Try again?";
                        }
                    }
                    catch (Exception)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppName, UnexpectedNotToFindPassword, OK);
                    }
                }
                else if (changePasswordStep == "TypeNewPassword")
                {
                    // Scores below Medium are refused and the step stays. Exactly Medium asks for
                    // confirmation, where only the Proceed answer continues; higher scores
                    // continue at once.
                    if (pwdStrengthScore < StrengthScore.Medium)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppName, PasswordIsTooWeak, OK);
                        return;
                    }
                    else if (pwdStrengthScore == StrengthScore.Medium)
                    {
                        if(!await Application.Current.MainPage.DisplayAlert(AppName, PasswordStrongRecommended, Proceed, OK)) 
                        {
                            return;
                        }
                    }

                    LoginStatusInfoLabel = "Retype to confirm your new password";
                    changePasswordStep = "ConfirmNewPassword";
                    pwdToCompareWith = LoginPassWordText.Trim();
                    LoginPassWordText = string.Empty;
                }
                else if (changePasswordStep == "ConfirmNewPassword")
                {
                    // Both entries are trimmed before comparing, so "abc " confirms "abc". A
                    // mismatch returns without changing the step, which leaves the confirm step
                    // open for another try.
                    if (pwdToCompareWith == LoginPassWordText.Trim())
                    {
                        IsBusy = true;
                        BusyMessage = PasswordUpdatePleaseWait;
                        // Counts failures from the server lookup, the server save, the local save
                        // and any exception. The new password goes to SecureStorage only when the
                        // count stays zero; otherwise the stored comparison value keeps its
                        // previous content.
                        int errCount = 0;
                        var cdbMember = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                        if (cdbMember != null)
                        {
                            try
                            {
                                var ctime = DateTime.Now;
                                var hashBefore = App.ActiveProfile.HashedPassword;
                                // The same new BCrypt hash is written to the server record and the
                                // active profile, with one shared timestamp for both.
                                cdbMember.HashedPassword = App.ActiveProfile.HashedPassword = BCrypt.Net.BCrypt.HashPassword(pwdToCompareWith);
                                App.ActiveProfile.PasswordUpdatedAt = ctime;
                                cdbMember.PasswordUpdatedAt = ctime;
                                if (!await DbMembers.Instance.SaveMemberAsync(cdbMember))
                                {
                                    errCount++;
                                    // The profile keeps the password the server still holds.
                                    App.ActiveProfile.HashedPassword = hashBefore;
                                }
                                // Temporary profiles built at login are not written to the local
                                // store, so only a stored profile can count a local save failure.
                                if (!App.ActiveProfile.IsTemporaryProfile)
                                {
                                    if ((await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile)) < 1)
                                    {
                                        errCount++;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                errCount++;
                            }
                        }
                        else
                        {
                            ++errCount;
                        }

                        IsBusy = false;

                        if (errCount == 0)
                        {
                            await SecureStorage.SetAsync(App.ActiveProfile.Email.Trim().ToLower(), pwdToCompareWith);
                            await Application.Current.MainPage.DisplayAlert(AppName, PasswordSuccessfullyChanged, OK);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppName, PasswordConfirmMatchedAndNotChanged, OK);
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppName, PasswordConfirmNoMatch, OK);
                        return;
                    }
                    // Reached after either outcome of a matching confirmation; the mismatch case
                    // has already returned.
                    await Shell.Current.GoToAsync("//MoreMenuPage");
                }
            }
            else
            {
                // The verify-email label turns this click into a verification request instead of a
                // reset. That label is set below when the member's email is unverified.
                bool isToVerifyEmailFirst = ResetPwdButtonLabel ==  ButtonLabelVerifyEmail;

                // With no successful login lookup yet, the first click only shows guidance and
                // sets the flag; the second click goes on.
                if (!hasWarnedEmail && !emailExists)
                {
                    await Application.Current.MainPage.DisplayAlert(AppName, PwdEnsureEmailAndHitReset, OK_en);
                    hasWarnedEmail = true;
                    return;
                }

                if (!Utils.IsEmailValid(LoginName))
                {
                    await Application.Current.MainPage.DisplayAlert(AppName, string.Format(EmailAddressIsNotValid, LoginName.Trim()), OK_en);
                    return;
                }

                var senderName = LoginName;
                IsBusy = true;
                BusyMessage = Strings.AppStrings.PleaseWait;
                // Reuses the member found at login when there is one, so no second query is made.
                if (dbMember == null)
                {
                    (dbMember, _) = await DbMembers.Instance.GetMemberByEmailAsync(LoginName);
                }
                if (dbMember == null)
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert(AppName, string.Format(EmailAddressIsNotExist, LoginName.Trim()), OK_en);
                    IsCancelButtonVisible = true;
                    IsChngResetPwdButtonVisible = true;
                    ResetPwdButtonLabel = "reset password";
                    ResetPwdButtonColor = Color.Pink;
                    return;
                }

                // An unverified email blocks the reset and switches the button to the verify-email
                // label in pale green, so the next click takes the verification path.
                if (!isToVerifyEmailFirst && !dbMember.IsEmailVerified)
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert(AppName, string.Format(EmailMustBeVerifiedFirst, LoginName.Trim()), OK_en);
                    IsCancelButtonVisible = true;
                    IsChngResetPwdButtonVisible = true;
                    ResetPwdButtonLabel = ButtonLabelVerifyEmail;
                    ResetPwdButtonColor = Color.PaleGreen;
                    return;
                }

                if (isToVerifyEmailFirst)
                {
                    await Utils.TryToVerifyEmail(dbMember.MemberId, LoginName);
                    IsBusy = false;
                    await Shell.Current.GoToAsync("//MoreMenuPage");
                    return;
                }

                // Joins title, first and second name with spaces and trims the ends. A missing
                // middle part leaves an inner double space: title "Dr", empty first name and
                // second name "Y" give "Dr  Y".
                senderName = (dbMember.Title + " " + dbMember.FirstName + " " + dbMember.SecondName).Trim();

                // The pending-password bit is set and saved only when not already set, so repeated
                // resets do not rewrite the record. The active profile gets the same flags only
                // when it is a stored profile of this member.
                if ((dbMember.PendingUpdateFlags & PendingUpdate.Password) == 0)
                {
                    // The stored hash stays until the owner of the address sets a new password
                    // through the mailed link; HomePage then takes the new hash.
                    dbMember.PendingUpdateFlags = dbMember.PendingUpdateFlags | PendingUpdate.Password;
                    await DbMembers.Instance.SaveMemberAsync(dbMember);

                    if (!App.ActiveProfile.IsTemporaryProfile && App.ActiveProfile.MemberId == dbMember.MemberId)
                    {
                        App.ActiveProfile.PendingUpdateFlags = dbMember.PendingUpdateFlags;
                        await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
                    }
                }

                // The reset message is posted whether or not the flag was already pending, and
                // both outcomes end on the menu page.
                var res = await CustomCommands.Instance.PostPasswordResetMessage(LoginName, senderName, dbMember.MemberId);
                if (res.IsSuccess)
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert(AppName, string.Format(PasswordResetSent, LoginName.Trim()), OK_en);
                }
                else
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert(AppName, string.Format(PasswordResetSendFailed, LoginName.Trim()), OK_en);
                }

                await Shell.Current.GoToAsync("//MoreMenuPage");
            }
        }

        /// <summary>
        /// Outside the change sequence, typing hides the status text and the password button, which
        /// clears any failed-login state. During the TypeNewPassword step each change rescores the
        /// password and shows the score's colour and label.
        /// </summary>
        private async void OnTextChanged(object e)
        {
            if (string.IsNullOrEmpty(changePasswordStep))
            {
                IsLoginStatusInfoVisible = false;
                IsChngResetPwdButtonVisible = false;
            }
            else if (changePasswordStep == "TypeNewPassword")
            {
                var pwdInfo = Password.GetPasswordStrengthScore(LoginPassWordText);
                pwdStrengthScore = pwdInfo.PasswordStrengthScore;
                LoginStatusLabelColor = pwdInfo.PasswordStrengthColor;
                LoginStatusInfoLabel = pwdInfo.PasswordStrengthLabel;
                await Task.Delay(100); // Gives it more time to open keyboard
            }
        }

        /// <summary>
        /// Returns true only for a non-empty hash that BCrypt verifies against the typed password.
        /// On success the typed password is stored in SecureStorage under the login name for the
        /// change-password flow.
        /// </summary>
        private async Task<bool> IsLoginValid(string hashedPwd)
        {
            if (!string.IsNullOrEmpty(hashedPwd) && BCrypt.Net.BCrypt.Verify(LoginPassWordText, hashedPwd))
            {
                await SecureStorage.SetAsync(LoginName, LoginPassWordText);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fails a member whose id is below 300000000 or above 999999999, or who is barred or
        /// deleted. Both bounds pass, so 300000000 and 999999999 themselves are accepted.
        /// </summary>
        private async Task<bool> IsPassFurtherValidation(Member cdbMember, AddedMember ldbMember)
        {
            if (cdbMember.MemberId < 300000000)
            {
                return false;
            }
            else if (cdbMember.MemberId > 999999999)
            {
                return false;
            }
            else if (cdbMember.IsMemberBarred || cdbMember.IsMemberDeleted)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Leaves for the menu page without resetting state; OnPageAppearing does that on the next
        /// visit.
        /// </summary>
        private async void OnCancelClicked(object obj)
        {
            await Shell.Current.GoToAsync("//MoreMenuPage");
        }

        private async void OnPageSizeChanged(object e)
        {
        }

    }
}
