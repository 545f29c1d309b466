using System;
using System.Text;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.ViewModels;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms.Internals;
using System.Text.Json;
using BCrypt.Net;
using Lorveza.Com.THS.Security;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.Strings;

namespace Lorveza.Com.THS.Views
{
    public partial class AdminPage : TabbedPage
    {
        /// <summary>
        /// Action the support request.
        /// </summary>
        /// <param name="supportRequestMessage">Support request message.</param>
        /// <returns></returns>
        async Task ActionSupportRequest(Message supportRequestMessage)
        {
            // Stays false unless a handler returns true.
            bool delete = false;

            // Each case maps one support request subject to its handler; the subject strings must
            // match those the requesting app sends exactly, since matching is case-sensitive.
            switch (supportRequestMessage.MessageSubject)
            {
                case "RequestWindowsLicensing":
                    {
                        delete = await SetWindowsLicensing(supportRequestMessage);
                    }
                    break;

                case "RequestClinicalAccess":
                    {
                        delete = await SetPermissionToClinician(
                            supportRequestMessage.MemberIdFrom,
                            PermissionFlag.IsClinician,
                            supportRequestMessage.MessageGuid);
                    }
                    break;

                case "RequestClinicalPlusAccess":
                    {
                        delete = await SetPermissionToClinician(
                            supportRequestMessage.MemberIdFrom,
                            PermissionFlag.IsClinicianPlus,
                            supportRequestMessage.MessageGuid);
                    }
                    break;

                case "RequestHealthCenterChange":
                    {
                        delete = await ChangeHealthCenter(
                            supportRequestMessage.MemberIdFrom,
                            supportRequestMessage.HealthCenterId,
                            supportRequestMessage.MessageGuid);
                    }
                    break;

                case "RequestPersonalDetailAmend":
                    {
                        delete = await AmendPersonalDetail(
                            supportRequestMessage.MemberIdFrom,
                            supportRequestMessage.MessageFrom2,
                            supportRequestMessage.MessageGuid);
                    }
                    break;

                case "RequestToUpgradeAccount":
                    {
                        delete = await UpgradeSharedAccount(
                            supportRequestMessage.MemberIdFrom,
                            supportRequestMessage.MessageGuid);
                    }
                    break;

                case "RequestToCloseAccount":
                    {
                        delete = await CloseAccount(
                            supportRequestMessage.MemberIdFrom,
                            supportRequestMessage.MessageGuid);
                    }
                    break;
            }

            // Only a handler that reports success removes the request, so unimplemented or failed
            // requests stay queued to be actioned again, and an unrecognised subject leaves delete
            // false and the message kept.
            if (delete)
            {
                await DbMessages.Instance.DeleteMessageAsync(supportRequestMessage);
            }
        }

        /// <summary>
        /// Sets the windows licensing.
        /// </summary>
        /// <returns>The windows licensing.</returns>
        /// <param name="supportRequestMessage">Support request message.</param>
        async Task<bool> SetWindowsLicensing(Message supportRequestMessage)
        {
            await PleaseWait.Start("Trying to Register the License");
            // One timestamp shared by CreatedAt and UpdatedAt so both are identical on a new
            // record.
            var now = DateTime.Now;

            var lic = new WinLicense
            {
                RequestingMemberId = supportRequestMessage.MemberIdFrom,
                LicenseeId = supportRequestMessage.MessageCmdParamInt,
                LicenseeName = supportRequestMessage.MessageCmdExtraStr,
                LicenseDeviceId = supportRequestMessage.MessageCmdParamStr,
                // OS  ;  Display measurement (inch)  ;  Display resolution (eg 360x640)  ;  Device model  ;  Product version
                LicenseDeviceInfo = $"{App.DeviceOsAndVer}; {App.DisplaySize}\" {App.DisplayRes}; {App.DeviceModel}; {App.VersionString}",
                ProductId = App.ProductId,
                ProductName = App.ProductName,
                ExpiresAt = DateTime.Now.AddMonths(12),
                IsActive = true,
                CreatedAt = now,
                UpdatedAt = now
            };

            bool isOk = await DbWinLicenses.Instance.SaveWinLicenseAsync(lic, true);

            // The alert below reflects this re-check of the licence, not the save result, so the
            // alert can report failure while the method still returns true and the request is
            // deleted.
            AppSettings.IsAppLisensedForUWP = (await CustomCommands.Instance.CheckForWinLicense())?.IsSuccess ?? false;

            await PleaseWait.Finish();

            if (AppSettings.IsAppLisensedForUWP)
            {
                await this.DisplayAlert(AppStrings.AppName, $"Windows license successfully registered for {lic.LicenseeName}.", AppStrings.OK);
            }
            else
            {
                await this.DisplayAlert(AppStrings.AppName, $"Unable to register Windows for {lic.LicenseeName}. Please try later.", AppStrings.OK);
            }

            // The return value drives message deletion in ActionSupportRequest, so it follows the
            // save, not the licence check.
            return isOk;
        }

