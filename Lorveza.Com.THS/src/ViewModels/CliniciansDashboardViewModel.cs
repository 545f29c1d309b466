/*
 * Drives a clinician's dashboard of reported symptoms. It loads members and symptom reports for
 * the selected health center, filters them into SymptomDataItem rows, and switches the page
 * between a listing mode and an editing mode for assessment notes or messages. Shared fields
 * decide which rows UpdateListing keeps and what the editor shows: selectedSymptomReport,
 * selectedMemberId, isEditMode, contextMenu and currentInterfaceMode. For that reason the handlers
 * set contextMenu before they open a report. OnPageAppearing must run first, because it loads the
 * health-center names and list, picks the center, and then builds the listing. Unsaved editor text
 * is cached in local settings under member/report keys and is restored when the same report is
 * reopened.
 */
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lorveza.Com.THS.ViewModels
{
	public class CliniciansDashboardViewModel : BaseViewModel
	{
        /// <summary>
        /// Fixed en-GB culture, so members' DateOfBirth strings are always parsed day-before-month,
        /// whatever the device locale.
        /// </summary>
        private CultureInfo culture = CultureInfo.CreateSpecificCulture("en-GB");
        /// <summary>
        /// Members keyed by AnonymizedId. A report whose AnonymizedId is missing here is counted as
        /// orphaned and never listed. It is reloaded on every ShowReportedSymptoms call.
        /// </summary>
        private Dictionary<string, Member> keyedMembers;
        /// <summary>
        /// Short names keyed by health-center id, used to fill each row's HealthCenter column. It
        /// is loaded only once, on the first OnPageAppearing, and UpdateListing reads it without a
        /// null check, so that load must happen first.
        /// </summary>
        private Dictionary<int, string> healthCenterShortNames;
        /// <summary>
        /// Raw reports of the current health center as fetched. UpdateListing rebuilds
        /// SymptomsItems from this list, and the listing header counts this list, not the filtered
        /// rows.
        /// </summary>
        private List<ReportedSymptom> symptomItems;
        /// <summary>
        /// Set by the handlers through nameof(AppStrings.X), which yields the member name itself,
        /// so the literal "AssessReported" compared in UpdateListing matches. UpdateListing resets
        /// it to empty after every pass that finishes normally.
        /// </summary>
        private string contextMenu = string.Empty;
        /// <summary>
        /// True when the last UpdateListing found no rows to show and nothing unassessed.
        /// SetToListingMode then skips rebuilding, which stops UpdateListing →
        /// SetCurrentInterfaceMode → SetToListingMode from looping back into UpdateListing.
        /// </summary>
        private bool zeroListingDueToFiltering;
        private int thisHealthCenterIndex = 0;
        /// <summary>
        /// Makes the orphaned-report alert appear at most once for the life of this view model.
        /// </summary>
        private bool hasAlertedOrphanedReports = false;
        private UserInterface currentInterfaceMode;
        private bool isListingInitialized;
        /// <summary>
        /// MemberId of the patient being edited, or 0 in listing mode. With isEditMode it restricts
        /// UpdateListing to that member's rows and decides which rows start selected.
        /// </summary>
        private int selectedMemberId;
        private bool isEditMode = false;
        /// <summary>
        /// Risk-factor index used when saving a note. It is copied from
        /// SelectedIndexRiskFactorPicker by the picker and checkbox handlers and again just before
        /// saving.
        /// </summary>
        private int riskFactorIndex;
        private SymptomDataItem selectedSymptomReport;
        /// <summary>
        /// Starts true and is set false whenever the subject or editor text changes.
        /// OnPageDisappearing caches the drafts only while it is false.
        /// </summary>
        public bool IsEditorSaved { get; set; } = true;
        /// <summary>
        /// Default layout heights (320 and 80). OnPageAppearing overrides them by screen width,
        /// except when the width is 2000 or more.
        /// </summary>
        private int _editorAndCheckListHeight = 320;
        private int _patientHistoryPanelHeight = 80;
        /// <summary>
        /// Part of the guard in SetResetCheckBox that stops the header checkbox and the row
        /// checkboxes from resetting each other.
        /// </summary>
        private bool isUncheckingHeaderCheckBox;
        /// <summary>
        /// Id of the chosen health center, used by ShowReportedSymptoms to fetch reports. It is
        /// recomputed each time SelectedIndexHealthCenter is set and becomes -1 when the index or
        /// entry text gives no id.
        /// </summary>
        private int CurrentHealthCenterId = 0;
        private int headerCheckBoxUncheckedCount = 0;
        /// <summary>
        /// True only while OnPageAppearing runs. It keeps the health-center change handler from
        /// reloading the listing a second time during page setup.
        /// </summary>
        private bool isOnPageAppearing;

        /// <summary>
        /// Binds every view command to its handler. The refresh command wraps its async method in
        /// an async lambda so that the command can await it.
        /// </summary>
        public CliniciansDashboardViewModel()
        {
            ListItemTapped = new Command<SymptomDataItem>(OnListItemSelected);
            ContextMenuAssessReportedCommand = new Command<SymptomDataItem>(OnContextMenuAssessReportedClicked);
            ContextMenuViewAssessedCommand = new Command<SymptomDataItem>(OnContextMenuViewAssessedClicked);
            ContextMenuGenerateReportCommand = new Command<SymptomDataItem>(OnContextMenuGenerateReportClicked);
            ContextMenuSendMessageCommand = new Command<SymptomDataItem>(OnContextMenuSendMessageClicked);
            ContextMenuViewLocationCommand = new Command<SymptomDataItem>(OnContextMenuViewLocationClicked);
            SymptomsItems = new ObservableCollection<SymptomDataItem>();
            SymptomsFlags = new ObservableCollection<SymptomsFlagsObject>();
            ListCheckedChangedCommand = new Command<SymptomDataItem>(OnListCheckedChanged);
            RefreshItemsCommand = new Command(async () => await ExecuteRefreshItemsCommand());
            TabbedPageAppearingCommand = new Command<string>(OnTabbedPageAppearing);
            SubjectEntryTextChangedCommand = new Command(OnSubjectEntryTextChanged);
            EditorTextChangedCommand = new Command(OnEditorTextChanged);
            RefreshButtonClickedCommand = new Command(OnRefreshButtonClicked);
            HealthCenterSelectedIndexChangedCommand = new Command(OnHealthCenterSelectedIndexChanged);
            SaveOrSendButtonClickedCommand = new Command<string>(OnSaveOrSendButtonClicked);
            RiskFactorSelectedIndexChangedCommand = new Command(OnRiskFactorSelectedIndexChanged);
            AssessedCheckedChangedCommand = new Command(OnAssessedCheckedChanged);
            ShowListingButtonClickedCommand = new Command(OnShowListingButtonClicked);
            CreateFollowUpButtonClickedCommand = new Command(OnCreateFollowUpButtonClicked);
            VisibilitySwitchToggledCommand = new Command<string>(OnVisibilitySwitchToggled);
        }

        public Command<SymptomDataItem> ListItemTapped { get; }
        public Command ContextMenuAssessReportedCommand { get; }
        public Command ContextMenuViewAssessedCommand { get; }
        public Command ContextMenuGenerateReportCommand { get; }
        public Command ContextMenuSendMessageCommand { get; }
        public Command ContextMenuViewLocationCommand { get; }
        public Command ListCheckedChangedCommand { get; }
        public Command RefreshItemsCommand { get; }
        public Command TabbedPageAppearingCommand { get; }
        public Command SubjectEntryTextChangedCommand { get; }
        public Command EditorTextChangedCommand { get; }
        public Command RefreshButtonClickedCommand { get; }
        public Command SaveOrSendButtonClickedCommand { get; }
        public Command HealthCenterSelectedIndexChangedCommand { get; }
        public Command RiskFactorSelectedIndexChangedCommand { get; }
        public Command AssessedCheckedChangedCommand { get; }
        public Command ShowListingButtonClickedCommand { get; }
        public Command CreateFollowUpButtonClickedCommand { get; }
        public Command VisibilitySwitchToggledCommand { get; }

        public ObservableCollection<SymptomDataItem> SymptomsItems { get; set; }

        private ObservableCollection<SymptomsFlagsObject> symptomsFlags;

        /// <summary>
        /// Flags for the checklist panel, one entry per character of the selected report's
        /// SymptomCheckList, rebuilt by RenderSymptomCheckList.
        /// </summary>
        public ObservableCollection<SymptomsFlagsObject> SymptomsFlags
        {
            get => symptomsFlags;
            set => SetProperty(ref symptomsFlags, value);
        }

        private ObservableCollection<string> _healthCenters;

        public ObservableCollection<string> HealthCenters
        {
            get => _healthCenters;
            set => SetProperty(ref _healthCenters, value);
        }

        private int _selectedIndexRiskFactorPicker;

        public int SelectedIndexRiskFactorPicker
        {
            get { return _selectedIndexRiskFactorPicker; }
            set { SetProperty(ref _selectedIndexRiskFactorPicker, value); }
        }

        public int EditorAndCheckListHeight
        {
            get { return _editorAndCheckListHeight; }
            set { SetProperty(ref _editorAndCheckListHeight, value); }
        }

        public int PatientHistoryPanelHeight
        {
            get { return _patientHistoryPanelHeight; }
            set { SetProperty(ref _patientHistoryPanelHeight, value); }
        }

        private bool _isRiskFactorPickerEnabled;

        public bool IsRiskFactorPickerEnabled
        {
            get { return _isRiskFactorPickerEnabled; }
            set { SetProperty(ref _isRiskFactorPickerEnabled, value); }
        }

        private bool _isMessageNotesEditorReadOnly;

        public bool IsMessageNotesEditorReadOnly
        {
            get { return _isMessageNotesEditorReadOnly; }
            set { SetProperty(ref _isMessageNotesEditorReadOnly, value); }
        }

        private int _selectedIndexHealthCenter = -1;

        /// <summary>
        /// Setting the index also resolves the numeric center id from the "[id]" inside the chosen
        /// entry. For example, an entry "Name [12]" gives CurrentHealthCenterId 12, and an index
        /// out of range gives -1.
        /// </summary>
        public int SelectedIndexHealthCenter
        {
            get => _selectedIndexHealthCenter;
            set
            {
                SetProperty(ref _selectedIndexHealthCenter, value);
                CurrentHealthCenterId = GetSelectedHealthCenterId(_selectedIndexHealthCenter);
            }
        }

        private bool _isHeaderCheckBoxSelected;

        /// <summary>
        /// SetResetCheckBox runs before the value is stored, so the rows are already checked or
        /// unchecked when the view sees the header's new value.
        /// </summary>
        public bool IsHeaderCheckBoxSelected
        {
            get => _isHeaderCheckBoxSelected;
            set
            {
                SetResetCheckBox(value);
                SetProperty(ref _isHeaderCheckBoxSelected, value);
            }
        }

        private bool _isCheckBoxSelected;

        public bool IsCheckBoxSelected
        {
            get => _isCheckBoxSelected;
            set => SetProperty(ref _isCheckBoxSelected, value);
        }

        private string _headerTitleLabel;

        public string HeaderTitleLabel
        {
            get => _headerTitleLabel;
            set => SetProperty(ref _headerTitleLabel, value);
        }

        private string _saveOrSendButtonText;

        public string SaveOrSendButtonLabel
        {
            get => _saveOrSendButtonText;
            set => SetProperty(ref _saveOrSendButtonText, value);
        }

        private string _toLabelText;

        public string MessageToLabel
        {
            get => _toLabelText;
            set => SetProperty(ref _toLabelText, value);
        }

        private string _messageNotesEditorText;

        public string MessageNotesEditorText
        {
            get { return _messageNotesEditorText; }
            set { SetProperty(ref _messageNotesEditorText, value); }
        }

        private string _messageSubjectEntryText;

        public string MessageSubjectEntryText
        {
            get { return _messageSubjectEntryText; }
            set { SetProperty(ref _messageSubjectEntryText, value); }
        }

        private string _assessmentDateTimeText;

        public string AssessmentDateTimeLabel
        {
            get { return _assessmentDateTimeText; }
            set { SetProperty(ref _assessmentDateTimeText, value); }
        }

        private bool _isTextEditorGridVisible;

        public bool IsTextEditorGridVisible
        {
            get => _isTextEditorGridVisible;
            set => SetProperty(ref _isTextEditorGridVisible, value);
        }

        private bool _isShowListingButtonVisible;

        public bool IsShowListingButtonVisible
        {
            get => _isShowListingButtonVisible;
            set => SetProperty(ref _isShowListingButtonVisible, value);
        }

        private bool _isAssessmentDateTimePanelVisible;

        public bool IsAssessmentDateTimePanelVisible
        {
            get => _isAssessmentDateTimePanelVisible;
            set => SetProperty(ref _isAssessmentDateTimePanelVisible, value);
        }

        private bool _isMarkAssessedLabelVisible;

        public bool IsMarkAssessedLabelVisible
        {
            get => _isMarkAssessedLabelVisible;
            set => SetProperty(ref _isMarkAssessedLabelVisible, value);
        }

        private bool _isReportedChecklistPanelVisible;

        public bool IsReportedChecklistPanelVisible
        {
            get => _isReportedChecklistPanelVisible;
            set => SetProperty(ref _isReportedChecklistPanelVisible, value);
        }

        private bool _isAssessedCheckBoxVisible;

        public bool IsAssessedCheckBoxVisible
        {
            get => _isAssessedCheckBoxVisible;
            set => SetProperty(ref _isAssessedCheckBoxVisible, value);
        }

        private bool _isPatientHistoryPanelVisible;

        public bool IsPatientHistoryPanelVisible
        {
            get => _isPatientHistoryPanelVisible;
            set => SetProperty(ref _isPatientHistoryPanelVisible, value);
        }

        private string _patientHistorySummaryText;

        public string PatientHistorySummaryText
        {
            get => _patientHistorySummaryText;
            set => SetProperty(ref _patientHistorySummaryText, value);
        }

        private bool _isToAndSubjectPanelVisible;

        public bool IsToAndSubjectPanelVisible
        {
            get => _isToAndSubjectPanelVisible;
            set => SetProperty(ref _isToAndSubjectPanelVisible, value);
        }

        private bool _isFooterPanelVisible;

        public bool IsFooterPanelVisible
        {
            get => _isFooterPanelVisible;
            set => SetProperty(ref _isFooterPanelVisible, value);
        }

        private bool _isOrphanedSymptomsIgnoredSwitchVisible;

        public bool IsOrphanedSymptomsIgnoredSwitchVisible
        {
            get { return _isOrphanedSymptomsIgnoredSwitchVisible; }
            set { SetProperty(ref _isOrphanedSymptomsIgnoredSwitchVisible, value); }
        }

        private bool _isSaveOrSendButtonEnabled;

        public bool IsSaveOrSendButtonEnabled
        {
            get => _isSaveOrSendButtonEnabled;
            set => SetProperty(ref _isSaveOrSendButtonEnabled, value);
        }

        private bool _isAssessedSymptomsHiddenSwitchToggled;

        /// <summary>
        /// The setter writes AppSettings first and then the backing field, so the filter choice is
        /// stored even when the value is unchanged. UpdateListing reads the setting and not this
        /// property.
        /// </summary>
        public bool IsAssessedSymptomsHiddenSwitchToggled
        {
            get => _isAssessedSymptomsHiddenSwitchToggled;
            set
            {
                AppSettings.IsAssessedSymptomsHidden = value;
                SetProperty(ref _isAssessedSymptomsHiddenSwitchToggled, value);
            }
        }

        private bool _isNormalSymptomsHiddenSwitchToggled;

        public bool IsNormalSymptomsHiddenSwitchToggled
        {
            get => _isNormalSymptomsHiddenSwitchToggled;
            set
            {
                AppSettings.IsNormalSymptomsHidden = value;
                SetProperty(ref _isNormalSymptomsHiddenSwitchToggled, value);
            }
        }

        private bool _isDemoymptomsHiddenSwitchToggled;

        /// <summary>
        /// Same pattern as the other filter switches: it stores the demo-report filter in
        /// AppSettings, which UpdateListing consults.
        /// </summary>
        public bool IsDemoymptomsHiddenSwitchToggled
        {
            get => _isDemoymptomsHiddenSwitchToggled;
            set
            {
                AppSettings.IsDemoSymptomsHidden = value;
                SetProperty(ref _isDemoymptomsHiddenSwitchToggled, value);
            }
        }

        private bool _isOrphanedSymptomsIgnoredSwitchToggled;

        /// <summary>
        /// Stores whether orphaned reports are ignored. While this setting is true, UpdateListing
        /// raises no orphaned-report alert.
        /// </summary>
        public bool IsOrphanedSymptomsIgnoredSwitchToggled
        {
            get => _isOrphanedSymptomsIgnoredSwitchToggled;
            set
            {
                AppSettings.IsOrphanedSymptomsIgnored = value;
                SetProperty(ref _isOrphanedSymptomsIgnoredSwitchToggled, value);
            }
        }

        private bool _isCreateFollowUpVisible;

        public bool IsCreateFollowUpVisible
        {
            get => _isCreateFollowUpVisible;
            set => SetProperty(ref _isCreateFollowUpVisible, value);
        }

        /// <summary>
        /// Shows only an informational alert; the symptomInfo argument is not read.
        /// </summary>
        private async Task GenerateReport(SymptomDataItem symptomInfo)
        {
            await Application.Current.MainPage.DisplayAlert(AppStrings.AppName,
                "This will be operational soon.\n\n" +
                "This command will give you an overview of the timeline including patient's symptoms reporting and clinical assessments and other notable events. ",
                AppStrings.OK);
        }

        /// <summary>
        /// Opens the member's location on a map. A latitude of exactly 0.0 is taken to mean no
        /// location was recorded, so only an explanatory alert is shown in that case.
        /// </summary>
        private async Task ShowMemberLocation(SymptomDataItem symptomInfo)
        {
            string patient = symptomInfo.FirstName + " " + symptomInfo.SecondName + " " + symptomInfo.LastName;
            if (symptomInfo.LocationLatitude == 0.0)
            {
                await Application.Current.MainPage.DisplayAlert("Location for " + patient,
                    "There is no location info for " + patient + @". This is possible if the user has denied Location permission for the App.",
                    AppStrings.OK);
                return;
            }

            await Utilities.Utils.ShowOnMap(symptomInfo.LocationLatitude, symptomInfo.LocationLongitude, patient);
        }

        /// <summary>
        /// The guard below holds only while the flag or the counter is set. The first guarded call
        /// raises the counter from 0 to 1, and the next call resets it to 0, so two successive
        /// calls are skipped and the one after that loops over the rows again.
        /// </summary>
        private void SetResetCheckBox(bool isChecked)
        {
            // When an item is unchecked an event handling is called which sets the header isChecked to false
            // This in-turn calls update on list items to reset all IsChecked properties to false. 
            // This causes a mass loop ping-pong. To avoid that return without looping if the header is going 
            // from IsChecked to !IsChecked.

            if (isUncheckingHeaderCheckBox || headerCheckBoxUncheckedCount > 0)
            {
                isUncheckingHeaderCheckBox = false;
                if (headerCheckBoxUncheckedCount == 0)
                {
                    headerCheckBoxUncheckedCount++;
                }
                else
                {
                    headerCheckBoxUncheckedCount = 0;
                }

                return;
            }

            if (isChecked)
            {
                foreach (SymptomDataItem item in SymptomsItems)
                    item.IsSelected = true;
            }
            else
            {
                foreach (SymptomDataItem item in SymptomsItems)
                    item.IsSelected = false;
            }
        }

        /// <summary>
        /// Caches the current editor drafts in local settings, under keys of the form
        /// "{MemberId}-{ReportedOn}-MessageBody", "-MessageSubject" or "-NoteText".
        /// SetCurrentInterfaceMode reads those keys back when the same report is reopened. Blank or
        /// whitespace-only text is not written, so an earlier cached draft under that key is kept.
        /// </summary>
        private async Task SaveEditBuffer()
        {
            // Message mode caches both the body and the subject and stamps both with the same tick
            // count. Notes mode caches only the editor text.
            if (currentInterfaceMode == UserInterface.IsMessageEditMode)
            {
                var dateTimeNowTicks = DateTime.Now.Ticks;
                if (!string.IsNullOrEmpty(MessageNotesEditorText?.Trim()))
                {
                    var editCacheKey = $"{selectedSymptomReport.MemberId}-{selectedSymptomReport.ReportedOn}-MessageBody";
                    var dbLocalSetting = new LocalDbSetting { Key = editCacheKey, StringValue = MessageNotesEditorText.Trim(), DateTimeValue = dateTimeNowTicks };
                    await Data.DbLocalSettings.Instance.SaveItemAsync(dbLocalSetting);
                }
                if (!string.IsNullOrEmpty(MessageSubjectEntryText?.Trim()))
                {
                    var editCacheKey = $"{selectedSymptomReport.MemberId}-{selectedSymptomReport.ReportedOn}-MessageSubject";
                    var dbLocalSetting = new LocalDbSetting { Key = editCacheKey, StringValue = MessageSubjectEntryText.Trim(), DateTimeValue = dateTimeNowTicks };
                    await Data.DbLocalSettings.Instance.SaveItemAsync(dbLocalSetting);
                }
            }
            else if (currentInterfaceMode == UserInterface.IsNotesEditMode)
            {
                if (!string.IsNullOrEmpty(MessageNotesEditorText?.Trim()))
                {
                    var editCacheKey = $"{selectedSymptomReport.MemberId}-{selectedSymptomReport.ReportedOn}-NoteText";
                    var dbLocalSetting = new LocalDbSetting { Key = editCacheKey, StringValue = MessageNotesEditorText.Trim(), DateTimeValue = DateTime.Now.Ticks };
                    await Data.DbLocalSettings.Instance.SaveItemAsync(dbLocalSetting);
                }
            }
            IsEditorSaved = false;
        }

        /// <summary>
        /// Used for pull-to-refresh. The IsBusy check drops a refresh that arrives while another
        /// busy operation is running, and the finally block clears the flag even when loading
        /// throws.
        /// </summary>
        private async Task ExecuteRefreshItemsCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // ShowReportedSymptoms is called without its own busy handling, because IsBusy is
                // already managed here.
                var symptomsCount = await ShowReportedSymptoms(false);

                isListingInitialized = true;

                // Rows are rebuilt for listing mode only when reports exist. With none,
                // ShowReportedSymptoms has already cleared or left the rows and shown an alert.
                if (symptomsCount > 0)
                {
                    await SetToListingMode();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reloads members and reports for CurrentHealthCenterId and returns how many reports were
        /// fetched before filtering. It returns 0 both when the fetch gives null (reported as no
        /// network) and when the list is empty.
        /// </summary>
        private async Task<int> ShowReportedSymptoms(bool isToSetBusyFlag = false)
        {
            if (isToSetBusyFlag)
                IsBusy = true;

            HeaderTitleLabel = "Please wait while checking for Reported Symptoms list ...";

            keyedMembers = await DbMembers.Instance.GetKeyedMembersAsync();

            symptomItems = await DbReportedSymptoms.Instance.GetReportedSymptomsByCenterIdAsync(CurrentHealthCenterId);

            int symptomsCount = 0;

            if (symptomItems == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, "There seem to be no network connection.\n\n"
                    + "No data items found.", AppStrings.OK);
            }
            else if (symptomItems.Count == 0)
            {
                // An empty result clears the rows. A null result leaves the previous rows on
                // screen.
                SymptomsItems.Clear();
                HeaderTitleLabel = "There are no entries in Reported Symptoms list.";
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName,
                    "There are no entries in Reported Symptoms list.",
                    AppStrings.OK);
            }
            else
            {
                symptomsCount = symptomItems.Count;

                // When the page is returning to the listing, the rows are rebuilt with all
                // selections cleared.
                await UpdateListing(App.IsReturningToListing);

                HeaderTitleLabel = $"List of Reported Symptoms [{symptomItems.Count} items]";
            }

            if (isToSetBusyFlag)
                IsBusy = false;

            return symptomsCount;
        }

        /// <summary>
        /// Rebuilds SymptomsItems from symptomItems, newest ReportedOn first. Each report is
        /// counted into a filter bucket or turned into a row joined with its member. The outcome
        /// depends on isEditMode, selectedMemberId, selectedSymptomReport and contextMenu, so
        /// callers set those first. When isToClearSelections is false, rows of selectedMemberId
        /// start selected.
        /// </summary>
        private async Task UpdateListing(bool isToClearSelections = false)
        {
            // The return flag is consumed here, so only one rebuild after a return clears
            // selections.
            App.IsReturningToListing = false;
            SymptomsItems?.Clear();
            int orphanedReports = 0;
            zeroListingDueToFiltering = false;
            if (symptomItems == null) return;
            var totalCount = symptomItems.Count;
            int normalSymptoms = 0;
            int demoSymptoms = 0;
            int assessedSymptoms = 0;
            int unAssessedSysmptoms = 0;
            var fullName = string.Empty;
            var switchedAssessReported2ViewReported = false;

            // In edit mode for assessing, if the selected patient has no unassessed report ranked
            // above 1 that belongs to a known member, the mode falls back to viewing. That way the
            // patient's assessed rows are still listed instead of an empty list.
            if (isEditMode && contextMenu == "AssessReported" &&
                !symptomItems.Where(x => !x.IsAssessed && x.SymptomRanking > 1 &&
                keyedMembers.ContainsKey(x.AnonymizedId) && x.AnonymizedId == selectedSymptomReport.AnonymizedId).Any())
            {
                contextMenu = "ViewReported";
                switchedAssessReported2ViewReported = true;
            }

            foreach (ReportedSymptom symptomItem in symptomItems.OrderByDescending(x => x.ReportedOn))
            {
                // The filters are tested in this order, so a report matching several filters is
                // counted in the first bucket only. For example, an assessed normal report
                // (ranking 1) counts as normal, not assessed, when both filters are on.
                if (AppSettings.IsNormalSymptomsHidden && symptomItem.SymptomRanking == 1)
                {
                    normalSymptoms++;
                }
                else if (AppSettings.IsAssessedSymptomsHidden && symptomItem.IsAssessed)
                {
                    assessedSymptoms++;
                }
                else if (AppSettings.IsDemoSymptomsHidden && symptomItem.IsDemo)
                {
                    demoSymptoms++;
                }
                else
                {
                    // Reports without ReportedOn get one built from UpdatedAt, or from now, in the
                    // "yy-MM-dd HH:mm:ss.fff" form, and are saved back. This is needed because
                    // ReportedOnUi below takes a substring that assumes this layout.
                    if (string.IsNullOrEmpty(symptomItem.ReportedOn))
                    {
                        symptomItem.ReportedOn = (symptomItem.UpdatedAt ?? DateTime.Now).ToString("yy-MM-dd HH:mm:ss.fff");
                        await DbReportedSymptoms.Instance.SaveReportedSymptomAsync(symptomItem, false);
                    }

                    if (keyedMembers.ContainsKey(symptomItem.AnonymizedId))
                    {
                        // While assessing an unassessed report, rows that are already assessed or
                        // ranked normal are hidden, so only work still to do is listed.
                        if (contextMenu == "AssessReported" && !selectedSymptomReport.IsAssessed &&
                            (symptomItem.IsAssessed || symptomItem.SymptomRanking == 1)) continue;

                        // In edit mode only the selected member's rows are kept; a
                        // selectedMemberId of 0 disables this restriction.
                        if (isEditMode && selectedMemberId > 0 && selectedMemberId != keyedMembers[symptomItem.AnonymizedId].MemberId)
                            continue;

                        // The name comes from the first row kept, which is the patient's in edit
                        // mode. It is used in the alerts further down.
                        if (string.IsNullOrEmpty(fullName))
                            fullName = keyedMembers[symptomItem.AnonymizedId].FirstName + " " + keyedMembers[symptomItem.AnonymizedId].SecondName;
                        if (!symptomItem.IsAssessed)
                            unAssessedSysmptoms++;

                        var assessedAtBy = string.Empty;
                        if (symptomItem.IsDemo)
                            assessedAtBy = "DEMO SYMPTOM!";
                        else if (symptomItem.Comments != null)
                            assessedAtBy = symptomItem.Comments;

                        // Flattens the report and its member into one row. Derived values: Age is
                        // the whole years, from the days since DateOfBirth divided by 365.25 and
                        // truncated (7305 days gives 20). Gender is "M" for any value above 0,
                        // else "F". ReportedOnUi takes 11 characters from index 3 of "yy-MM-dd
                        // HH:mm:ss.fff", which gives "MM-dd HH:mm". ColorCodingInfo is
                        // ranking;assessed-bit, so "3;1" for an assessed ranking-3 report.
                        // IsAssessedYesNo is "NA" for rankings below 2.
                        SymptomsItems.Add
                        (
                            new SymptomDataItem
                            {
                                Id = symptomItem.Id,
                                MemberId = keyedMembers[symptomItem.AnonymizedId].MemberId,
                                AnonymizedId = symptomItem.AnonymizedId,
                                TelNumber = keyedMembers[symptomItem.AnonymizedId].TelNumber,
                                FirstName = keyedMembers[symptomItem.AnonymizedId].FirstName,
                                SecondName = keyedMembers[symptomItem.AnonymizedId].SecondName,
                                LastName = keyedMembers[symptomItem.AnonymizedId].LastName,

                                Title = keyedMembers[symptomItem.AnonymizedId].Title,
                                Gender = keyedMembers[symptomItem.AnonymizedId].Gender > 0 ? "M" : "F",
                                Age = (int)(((DateTime.Now - DateTime.Parse(keyedMembers[symptomItem.AnonymizedId].DateOfBirth, culture, DateTimeStyles.None)).TotalDays / 365.25)),
                                Weight = keyedMembers[symptomItem.AnonymizedId].Weight,
                                Height = keyedMembers[symptomItem.AnonymizedId].Height,
                                Occupation = keyedMembers[symptomItem.AnonymizedId].Occupation,
                                Setting = keyedMembers[symptomItem.AnonymizedId].Occupation,
                                AilmentCode = symptomItem.AilmentCode,
                                LocationLatitude = keyedMembers[symptomItem.AnonymizedId].LocationLatitude,
                                LocationLongitude = keyedMembers[symptomItem.AnonymizedId].LocationLongitude,
                                IsInPublicContact = keyedMembers[symptomItem.AnonymizedId].IsInPublicContact ? "Yes" : "No",
                                ReportedOn = symptomItem.ReportedOn, HealthCenterId = symptomItem.HealthCenterId,
                                PatientStatusFlags = symptomItem.PatientStatusFlags, DiagnosisFlags = symptomItem.DiagnosisFlags, PermissionFlags = symptomItem.PermissionFlags,
                                ReportedOnUi = symptomItem.ReportedOn.Substring(3, 11),
                                SymptomRanking = symptomItem.SymptomRanking,
                                SymptomCheckList = symptomItem.SymptomCheckList,
                                IsAssessed = symptomItem.IsAssessed,
                                ColorCodingInfo = $"{symptomItem.SymptomRanking};" + (symptomItem.IsAssessed == true ? "1" : "0"),
                                IsAssessedYesNo = symptomItem.SymptomRanking < 2 ? "NA" : symptomItem.IsAssessed ? "Yes" : "No",
                                IsSelected = isToClearSelections ? false : selectedMemberId == keyedMembers[symptomItem.AnonymizedId].MemberId,
                                AssessedAtBy = assessedAtBy,
                                AssessmentLinkGuid = symptomItem.AssessmentLinkGuid,
                                AssessedRiskFactor = symptomItem.AssessedRiskFactor,
                                AssessedAt = symptomItem.AssessedAt,
                                IsDemo = symptomItem.IsDemo,
                                HealthCenter = healthCenterShortNames.ContainsKey(symptomItem.HealthCenterId) ? healthCenterShortNames[symptomItem.HealthCenterId] : string.Empty
                            }
                        );
                    }
                    else
                    {
                        // Reports whose member is unknown are counted only for the admin alert
                        // below.
                        orphanedReports++;
                    }
                }
            }

            // Reached when every fetched report was filtered out or skipped. The alert explains
            // which filter hid how many reports.
            if (SymptomsItems.Count == 0 && totalCount > 0)
            {
                var filterReason = string.Empty;
                if (assessedSymptoms > 0 && normalSymptoms > 0)
                {
                    filterReason = $"you are filtering out {normalSymptoms} normal symptom(s) and {assessedSymptoms} assessed symptom(s).";
                }
                else if (assessedSymptoms > 0)
                {
                    filterReason = $"you are filtering out {assessedSymptoms} assessed symptom(s).";
                }
                else if (normalSymptoms > 0)
                {
                    filterReason = $"you are filtering out {normalSymptoms} normal symptom(s).";
                }
                else if (unAssessedSysmptoms == 0)
                {
                    filterReason = fullName + " has no symptom report(s) to assess.\n\n"
                                    + "It means the reported symptom(s) are either Normal, or already assessed, or both. "
                                    + "You should easily tell this from the listing color code.";
                }

                // This chain decides the final wording. For example, 2 assessed, 0 demo and 3
                // normal reports give "...filtering out 2 assessed symptom(s) and 3 normal
                // symptom(s)." When no filter bucket has any reports and nothing is unassessed,
                // the text names the patient instead.
                if (assessedSymptoms > 0 && demoSymptoms > 0 && normalSymptoms > 0)
                {
                    filterReason = $"you are filtering out {assessedSymptoms} assessed symptom(s), {demoSymptoms} demo symptom(s) and {normalSymptoms} normal symptom(s).";
                }
                else if (assessedSymptoms > 0 && demoSymptoms > 0)
                {
                    filterReason = $"you are filtering out {assessedSymptoms} assessed symptom(s) and {demoSymptoms} demo symptom(s).";
                }
                else if (assessedSymptoms > 0 && normalSymptoms > 0)
                {
                    filterReason = $"you are filtering out {assessedSymptoms} assessed symptom(s) and {normalSymptoms} normal symptom(s).";
                }
                else if (assessedSymptoms > 0)
                {
                    filterReason = $"you are filtering out {assessedSymptoms} assessed symptom(s).";
                }
                else if (demoSymptoms > 0 && normalSymptoms > 0)
                {
                    filterReason = $"you are filtering out {demoSymptoms} demo symptom(s) and {normalSymptoms} normal symptom(s).";
                }
                else if (demoSymptoms > 0)
                {
                    filterReason = $"you are filtering out {demoSymptoms} demo symptom(s).";
                }
                else if (normalSymptoms > 0)
                {
                    filterReason = $"you are filtering out {normalSymptoms} normal symptom(s).";
                }
                else if (unAssessedSysmptoms == 0)
                {
                    filterReason = fullName + " has no symptom report(s) to assess.\n\n"
                                    + "It means the reported symptom(s) are either Normal, or already assessed, or both. "
                                    + "You should easily tell this from the listing color code.";
                }

                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, "There is nothing to show because " + filterReason, AppStrings.OK);

                // With nothing left to assess, the view goes back to listing mode. The flag set
                // first stops SetToListingMode from calling UpdateListing again, and the method
                // returns early, so contextMenu is cleared here.
                if (unAssessedSysmptoms == 0)
                {
                    zeroListingDueToFiltering = true;
                    App.IsReturningToListing = true;
                    await SetCurrentInterfaceMode();
                    contextMenu = string.Empty;
                    return;
                }
            }
            else if (switchedAssessReported2ViewReported)
            {
                // Shown only after the fallback to viewing, when the patient's report has a
                // nonzero ranking and at least one assessed row is listed.
                if (selectedSymptomReport.SymptomRanking != 0 && SymptomsItems.Where(x => x.IsAssessed is true).Any())
                {
                    await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, fullName + " has no unassessed report; showing assessed ones.", AppStrings.OK);
                }
            }

            // The orphaned-report alert appears only in admin mode, only when orphans are not
            // ignored, and only once per view model. The once-only flag is set even when there are
            // no orphans to report.
            if (AppSettings.IsAdminModeEnabled && !AppSettings.IsOrphanedSymptomsIgnored && !hasAlertedOrphanedReports)
            {
                hasAlertedOrphanedReports = true;

                if (orphanedReports == 1)
                {
                    await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, "There is one Reported Sysmptom that is orphaned (reporting person no more in the system).", AppStrings.OK);
                }
                else if (orphanedReports > 1)
                {
                    await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, $"There are {orphanedReports} Reported Sysmptoms that are orphaned (reporting person(s) no more in the system).", AppStrings.OK);
                }
            }

            contextMenu = string.Empty;
            fullName = string.Empty;
        }

        /// <summary>
        /// Switches the view between listing and editing. With no report it returns to listing
        /// mode. With a report it opens the editor, as message mode when isPostMessage is true and
        /// notes mode otherwise, and loads any cached draft or saved note. The panel flags are set
        /// before SetToEditingMode, so each mode shows its own panels.
        /// </summary>
        private async Task SetCurrentInterfaceMode(SymptomDataItem symptomInfo = null, bool isPostMessage = false)
        {
            // On a return to the listing after viewing an assessed report, the read-only note text
            // is cleared so it does not appear in the next editor session.
            if (App.IsReturningToListing && !isPostMessage && (selectedSymptomReport?.IsAssessed ?? false))
            {
                MessageNotesEditorText = string.Empty;
            }

            IsReportedChecklistPanelVisible = !isPostMessage;
            IsMarkAssessedLabelVisible = !isPostMessage;
            IsAssessedCheckBoxVisible = !isPostMessage;
            IsPatientHistoryPanelVisible = !isPostMessage;
            IsToAndSubjectPanelVisible = isPostMessage;

            if (symptomInfo != null)
            {
                selectedSymptomReport = symptomInfo;

                // SetToEditingMode must run before the drafts are loaded, because it narrows the
                // listing to this patient and returns the name used in the "TO:" label.
                var patient = await SetToEditingMode();

                if (isPostMessage)
                {
                    IsMarkAssessedLabelVisible = false;
                    SaveOrSendButtonLabel = "Send Message";
                    MessageToLabel = "TO: " + patient;
                    currentInterfaceMode = UserInterface.IsMessageEditMode;
                    MessageNotesEditorText = string.Empty;
                    MessageSubjectEntryText = string.Empty;
                    // Drafts cached by SaveEditBuffer are restored under the same
                    // member/ReportedOn keys. Each field stays empty when nothing was cached.
                    var dbLocalSetting = await Data.DbLocalSettings.Instance
                        .GetItemByKeyAsync($"{symptomInfo.MemberId}-{symptomInfo.ReportedOn}-MessageBody");
                    if (dbLocalSetting != null)
                    {
                        MessageNotesEditorText = dbLocalSetting.StringValue;
                    }
                    dbLocalSetting = await Data.DbLocalSettings.Instance
                        .GetItemByKeyAsync($"{symptomInfo.MemberId}-{symptomInfo.ReportedOn}-MessageSubject");
                    if (dbLocalSetting != null)
                    {
                        MessageSubjectEntryText = dbLocalSetting.StringValue;
                    }
                    IsAssessmentDateTimePanelVisible = false;
                }
                else
                {
                    currentInterfaceMode = UserInterface.IsNotesEditMode;
                    SaveOrSendButtonLabel = "Save Note";
                    IsMarkAssessedLabelVisible = true;
                    MessageNotesEditorText = string.Empty;

                    // An assessed report shows the saved assessment note that shares its
                    // AssessmentLinkGuid, with its time-and-author line. An unassessed report
                    // restores the cached note draft instead.
                    if (symptomInfo.IsAssessed)
                    {
                        var assessedNote = await DbAssessmentNotes.Instance.GetAssessmentNoteByGuidAsync(symptomInfo.AssessmentLinkGuid);

                        if (assessedNote != null)
                        {
                            MessageNotesEditorText = assessedNote.SummaryText;
                            AssessmentDateTimeLabel = assessedNote.AssessedAtBy;
                        }
                        IsAssessmentDateTimePanelVisible = true;
                    }
                    else
                    {
                        var dbLocalSetting = await Data.DbLocalSettings.Instance
                            .GetItemByKeyAsync($"{symptomInfo.MemberId}-{symptomInfo.ReportedOn}-NoteText");
                        if (dbLocalSetting != null)
                        {
                            MessageNotesEditorText = dbLocalSetting.StringValue;
                        }
                        IsAssessmentDateTimePanelVisible = false;
                    }
                }
            }
            else
            {
                // Listing mode: the rows are rebuilt first, and only then is currentInterfaceMode
                // marked as listing.
                await SetToListingMode();
                currentInterfaceMode = UserInterface.IsListingMode;

                IsAssessmentDateTimePanelVisible = false;
            }
        }

        /// <summary>
        /// Leaves edit mode and rebuilds the rows unless the last rebuild ended on a filtered-out
        /// listing. selectedMemberId is reset only after the rebuild, so that rebuild still marks
        /// the previous patient's rows selected unless the page is returning to the listing.
        /// </summary>
        private async Task SetToListingMode()
        {
            IsTextEditorGridVisible = false;
            isEditMode = false;

            if (!zeroListingDueToFiltering)
                await UpdateListing(App.IsReturningToListing);
            selectedMemberId = 0;

            // The count is the unfiltered number of fetched reports. When no list was fetched, the
            // count prints as empty: " [ items]".
            HeaderTitleLabel = "List of Reported Symptoms" + (" [" + symptomItems?.Count) + " items]";
            IsShowListingButtonVisible = false;
            IsFooterPanelVisible = true;
        }

        /// <summary>
        /// Opens a report for assessment or viewing. An assessed report is read-only unless it was
        /// assessed less than 30 minutes ago. For example, one assessed 10 minutes ago stays
        /// editable, with Save enabled and the picker active, and one assessed an hour ago is
        /// read-only with the follow-up button shown.
        /// </summary>
        private async Task ListPerPersonReportedSymptoms(SymptomDataItem symptomInfo)
        {
            var isAssessed = symptomInfo.IsAssessed;
            // The history summary is built before the editor opens, so the panel is filled when it
            // appears.
            PatientHistorySummaryText = await GetPatientHistorySummary(symptomInfo);

            if (symptomInfo.IsAssessed && symptomInfo.AssessedAt != null && symptomInfo.AssessedAt > DateTime.Now.AddMinutes(-30))
                isAssessed = false;

            IsMessageNotesEditorReadOnly = isAssessed;
            IsCreateFollowUpVisible = isAssessed;
            IsSaveOrSendButtonEnabled = !isAssessed;
            IsRiskFactorPickerEnabled = !isAssessed;

            await AssessReportedSymptom(symptomInfo);
        }

        /// <summary>
        /// Builds the signature used in assessment stamps: the title, a space, then the first
        /// letter of each name. For example, Title "Dr" with first and second names starting A and
        /// B, and no last name, gives "Dr AB". The last name's letter is added only when LastName
        /// is not blank.
        /// </summary>
        private string GetNameInitials()
        {
            if (string.IsNullOrEmpty(App.ActiveProfile.LastName?.Trim()))
                return App.ActiveProfile.Title + " " + App.ActiveProfile.FirstName.Substring(0, 1)
                    + App.ActiveProfile.SecondName.Substring(0, 1);

            return App.ActiveProfile.Title + " " + App.ActiveProfile.FirstName.Substring(0, 1)
                    + App.ActiveProfile.SecondName.Substring(0, 1) + App.ActiveProfile.LastName.Substring(0, 1);
        }

        private async Task PostMessage(SymptomDataItem symptomInfo)
        {
            await SetCurrentInterfaceMode(symptomInfo, isPostMessage: true);
        }

        private async Task AssessReportedSymptom(SymptomDataItem symptomInfo)
        {
            await SetCurrentInterfaceMode(symptomInfo, isPostMessage: false);
        }

        /// <summary>
        /// Enters edit mode for selectedSymptomReport. selectedMemberId and isEditMode are set
        /// before UpdateListing, so the rebuild lists only this patient's rows. It returns the
        /// patient's full name for the caller's labels.
        /// </summary>
        private async Task<string> SetToEditingMode()
        {
            IsTextEditorGridVisible = true;
            IsFooterPanelVisible = false;

            selectedMemberId = selectedSymptomReport.MemberId;
            isEditMode = true;

            await UpdateListing(App.IsReturningToListing);

            await RenderSymptomCheckList(selectedSymptomReport.SymptomCheckList);

            // The risk-factor picker is preset only for assessed reports; for others it keeps its
            // previous index.
            if (selectedSymptomReport.IsAssessed)
                SelectedIndexRiskFactorPicker = selectedSymptomReport.AssessedRiskFactor;

            var patient = selectedSymptomReport.FirstName + " " + selectedSymptomReport.SecondName + " " + selectedSymptomReport.LastName;
            HeaderTitleLabel = "Assessing " + patient + " [" + selectedSymptomReport.TelNumber + "]";
            IsShowListingButtonVisible = true;

            return patient;
        }

        /// <summary>
        /// Turns the report's checklist string into flags. The character at position idx maps to
        /// the idx-th symptom name below, and '1' means present, so "101" marks the first and third
        /// symptoms. The string's length sets how many flags are shown.
        /// </summary>
        private async Task RenderSymptomCheckList(string chkList)
        {
            var symptmsList = new List<string> {
                "shortness of breath",
                "breathing difficulty",
                "fever",
                "chills",
                "sore throat",
                "loss of taste of smell",
                "continuous cough",
                "headaches",
                "muscle pain"
            };
            char[] chars = chkList.ToCharArray();
            SymptomsFlags?.Clear();
            for (int idx = 0; idx < chars.Length; idx++)
            {
                SymptomsFlags.Add(new SymptomsFlagsObject
                {
                    Name = symptmsList[idx],
                    IsSet = (chars[idx] == '1'),
                    IsVisible = true
                });
            }
        }

        /// <summary>
        /// Bound to the row checkbox command; the handler body is empty.
        /// </summary>
        private async void OnListCheckedChanged(SymptomDataItem symptomInfo)
        {
        }

        private async void OnSubjectEntryTextChanged()
        {
            IsEditorSaved = false;
        }

        private async void OnEditorTextChanged()
        {
            IsEditorSaved = false;
        }

        /// <summary>
        /// A manual refresh manages the busy flag itself and leaves the current mode unchanged.
        /// </summary>
        private async void OnRefreshButtonClicked()
        {
            await ShowReportedSymptoms(true);
        }

        /// <summary>
        /// The health center has already been switched by the SelectedIndexHealthCenter setter.
        /// Reports are reloaded here only outside page setup and only on development devices.
        /// </summary>
        private async void OnHealthCenterSelectedIndexChanged()
        {
            await DbHealthCenters.Instance.GetKeyedHealthCentersAsync("en");

            if (!isOnPageAppearing && AppSettings.IsDevelopmentDevice)
                await ShowReportedSymptoms(true);
        }

        private async void OnRiskFactorSelectedIndexChanged()
        {
            // The picker value is copied after a 200 ms wait; a save copies it again.
            await Task.Delay(200);
            riskFactorIndex = SelectedIndexRiskFactorPicker;
        }

        /// <summary>
        /// Like the risk-factor handler, it copies the picker index after 200 ms.
        /// </summary>
        private async void OnAssessedCheckedChanged()
        {
            await Task.Delay(200);
            riskFactorIndex = SelectedIndexRiskFactorPicker;
        }

        /// <summary>
        /// The drafts are cached before leaving, so text typed in the editor is restored when the
        /// report is reopened.
        /// </summary>
        private async void OnShowListingButtonClicked()
        {
            await SaveEditBuffer();
            App.IsReturningToListing = true;
            await SetCurrentInterfaceMode();
        }

        /// <summary>
        /// Creates a new report for the selected patient by copying the current one with Clone and
        /// clearing what belongs to the old record. Id 0 makes it a new row. The assessment,
        /// checklist, comments and ranking are reset, and ReportedOn is now in the "yy-MM-dd
        /// HH:mm:ss.fff" layout used elsewhere. It is marked demo when a debugger is attached or
        /// the device is a development device.
        /// </summary>
        private async void OnCreateFollowUpButtonClicked()
        {
            var followUpSymptom = selectedSymptomReport.Clone<ReportedSymptom>();
            followUpSymptom.Id = 0;
            followUpSymptom.AssessedBy = 0;
            followUpSymptom.IsAssessed = false;
            followUpSymptom.AssessedAt = null;
            followUpSymptom.UpdatedAt = null;
            followUpSymptom.IsDemo = (Debugger.IsAttached || AppSettings.IsDevelopmentDevice);
            followUpSymptom.SymptomCheckList = string.Empty;
            followUpSymptom.Comments = string.Empty;
            followUpSymptom.SymptomRanking = 0;
            followUpSymptom.ReportedOn = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff");
            followUpSymptom.ShortMessage = string.Empty;

            IsBusy = true;
            await DbReportedSymptoms.Instance.SaveReportedSymptomAsync(followUpSymptom, true);
            IsBusy = false;
        }

        /// <summary>
        /// Called when a filter switch changes. The switch setter has already stored the setting,
        /// so this only rebuilds the rows, with selections kept. It does nothing before the first
        /// listing has been built. The switch name is not used.
        /// </summary>
        private async void OnVisibilitySwitchToggled(string switchName)
        {
            if (!isListingInitialized) return;
            await UpdateListing();
        }

        private async Task UpdateTestResults(SymptomDataItem sdi)
        {
            await Application.Current.MainPage.DisplayAlert(AppStrings.AppName,
                "This command will be operational soon.\n\n" +
                "It will help doctors to update any test results for the patient being assessed.\n\n" +
                "This may normally be done by lab technicians who can access the Dashboard (with limited permission) for updating test results.",
                AppStrings.OK);
        }

        /// <summary>
        /// Only "UpdateTestResult" and "SaveNote" have actions; any other parameter gets a
        /// reserved-command alert. For "SaveNote", the button's label then picks between saving a
        /// note and sending a message. Checks run in this order: subject (messages only), body,
        /// risk factor, then demo. Failing any of them shows an alert and returns with nothing
        /// saved.
        /// </summary>
        private async void OnSaveOrSendButtonClicked(string param)
        {
            if (param == "UpdateTestResult")
            {
                await UpdateTestResults(selectedSymptomReport);
                return;
            }

            if (param != "SaveNote")
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName,
                    "This is a Reserved Command for future implementation as the need arises.\n\n" +
                    "It is to help doctors carry out their tasks with a command that is just a Click away!",
                    AppStrings.OK);
                return;
            }

            var isSaveNote = SaveOrSendButtonLabel.Contains("Save Note");
            var notesTextType = isSaveNote ? "note text to save" : "message text to send";
            var editorText = MessageNotesEditorText?.Trim();
            var subjectText = MessageSubjectEntryText?.Trim();

            if (!isSaveNote && string.IsNullOrEmpty(subjectText))
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName,
                   "Please type in the Subject line for the message.", AppStrings.OK);
                return;
            }

            if (string.IsNullOrEmpty(editorText))
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName,
                    "There is no " + notesTextType + ".", AppStrings.OK);
                return;
            }

            // An index of -1 means no risk factor is picked. This applies to messages too.
            if (SelectedIndexRiskFactorPicker == -1)
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName,
                    "Please select the Risk-Factor Profile Index from drop-down list.", AppStrings.OK);
                return;
            }
            riskFactorIndex = SelectedIndexRiskFactorPicker;

            var dateTimeNow = DateTime.Now;
            var patientName = selectedSymptomReport.FirstName + " "
                + selectedSymptomReport.SecondName + " "
                + selectedSymptomReport.LastName;
            var assessmentGuid = Guid.NewGuid().ToString();

            // Demo reports return here, before any database write, so neither notes nor messages
            // are stored for them.
            if (selectedSymptomReport.IsDemo)
            {
                notesTextType = isSaveNote ? "Assessment Note" : "Message";
                await Application.Current.MainPage.DisplayAlert(notesTextType + " Won't Be Saved!",
                "This is a DEMO Symptom Report intended for test purposes. It will be useful to check "
                + "if your system functions as expected and hope it has done its job and won't be saved into database.\n\n"
                + "Please note that DEMO symptom reports are deleted in about every 24 hours.",
                AppStrings.OK);
                return;
            }

            bool isOk;
            // Note path: every report returned by the unassessed-reports query for this member is
            // marked assessed. They get the chosen risk factor, the current time, the host member
            // as assessor, and the new guid that links them to the note. Each gets a short "@
            // HH:mm on dd-MM by <initials>" comment. Then the note itself is saved, the cached
            // note draft is deleted, and a system log records whether saving succeeded.
            if (isSaveNote)
            {
                var note = new AssessmentNote
                {
                    AssessmentGuid = assessmentGuid,
                    SummaryText = editorText,
                    AssessmentType = (Int32)NoteEntryType.AssessmentNote,
                    SubjectId = selectedSymptomReport.MemberId,
                    AssessorId = App.ActiveProfile.MemberId,
                    AssessedAtBy = dateTimeNow.ToString("@ HH:mm on dddd dd MMMM yyyy")
                        + " by " + GetNameInitials(),
                    CreatedAt = (DateTimeOffset)dateTimeNow,
                    UpdatedAt = (DateTimeOffset)dateTimeNow,
                    AssessedRiskFactor = riskFactorIndex
                };

                // The timer is restarted here to measure the busy period used for the minimum wait
                // further down.
                App.Timer.Restart();
                IsBusy = true;

                BusyMessage = "Saving Assessment Notes for\n" + patientName;

                var reportedSymptoms = await DbReportedSymptoms.Instance.GetReportedUnAssessedSymptomsByMemberIdAsync(selectedSymptomReport.MemberId);
                // The time is taken again after the query, so the reports' assessment time
                // reflects when they were updated.
                dateTimeNow = DateTime.Now;

                if (reportedSymptoms != null && reportedSymptoms.Count > 0)
                {
                    foreach (ReportedSymptom reportedSymptom in reportedSymptoms)
                    {
                        reportedSymptom.IsAssessed = true;
                        reportedSymptom.AssessedRiskFactor = riskFactorIndex;
                        reportedSymptom.AssessedAt = (DateTimeOffset)dateTimeNow;
                        reportedSymptom.UpdatedAt = (DateTimeOffset)dateTimeNow;
                        reportedSymptom.AssessedBy = AppSettings.HostMemberId;
                        reportedSymptom.AssessmentLinkGuid = assessmentGuid;
                        reportedSymptom.IsDemo = (Debugger.IsAttached || AppSettings.IsDevelopmentDevice);
                        reportedSymptom.Comments = dateTimeNow.ToString("@ HH:mm on dd-MM") + " by " + GetNameInitials();

                        await DbReportedSymptoms.Instance.SaveReportedSymptomAsync(reportedSymptom, false);
                    }
                }

                isOk = await DbAssessmentNotes.Instance.SaveAssessmentNoteAsync(note, true);

                var editCacheKey = $"{selectedSymptomReport.MemberId}-{selectedSymptomReport.ReportedOn}-NoteText";
                await Data.DbLocalSettings.Instance.DeleteItemsByKeyAsync(editCacheKey);

                IsEditorSaved = true;

                dateTimeNow = DateTime.Now;
                var systemLog = new SystemLog
                {
                    LogCreatorId = AppSettings.HostMemberId,
                    SubjectId = selectedSymptomReport.MemberId,
                    CreatedAt = (DateTimeOffset)dateTimeNow,
                    UpdatedAt = (DateTimeOffset)dateTimeNow,
                    IsFailedAction = !isOk,
                    AilmentCode = AppSettings.SelectedAilmentCode,
                    SubjectGroup = App.ActiveProfile.OrganizationId,
                    EntryName = "AssessmentNoteSaving",
                    LogEntry = "Assessment note for " + patientName + " was saved."
                };
                await DbSystemLogs.Instance.SaveSystemLogAsync(systemLog,true);
            }
            else
            {
                // Message path: a single-recipient message to the patient that never expires. It
                // carries the sender's title and names and the device's IPv4 address. Both cached
                // draft keys are deleted afterwards, and the result is logged like a note.
                var message = new Message
                {
                    MessageSubject = subjectText,
                    MessageBody = editorText,
                    MessageFrom = App.ActiveProfile.Title + " " + App.ActiveProfile.FirstName + " " + App.ActiveProfile.SecondName,
                    MemberIdTo = selectedSymptomReport.MemberId,
                    CreatedAt = (DateTimeOffset)dateTimeNow,
                    ExpiresAt = DateTimeOffset.MaxValue,
                    MessageLang = "en",
                    MessageGuid = Guid.NewGuid().ToString(),
                    MessageType = (Int32)MessageTypes.UnicastMessage,
                    MessageIpAddress = Network.Current.GetIPv4Address()
                };

                BusyMessage = "Posting Message to\n" + patientName;
                isOk = await DbMessages.Instance.SaveMessageAsync(message, true);

                var editCacheKey = $"{selectedSymptomReport.MemberId}-{selectedSymptomReport.ReportedOn}-MessageBody";
                await Data.DbLocalSettings.Instance.DeleteItemsByKeyAsync(editCacheKey);
                editCacheKey = $"{selectedSymptomReport.MemberId}-{selectedSymptomReport.ReportedOn}-MessageSubject";
                await Data.DbLocalSettings.Instance.DeleteItemsByKeyAsync(editCacheKey);

                IsEditorSaved = true;

                dateTimeNow = DateTime.Now;
                var systemLog = new SystemLog
                {
                    LogCreatorId = AppSettings.HostMemberId,
                    SubjectId = selectedSymptomReport.MemberId,
                    CreatedAt = (DateTimeOffset)dateTimeNow,
                    UpdatedAt = (DateTimeOffset)dateTimeNow,
                    IsFailedAction = !isOk,
                    AilmentCode = AppSettings.SelectedAilmentCode,
                    SubjectGroup = App.ActiveProfile.OrganizationId,
                    EntryName = "MessagePostingUnicast",
                    LogEntry = "Posted message to " + patientName + " with Subject line " + subjectText + "."
                };
                await DbSystemLogs.Instance.SaveSystemLogAsync(systemLog, true);
            }

            MessageNotesEditorText = string.Empty;
            MessageSubjectEntryText = string.Empty;

            // The busy indicator stays up at least 5000 ms counted by App.Timer. For example, 1200
            // ms elapsed adds a 3800 ms wait, and 6000 ms elapsed adds none.
            App.Timer.Stop();

            if (App.Timer.ElapsedMilliseconds < 5000)
                await Task.Delay((int)(5000 - App.Timer.ElapsedMilliseconds));

            IsBusy = false;
            // The editor is reset to unsaved after the fields are cleared, because clearing them
            // fires the text-changed handlers.
            IsEditorSaved = false;

            // Reports are reloaded after the save. The return flag set next makes SetToListingMode
            // rebuild the rows with selections cleared.
            await ShowReportedSymptoms();

            App.IsReturningToListing = true;
            await SetToListingMode();
        }

        /// <summary>
        /// Stores which dashboard tab was last shown: 0 for "symptoms", 1 for "logs". Any other
        /// label leaves the setting unchanged.
        /// </summary>
        private void OnTabbedPageAppearing(string label)
        {
            if (label == "symptoms")
            {
                AppSettings.LastMedicPageSelectedIndex = 0;
            }
            else if (label == "logs")
            {
                AppSettings.LastMedicPageSelectedIndex = 1;
            }
        }

        /// <summary>
        /// Each context-menu handler runs the title check first. That check re-enables the
        /// Save/Send button, and ListPerPersonReportedSymptoms may disable it again for read-only
        /// reports, so this order matters. contextMenu is set before opening because UpdateListing
        /// reads it.
        /// </summary>
        private async void OnContextMenuAssessReportedClicked(SymptomDataItem symptomInfo)
        {
            await CheckForMedicTitle();

            contextMenu = nameof(AppStrings.AssessReported);
            await ListPerPersonReportedSymptoms(symptomInfo);
        }

        private async void OnContextMenuViewAssessedClicked(SymptomDataItem symptomInfo)
        {
            await CheckForMedicTitle();

            contextMenu = nameof(AppStrings.ViewReported);
            await ListPerPersonReportedSymptoms(symptomInfo);
        }

        private async void OnContextMenuGenerateReportClicked(SymptomDataItem symptomInfo)
        {
            await CheckForMedicTitle();

            contextMenu = nameof(AppStrings.GenerateReport);
            await GenerateReport(symptomInfo);
        }

        /// <summary>
        /// Messages are always editable, so the editor's read-only state from a previously viewed
        /// assessed report is cleared first.
        /// </summary>
        private async void OnContextMenuSendMessageClicked(SymptomDataItem symptomInfo)
        {
            await CheckForMedicTitle();

            contextMenu = nameof(AppStrings.SendMessage);
            IsMessageNotesEditorReadOnly = false;
            await PostMessage(symptomInfo);
        }

        private async void OnContextMenuViewLocationClicked(SymptomDataItem symptomInfo)
        {
            await CheckForMedicTitle();

            contextMenu = nameof(AppStrings.ViewLocation);
            await ShowMemberLocation(symptomInfo);
        }

        /// <summary>
        /// A tap opens the report in assessing mode when it is unassessed and in viewing mode
        /// otherwise. A null item, as when a selection is cleared, is ignored.
        /// </summary>
        private async void OnListItemSelected(SymptomDataItem symptomInfo)
        {
            if (symptomInfo == null) return;

            await CheckForMedicTitle();

            contextMenu = symptomInfo.IsAssessed ? nameof(AppStrings.ViewReported) : nameof(AppStrings.AssessReported);
            await ListPerPersonReportedSymptoms(symptomInfo);
        }

        /// <summary>
        /// Prompts a user without a professional title to add one. It navigates to settings only
        /// when the user accepts and the profile is not temporary. It also re-enables the Save/Send
        /// button on every call.
        /// </summary>
        private async Task CheckForMedicTitle()
        {
            IsSaveOrSendButtonEnabled = true;

            // User does not have Title i.e. to inform the patient that they are talking to a genuine medic
            if (String.IsNullOrWhiteSpace(App.ActiveProfile.Title))
            {
                if (await Application.Current.MainPage.DisplayAlert(AppStrings.AppName,
                    "If you're a health professional, it is a good idea to use your professional title such as Dr or Nurse.\n\n"
                    + "Please go into App Settings and enter your title.",
                    "Go to Settings Now!", AppStrings.Cancel))
                {
                    if (!App.ActiveProfile.IsTemporaryProfile)
                        await Shell.Current.GoToAsync($"//{nameof(SettingsPage)}");
                }
            }
        }

        /// <summary>
        /// Builds the patient history text from the member's reports and assessment notes. Only
        /// reports ranked above 1 count as symptoms, ordered by CreatedAt. Placeholders {0}–{9} of
        /// the template are filled from patientHistory, and {3} (she/he) is reused in the
        /// public-contact sentence. With no such reports, a short sentence without dates is
        /// returned.
        /// </summary>
        private async Task<string> GetPatientHistorySummary(SymptomDataItem symptomInfo)
        {
            var symptoms = await DbReportedSymptoms.Instance.GetReportedAllSymptomsByMemberIdAsync(symptomInfo.MemberId);
            var symptomsSorted = symptoms.Where(x => x.SymptomRanking > 1).OrderBy(x => x.CreatedAt).ToList();
            var patientHistory = new Dictionary<int, string>();
            var dateTimeNow = DateTime.Now;

            // TrimStart drops the leading space left when the title is empty.
            patientHistory[0] = (symptomInfo.Title + " " + symptomInfo.FirstName + " " + symptomInfo.SecondName)
                .TrimStart();
            patientHistory[1] = symptomInfo.Gender == "F" ? "female" : "male";
            patientHistory[2] = (symptomInfo.Age).ToString();

            string historyText = @"The patient, {0}, is {1}, {2} year-old; {3} presented the first symptom {4}{5}.{6} "
                + (symptomInfo.IsInPublicContact == "Yes" ? "The patient has indicated that due to work setting, {3} is in wide contact with the general public and this needs to be taken into account for Risk Assessment. " : string.Empty)
                + "{7}{8}{9}";

            int sortedCount = symptomsSorted.Count;
            if (symptomsSorted == null || sortedCount == 0)
            {
                return $"The patient, {patientHistory[0]}, " +
                        $" is {patientHistory[1]}, {patientHistory[2]} years old. " +
                        $"No symptoms history was reported.";
            }

            // Whole days since the first and the latest counted report; a missing CreatedAt counts
            // as 0 days. For example, with 3 reports, the first 5 days ago and the latest 1 day
            // ago, the text reads "...first symptom 5 days ago on <date> with the latest report
            // yesterday".
            int firstSymptomDaysAgo = (dateTimeNow - symptomsSorted[0].CreatedAt)?.Days ?? 0;
            int lastSymptomDaysAgo = sortedCount == 1 ? firstSymptomDaysAgo : ((dateTimeNow - symptomsSorted[sortedCount - 1].CreatedAt)?.Days ?? 0);
            var firstSymptom1Date = string.Empty;
            var firstSymptom2Date = string.Empty;

            if (firstSymptomDaysAgo == 0)
            {
                firstSymptom1Date = "today";
            }
            else if (firstSymptomDaysAgo == 1)
            {
                firstSymptom1Date = "yesterday";
            }
            else
            {
                firstSymptom1Date = $"{firstSymptomDaysAgo} days ago on ";
                firstSymptom1Date += symptomsSorted[0].CreatedAt.Value.DateTime.ToString("dddd dd MMMM yyyy");
            }

            // The latest-report clause appears only with two or more counted reports; with one,
            // {5} stays empty.
            if (sortedCount > 1)
            {
                if (lastSymptomDaysAgo == 0)
                {
                    firstSymptom2Date = " with the latest report today";
                }
                else if (lastSymptomDaysAgo == 1)
                {
                    firstSymptom2Date = " with the latest report yesterday";
                }
                else
                {
                    firstSymptom2Date = $" with the latest report {lastSymptomDaysAgo} days ago on ";
                    firstSymptom2Date += symptomsSorted[sortedCount - 1].CreatedAt.Value.DateTime.ToString("dddd dd MMMM yyyy");
                }
            }

            patientHistory[3] = symptomInfo.Gender == "F" ? "she" : "he";
            patientHistory[4] = firstSymptom1Date;
            patientHistory[5] = firstSymptom2Date;

            var notes = await DbAssessmentNotes.Instance.GetAssessmentNotesByMemberIdAsync(symptomInfo.MemberId);

            var notesCount = notes.Count switch
            {
                0 => "none",
                1 => "one",
                _ => $"{notes.Count}"
            };

            // With one report, "not" is inserted only when the member has no assessment notes.
            // With several reports, the note count is spelled as "none", "one" or a number.
            var anyNotes = sortedCount == 1 && notes.Count == 0 ? " not" : string.Empty;
            patientHistory[6] = sortedCount > 1 ? $"\n\nThere are {sortedCount} symptom reports with {notesCount} assessed. " :
                "\n\nThere is one symptom report which is" + anyNotes + " assessed.";

            // Ranking 9 marks urgent reports. They are counted over all of the member's reports,
            // not only the ones filtered above.
            var medicalSigns = symptoms.Where(x => x.SymptomRanking == 9)
                .OrderBy(x => x.CreatedAt).ToList().Count;

            patientHistory[7] = string.Empty;
            if (medicalSigns > 0)
            {
                var medicalSignsText = medicalSigns == 1
                    ? "one occasion"
                    : $"{medicalSigns} occasions";
                patientHistory[7] = $"On {medicalSignsText} the patient sent urgent symptom report(s) in addition to the scheduled daily report. "
                                   + "You may like to check this for any significance.";
            }

            var isVacinated = GetVaccinationHistory(symptomInfo.MemberId);
            patientHistory[8] = isVacinated
                ? " Patient has vaccinated for COVID-19."
                : " Patient has no vaccination history.";

            patientHistory[9] = "\n\nConsistent with patient privacy, this App doesn't ask patients for their medical history, and you may like to ask for relevant medical history during telephone triages or on home visits, which your can document as part of this Assessment.";

            return string.Format(historyText, patientHistory[0],
                patientHistory[1], patientHistory[2], patientHistory[3],
                patientHistory[4], patientHistory[5], patientHistory[6],
                patientHistory[7], patientHistory[8], patientHistory[9]);
        }

        private bool GetVaccinationHistory(int memberId)
        {
            return false;
        }

        /// <summary>
        /// Reads the numeric id from the first "[digits]" in the chosen center's display text, so
        /// "Name [12]" gives 12. It returns -1 when the list is missing, the index is out of range,
        /// no bracketed number is found, or the digits overflow an int.
        /// </summary>
        private int GetSelectedHealthCenterId(int idx)
        {
            if (HealthCenters == null || idx < 0 || HealthCenters.Count <= idx) return -1;
            var match = Regex.Match(HealthCenters[idx], @"\[(\d+)\]");
            if (!match.Success) return -1;
            if (!int.TryParse(match.Groups[1].Value, out var healthCenterId)) return -1;

            return healthCenterId;
        }

        /// <summary>
        /// Sets up the page each time it appears. It sizes the panels, sends users who are not
        /// logged in as clinicians to the menu page, turns admin mode off, and loads the center
        /// names and list once. Then it selects the user's own center, loads the reports, builds
        /// the listing, and syncs the filter switches with AppSettings. isOnPageAppearing stays
        /// true until the end, so the center-change handler does not reload during setup.
        /// </summary>
        public async Task OnPageAppearing()
        {
            // Width bands: below 1400 gives 260/72, exactly 1400 gives 280/100, up to 1680 gives
            // 300/140, and below 2000 gives 400/200. From 2000 up the heights keep their current
            // values, which are 320/80 unless changed earlier.
            if (App.ScreenWidth < 1400)
            {
                EditorAndCheckListHeight = 260;
                PatientHistoryPanelHeight = 72;
            }
            else if (App.ScreenWidth <= 1400)
            {
                EditorAndCheckListHeight = 280;
                PatientHistoryPanelHeight = 100;
            }
            else if (App.ScreenWidth <= 1680)
            {
                EditorAndCheckListHeight = 300;
                PatientHistoryPanelHeight = 140;
            }
            else if (App.ScreenWidth < 2000)
            {
                EditorAndCheckListHeight = 400;
                PatientHistoryPanelHeight = 200;
            }

            isOnPageAppearing = true;
            if (!AppShell.Instance.IsClinicianLoggedIn)
            {
                await Shell.Current.GoToAsync($"//{nameof(MoreMenuPage)}");
                return;
            }

            // Admin mode is switched off on every appearance, so the orphaned-report alert and its
            // switch stay hidden here.
            AppSettings.IsAdminModeEnabled = false;

            IsBusy = true;

            if (healthCenterShortNames == null)
            {
                healthCenterShortNames = await DbHealthCenters.Instance.GetHealthCentersKeyedByCenterIdShortNameAsync();
            }

            if (HealthCenters == null)
            {
                (HealthCenters, thisHealthCenterIndex) = await DbHealthCenters.Instance.GetKeyedHealthCentersAsync("en", false, App.ActiveProfile.HealthCenterId);
            }
            // Setting the index also sets CurrentHealthCenterId, which the report load just below
            // depends on.
            SelectedIndexHealthCenter = thisHealthCenterIndex;

            await ShowReportedSymptoms();

            isListingInitialized = true;
            await SetToListingMode();

            OnPropertyChanged(nameof(SymptomsItems));

            // Assigning the switches from AppSettings shows the stored filters; their setters
            // write the same values back.
            IsAssessedSymptomsHiddenSwitchToggled = AppSettings.IsAssessedSymptomsHidden;
            IsNormalSymptomsHiddenSwitchToggled = AppSettings.IsNormalSymptomsHidden;
            IsDemoymptomsHiddenSwitchToggled = AppSettings.IsDemoSymptomsHidden;
            IsOrphanedSymptomsIgnoredSwitchToggled = AppSettings.IsOrphanedSymptomsIgnored;

            IsOrphanedSymptomsIgnoredSwitchVisible = AppSettings.IsAdminModeEnabled;

            IsBusy = false;

            isOnPageAppearing = false;
        }

        /// <summary>
        /// Caches any unsaved drafts when the page goes away, so they are restored the next time
        /// the same report is opened.
        /// </summary>
        public async Task OnPageDisappearing()
        {
            if (!IsEditorSaved) await SaveEditBuffer();
        }
    }
}
