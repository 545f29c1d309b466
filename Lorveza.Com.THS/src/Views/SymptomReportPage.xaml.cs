/*
 * Shows the symptom list for the selected ailment, records which symptoms the user ticks, and
 * submits them as a report. OnAppearing downloads the ailment's symptoms if they are not already
 * listed as downloaded, then reads them from local settings, sorts them and binds them to the
 * page. It also sizes selectedSymptoms to match the list. The two CheckedChanged handlers write 0
 * or 1 into that array, and the click handler joins it into a digit string. The click handler
 * saves that string on the active profile, stores a ReportedSymptom record and a SystemLog entry,
 * then navigates or alerts depending on whether the report was saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SymptomReportPage
    {
        /// <summary>
        /// One slot per displayed symptom, 0 or 1. Checkbox number n maps to index n-1, so checkbox
        /// numbers must run from 1 to the symptom count.
        /// </summary>
        private int[] selectedSymptoms;
        /// <summary>
        /// Copied into each submitted report so the report carries the version that came with the
        /// symptom list.
        /// </summary>
        private string clinicalSysVersion;

        public SymptomReportPage()
        {
            InitializeComponent();
            Title = AppStrings.PageTitleSymptoms;
        }

        /// <summary>
        ///  CHECKLIST LIKE SUYMPTOM LIST
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            // Hides every section first, so nothing stale shows while the download runs or if the
            // page is popped on a failed download.
            CheckListViewFrame.IsVisible =
                CheckListHeaderFrame.IsVisible = NoCheckListFrame.IsVisible = SymptomReportButton.IsVisible = false;

            EmergencyMessageEntry.IsVisible = AppSettings.SymptomRanking == 9;
            

            Utilities.Profile.ShowInHeader(ProfileToolBarItem);
            
            // Fetches symptoms only for ailment codes not yet recorded as downloaded. Later visits
            // read the local copy directly.
            if (!AppSettings.DownloadedAilmentSymptoms.Contains(AppSettings.SelectedAilmentCode.ToString()))
            {

                using (new ActivityIndicatorScope(BusyIndicatorReport, true, 1000))
                {
                    BusyIndicatorReport.IsVisible = true;
                    var symOk = await ClinicalSymptoms.GetSymptoms(AppSettings.SelectedAilmentCode);
                    BusyIndicatorReport.IsVisible = false;
                    // Without symptoms the page has nothing to show, so it alerts and leaves. The
                    // return stops the local read below from running.
                    if (!symOk)
                    {
                        await DisplayAlert(AppStrings.NoSymptomDownloaded,
                            AppStrings.NoSymptomDownloadedMore, AppStrings.OK);
                        await Shell.Current.Navigation.PopAsync();
                        return;
                    }
                }
            }

            // Ranking 1 shows no checklist and submits without a selection. Every other ranking
            // shows the checklist. Ranking 9 also gets the message entry shown earlier and the
            // emergency submit text.
            if (AppSettings.SymptomRanking == 1)
            {
                NoCheckListFrame.IsVisible = true;
                SymptomReportButton.BackgroundColor = Color.Green;
            }
            else if (AppSettings.SymptomRanking != 1)
            {
                CheckListViewFrame.IsVisible =
                    CheckListHeaderFrame.IsVisible = true;
                if (AppSettings.SymptomRanking == 9)
                {
                    SymptomReportButton.BackgroundColor = Color.Red;
                    SymptomReportButton.Text = AppStrings.SubmitEmergencyReport;
                }
                else
                {
                    SymptomReportButton.BackgroundColor = AppSettings.SymptomRanking == 2
                        ? Color.FromHex("#e67e00")
                        : Color.Tomato;
                }
            }

            SymptomReportButton.IsVisible = true;
            // The cache key combines ailment code and the profile's preferred language, so each
            // language has its own list. Sorting by SequenceNumber fixes the order, which the
            // checkbox numbers rely on.
            var symptoms = JsonConvert.DeserializeObject<List<ClinicalSymptom>>(
                 (await DbLocalSettings.Instance.GetItemByKeyAsync(
                     $"{AppSettings.SelectedAilmentCode}-{App.ActiveProfile.PreferredLanguage}"))
                 .StringValue).OrderBy(x => x.SequenceNumber).ToList();

            // A new zeroed array on every appearance, so earlier ticks are not carried over.
            selectedSymptoms = new int[symptoms.Count];
            clinicalSysVersion = symptoms[0].ClinicalSysVersion;
            foreach (var clinicalSymptom in symptoms)
            {
                // Precomputed so the bound view can show or hide supplementary info per symptom.
                clinicalSymptom.SupplInfoExists = !string.IsNullOrWhiteSpace(clinicalSymptom.SupplInfo);
            }

            BindingContext = symptoms;
            MayNeedScrollUpLabel.Text = String.Format(AppStrings.PleaseChooseSymptomsMore,
                symptoms.Count);
        }

        private async void SymptomReportButton_Clicked(object sender, EventArgs e)
        {
            if (!(sender is Button)) return;
           
            // With no separator, each 0/1 becomes one character. For example, {0,1,0,1} gives
            // "0101".
            var symptomCheckList = String.Join<int>("", selectedSymptoms);
            // Rankings above 1 need at least one ticked symptom. Ranking 1 accepts an all-zero
            // string.
            if (AppSettings.SymptomRanking > 1 &&
                !symptomCheckList.Contains("1"))
            {
                await DisplayAlert(AppStrings.NoSymptomSelected,
                    AppStrings.NoSymptomSelectedMore, AppStrings.OK);
                return;
            }

            // Show busy indicator
            SymptomReportButton.IsVisible = false;
            BusyIndicatorReport.IsVisible = true;
            var isSuccess = false;
            using (new ActivityIndicatorScope(BusyIndicatorReport, true, 1000))
            {

                // For example, ailment 12, ranking 2 and "0101" give "12-2-0101".
                App.ActiveProfile.LastSymptomReportCode =
                    $"{AppSettings.SelectedAilmentCode}-{AppSettings.SymptomRanking}-{symptomCheckList}";

                // One timestamp is shared by the profile, ReportedOn, CreatedAt and UpdatedAt, so
                // they match exactly.
                var reportTime = DateTime.Now;
                App.ActiveProfile.LastSymptomReportAt = reportTime;
                App.ActiveProfile.LastSymptomShortMessage = EmergencyMessageEntry?.Text?.Trim();

                // The profile is saved with the new last-report fields before the report is sent,
                // so they persist even when the send fails.
                await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);


                // The member id is sent only as its MD5 hash. For organization users, the health
                // center comes from the current selection and the report is marked as demo.
                var reportedSymptomRecord = new ReportedSymptom
                {
                    AilmentCode = AppSettings.SelectedAilmentCode,
                    SymptomRanking = AppSettings.SymptomRanking,
                    AnonymizedId = App.ActiveProfile.MemberId.MD5Hash(),
                    ShortMessage = App.ActiveProfile.LastSymptomShortMessage,
                    SymptomCheckList = symptomCheckList,
                    ReportedOn = reportTime.ToString("yy-MM-dd HH:mm:ss.fff"),
                    ClinicalSystemVersion = clinicalSysVersion,
                    HealthCenterId = AppSettings.IsOrganizationEntity
                        ? AppSettings.CurrentHealthCenterId //Org user, can select a case-report Help center
                        : App.ActiveProfile.HealthCenterId,
                    CreatedAt = reportTime,
                    UpdatedAt = reportTime,
                    IsDemo = AppSettings.IsOrganizationEntity
                };
                // This result decides the log's IsFailedAction flag and which alert follows.
                isSuccess = await DbReportedSymptoms.Instance.SaveReportedSymptomAsync(reportedSymptomRecord);


                // A log entry is written for both success and failure. LogActionId carries the
                // ranking.
                var logTime = DateTime.Now;
                    var systemLogRecord = new SystemLog
                    {
                        LogCreatorId = App.ActiveProfile.MemberId, 
                        SubjectId = App.ActiveProfile.MemberId, 
                        CreatedAt = logTime, 
                        UpdatedAt = logTime, 
                        LogActionId = AppSettings.SymptomRanking, 
                        IsFailedAction = !isSuccess,
                        EntryName = "SymptomReport", 
                        SubjectGroup = App.ActiveProfile.OrganizationId,
                        AilmentCode = AppSettings.SelectedAilmentCode,
                        LogEntry =
                            $"Symptom Report submitted by {App.ActiveProfile.MemberId} for ailment code {AppSettings.SelectedAilmentCode}. "
                    };
                    await DbSystemLogs.Instance.SaveSystemLogAsync(systemLogRecord);
                
            }
            // The button is restored in both outcomes, so a failed send can be retried.
            SymptomReportButton.IsVisible = true;
            BusyIndicatorReport.IsVisible = false;
            if (isSuccess)
            {
                await DisplayAlert(AppStrings.ReportSendSucceeded,
                    "", AppStrings.OK);

                // UWP pushes a new HomePage onto the navigation stack. Other platforms go to the
                // absolute Shell route.
                if (Device.RuntimePlatform == "UWP")
                {
                    await Navigation.PushAsync(new HomePage());
                }
                else
                {
                    await Shell.Current.GoToAsync("//HomePage");
                }
            }
            else
            {
                await DisplayAlert(AppStrings.ReportSendFailed,
                    "", AppStrings.OK);
            }
        }
        /// <summary>
        /// Reads the symptom number from the CustomTag attached property and skips checkboxes with
        /// a blank tag. For example, tag "3" checked sets selectedSymptoms[2] to 1, and unchecking
        /// sets it back to 0.
        /// </summary>
        private void SymptomSelect_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!(sender is CheckBox checkbox))
            {
                return;
            }

            // These are all assigned within the CustomTag.TagProperty attr in XAML
            var tag = checkbox.GetValue(CustomTag.TagProperty);
            if (string.IsNullOrWhiteSpace(tag?.ToString()))
                return;

            var tagNumeric = Convert.ToInt32(tag);
            selectedSymptoms[tagNumeric - 1] = e.Value ? 1 : 0;

        }

        /// <summary>
        /// Same mapping as SymptomSelect_CheckedChanged, but the number comes from AutomationId,
        /// which must hold an integer from 1 to the symptom count.
        /// </summary>
        private void SymptomSelectByAutomationId_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!(sender is CheckBox checkbox))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(checkbox.AutomationId))
                return;

            var tagNumeric = Convert.ToInt32(checkbox.AutomationId);
            selectedSymptoms[tagNumeric - 1] = e.Value ? 1 : 0;
        }


        private void Profile_Clicked(object sender, EventArgs e)
        {
        }
    }
}