        /// <summary>
        /// Changes the health center.
        /// </summary>
        /// <returns>The health center.</returns>
        /// <param name="memberId">Member identifier.</param>
        /// <param name="newHealthCenter">New health center.</param>
        async Task<bool> ChangeHealthCenter(int memberId, int newHealthCenter, string messageGuid)
        {
            // Returns false so the request message is kept until this is handled.
            await this.DisplayAlert(AppStrings.AppName, "Not yet implemented.", AppStrings.OK);

            return false;
        }

        /// <summary>
        /// Amends the personal detail.
        /// </summary>
        /// <returns>The personal detail.</returns>
        /// <param name="memberId">Member identifier.</param>
        /// <param name="amendMentInfo">Amend ment info.</param>
        async Task<bool> AmendPersonalDetail(int memberId, string amendMentInfo, string messageGuid)
        {
            await this.DisplayAlert(AppStrings.AppName, "Not yet implemented.", AppStrings.OK);

            return false;
        }

        async Task<bool> UpgradeSharedAccount(int memberId, string messageGuid)
        {
            await this.DisplayAlert(AppStrings.AppName, "Not yet implemented.", AppStrings.OK);

            return false;
        }

        async Task<bool> CloseAccount(int memberId, string messageGuid)
        {
            await this.DisplayAlert(AppStrings.AppName, "Not yet implemented.", AppStrings.OK);

            return false;
        }

        void SupportRequestListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListView listView = sender as ListView;

            if (listView == null)
            {
                return;
            }

            if (listView.SelectedItem == null)
            {
                return;
            }

            // Clearing the selection lets the same row be tapped again and keeps the list from
            // showing a highlighted row; toggling IsSelected carries the selection instead.
            listView.SelectedItem = null;
            int noSelectedCount = 0;
            var item = e.Item as AdminPageViewModel;

            if (item == null)
            {
                return;
            }

            // Each tap toggles the row, so a second tap deselects it.
            item.IsSelected = !item.IsSelected;

            // Select check box must select all only if all check boxes are selected.
           
            foreach (var selectedItem in memberListing)
            {
                if (selectedItem.IsSelected==true)
                    {
                    noSelectedCount++;
                   }
                
            
            }
            // The header check box is ticked only when every member is selected; with an empty
            // list the count of zero matches and it shows ticked.
            if (memberListing.Count == noSelectedCount)
            {
                CheckBoxSelection.IsSelected = true;
            }
            else
            {
                CheckBoxSelection.IsSelected = false;
            }
            // The image is set by hand because the check box state is not bound to it.
            MemberCheckBoxImage.Source = CheckBoxSelection.ItemSelectionImage;

        }

