using System;
using System.Threading.Tasks;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Services;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    public partial class SettingsPage : ContentPage
    {
        private async void VeriCodeSaveButton_Clicked(object sender, System.EventArgs e)
        {
            string veriCode = ValidationCode.Text?.Trim() ?? string.Empty;
            bool isOk = false;
            int memberId = 0;
            Member m = null;

            if (AppSettings.IsClinicalAdmin)// Try granting access permission to subject
            {
                //1. Validate User ID:
                if (veriCode.Length != 9 || (!veriCode.IsNumber()))
                {
                    await DisplayAlert("Invalid User ID!", "User ID must be a 9-digit number.", AppStrings.OK);
                    return;
                }
                if (!int.TryParse(veriCode, out memberId))
                {
                    await DisplayAlert("Invalid User ID!", "User ID must be a 9-digit number.", AppStrings.OK);
                    return;
                }
                if (memberId == App.ActiveProfile.MemberId)
                {
                    await DisplayAlert(AppStrings.AppName, "Why do you want to grant permission to yourself?\n\nYou already have that permission. You're the Boss ;-)", AppStrings.OK);
                    return;
                }
                m = await DbMembers.Instance.GetMemberByIdAsync(memberId);//No need to update because data is already latest from server
                if (m == null)
                {
                    await DisplayAlert(AppStrings.AppName, $"No user exists with User ID {memberId}. Please check and try again.", AppStrings.OK);
                    return;
                }
                if ((m.PermissionFlags & (long)PermissionFlag.IsClinicianPlus) == (long)PermissionFlag.IsClinicianPlus)
                {
                    await DisplayAlert(AppStrings.AppName, $"{(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} already has 'Level 1 (ClinicianPlus)' access permission and no need to grant same or lower access permissions.", AppStrings.OK);
                    return;
                }
                
                //2. Confirm the intent to grant access permission to subject
                isOk = await DisplayAlert("STEP 1 of 2", $"Please take extra care when you grant permission as unintended mistakes can happen. Use the full name and telephone number shown below to validate it's the intended person.\n\nTo grant access permission to:   {(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()}\nwith telephone number:   {m.TelNumber}.\n\nProceed with granting access permission?", AppStrings.OK, AppStrings.Cancel);
                if (!isOk) return;

                //3. Grant access permission to subject
                string accessType = await Application.Current.MainPage.DisplayActionSheet("STEP 2 of 2:\nPlease choose Access Level.", AppStrings.Cancel, null, "Level 1: ClinicalPlus", "Level 2: Clinical", "Level 3: Nurse & Related", "Level 4: Medical Student");

                if (accessType == null || accessType == AppStrings.Cancel) return;
                if (accessType.StartsWith("Level 1"))
                {
                    m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsClinicianPlus;
                }
                else
                {
                    if ((m.PermissionFlags & (long)PermissionFlag.IsClinician) == (long)PermissionFlag.IsClinician)
                    {
                        await DisplayAlert(AppStrings.AppName, $"{(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} already has 'Level 2 (Clinician)' access permission and no need to grant same or lower access permissions.", AppStrings.OK);
                        return;
                    }
                    if (accessType.StartsWith("Level 2"))
                    {
                        m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsClinician;
                    }
                    else
                    {
                        if ((m.PermissionFlags & (long)PermissionFlag.IsNurse) == (long)PermissionFlag.IsNurse)
                        {
                            await DisplayAlert(AppStrings.AppName, $"{(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} already has 'Level 3 (Nurse & Related)' access permission and no need to grant same or lower access permissions.", AppStrings.OK);
                            return;
                        }
                        if (accessType.StartsWith("Level 3"))
                        {
                            m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsNurse;
                        }
                        else
                        {
                            if ((m.PermissionFlags & (long)PermissionFlag.IsStudent) == (long)PermissionFlag.IsStudent)
                            {
                                await DisplayAlert(AppStrings.AppName, $"{(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} already has 'Level 4 (Medical Student)' access permission and no need to grant same permission.", AppStrings.OK);
                                return;
                            }
                            if (accessType.StartsWith("Level 4"))
                            {
                                m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsStudent;
                            }
                        }
                    }
                }
                isOk = await DbMembers.Instance.SaveMemberAsync(m, false);
                var systemTime = DateTime.Now;
                if (isOk)
                {
                    await DisplayAlert(AppStrings.AppName, $"Access permission of '{accessType}' is successfully granted to {(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()}.", AppStrings.OK);
                    SystemLog s = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId,
                        SubjectId = m.MemberId,
                        CreatedAt = systemTime,
                        UpdatedAt = systemTime,
                        EntryName = "GrantingAccessPermissionByClinicalAdmin",
                        LogEntry = $"{accessType} access permission was granted to {(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} by {(App.ActiveProfile.Title + " " + App.ActiveProfile.FirstName + " " + App.ActiveProfile.SecondName + " " + App.ActiveProfile.LastName).Trim()}."
                    };
                    isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                    ValidationCode.Text = string.Empty;
                }
                else
                {
                    await DisplayAlert(AppStrings.AppName, $"Attempt to grant access permission of '{accessType}' to {(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} has failed.\n\nThis is usually due to network problems. Please try again in a while.", AppStrings.OK);
                    SystemLog s = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId,
                        SubjectId = m.MemberId,
                        CreatedAt = systemTime,
                        IsFailedAction = true,
                        UpdatedAt = systemTime,
                        EntryName = "GrantingAccessPermissionByClinicalAdmin",
                        LogEntry = $"{accessType} access permission granting to {(m.Title + " " + m.FirstName + " " + m.SecondName + " " + m.LastName).Trim()} by {(App.ActiveProfile.Title + " " + App.ActiveProfile.FirstName + " " + App.ActiveProfile.SecondName + " " + App.ActiveProfile.LastName).Trim()} has failed."
                    };
                    isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                }
                return;
            }

            isOk = false;
            ValidationCode.Text = string.Empty;
            if (veriCode == "1234 1234 1234 1234")//Clinician+ Authentication code
            {
                m = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                if (m != null) m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsClinicianPlus;
                if (m != null) isOk = await DbMembers.Instance.SaveMemberAsync(m, false);
                if (isOk)
                {
                    App.IsClinician = App.IsClinicianPlus = true;
                    await DisplayAlert(AppStrings.AppName, AppStrings.SuccessCliniciansDashboard, AppStrings.OK);
                    var systemTime = DateTime.Now;
                    SystemLog s = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId,
                        SubjectId = m.MemberId,
                        CreatedAt = systemTime,
                        UpdatedAt = systemTime,
                        EntryName = "IsClinicianPlus",
                        LogEntry = $"Member permission set to {PermissionFlag.IsClinicianPlus} with activation code {veriCode}."
                    };
                    isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                }
                else
                {
                    await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                }
            }
            else if (veriCode == "1234 1234 1234 1235")
            {
                m = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                if (m != null) m.PermissionFlags = m.PermissionFlags | (long)PermissionFlag.IsClinician;
                if (m != null) isOk = await DbMembers.Instance.SaveMemberAsync(m, false);
                if (isOk)
                {
                    App.IsClinician = true;
                    await DisplayAlert(AppStrings.AppName, AppStrings.SuccessCliniciansDashboard, AppStrings.OK);
                    var systemTime = DateTime.Now;
                    SystemLog s = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId,
                        SubjectId = m.MemberId,
                        CreatedAt = systemTime,
                        UpdatedAt = systemTime,
                        EntryName = "IsClinician",
                        LogEntry = $"Member permission set to {PermissionFlag.IsClinician} with activation code {veriCode}."
                    };
                    isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                }
                else
                {
                    await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                }
            }
            else if (veriCode == "1234 8765 4321 0901")
            {
                m = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                if (m != null) m.ClinicalStatus = m.ClinicalStatus | (long)ClinicalStatus.Patient_Public_COVID19_Monitor;
                if (m != null) isOk = await DbMembers.Instance.SaveMemberAsync(m, false);
                if (isOk)
                {
                    await DisplayAlert(AppStrings.AppName, AppStrings.SuccessRemoteMonitoringPublic, AppStrings.OK);
                    var systemTime = DateTime.Now;
                    SystemLog s = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId,
                        SubjectId = m.MemberId,
                        CreatedAt = systemTime,
                        UpdatedAt = systemTime,
                        EntryName = "Patient_Public_COVID19_Monitor",
                        LogEntry = $"Subject clinical status set to {ClinicalStatus.Patient_Public_COVID19_Monitor} with activation code {veriCode}. "
                    };
                    isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                }
                else
                {
                    await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                }
            }
            else if (veriCode.StartsWith("7706 5438 9917 "))
            {
                if (Int32.TryParse(veriCode.Substring(14), out memberId))//9001-9998
                {
                    if (memberId > 9998 || memberId < 9001)
                    {
                        await DisplayAlert(AppStrings.AppName, AppStrings.InvalidActionCommandEntry, AppStrings.OK);
                        return;
                    }
                    else if (memberId != 9001)
                    {
                        await DisplayAlert(AppStrings.AppName, String.Format(AppStrings.OrganizationalIdNotOperational, memberId), AppStrings.OK);
                        return;
                    }
                    m = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                    if (m != null) m.OrganizationId = memberId;//This have to be set to 9001
                    if (m != null) isOk = await DbMembers.Instance.SaveMemberAsync(m, false);
                    if (isOk)
                    {
                        App.ActiveProfile.OrganizationId = memberId;
                        await DisplayAlert(AppStrings.AppName, String.Format(AppStrings.SuccessRemoteMonitoringInternal, 0), AppStrings.OK);
                        var systemTime = DateTime.Now;
                        SystemLog s = new SystemLog
                        {
                            LogCreatorId = App.ActiveProfile.MemberId,
                            SubjectId = m.MemberId,
                            CreatedAt = systemTime,
                            UpdatedAt = systemTime,
                            EntryName = "Patient_Internal_COVID19_Monitor",
                            LogEntry = $"Person with this account added to Organization {memberId} for Remote Monitoring using activation code {veriCode}."
                        };
                        isOk = await DbSystemLogs.Instance.SaveSystemLogAsync(s, true);
                    }
                    else
                    {
                        await DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                    }
                }
                else
                {
                    await DisplayAlert(AppStrings.AppName, AppStrings.InvalidActionCommandEntry, AppStrings.OK);
                }

            }
        }

        private async void CheckForWinLicenseButton_Clicked(object sender, EventArgs e)
        {
            await this.CheckForWinLicense(true);
        }

        private async Task CheckForWinLicense(bool isToDisplayMessage = false)
        {
            if (isToDisplayMessage)
            {
                ViewModel.IsBusy = true;
            }
            if (isToDisplayMessage)
            {
                ViewModel.BusyMessage = $"Checking for Windows License...\nIt may take a little while to check for 'Fayyaa Ko' App license on Windows 10.";
            }
            var cmdObject = await CustomCommands.Instance.CheckForWinLicense();
            if (isToDisplayMessage)
            {
                await Task.Delay(3000);
            }
            if (isToDisplayMessage)
            {
                ViewModel.IsBusy = false;
            }
            if (cmdObject != null && cmdObject.IsSuccess)
            {
                AppSettings.IsAppLisensedForUWP = true;
                AppSettings.WindowsLicensedHealthCenterId = cmdObject.ReturnInteger;
                if (isToDisplayMessage)
                {
                    await DisplayAlert(AppStrings.AppName, $"License exists for Windows 10.", AppStrings.OK);
                }
            }
            else if (cmdObject != null)
            {
                AppSettings.IsAppLisensedForUWP = false;
                if (isToDisplayMessage)
                {
                    await DisplayAlert(AppStrings.AppName, $"License does not exist for Windows 10.", AppStrings.OK);
                }
            }
            else if (isToDisplayMessage)
            {
                await DisplayAlert(AppStrings.AppName, $"Cound not determine if License exists for Windows 10 due to connection problem. Please check again in a while.", AppStrings.OK);
            }
            this.ShowLicenseStatusInSettings(true);
        }

        private void ShowLicenseStatusInSettings(bool hasJustChecked = false)
        {
            if (AppSettings.IsAppLisensedForUWP)
            {
                UWPLicenseStatementLabel.Text = $"Licensed for Windows OS.";
                UWPLicenseStatementLabel.TextColor = Color.Green;
                UWPLicenseStatementLabel.Background = new SolidColorBrush(Color.Transparent);
            }
            else
            {
                UWPLicenseStatementLabel.Text = $"NOT Licensed for Windows OS.";
                UWPLicenseStatementLabel.Background = hasJustChecked ? new SolidColorBrush(Color.Red) : new SolidColorBrush(Color.Transparent);
                UWPLicenseStatementLabel.TextColor = hasJustChecked ? Color.White : Color.Red;
                AppSettings.DateString = String.Empty;
            }
        }

        private void HideClinicalAdminReminder_Tapped(object sender, EventArgs e)
        {
            AppSettings.IsClinicalAdminReminderHidden = true;
            this.ViewModel.IsClinicalAdminInfoPanelVisible = AppSettings.IsClinicalAdmin && !AppSettings.IsClinicalAdminReminderHidden;
        }
    }
}