        async Task<bool> SetPermissionToClinician(int memberId, PermissionFlag permissionFlags, string messageGuid)
        {
            bool isOk = false;
            Member member = await DbMembers.Instance.GetMemberByIdAsync(memberId);

            if (member != null)
            {
                // Bitwise OR adds the flag while keeping every permission the member already has;
                // granting the same flag twice leaves the value unchanged.
                member.PermissionFlags |= (long)permissionFlags;

                // Reached only when the member exists; an unknown member id leaves isOk false and
                // shows the general error.
                isOk = await DbMembers.Instance.SaveMemberAsync(member, false);
            }

            if (isOk)
            {
                await this.DisplayAlert(AppStrings.AppName, AppStrings.SuccessCliniciansDashboard, AppStrings.OK);

                var datetimenow = DateTime.Now;

                // The log is written only after a successful save, recording who granted the
                // permission and to whom.
                var sl = new SystemLog
                {
                    LogCreatorId = App.ActiveProfile.MemberId,
                    SubjectId = member.MemberId,
                    CreatedAt = datetimenow,
                    UpdatedAt = datetimenow,
                    EntryName = "MemberPermissionSetting",
                    LogEntry = $"Member permission set to {permissionFlags}."
                };

                await DbSystemLogs.Instance.SaveSystemLogAsync(sl, true);
            }
            else
            {
                await this.DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
            }

            return isOk;
        }
        
        async Task RunTests()
        {
            var s = "Example test";

            var k = "<STRING_CIPHER_KEY>";

            var s1 = StringCipher.Encrypt(s, k);
            var s2 = StringCipher.Decrypt(s1, k);

            // Plain hashing then verifying with the SHA384 hash type exercises the library's two
            // calls; whether they match depends on the hash types used.
            var hash = BCrypt.Net.BCrypt.HashPassword("Pa$$w0rd");
            bool isMatch = BCrypt.Net.BCrypt.Verify("Pa$$w0rd", hash, hashType: HashType.SHA384);
            // Generates a sixteen character password as a check of the generator.
            var password = Password.Generate(16, 6);
        }

        async Task RunTests1()
        {
            var s1 = await TestDatabaseTable("ActivationCode");
            var s2 = await TestDatabaseTable("AssessmentNote");
            var s3 = await TestDatabaseTable("ClinicalSymptom");
            var s5 = await TestDatabaseTable("HealthCenter");
            var s6 = await TestDatabaseTable("Members");
            var s7 = await TestDatabaseTable("Message");
            var s8 = await TestDatabaseTable("ReportedSymptom");
            var s9 = await TestDatabaseTable("SystemLog");

            // Rows are listed in a different order from the checks above; each result must stay
            // paired with its table name.
            TestItems = new ObservableCollection<TestItem>
            {
                new TestItem { TestName = "Activation Code Table", TestResult = s1 },
                new TestItem { TestName = "Assessment Note Table", TestResult = s2 },
                new TestItem { TestName = "Clinical Symptom Table", TestResult = s3 },
                new TestItem { TestName = "Health Center Table", TestResult = s5 },
                new TestItem { TestName = "Reported Symptom Table", TestResult = s8 },
                new TestItem { TestName = "System Log Table", TestResult = s9 },
                new TestItem { TestName = "Members Table", TestResult = s6 },
                new TestItem { TestName = "Message Table", TestResult = s7 }
            };

            TestItemContainer.ItemsSource = TestItems;
        }

        /// <summary>
        /// Tests the database table.
        /// </summary>
        /// <returns>The database table.</returns>
        /// <param name="tableName">Table name.</param>
        async Task<string> TestDatabaseTable(string tableName)
        {
            var now = DateTime.Now;

            // The assessment notes are fetched first to check that reading the table works before
            // a row is written.
            var items = await DbAssessmentNotes.Instance.GetAssessmentNotesAsync();

            var dataToTest = new AssessmentNote()
            {
                SummaryText = "Summary Text",
                SubjectId = 111111111,
                AssessorId = 111111111,
                CreatedAt = now,
                AssessedAtBy = now.ToString("yy-MM-dd HH-mm") + " by ABC"
            };

            // Each run writes a new test note, and the result only reports whether the save
            // succeeded.
            return await DbAssessmentNotes.Instance.SaveAssessmentNoteAsync(dataToTest, true) ? "pass" : "fail";
        }

        async Task CheckVersion()
        {
            var o1 = VersionTracking.IsFirstLaunchEver;
            var o2 = VersionTracking.IsFirstLaunchForCurrentVersion;
            var o3 = VersionTracking.IsFirstLaunchForCurrentBuild;
            var o4 = VersionTracking.CurrentVersion;
            var o5 = VersionTracking.CurrentBuild;
            var o6 = VersionTracking.PreviousVersion;
            var o7 = VersionTracking.PreviousBuild;
            var o8 = VersionTracking.FirstInstalledVersion;
            var o9 = VersionTracking.FirstInstalledBuild;
            var o10 = VersionTracking.VersionHistory;
            var o11 = VersionTracking.BuildHistory;
        }

        async Task PickAndShow()
        {
            try
            {
                var result = await FilePicker.PickAsync();
                if (result != null)
                {
                    var z = "File Name: " + result.FileName;

                    // The name check matches the ending only, so any name ending in jpg or png is
                    // treated as an image.
                    if (result.FileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) ||
                        result.FileName.EndsWith("png", StringComparison.OrdinalIgnoreCase))
                    {
                        var stream1 = await result.OpenReadAsync();

                        // The stream is left open here because the image source reads it later
                        // when the image loads.
                        var image1 = ImageSource.FromStream(() => stream1);

                        return;
                    }

                    var stream = await result.OpenReadAsync();

                    using (stream)
                    {
                        // The buffer is sized to the whole file, so the file must fit in memory
                        // and its length must fit in an int.
                        var buffer = new byte[stream.Length];

                        await stream.ReadAsync(buffer, 0, (int)stream.Length);

                        // The content is decoded as UTF-8 text.
                        var s = Encoding.UTF8.GetString(buffer);


                    }
                }
            }
            catch (Exception ex)
            {
                // The user canceled or something went wrong
            }
        }

        async Task TestFuzzyStrings()
        {
        }

        private void MembersListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListView listView = sender as ListView;

            if (listView == null)
            {
                return;
            }

            if (listView.SelectedItem == null)
            {
                return;
            }

            listView.SelectedItem = null;
            int noSelectedCount = 0;

            // Selection logic applies only while a tab whose title starts with "Member" is
            // showing.
            if (CurrentPage.Title.StartsWith("Member"))
            {
                var selectedMember = e.Item as AdminPageViewModel;
               
                if (selectedMember == null)
                {
                    return;
                }
                
                selectedMember.IsSelected = !selectedMember.IsSelected;
               
                // Select check box must select all only if all check boxes are selected.
                
                foreach (var selectedItem in memberListing)
                {
                    if (selectedItem.IsSelected == true)
                    {
                        noSelectedCount++;
                    }
                }
                
                // Same rule as the support list: all selected ticks the header box, anything less
                // clears it.
                if (memberListing.Count ==noSelectedCount )
                {
                    CheckBoxSelection.IsSelected = true;
                }
                else
                {
                    CheckBoxSelection.IsSelected = false;
                }
                
                MemberCheckBoxImage.Source = CheckBoxSelection.ItemSelectionImage;
            }
        }


        public string CheckBoxImageSource { get; set; }


         void CheckBox_Tapped(object sender, EventArgs e)
        {
            CheckBoxSelection.IsSelected = !CheckBoxSelection.IsSelected;
            
            // Select all and clear all act only on the member tab, while the header box state
            // toggles on any tab.
            if (CurrentPage.Title.StartsWith("Member"))
            {
                MemberCheckBoxImage.Source = CheckBoxSelection.ItemSelectionImage;
                foreach (var selectedItem in memberListing)
                {
                    // Every member takes the header state, so the header and the rows always agree
                    // after this tap.
                    selectedItem.IsSelected = CheckBoxSelection.IsSelected;
                }
            }
        }
    }
}
