/*
 * Drives a tabbed admin screen with several jobs: listing members to select, edit, delete, save or
 * restore them; dumping every database table to JSON files and restoring a table from such a file;
 * listing support requests to action or delete; showing license items and app logs; and posting
 * messages. Button handlers pick an action from the button's CommandParameter and menu handlers
 * from the menu item's Text, call the singleton database classes, then reload the affected list.
 * The member and support-request loaders both replace the shared memberListing, so row-tap
 * counting and select-all apply to whichever list was loaded last. Dump file names begin with the
 * table name and an underscore, which is how restore finds the target table again. The index of
 * the last visited tab is kept in AppSettings and reopened by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BCrypt.Net;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using AppStrings = Lorveza.Com.THS.Strings.AppStrings;
using Lorveza.Com.THS.Behaviors;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Security;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.ViewModels;

namespace Lorveza.Com.THS.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminPage : TabbedPage {

        /// <summary>
        /// Posts a message as the admin. An empty recipient box makes a broadcast with memberIdTo
        /// 0. Otherwise the text must be exactly nine digits, at least 300,000,000 and an existing
        /// member id, or the handler alerts and stops before looking at subject or body. Subject
        /// and body are trimmed and must not be empty, the admin confirms the message type, the
        /// message is saved, and a system log entry is written whether or not the save succeeded.
        /// </summary>
        async void PostMessageButton_Clicked (object sender, EventArgs e) {
            var messageTo = MemberIdTo.Text?.Trim ();
            var memberIdTo = 0;
            string messageType = "Broadcast Message";

            if (!string.IsNullOrEmpty (messageTo)) {
                // Nine digits always fit in an Int32 (the largest, 999,999,999, is below
                // int.MaxValue), so Convert.ToInt32 cannot overflow here. Example: "300000001"
                // goes on to the range and existence checks; "12345" or "30000000a" take the else
                // branch.
                if (Regex.IsMatch (messageTo, @"^\d{9}$")) {
                    memberIdTo = Convert.ToInt32 (messageTo);
                    // Nine-digit values below 300,000,000, such as "123456789" or "000000001", are
                    // rejected without asking the database.
                    if (memberIdTo < 300_000_000) {
                        await DisplayAlert (AppStrings.AppName, $"MemberId {messageTo} is not valid.",
                            AppStrings.OK);
                        return;
                    }
                    // check if memberId number exists
                    bool isMemberIdExist = await CustomCommands.Instance.MemberIdExistsAsync (memberIdTo);
                    if (!isMemberIdExist) {
                        await DisplayAlert (AppStrings.AppName, $"MemberId {memberIdTo} doesn't exist.",
                            AppStrings.OK);
                        return;
                    }
                    // This label is shown in the confirmation and written into the log, e.g.
                    // "Private Message [300000001]".
                    messageType = $"Private Message [{memberIdTo}]";
                } else {
                    // Anything that is not exactly nine digits after the outer spaces are trimmed
                    // lands here, including inner spaces or a leading plus sign.
                    await DisplayAlert (AppStrings.AppName, $"MemberId {messageTo} is not valid.",
                        AppStrings.OK);
                    return;
                }
            }
            var messageSubject = MessageSubject.Text?.Trim ();
            // Because the check follows Trim, a subject made only of spaces counts as missing;
            // clearing the field removes those spaces before the admin types again.
            if (string.IsNullOrEmpty (messageSubject)) {
                await DisplayAlert (AppStrings.AppName, "Please type in the Message Subject.", AppStrings.OK);
                MessageSubject.Text = string.Empty;
                return;
            }
            var messageBody = MessageBody.Text?.Trim ();
            // Same rule as the subject: a whitespace-only body is rejected and the field is
            // cleared.
            if (string.IsNullOrEmpty (messageBody)) {
                await DisplayAlert (AppStrings.AppName, "Please type in the Message.", AppStrings.OK);
                MessageBody.Text = string.Empty;
                return;
            }
            // DisplayAlert returns true for OK and false for Cancel; on Cancel nothing is saved
            // and nothing is logged.
            bool isOk = await DisplayAlert (AppStrings.AppName, "Message will be posted as:  " + messageType + ".",
                AppStrings.OK, AppStrings.Cancel);
            if (! isOk) { return; }

            await PleaseWait.Start ("Posting a " + messageType, "", true);
            // Writing back the trimmed text lets the admin see exactly what is being posted.
            MessageSubject.Text = messageSubject;
            MessageBody.Text = messageBody;
            var dateTimeNow = DateTime.Now;

            // CreatedAt and ExpiresAt come from one DateTime.Now reading, giving a 15-day
            // lifetime, and the log entry below reuses the same reading. MemberIdTo stays 0 for a
            // broadcast.
            Message message = new Message {
                MessageFrom = "System Admin",
                MessageType = memberIdTo == 0 ? EventType.BroadCastMessage : memberIdTo,
                MessageGuid = Guid.NewGuid ().ToString (),
                MessageTag = App.VersionString,
                CreatedAt = dateTimeNow,
                ExpiresAt = dateTimeNow.AddDays (15),
                MessageLang = "en",
                MessageSubject = messageSubject,
                MessageBody = messageBody,
                MemberIdTo = memberIdTo,
            };
            isOk = await DbMessages.Instance.SaveMessageAsync (message, true);
            // The wait display is closed before either result alert so the alert is not hidden
            // behind it.
            await PleaseWait.Finish ();
            if (isOk) {
                await DisplayAlert (AppStrings.AppName, "Broadcast Message has been posted.", AppStrings.OK);
            } else {
                await DisplayAlert (AppStrings.AppName, "Broadcast Message posting has failed. Please try in a while.", AppStrings.OK);
            }

            // save a log
            SystemLog systemLog = new SystemLog {
                LogCreatorId = App.ActiveProfile.MemberId,
                IsFailedAction = !isOk,
                CreatedAt = dateTimeNow,
                UpdatedAt = dateTimeNow,
                EntryName = memberIdTo == 0 ? "MessageGeneralBroadcast" : $"{"MessagePostingUnicast"} {memberIdTo}",
                LogEntry = $"Posted a {messageType} with Subject line '{messageSubject}'.",
            };
            // The log is written after the result alert and also when posting failed, with
            // IsFailedAction holding the outcome. EntryName carries the recipient for a private
            // message, e.g. "MessagePostingUnicast 300000001", and is "MessageGeneralBroadcast"
            // otherwise.
            isOk = await DbSystemLogs.Instance.SaveSystemLogAsync (systemLog, true);
        }

        // ------

        ListViewCheckBox CheckBoxSelection {
            // CheckBoxSelection holds the header select-all state; its ItemSelectionImage is
            // copied into MemberCheckBoxImage by the handlers that change it.
            get;
            set;
        } = new ListViewCheckBox ();

        // Table names in dump order; filled by the constructor.
        List<string> tableNameList;
        // Selectable rows of the list last loaded (members or support requests).
        List<ListViewCheckBox> memberListing = new List<ListViewCheckBox> ();
        /// <summary>
        /// Rows for TestItemContainer, drawn by the TestItemTemplate rows set up in the
        /// constructor.
        /// </summary>
        ObservableCollection<TestItem> TestItems { get; set; }

        /// <summary>
        /// Builds the row templates this page creates in code, reopens the tab last visited and
        /// fills tableNameList in the order the dump walks it. The reopened index is
        /// AppSettings.LastAdminPageSelectedIndex, written by TabbedPage_Appearing, and it indexes
        /// Children directly, so it has to stay below the number of tabs.
        /// </summary>
        public AdminPage () {
            // InitializeComponent must run first so that SupportRequestListView exists before its
            // ItemTemplate is assigned.
            InitializeComponent ();
            // Support-request rows: each ViewCell carries two context actions whose
            // CommandParameter is bound to "." so it holds the row's own item. ContextMenu_Clicked
            // compares that item's ToString() with "Member"; a support-request item goes to
            // ContextCommadSupportRequestItems unless its ToString returns that text, and there
            // the menu text prefix picks the operation.
            SupportRequestListView.ItemTemplate = new DataTemplate(() =>
            {
                // The DataTemplate calls this factory for each row it creates, so every cell gets
                // its own MenuItem instances with ContextMenu_Clicked attached.
                var menuItem = new MenuItem();
                menuItem.Clicked += ContextMenu_Clicked;
                menuItem.SetBinding(MenuItem.CommandParameterProperty, ".");
                // The text has to start with "action", because ContextCommadSupportRequestItems
                // matches on that prefix; a different wording changes what the menu does.
                menuItem.Text = "action support request";

                var dmenuItem = new MenuItem();
                dmenuItem.Clicked += ContextMenu_Clicked;
                dmenuItem.SetBinding(MenuItem.CommandParameterProperty, ".");
                // Has to start with "delete" for the same prefix match; the deletion that follows
                // asks no confirmation.
                dmenuItem.Text = "delete support request";

                var viewCell = new ViewCell();
                viewCell.ContextActions.Add(menuItem);
                viewCell.ContextActions.Add(dmenuItem);

                viewCell.View = new StackLayout()
                {
                    BackgroundColor= Color.FromRgba(0.9333333373069763, 0.9333333373069763, 0.9333333373069763, 1),
                    Children =
                    {
                        new Grid()
                        {   
                            // The first column is a fixed 24 units for the selection image; the
                            // ten star weights add up to 1.00, so each is the share of the width
                            // left over. Example: in a row 1024 units wide, 1000 remain, the
                            // SupportRequestInfo column (0.20) gets 200 and the AppVersionString
                            // column (0.06) gets 60.
                            ColumnDefinitions =             new ColumnDefinitionCollection()
                            {
                                new ColumnDefinition {
                                    Width = new GridLength(24, GridUnitType.Absolute),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.08, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.10, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.10, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.20, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.10, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.06, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.10, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.08, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.08, GridUnitType.Star),
                                },
                                new ColumnDefinition {
                                    Width = new GridLength (0.10, GridUnitType.Star),
                                },
                            },
                            Children =
                            {
                                PlaceInColumn(new Image {
                                    Margin = new Thickness(6, 0, 0, 0),
                                    HeightRequest = 20,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Center,
                                    WidthRequest = 20,
                                }, 0, Image.SourceProperty, new Binding("BindingContext.ItemSelectionImage")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 1, Label.TextProperty, new Binding("DateTimeRequestPosted", BindingMode.OneWay, (IValueConverter)Application.Current.Resources["DateTimeToStringConverter"], "yyMMdd")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 2, Label.TextProperty, new Binding("HealthCenter")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 3, Label.TextProperty, new Binding("SupportRequestType")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 4, Label.TextProperty, new Binding("SupportRequestInfo")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 5, Label.TextProperty, new Binding("MemberIdFrom")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 6, Label.TextProperty, new Binding("AppVersionString")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6, 6, 0, 6),
                                    TextColor = Color.Black, 
                                    VerticalOptions = LayoutOptions.Center, 
                                }, 7, Label.TextProperty, new Binding("TelNumber")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6),
                                    TextColor = Color.Black, 
                                    VerticalTextAlignment = (TextAlignment)(new TextAlignmentConverter()).ConvertFromInvariantString("Start"), 
                                }, 8, Label.TextProperty, new Binding("Email")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6),
                                    TextColor = Color.Black, 
                                    VerticalTextAlignment = (TextAlignment)(new TextAlignmentConverter()).ConvertFromInvariantString("Start"), 
                                }, 9, Label.TextProperty, new Binding("DeviceId")),
                                PlaceInColumn(new Label {
                                    Style = (Style)Application.Current.Resources["SmallerTextLabelFontStyle"], 
                                    Margin = new Thickness(6),
                                    TextColor = Color.Black, 
                                    VerticalTextAlignment = (TextAlignment)(new TextAlignmentConverter()).ConvertFromInvariantString("Start"), 
                                }, 10, Label.TextProperty, new Binding("PermissionFlags")),
                            },
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.PowderBlue,
                            Margin = new Thickness(0, 1, 0, 0),
                        },
                    },
                };
                return viewCell;
            });

            // restore last visited tab
            CurrentPage = Children[AppSettings.LastAdminPageSelectedIndex];
            // prepare database table names
            tableNameList = new List<string> {
                "ActivationCode",
                "AilmentCode",
                "AssessmentNote",
                "ClinicalSymptom",
                "EventLog",
                "HealthCenter",
                "Medicine",
                "Member",
                "Message",
                "Prescription",
                "ReportedSymptom",
                "SystemLog",
                "Vaccination",
                "WinLicense",
            };
            // row templates built in code
            ThsListViewAppLogs.ItemTemplate = CreateLogItemTemplate ();
            // The license and test row builders receive this page in parentValues.
            // LicenseItemTemplate uses it to find the element named "ViewModel"; TestItemTemplate
            // uses it to find TestItemContainer and the page's resources.
            LicenseItemsView.ItemTemplate = new DataTemplate (() => new LicenseItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate ());
            // Same hand-over as the license rows, so each test row can resolve names and resources
            // through this page.
            TestItemContainer.ItemTemplate = new DataTemplate (() => new TestItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate ());
        }

        /// <summary>
        /// Sets the log-order check box from the stored setting, hides the Shell tab bar for this
        /// page, and puts the base profile's first name on the profile toolbar button unless a
        /// profile is being added, then awaits the view model's own appearing work.
        /// </summary>
        protected override async void OnAppearing()
        {
#pragma warning disable CS0612 //Type or member is obsolete
            base.OnAppearing();
#pragma warning restore CS0612 //Type or member is obsolete
            LogDisplayTimeMode.IsChecked = AppSettings.IsLogDisplayDescending;
            Shell.SetTabBarIsVisible(this, false);
            if (!AppSettings.HasStartedAddingProfile) ProfileToolBarItem.Text = App.BuildProfile.FirstName; // assigns member's first name to profile button
            await ViewModel.OnPageAppearing();
            return;
        }       

        protected override void OnDisappearing () {
            base.OnDisappearing ();
        }

        /// <summary>
        /// Records which tab is showing so the constructor can reopen it. Titles are tested in this
        /// order and the first match wins: starts with "Member" gives 0, contains "Tables" 1,
        /// contains "Commands" 2, starts with "Support" 3, contains "License" 4, ends with "Logs"
        /// 5, anything else 6. These indices must follow the order of the tabs in Children for the
        /// right tab to reopen.
        /// </summary>
        void TabbedPage_Appearing (object sender, EventArgs e) {
            if (sender is ContentPage cp) {
                // Every tab change clears the header select-all flag; the IsSelected values of
                // individual rows are left as they were.
                CheckBoxSelection.IsSelected = false;
                if (cp.Title.StartsWith ("Member")) {
                    AppSettings.LastAdminPageSelectedIndex = 0;
                    return;
                }
                if (cp.Title.Contains ("Tables")) {
                    AppSettings.LastAdminPageSelectedIndex = 1;
                    return;
                }
                if (cp.Title.Contains ("Commands")) {
                    AppSettings.LastAdminPageSelectedIndex = 2;
                    return;
                }
                if (cp.Title.StartsWith ("Support")) {
                    AppSettings.LastAdminPageSelectedIndex = 3;
                    return;
                }
                if (cp.Title.Contains ("License")) {
                    AppSettings.LastAdminPageSelectedIndex = 4;
                    return;
                }
                if (cp.Title.EndsWith ("Logs")) {
                    AppSettings.LastAdminPageSelectedIndex = 5;
                    return;
                }
                // Message page:
                AppSettings.LastAdminPageSelectedIndex = 6;
            }
        }

        /// <summary>
        /// A button whose CommandParameter is "restore" hands off to RestoreDatabaseTable for a
        /// table other than Member. Any other parameter dumps every table in tableNameList to its
        /// own JSON file, then writes one status message per table into that table's label.
        /// </summary>
        async void DumpRestoreTablesButton_Clicked (object sender, EventArgs e) {

            // Only a Button carries the CommandParameter read next; the parameter itself is
            // expected to be set.
            if (!(sender is Button btn)) { return; }

            if (btn.CommandParameter.ToString () == "restore") {
                await RestoreDatabaseTable (false);
                return;
            }

            // One timestamp for the whole run, so all files of one dump share the same suffix,
            // e.g. "Medicine_" + stamp + ".json". RestoreDatabaseTable reads the table name back
            // from the part before the first underscore, so no table name here may contain "_".
            string dateTimeNow = DateTime.Now.ToString ("yyMMdd-HHmmss-ff");
            // Every table starts with an empty status; the loop below replaces it with a saved,
            // empty or error message.
            var tableNamesDic = tableNameList.ToDictionary (k => k, v => ""); // { {"table", "msg"}, }

            BusyIndicatorDumpRestorePanel.IsVisible = true;
            StatusMessagesGrid.IsVisible = false;
            string fileName = string.Empty;
            string jsonString = string.Empty;
            // isTableEmpty is reassigned in every case before it is read; it is true only when the
            // list came back non-null with zero rows.
            bool isTableEmpty = false;
            int errorCount = 0;
            int entryCount = 0;

            // dump tables one by one
            using (new ActivityIndicatorScope (BusyIndicatorDumpRestore, show: true, delayTime: 1000)) {
                // Each table follows one pattern: fetch its full list, serialize it only when
                // non-null and non-empty, and record the row count. A null list leaves jsonString
                // empty and isTableEmpty false, which the status step below reports as an error.
                foreach (string tableName in tableNameList) {
                    fileName = tableName + "_" + dateTimeNow + ".json";
                    // jsonString and entryCount are reset for every table so one table's output
                    // cannot carry over to the next.
                    jsonString = string.Empty;
                    entryCount = 0;

                    switch (tableName) {
                        case "ActivationCode": {
                            var listDbTable = await DbActivationCodes.Instance.GetActivationCodesAsync ();
                            if (listDbTable == null) { errorCount++; }
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            // On a null list the case leaves early, keeping entryCount at the 0
                            // set at the top of the loop.
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "AilmentCode": {
                            var listDbTable = await DbAilmentCodes.Instance.GetAilmentCodesAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "AssessmentNote": {
                            var listDbTable = await DbAssessmentNotes.Instance.GetAssessmentNotesAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "ClinicalSymptom": {
                            var listDbTable = await DbClinicalSymptoms.Instance.GetClinicalSymptomsAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "EventLog": {
                            var listDbTable = await DbEventLogs.Instance.GetEventLogsAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "HealthCenter": {
                            var listDbTable = await DbHealthCenters.Instance.GetHealthCentersAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "Medicine": {
                            var listDbTable = await DbMedicines.Instance.GetMedicinesAsync ();
                            if (listDbTable == null) { errorCount++; }
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "Member": {
                            var listDbTable = await DbMembers.Instance.GetMembersAsync ();
                            if (listDbTable == null) { errorCount++; }
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "Message": {
                            var listDbTable = await DbMessages.Instance.GetMessagesAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "Prescription": {
                            var listDbTable = await DbPrescriptions.Instance.GetPrescriptionsAsync ();
                            if (listDbTable == null) { errorCount++; }
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "ReportedSymptom": {
                            var listDbTable = await DbReportedSymptoms.Instance.GetReportedSymptomsAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "SystemLog": {
                            var listDbTable = await DbSystemLogs.Instance.GetSystemLogsAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "Vaccination": {
                            var listDbTable = await DbVaccinations.Instance.GetVaccinationsAsync ();
                            if (listDbTable == null) { errorCount++; }
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable == null) { break; }
                            entryCount = listDbTable.Count;
                            break;
                        }
                        case "WinLicense": {
                            var listDbTable = await DbWinLicenses.Instance.GetWinLicensesAsync ();
                            isTableEmpty = listDbTable != null && listDbTable.Count == 0;
                            if (listDbTable != null && ! isTableEmpty) { jsonString = JsonConvert.SerializeObject (listDbTable); }
                            if (listDbTable != null) { entryCount = listDbTable.Count; }
                            break;
                        }
                    }
                    // Three outcomes per table: JSON produced means the file is written and "[N
                    // entries]" reported; zero rows gives "is empty" and no file; a null list
                    // gives "an error was encountered". Example: zero vaccinations give
                    // "Vaccination Table is empty." and no Vaccination file.
                    if (! string.IsNullOrEmpty (jsonString)) {
                        await AppFile.SaveTextAsync (jsonString, fileName);
                        tableNamesDic[tableName] = $"{tableName} Table [{entryCount} entries] successfully saved to {fileName}";
                    }
                    else {
                        if (isTableEmpty) {
                            tableNamesDic[tableName] = $"{tableName} Table is empty.";
                        }
                        else {
                            tableNamesDic[tableName] = $"{tableName} Table: an error was encountered.";
                        }
                    }
                }
                // display
                foreach (string tableName in tableNameList) {
                    // Each status goes to the label named after its table. A table added to
                    // tableNameList also needs a case here and its own label, or its status is
                    // never shown.
                    switch (tableName) {
                        case "ActivationCode": ActivationCodeLabel.Text = tableNamesDic[tableName]; break;
                        case "AilmentCode": AilmentCodeLabel.Text = tableNamesDic[tableName]; break;
                        case "AssessmentNote": AssessmentNoteLabel.Text = tableNamesDic[tableName]; break;
                        case "ClinicalSymptom": ClinicalSymptomLabel.Text = tableNamesDic[tableName]; break;
                        case "EventLog": EventLogLabel.Text = tableNamesDic[tableName]; break;
                        case "HealthCenter": HealthCenterLabel.Text = tableNamesDic[tableName]; break;
                        case "Medicine": MedicineLabel.Text = tableNamesDic[tableName]; break;
                        case "Member": MemberLabel.Text = tableNamesDic[tableName]; break;
                        case "Message": MessageLabel.Text = tableNamesDic[tableName]; break;
                        case "Prescription": PrescriptionLabel.Text = tableNamesDic[tableName]; break;
                        case "ReportedSymptom": ReportedSymptomLabel.Text = tableNamesDic[tableName]; break;
                        case "SystemLog": SystemLogLabel.Text = tableNamesDic[tableName]; break;
                        case "Vaccination": VaccinationLabel.Text = tableNamesDic[tableName]; break;
                        case "WinLicense": WinLicenseLabel.Text = tableNamesDic[tableName]; break;
                    }
                }
            }

            // The panels are swapped back only after the activity scope has been disposed at the
            // end of the using block.
            BusyIndicatorDumpRestorePanel.IsVisible = false;
            StatusMessagesGrid.IsVisible = true;
        }

        // --------------

        async Task ShowMembers (Member listItem = null, bool showActivityIndicator = true) {
            // Reloads the member list. When listItem is given, that member is deleted first and
            // the label says the list is being updated. The list is rebuilt from a fresh fetch,
            // newest enrolment first, and memberListing is replaced so the tap and select-all
            // handlers count these rows.
            MembersListView.IsVisible = false;
            BusyIndicatorMemberPanel.IsVisible = true;

            using (new ActivityIndicatorScope (BusyIndicatorMember, showActivityIndicator, delayTime: 1000)) {
                if (listItem != null) {
                    ThsMemberLabel.Text = "Please wait while updating Members list ...";
                    // Deleting before the fetch means the reloaded list already lacks the removed
                    // member.
                    await DbMembers.Instance.DeleteMemberAsync (listItem);
                }
                else if (showActivityIndicator) {
                    ThsMemberLabel.Text = "Please wait while checking for Members list ...";
                }
                var members = await DbMembers.Instance.GetMembersAsync ();
                // memberListing is also replaced by ShowSupportRequests, so it always holds the
                // rows of whichever list was loaded last.
                memberListing = new List<ListViewCheckBox> ();
                ViewModel.MembersCollection = new ObservableCollection<AdminPageViewModel.MembersViewModel> ();
                await Task.Delay (1000);    // let user see the highlight on Member tab for a while
                // A null result is reported as no network and zero rows as an empty table; in both
                // cases the list view is still shown, bound to the empty collection.
                if (members == null) {
                    await DisplayAlert (AppStrings.AppName, $"There seem to be no network connection.{"\n"}{"\n"}No data items found.", AppStrings.OK);
                }
                else if (members.Count == 0) {
                    ThsMemberLabel.Text = "There are no entries in Members list.";
                    await DisplayAlert (AppStrings.AppName, "There are no entries in Members list.", AppStrings.OK);
                }
                else {
                    // Gender 0 becomes "F" and any other value "M". Full name and address join
                    // three parts with single spaces, so an empty second name leaves two spaces
                    // between first and last name.
                    foreach (var item in members.OrderByDescending (m => m.EnrolledDateTime)) {
                        ViewModel.MembersCollection.Add (new AdminPageViewModel.MembersViewModel {
                            MemberObject = item,
                            EnrolledDateTime = item.EnrolledDateTime,
                            UserName = item.UserName,
                            MemberId = item.MemberId,
                            Email = item.Email,
                            TelNumber = item.TelNumber,
                            FullName = $"{item.FirstName} {item.SecondName} {item.LastName}",
                            Gender = item.Gender == 0 ? "F" : "M",
                            IsMemberActive = item.IsMemberActive,
                            Address = $"{item.CityOrTown} {item.District} {item.Region}",
                        });
                    }
                    // The member rows become the shared memberListing, which the tap and
                    // select-all handlers walk.
                    memberListing.AddRange (ViewModel.MembersCollection);
                    ThsMemberLabel.Text = $"List of Members [{members.Count} members]";
                    // Removing before adding keeps exactly one ItemTapped subscription however
                    // often the list is reloaded. With two subscriptions a tap would toggle the
                    // row twice and leave it unchanged.
                    MembersListView.ItemTapped -= MembersListView_ItemTapped;
                    MembersListView.ItemTapped += MembersListView_ItemTapped;
                }
                MembersListView.ItemsSource = ViewModel.MembersCollection;
                BusyIndicatorMemberPanel.IsVisible = false;
                MembersListView.IsVisible = true;
            }
        }

        /// <summary>
        /// Routes a context-menu click by comparing the parameter's ToString() with "Member";
        /// anything else is treated as a support-request item. Each handler then checks the
        /// parameter's type and ignores a mismatch.
        /// </summary>
        void ContextMenu_Clicked (object sender, EventArgs e) {
            if (! (sender is MenuItem menu)) return;

            if (menu.CommandParameter.ToString () == "Member") {
                ContextCommadMemberItems (menu);
            }
            else {
                ContextCommadSupportRequestItems (menu);
            }
        }

        /// <summary>
        /// Picks the action by the menu text prefix: "location", "edit" or "delete". Deletion asks
        /// for confirmation and then reloads the list with the activity indicator shown.
        /// </summary>
        async void ContextCommadMemberItems (MenuItem menuObj) {
            if (!(menuObj.CommandParameter is AdminPageViewModel.MembersViewModel memberItem)) return;

            if (menuObj.Text.StartsWith ("location")) {
                await ShowMemberLocation (memberItem.MemberObject);
            }
            else if (menuObj.Text.StartsWith ("edit")) {
                await EditMemberDetails (memberItem.MemberObject);
            }
            else if (menuObj.Text.StartsWith ("delete")) {
                bool isOk = await DisplayAlert (AppStrings.AppName, "Are you sure to delete a Member?",
                    AppStrings.OK, AppStrings.Cancel);
                if (!isOk) return;
                await DbMembers.Instance.DeleteMemberAsync (memberItem.MemberObject);
                await ShowMembers ();
            }
        }

        /// <summary>
        /// A latitude of exactly 0 is taken as no recorded location, so such a member always gets
        /// the alert instead of the map. The map label uses only the first and second names.
        /// </summary>
        async Task ShowMemberLocation (Member member) {
            if (member.LocationLatitude == 0) {
                var dispName = member.FirstName + " " + member.SecondName + " " + member.LastName;
                await DisplayAlert ($"Location for {member.FirstName} {member.SecondName} {member.LastName}",
                    $"There is no location info for {dispName}. " +
                    $"This is possible if the user has denied Location permission for the App.", AppStrings.OK);
                return;
            }
            await Utils.ShowOnMap (member.LocationLatitude, member.LocationLongitude, member.FirstName + " " + member.SecondName);
        }

        /// <summary>
        /// Edit mode hides the list header and shows the edit panel bound to this member. The row
        /// holds the same Member instance, so edits change it directly; they reach the database
        /// only when MembersEditButton_Clicked handles a parameter ending in "save".
        /// </summary>
        async Task EditMemberDetails (Member member) {
            member.IsMemberActive = true;  // will make a Save button visible!
            // Binding the edit panel (not the page, whose other tabs bind to the view model) to the
            // member lets the edit fields show and change its properties directly.
            MembersEditScrollView.BindingContext = member;
            MembersListHeaderGrid.IsVisible = false;
            MembersEditScrollView.IsVisible = true;
        }

        /// <summary>
        /// A parameter starting with "refresh" returns to list mode, refreshes the header image and
        /// reloads. A parameter ending in "member" goes to ButtonCommadMemberItems, which matches
        /// on its prefix. Any other parameter does nothing.
        /// </summary>
        async void MembersListButton_Clicked (object sender, EventArgs e) {
            if (!(sender is Button btn)) return;

            var commandParam = btn.CommandParameter.ToString ();
            if (commandParam.StartsWith ("refresh")) {
                MembersListHeaderGrid.IsVisible = true;
                MembersEditScrollView.IsVisible = false;
                // The header image is set from the flag before reloading, since
                // TabbedPage_Appearing may have cleared that flag.
                MemberCheckBoxImage.Source = CheckBoxSelection.ItemSelectionImage;
                await ShowMembers ();
                return;
            }
            if (commandParam.EndsWith ("member")) {
                ButtonCommadMemberItems (commandParam);
            }
        }

        /// <summary>
        /// Three operations chosen by prefix: "delete" removes the checked rows after confirmation,
        /// "save" writes the whole Member table to a JSON file, "restore" loads a Member file
        /// through RestoreDatabaseTable.
        /// </summary>
        async void ButtonCommadMemberItems (string commandParam) {
            if (commandParam.StartsWith ("delete")) {
                var membersForDeletion = new List<Member> ();
                // Selection comes from each row's IsSelected, set by row taps or by the header
                // check box.
                foreach (var item in ViewModel.MembersCollection) {
                    if (item.IsSelected) { membersForDeletion.Add (item.MemberObject); }
                }
                // With nothing selected the admin only gets an alert. Otherwise the count is
                // shown, e.g. "3 items(s) will be deleted", and Cancel stops before any deletion.
                if (membersForDeletion.Count > 0) {
                    bool isOk = await DisplayAlert (AppStrings.AppName, $"{membersForDeletion.Count} items(s) will be deleted and this step cannot be undone." +
                        "\n\nProceed to delete?", AppStrings.OK, AppStrings.Cancel);
                    if (!isOk) { return; }
                }
                else {
                    await DisplayAlert (AppStrings.AppName, "No item(s) selected!", AppStrings.OK);
                    return;
                }
                // Deletions are awaited one at a time, and the list is then reloaded from the
                // database so it shows what actually remains.
                foreach (var item in membersForDeletion) {
                    await DbMembers.Instance.DeleteMemberAsync (item);
                }
                await ShowMembers ();
            }
            else if (commandParam.StartsWith ("save")) {
                // This name uses UTC, where the table dump uses local time, and joins with a
                // hyphen, so the table-dump restore, which needs an underscore in the name,
                // rejects it. The member restore does not read the name because it fixes the table
                // to Member.
                var fileName = $"Member-{DateTime.UtcNow.ToString ("yyMMdd-HHmmss-ff")}.json";
                // The success text is the default and is replaced only on the three failure paths
                // below.
                string msg = $"Successfully persisted to file {fileName}.";
                BusyIndicatorMemberPanel.IsVisible = true;
                MembersListView.IsVisible = false;
                using (new ActivityIndicatorScope (BusyIndicatorMember, show: true, delayTime: 1000)) {
                    try {
                        List<Member> listDbTable = await DbMembers.Instance.GetMembersAsync ();
                        // Without members nothing is saved; the alert below tells why, after the
                        // list is shown again.
                        if (listDbTable == null) {
                            msg = "There seems to be no network connection.";
                        }
                        else if (listDbTable.Count == 0) {
                            msg = "No items were returned from the database.";
                        }
                        else {
                            await AppFile.SaveTextAsync (JsonConvert.SerializeObject (listDbTable), fileName);
                        }
                    }
                    catch (Exception exc) {
                        // Any exception from fetching, serializing or writing ends here, and its
                        // message is shown in the same alert.
                        msg = "Failed to save: " + exc.Message;
                    }
                    BusyIndicatorMemberPanel.IsVisible = false;
                    MembersListView.IsVisible = true;
                    await DisplayAlert (AppStrings.AppName, msg, AppStrings.OK);
                }
            }
            else if (commandParam.StartsWith ("restore")) {
                // Member restore skips the file-name check and treats the chosen file as a list of
                // members.
                await RestoreDatabaseTable (true);
            }
        }

        /// <summary>
        /// Action the support request.
        /// </summary>
        /// <param name="supportRequestMessage">Support request message.</param>
        /// <returns></returns>
        async Task ActionSupportRequest(Message supportRequestMessage)
        {
            // Dispatches on the request's MessageSubject. Each handler returns true when it
            // carried the request out, and only then is the request message deleted; a subject
            // with no case leaves delete false, so the request stays listed.
            bool delete = false;

            // Subjects are matched exactly and case-sensitively; they are the text after the dash
            // in the support list's type column.
            switch (supportRequestMessage.MessageSubject)
            {
                case "RequestWindowsLicensing":
                    {
                        delete = await SetWindowsLicensing(supportRequestMessage);
                    }
                    break;

                case "RequestClinicalAccess":
                    {
                        // The two clinical requests differ only in the permission flag OR-ed into
                        // the member's PermissionFlags.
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
            // Registers a one-year Windows license from the request: licensee id, name and device
            // id come from the message's command fields, while the device-info string is built
            // from App's static values. The license flag in AppSettings is then refreshed from
            // CheckForWinLicense, and the alert reports that flag.
            await PleaseWait.Start("Trying to Register the License");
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

            // A null result from CheckForWinLicense counts as not licensed through ?. and ??
            // false.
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

            // The caller deletes the request whenever this save result is true, whatever the
            // license check above reported.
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

        /// <summary>
        /// Toggles the tapped support-request row and keeps the header check box in step: it is set
        /// only when every row in memberListing is selected. Example: with three rows and two
        /// selected, tapping the third gives 3 of 3 and sets the header; tapping any row again
        /// gives 2 of 3 and clears it.
        /// </summary>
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

            // Clearing the selection removes the ListView highlight, so only the check image marks
            // a row as chosen.
            listView.SelectedItem = null;
            int noSelectedCount = 0;
            // Items that are not ListViewCheckBox rows are ignored.
            var item = e.Item as ListViewCheckBox;

            if (item == null)
            {
                return;
            }

            item.IsSelected = !item.IsSelected;

            // Select check box must select all only if all check boxes are selected.
           
            foreach (var selectedItem in memberListing)
            {
                if (selectedItem.IsSelected==true)
                    {
                    noSelectedCount++;
                   }
                
            
            }
            if (memberListing.Count == noSelectedCount)
            {
                CheckBoxSelection.IsSelected = true;
            }
            else
            {
                CheckBoxSelection.IsSelected = false;
            }
            // MemberCheckBoxImage is the header image that both the member and support-request
            // handlers update.
            MemberCheckBoxImage.Source = CheckBoxSelection.ItemSelectionImage;

        }

        /// <summary>
        /// Adds one permission bit to the member's PermissionFlags with a bitwise OR, so existing
        /// bits are kept. A missing member or a failed save shows the general error and returns
        /// false, which leaves the request in place; on success a MemberPermissionSetting log entry
        /// names the flag and has the member as subject.
        /// </summary>
        async Task<bool> SetPermissionToClinician(int memberId, PermissionFlag permissionFlags, string messageGuid)
        {
            bool isOk = false;
            Member member = await DbMembers.Instance.GetMemberByIdAsync(memberId);

            if (member != null)
            {
                // Example: OR-ing a flag whose bit is already set leaves the value as it was, so
                // granting the same access twice changes nothing.
                member.PermissionFlags |= (long)permissionFlags;

                isOk = await DbMembers.Instance.SaveMemberAsync(member, false);
            }

            if (isOk)
            {
                await this.DisplayAlert(AppStrings.AppName, AppStrings.SuccessCliniciansDashboard, AppStrings.OK);

                var datetimenow = DateTime.Now;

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

            var hash = BCrypt.Net.BCrypt.HashPassword("Pa$$w0rd");
            bool isMatch = BCrypt.Net.BCrypt.Verify("Pa$$w0rd", hash, hashType: HashType.SHA384);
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

            // Only the assessment note table has a test, so any other table is reported untested
            // rather than with that table's result.
            if (tableName != "AssessmentNote")
                return "not tested";

            var items = await DbAssessmentNotes.Instance.GetAssessmentNotesAsync();

            var dataToTest = new AssessmentNote()
            {
                SummaryText = "Summary Text",
                SubjectId = 111111111,
                AssessorId = 111111111,
                CreatedAt = now,
                AssessedAtBy = now.ToString("yy-MM-dd HH-mm") + " by ABC"
            };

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

                    if (result.FileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) ||
                        result.FileName.EndsWith("png", StringComparison.OrdinalIgnoreCase))
                    {
                        var stream1 = await result.OpenReadAsync();

                        var image1 = ImageSource.FromStream(() => stream1);

                        return;
                    }

                    var stream = await result.OpenReadAsync();

                    using (stream)
                    {
                        var buffer = new byte[stream.Length];

                        await stream.ReadAsync(buffer, 0, (int)stream.Length);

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

        /// <summary>
        /// Same toggle-and-count logic as the support-request handler, but only while the current
        /// tab's title starts with "Member"; on any other tab the tap just clears the ListView
        /// selection.
        /// </summary>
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

            if (CurrentPage.Title.StartsWith("Member"))
            {
                var selectedMember = e.Item as ListViewCheckBox;
               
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


         /// <summary>
         /// Header check box: toggles the select-all flag. On the Member tab it also refreshes the
         /// header image and gives every row in memberListing the new value; on other tabs only the
         /// flag changes.
         /// </summary>
         void CheckBox_Tapped(object sender, EventArgs e)
        {
            CheckBoxSelection.IsSelected = !CheckBoxSelection.IsSelected;
            
            if (CurrentPage.Title.StartsWith("Member"))
            {
                MemberCheckBoxImage.Source = CheckBoxSelection.ItemSelectionImage;
                foreach (var selectedItem in memberListing)
                {
                    selectedItem.IsSelected = CheckBoxSelection.IsSelected;
                }
            }
        }

		//
		// Database Update/Initialise Methods
		private async Task RestoreDatabaseTable(bool isMemberTable = false)
		{
			// Loads one table's JSON list from a picked file and saves each row through that
			// table's database class, counting the saves that succeed. A cancelled pick ends
			// quietly. The admin must confirm before anything is written, and a file that yields
			// no rows or names an unknown table stops with an alert before any save.
			var fileResult = await FilePicker.PickAsync();
			if (fileResult == null)
			{
				return;
			}

			string tableName = string.Empty;
			if (isMemberTable)
			{
				tableName = "Member";
			}
			else
			{
				// The table name is expected before the first underscore in the file name.
				if (!fileResult.FileName.Contains("_"))
				{
					// A file without an underscore is rejected before it is even read.
					await DisplayAlert(AppStrings.AppName, "Cannot tell Table Name from the file.\nDelimiter '_' is expected in the file name.", AppStrings.OK);
					return;
				}

				// The table name is everything before the first underscore, matching the dump
				// names, so a file named "Medicine_" plus a timestamp restores into Medicine. The
				// switch below is case-sensitive, so "medicine_..." falls to the default case.
				tableName = fileResult.FileName.Split('_')[0];
			}

			string jsonStr;

			// The stream is disposed when the block ends, before the confirmation dialog is shown.
			using (var stream = await fileResult.OpenReadAsync())
			{
				byte[] bytes = new Byte[stream.Length];
				await stream.ReadAsync(bytes, 0, (int)stream.Length);
				jsonStr = Encoding.UTF8.GetString(bytes);
			}

			// The confirmation comes after reading but before parsing, so Cancel leaves the
			// database untouched.
			if (!await DisplayAlert(AppStrings.AppName, "This action will modify the remote database and only intended to initialise new database table.\n\nAre you sure to proceed?", AppStrings.OK, AppStrings.Cancel))
			{
				return;
			}

			// Only the list for the chosen table gets filled; the others stay null and are never
			// read, because the save step below branches on the same tableName.
			int itemsCount = 0;
			List<ActivationCode> lstActivationCode = null;
			List<AilmentCode> lstAilmentCode = null;
			List<AssessmentNote> lstAssessmentNote = null;
			List<ClinicalSymptom> lstClinicalSymptom = null;
			List<EventLog> lstEventLog = null;
			List<HealthCenter> lstHealthCenter = null;
			List<Medicine> lstMedicine = null;
			List<Member> lstMember = null;
			List<Message> lstMessage = null;
			List<Prescription> lstPrescription = null;
			List<ReportedSymptom> lstReportedSymptom = null;
			List<SystemLog> lstSystemLog = null;
			List<Vaccination> lstVaccination = null;
			List<WinLicense> lstWinLicense = null;

			// Each case parses the JSON as a list of that table's model; a null result or an empty
			// array counts as failure. Malformed JSON makes JsonConvert throw, and this method
			// does not catch it.
			switch (tableName)
			{
				case "ActivationCode":
					lstActivationCode = JsonConvert.DeserializeObject<List<ActivationCode>>(jsonStr);
					if (lstActivationCode == null || lstActivationCode.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstActivationCode.Count;
					break;
				case "AilmentCode":
					lstAilmentCode = JsonConvert.DeserializeObject<List<AilmentCode>>(jsonStr);
					if (lstAilmentCode == null || lstAilmentCode.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstAilmentCode.Count;
					break;
				case "AssessmentNote":
					lstAssessmentNote = JsonConvert.DeserializeObject<List<AssessmentNote>>(jsonStr);
					if (lstAssessmentNote == null || lstAssessmentNote.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstAssessmentNote.Count;
					break;
				case "ClinicalSymptom":
					lstClinicalSymptom = JsonConvert.DeserializeObject<List<ClinicalSymptom>>(jsonStr);
					if (lstClinicalSymptom == null || lstClinicalSymptom.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstClinicalSymptom.Count;
					break;
				case "EventLog":
					lstEventLog = JsonConvert.DeserializeObject<List<EventLog>>(jsonStr);
					if (lstEventLog == null || lstEventLog.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstEventLog.Count;
					break;
				case "HealthCenter":
					lstHealthCenter = JsonConvert.DeserializeObject<List<HealthCenter>>(jsonStr);
					if (lstHealthCenter == null || lstHealthCenter.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstHealthCenter.Count;
					break;
				case "Medicine":
					lstMedicine = JsonConvert.DeserializeObject<List<Medicine>>(jsonStr);
					if (lstMedicine == null || lstMedicine.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstMedicine.Count;
					break;
				case "Member":
					lstMember = JsonConvert.DeserializeObject<List<Member>>(jsonStr);
					if (lstMember == null || lstMember.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstMember.Count;
					break;
				case "Message":
					lstMessage = JsonConvert.DeserializeObject<List<Message>>(jsonStr);
					if (lstMessage == null || lstMessage.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstMessage.Count;
					break;
				case "Prescription":
					lstPrescription = JsonConvert.DeserializeObject<List<Prescription>>(jsonStr);
					if (lstPrescription == null || lstPrescription.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstPrescription.Count;
					break;
				case "ReportedSymptom":
					lstReportedSymptom = JsonConvert.DeserializeObject<List<ReportedSymptom>>(jsonStr);
					if (lstReportedSymptom == null || lstReportedSymptom.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstReportedSymptom.Count;
					break;
				case "SystemLog":
					lstSystemLog = JsonConvert.DeserializeObject<List<SystemLog>>(jsonStr);
					if (lstSystemLog == null || lstSystemLog.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstSystemLog.Count;
					break;
				case "Vaccination":
					lstVaccination = JsonConvert.DeserializeObject<List<Vaccination>>(jsonStr);
					if (lstVaccination == null || lstVaccination.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstVaccination.Count;
					break;
				case "WinLicense":
					lstWinLicense = JsonConvert.DeserializeObject<List<WinLicense>>(jsonStr);
					if (lstWinLicense == null || lstWinLicense.Count == 0)
					{
						await DisplayAlert(AppStrings.AppName, "Failed to extract a Json Object.", AppStrings.OK);
						return;
					}
					itemsCount = lstWinLicense.Count;
					break;
				default:
					// An unknown prefix, including a known table in other capitalisation, ends
					// here without writing anything.
					await DisplayAlert(AppStrings.AppName, string.Format("Table '{0}' is not in backend database.", tableName), AppStrings.OK);
					return;
			}

			// The indicator and panels depend on the caller: the Members tab's when restoring
			// members, the tables tab's otherwise.
			var busyIndicatorRunning = isMemberTable ? BusyIndicatorMember : BusyIndicatorDumpRestore;
			if (isMemberTable)
			{
				BusyIndicatorMemberPanel.IsVisible = true;
				MembersListView.IsVisible = false;
			}
			else
			{
				BusyIndicatorDumpRestorePanel.IsVisible = true;
				StatusMessagesGrid.IsVisible = false;
			}

			int insertCount = 0;
			using (var iBusy = new ActivityIndicatorScope(busyIndicatorRunning, true, 1000))
			{
				// Every branch sets each row's Id to 0 before saving it and counts only saves that
				// return true; a failed row does not stop the rest.
				if (tableName == "ActivationCode")
				{
					foreach (var o in lstActivationCode)
					{
						o.Id = 0;
						if (await DbActivationCodes.Instance.SaveActivationCodeAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "AilmentCode")
				{
					foreach (var o in lstAilmentCode)
					{
						o.Id = 0;
						if (await DbAilmentCodes.Instance.SaveAilmentCodeAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "AssessmentNote")
				{
					foreach (var o in lstAssessmentNote)
					{
						o.Id = 0;
						if (await DbAssessmentNotes.Instance.SaveAssessmentNoteAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "ClinicalSymptom")
				{
					foreach (var o in lstClinicalSymptom)
					{
						o.Id = 0;
						if (await DbClinicalSymptoms.Instance.SaveClinicalSymptomAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "EventLog")
				{
					foreach (var o in lstEventLog)
					{
						o.Id = 0;
						if (await DbEventLogs.Instance.SaveEventLogAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "HealthCenter")
				{
					foreach (var o in lstHealthCenter)
					{
						o.Id = 0;
						if (await DbHealthCenters.Instance.SaveHealthCenterAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "Medicine")
				{
					foreach (var o in lstMedicine)
					{
						o.Id = 0;
						if (await DbMedicines.Instance.SaveMedicineAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "Member")
				{
					foreach (var o in lstMember)
					{
						o.Id = 0;
						if (await DbMembers.Instance.SaveMemberAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "Message")
				{
					foreach (var o in lstMessage)
					{
						o.Id = 0;
						if (await DbMessages.Instance.SaveMessageAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "Prescription")
				{
					foreach (var o in lstPrescription)
					{
						o.Id = 0;
						if (await DbPrescriptions.Instance.SavePrescriptionAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "ReportedSymptom")
				{
					foreach (var o in lstReportedSymptom)
					{
						o.Id = 0;
						if (await DbReportedSymptoms.Instance.SaveReportedSymptomAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "SystemLog")
				{
					foreach (var o in lstSystemLog)
					{
						o.Id = 0;
						if (await DbSystemLogs.Instance.SaveSystemLogAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "Vaccination")
				{
					foreach (var o in lstVaccination)
					{
						o.Id = 0;
						if (await DbVaccinations.Instance.SaveVaccinationAsync(o, true))
						{
							insertCount++;
						}
					}
				}
				else if (tableName == "WinLicense")
				{
					foreach (var o in lstWinLicense)
					{
						o.Id = 0;
						if (await DbWinLicenses.Instance.SaveWinLicenseAsync(o, true))
						{
							insertCount++;
						}
					}
				}

				// Panels are restored inside the using block, before the activity scope is
				// disposed.
				if (isMemberTable)
				{
					BusyIndicatorMemberPanel.IsVisible = false;
					MembersListView.IsVisible = true;
				}
				else
				{
					BusyIndicatorDumpRestorePanel.IsVisible = false;
					StatusMessagesGrid.IsVisible = true;
				}
			}

			// Example: a file of 42 rows with 40 successful saves reports "Updated 40 of 42
			// items."
			if (insertCount == itemsCount)
			{
				await DisplayAlert(AppStrings.AppName, string.Format("Successfully updated all {0} items.", insertCount), AppStrings.OK);
			}
			else
			{
				await DisplayAlert(AppStrings.AppName, string.Format("Some updates failed: Updated {0} of {1} items.", insertCount, itemsCount), AppStrings.OK);
			}

			if (isMemberTable)
			{
				// Member restores reload the member list so the new rows show.
				await ShowMembers(null, true);
			}
		}

		//
		// Member Access Methods
		//
		private async void MembersEditButton_Clicked(object sender, EventArgs e)
        {
			var btnObj = sender as Button;
			if (btnObj == null)
			{
				return;
			}
			// Button parameters are matched by suffix: one ending in "save" saves the member first,
			// and one ending in "save" or "cancel" closes the edit view.
			string action = btnObj.CommandParameter.ToString();
			if (action.EndsWith("save"))
			{
				// The BindingContext is the Member set by EditMemberDetails, already carrying any
				// edits made through the panel's bindings; the failure message appears when the
				// save returns false.
				bool isSaved = await DbMembers.Instance.SaveMemberAsync(MembersEditScrollView.BindingContext as Member);
				await DisplayAlert(AppStrings.AppName, isSaved ? "Member details have been saved." : "Saving the member details has failed. Please try in a while.", AppStrings.OK);
			}
			if (action.EndsWith("cancel") || action.EndsWith("save"))
			{
				MembersListHeaderGrid.IsVisible = true;
				MembersEditScrollView.IsVisible = false;
				return;
			}
		}

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var isActive = (MembersEditScrollView.BindingContext as Member).IsMemberActive;
        }

		//
		// Profile Switching based on Permission Methods
		//
		private async void Profile_Clicked(object sender, EventArgs e)
		{
			// Switch to a new profile user account in backgroud, which need a permission
			if (AppSettings.HasStartedAddingProfile)
			{
				// It is currently adding another profile.
				return;
			}

			await TestAndSwitchPerson();
		}

		private async Task TestAndSwitchPerson()
		{
			// This will check a collection of added members that has been made permissible for use by the initial/original member, which initial login details are stored in added members database table.
			var app = App.Instance;
			// The stored extra profiles go into App.Instance.AddedProfileList; with none stored,
			// nothing happens.
			app.AddedProfileList = await DbLocalAddedMembers.Instance.GetProfileItems();
			if (App.Instance.AddedProfileList == null || App.Instance.AddedProfileList.Count == 0)
			{
				return;
			}

			// choose the correct navigation which is based on the app mode as appropriate
			if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
			{
				// On UWP the switch page is pushed onto the navigation stack; elsewhere it is
				// reached through the Shell route "ProfileSwitchPage", which GoToAsync can only
				// find if that route is registered.
				await Navigation.PushAsync(new ProfileSwitchPage());
			}
			else
			{
				await Shell.Current.GoToAsync("ProfileSwitchPage");
			}
		}

		//
		// Database Operations
		//
		private async void ClinicalInitButton_Clicked(object sender, EventArgs e)
		{
			// Hides the commands grid while health centers, then clinical symptoms, are uploaded;
			// each result is stored in AppSettings so other code can tell whether that upload
			// succeeded. The completion alert appears whatever the two results were.
			CommandsGrid.IsVisible = false;
			BusyIndicatorCommandsPanel.IsVisible = true;
			using (var iBusy = new ActivityIndicatorScope(BusyIndicatorCommands, true, 1000))
			{
				AppSettings.IsHealthCentersUploaded = await Utils.UploadHealthCenters();
				AppSettings.IsSymptomsDataUploaded = await ClinicalSymptoms.Init(false, 100);
				await Task.Delay(1000);
			}
			BusyIndicatorCommandsPanel.IsVisible = false;
			CommandsGrid.IsVisible = true;
			await DisplayAlert(AppStrings.AppName, "Clinical database initialisation is done.", AppStrings.OK);
		}

		//
		// Process Support Request Methods
		//
		private async void SupportRequestButton_Clicked(object sender, EventArgs e)
		{
			var btnObj = sender as Button;
			if (btnObj == null)
			{
				return;
			}
			// "refresh" only reloads the list. Any other parameter goes to deletion: "deleteAll"
			// removes every request, anything else the selected ones.
			string action = btnObj.CommandParameter.ToString();
			if (action == "refresh")
			{
				// Reloading also rebuilds memberListing from the support requests.
				await ShowSupportRequests();
			}
			else
			{
				// Clean up Support Messages
				await DeleteSupportMessages(action == "deleteAll");
			}
		}

		/// <summary>
		/// GetAllSupportRequestsAsync runs in both branches, but only deleteAll deletes from its
		/// result; the other branch deletes the rows checked in
		/// ViewModel.AccessPermissionCollection. The list is reloaded afterwards either way.
		/// </summary>
		private async Task DeleteSupportMessages(bool deleteAll)
		{
			var items = await DbMessages.Instance.GetAllSupportRequestsAsync();
			if (deleteAll)
			{
				// Delete all support requests.
				foreach (var o in items)
				{
					await DbMessages.Instance.DeleteMessageAsync(o);
				}
			}
			else
			{
				// Delete the selected support requests.
				foreach (var o in ViewModel.AccessPermissionCollection.Where(x => x.IsSelected))
				{
					await DbMessages.Instance.DeleteMessageAsync(o.MessageObject);
				}
			}

			await ShowSupportRequests();
		}

		/// <summary>
		/// "action" runs ActionSupportRequest, which deletes the request itself on success, and the
		/// list is not reloaded here; "delete" removes the request without asking and then reloads.
		/// </summary>
		private async void ContextCommadSupportRequestItems(MenuItem menuObj)
		{
			var supportRequestItem = menuObj.CommandParameter as AdminPageViewModel.SupportRequestViewModel;
			if (supportRequestItem == null)
			{
				return;
			}
			if (menuObj.Text.StartsWith("action"))
			{
				await ActionSupportRequest(supportRequestItem.MessageObject);
			}
			else if (menuObj.Text.StartsWith("delete"))
			{
				await DbMessages.Instance.DeleteMessageAsync(supportRequestItem.MessageObject);
				await ShowSupportRequests();
			}
		}

		//
		// Maintenance Methods
		//
		private async void TidyUpSystemButton_Clicked(object sender, EventArgs e)
		{
			// Deletes reported symptoms that belong to no member, and assessed ones whose
			// assessment note no longer exists. Members come keyed so each report's AnonymizedId
			// can be looked up directly.
			var keyedMembers = await DbMembers.Instance.GetKeyedMembersAsync();
			// An empty member list means the members could not be fetched: nothing is deleted.
			if (keyedMembers.Count == 0)
			{
				await DisplayAlert(AppStrings.AppName, "No members were returned from the database.", AppStrings.OK);
				return;
			}
			var symptomItems = await DbReportedSymptoms.Instance.GetReportedSymptomsAsync();
			// Notes are keyed by AssessmentGuid; ToDictionary throws ArgumentException when two
			// notes share a guid, which stops the tidy-up before any deletion.
			var assessedItems = (from k in await DbAssessmentNotes.Instance.GetAssessmentNotesAsync() select k).ToDictionary(k => k.AssessmentGuid, v => v);

			int deletedCount = 0;
			// Example: a report whose AnonymizedId matches no member key is deleted; one from a
			// known member marked IsAssessed with an AssessmentLinkGuid matching no note is
			// deleted; an unassessed report from a known member is kept. Only successful deletions
			// are counted.
			foreach (var item in symptomItems.OrderByDescending(x => x.ReportedOn))
			{
				if (!keyedMembers.ContainsKey(item.AnonymizedId))
				{
					if (await DbReportedSymptoms.Instance.DeleteReportedSymptomAsync(item))
					{
						deletedCount++;
					}
				}

				// A report already deleted above is not deleted again.
				else if (item.IsAssessed)
				{
					// check if AssessmentLinkGuid is in Assessment table.
					if (!assessedItems.ContainsKey(item.AssessmentLinkGuid))
					{
						if (await DbReportedSymptoms.Instance.DeleteReportedSymptomAsync(item))
						{
							deletedCount++;
						}
					}
				}

			}

			if (deletedCount > 0)
			{
				await DisplayAlert(AppStrings.AppName, string.Format("{0} stray item(s) found and deleted.", deletedCount), AppStrings.OK);
			}
			else
			{
				await DisplayAlert(AppStrings.AppName, "No issues were found.", AppStrings.OK);
			}
		}

		//
		// Admin Page Label Command Handling
		//
		private async void LicenseRefreshButton_Clicked(object sender, EventArgs e)
		{
			// Update License Database items
			await ViewModel.RefreshLicenseItems();
		}

		/// <summary>
		/// Parameters are matched by suffix: "refresh" rereads the log file, "clear" writes a
		/// clearing entry through SaveLogText and rereads, "back" pops this page off the navigation
		/// stack.
		/// </summary>
		private async void AppLogsListButton_Clicked(object sender, EventArgs e)
		{
			var btnObj = sender as Button;
			if (btnObj == null)
			{
				return;
			}
			string action = btnObj.CommandParameter.ToString();
			if (action.EndsWith("refresh"))
			{
				await ShowAppLogs();
			}
			else if (action.EndsWith("clear"))
			{
				// Remove the log file and create a new one
				AppFile.SaveLogText("AppLogsClear", "App logs cleared by deleting.", "I", true);
				await ShowAppLogs();
			}
			else if (action.EndsWith("back"))
			{
				// Return back to previous (admin) page.
				await Navigation.PopAsync();
			}
		}

		private async Task ShowAppLogs()
		{
			// Each log line is split on "|" and kept only when it gives exactly four parts: time,
			// tag, description and severity, in that order; lines with any other count are
			// skipped. Descending mode simply walks the lines in reverse.
			var logLines = AppFile.ReadLogLines();
			List <LocalAppLog> lstLocalAppLogs = new List<LocalAppLog>();

			if (AppSettings.IsLogDisplayDescending)
			{
				foreach (var item in logLines.Reverse<string>())
				{
					var parts = item.Splits("|");
					if (parts.Length == 4)
					{
						lstLocalAppLogs.Add(new LocalAppLog { LogDateTime = parts[0], 
							LogTagName = parts[1], LogDescription = parts[2], LogSeverity = parts[3]});
					}
				}
			}
			else
            {
				foreach (var item in logLines)
				{
					var parts = item.Splits("|");
					if (parts.Length == 4)
					{
						lstLocalAppLogs.Add(new LocalAppLog
						{
							LogDateTime = parts[0],
							LogTagName = parts[1],
							LogDescription = parts[2],
							LogSeverity = parts[3]
						});
					}
				}
			}
			// ItemsSource gets a plain List, so each refresh builds and assigns a new one instead
			// of changing the old.
			ThsListViewAppLogs.ItemsSource = lstLocalAppLogs;
		}

        private void LogDisplayReverse_CheckChanged(object sender, CheckedChangedEventArgs e)
        {
			// Only the setting changes; the list keeps its order until ShowAppLogs runs again.
			AppSettings.IsLogDisplayDescending = e.Value;
        }

        //
        // Support Request Support Methods
        //
        private async Task ShowSupportRequests()
		{
			// Start...
			SupportRequestListView.IsVisible = false;
			// Reloads support requests: hides the list and delete buttons, fetches every request,
			// rebuilds AccessPermissionCollection newest first and replaces memberListing with
			// these rows, then shows the list again.
			BusyIndicatorSupportRequestPanel.IsVisible = true;
			DeleteSelectedSupportRequestsButton.IsVisible = false;
			DeleteAllSupportRequestsButton.IsVisible = false;
			using (var iBusy = new ActivityIndicatorScope(BusyIndicatorSupportRequest, true, 1000))
			{
				SupportRequestLabel.Text = "Please wait while checking for posted Support Requests ...";
				var messages = await DbMessages.Instance.GetAllSupportRequestsAsync();

				ViewModel.AccessPermissionCollection = new ObservableCollection<AdminPageViewModel.SupportRequestViewModel>();
				// Replacing the shared memberListing here means the member tab's select-all now
				// counts support-request rows until the member list is reloaded.
				memberListing = new List<ListViewCheckBox>();

				await Task.Delay(1000);
				// On a null result the label keeps its "Please wait" text, because only the other
				// branch updates it; an empty result shows "[0 items]".
				if (messages == null)
				{
					await DisplayAlert(AppStrings.AppName, "No data items found.\n\nThis could be due to network connection problem.", AppStrings.OK);
				}
				else
				{
					foreach (var o in messages.OrderByDescending(x => x.CreatedAt))
					{
						// The type column shows "{MessageType} - {MessageSubject}", and the
						// subject part is what ActionSupportRequest switches on. The health center
						// column comes from MessageCmdExtraStr and the device id from
						// MessageCmdParamStr.
						ViewModel.AccessPermissionCollection.Add(new AdminPageViewModel.SupportRequestViewModel
						{
							MessageObject = o,
							SupportRequestType = string.Format("{0} - {1}", o.MessageType, o.MessageSubject),
							SupportRequestInfo = o.MessageBody,
							MemberIdFrom = o.MemberIdFrom,
							DateTimeRequestPosted = o.CreatedAt,
							RequestedHealthCenterId = o.HealthCenterId,
							HealthCenter = o.MessageCmdExtraStr,
							SupportRequestFrom = o.MessageFrom,
							AppVersionString = o.MessageTag,
							DeviceId = o.MessageCmdParamStr
						});
					}

					memberListing.AddRange(ViewModel.AccessPermissionCollection);
					SupportRequestLabel.Text = string.Format("List of Support Request [{0} items]", messages.Count);

					// Same remove-then-add pattern as the member list, keeping one ItemTapped
					// subscription across reloads.
					SupportRequestListView.ItemTapped -= SupportRequestListView_ItemTapped;
					SupportRequestListView.ItemTapped += SupportRequestListView_ItemTapped;

				}

				// Stop...
				BusyIndicatorSupportRequestPanel.IsVisible = false;
				SupportRequestListView.ItemsSource = ViewModel.AccessPermissionCollection;
				SupportRequestListView.IsVisible = true;
				// Both delete buttons show only when at least one request is listed.
				DeleteSelectedSupportRequestsButton.IsVisible = ViewModel.AccessPermissionCollection.Count > 0;
				DeleteAllSupportRequestsButton.IsVisible = ViewModel.AccessPermissionCollection.Count > 0;
			}
		}

        internal class MessageInfo
        {
            internal string Message { get; set; }
            internal int Count { get; set; }
        };

        static Random rand = new Random();

        /// <summary>
        /// Sets the grid column and one binding, then returns the same view so it can sit directly
        /// in a Children collection initializer.
        /// </summary>
        static View PlaceInColumn(View view, int column, BindableProperty property, BindingBase binding)
        {
            Grid.SetColumn(view, column);
            view.SetBinding(property, binding);
            return view;
        }

        private sealed partial class LicenseItemTemplate
        {
            internal object[] parentValues;

            /// <summary>
            /// Builds one license row: a tappable grid whose tap runs ListItemTapped on the nearest
            /// ancestor binding context of type AdminPageViewModel, with the row item as parameter,
            /// plus a check box and five labels bound to WinLicense properties.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var tapGesture = new TapGestureRecognizer( )
                {
                    NumberOfTapsRequired = 1
                };
                tapGesture.SetBinding( TapGestureRecognizer.CommandProperty,
                    new Binding( "ListItemTapped", source: new RelativeBindingSource( RelativeBindingSourceMode.FindAncestorBindingContext, typeof( AdminPageViewModel ) ) ) );
                tapGesture.SetBinding( TapGestureRecognizer.CommandParameterProperty, new Binding( "." ) );

                // Columns: two empty 6-unit edges, a 32-unit check box column, and star columns
                // 0.2, 0.1, 0.3, 0.3 and 0.1, which add up to 1.0. Example: a row 444 units wide
                // leaves 400 after the fixed columns, so the device id and device info columns get
                // 120 each.
                var grid =
                new Grid
                {
                    RowSpacing        = 1,
                    Margin            = new Thickness( 0, 6, 0, 6 ),
                    Padding           = new Thickness( 0 ),
                    BackgroundColor   = Color.PowderBlue,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers =
                    {
                        tapGesture
                    },

                    ColumnDefinitions = 
                    { 
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "6"    ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "32"   ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "0.2*" ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "0.1*" ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "0.3*" ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "0.3*" ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "0.1*" ) },
                        new ColumnDefinition(){ Width = (GridLength)new GridLengthTypeConverter( ).ConvertFromInvariantString( "6"    ) }
                    }
                };

                // The check box's CheckedChanged event is forwarded to ListCheckedChangedCommand
                // with the row item as parameter. The command's source is the element named
                // "ViewModel" on the first AdminPage in parentValues; if none is found the binding
                // gets no explicit source.
                var checkedBehavior = new EventToCommandBehavior()
                {
                    EventName = nameof( CheckBox.CheckedChanged )
                };
                checkedBehavior.SetBinding( EventToCommandBehavior.CommandProperty,
                    new Binding( "ListCheckedChangedCommand", source: parentValues.OfType<AdminPage>().FirstOrDefault()?.FindByName( "ViewModel" ) ) );
                checkedBehavior.SetBinding( EventToCommandBehavior.CommandParameterProperty, new Binding( "." ) );

                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Behaviors =
                    {
                        checkedBehavior
                    },
                    VerticalOptions = LayoutOptions.Center,
                    Color           = Color.RoyalBlue
                };
                Grid.SetColumn( checkBox, 1 );
                // Two-way, so ticking the box also writes IsSelected back to the WinLicense item.
                checkBox.SetBinding( CheckBox.IsCheckedProperty, nameof( WinLicense.IsSelected ), BindingMode.TwoWay );
                grid.Children.Add( checkBox );

                var licenseeLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn( licenseeLabel, 2 );
                licenseeLabel.SetDynamicResource( VisualElement.StyleProperty, "ListItemDetailTextStyle" );
                licenseeLabel.SetBinding( Label.TextProperty, nameof( WinLicense.LicenseeName ) );
                grid.Children.Add( licenseeLabel );

                var productLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn( productLabel, 3 );
                productLabel.SetDynamicResource( VisualElement.StyleProperty, "ListItemDetailTextStyle" );
                productLabel.SetBinding( Label.TextProperty, nameof( WinLicense.ProductName ) );
                grid.Children.Add( productLabel );

                var deviceIdLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn( deviceIdLabel, 4 );
                deviceIdLabel.SetDynamicResource( VisualElement.StyleProperty, "ListItemDetailTextStyle" );
                deviceIdLabel.SetBinding( Label.TextProperty, nameof( WinLicense.LicenseDeviceId ) );
                grid.Children.Add( deviceIdLabel );

                var deviceInfoLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn( deviceInfoLabel, 5 );
                deviceInfoLabel.SetDynamicResource( VisualElement.StyleProperty, "ListItemDetailTextStyle" );
                deviceInfoLabel.SetBinding( Label.TextProperty, nameof( WinLicense.LicenseDeviceInfo ) );
                grid.Children.Add( deviceInfoLabel );

                var activeLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn( activeLabel, 6 );
                activeLabel.SetDynamicResource( VisualElement.StyleProperty, "ListItemDetailTextStyle" );
                // IsActive is a bool, so the label shows its text form, True or False.
                activeLabel.SetBinding( Label.TextProperty, nameof( WinLicense.IsActive ) );
                grid.Children.Add( activeLabel );

                return grid;
            }
        }

        /// <summary>
        /// Builds the app-log row: a colored severity box, then one label whose text joins date,
        /// bold tag and description with single spaces. The box color comes from
        /// StringToColorConverter given the severity and the parameter "LogSeverity"; styles and
        /// converters are looked up through FindStaticResource.
        /// </summary>
        private DataTemplate CreateLogItemTemplate() {
            return new DataTemplate(() => {
                var severityLabel = new Label {
                    Margin = new Thickness(3, 0),
                    FontAttributes = FontAttributes.Bold,
                    Style = (Style)FindStaticResource("SmallerTextLabelFontStyle"),
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                severityLabel.SetBinding(Label.TextProperty, "LogSeverity");

                var severityBox = new StackLayout();
                severityBox.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("LogSeverity", BindingMode.OneWay,
                        (IValueConverter)FindStaticResource("StringToColorConverter"), "LogSeverity"));
                severityBox.Children.Add(severityLabel);

                var dateSpan = new Span();
                dateSpan.SetBinding(Span.TextProperty, "LogDateTime");
                var tagSpan = new Span { FontAttributes = FontAttributes.Bold };
                tagSpan.SetBinding(Span.TextProperty, "LogTagName");
                var descriptionSpan = new Span();
                descriptionSpan.SetBinding(Span.TextProperty, "LogDescription");

                var formattedText = new FormattedString();
                formattedText.Spans.Add(dateSpan);
                formattedText.Spans.Add(new Span { Text = " " });
                formattedText.Spans.Add(tagSpan);
                formattedText.Spans.Add(new Span { Text = " " });
                formattedText.Spans.Add(descriptionSpan);

                var messageLabel = new Label {
                    Style = (Style)FindStaticResource("SmallerTextLabelFontStyle"),
                    FormattedText = formattedText
                };

                var row = new StackLayout {
                    Margin = new Thickness(0, 3),
                    Orientation = StackOrientation.Horizontal
                };
                row.Children.Add(severityBox);
                row.Children.Add(messageLabel);

                return new ViewCell { View = row };
            });
        }

        /// <summary>
        /// Looks a key up in the page's own resources first, then the application's; a missing key
        /// returns null, and casting null to Style or IValueConverter in the templates gives null
        /// rather than an exception.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            return null;
        }

        private sealed partial class TestItemTemplate
        {
            internal object[] parentValues;

            /// <summary>
            /// Builds one test-result row inside a container with its own name scope. The page's
            /// TestItemContainer, found through parentValues, is the converter parameter for
            /// AlternatingListBackColor and AutoIndexNumber, whose values are the row item itself.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var container = new StackLayout();
                // A fresh name scope per row keeps any names registered inside it apart from the
                // page's names.
                NameScope.SetNameScope(container, new NameScope());
                container.Margin = new Thickness(0, 2, 0, 0);
                container.Padding = new Thickness(0);
                container.VerticalOptions = LayoutOptions.FillAndExpand;

                object testItemContainer = ResolveReference("TestItemContainer");

                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(12)
                };
                grid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(".", BindingMode.OneWay, (IValueConverter)ResolveResource("AlternatingListBackColor"), testItemContainer));
                // Columns: a 24-unit index, a star column for the test name, a 100-unit result and
                // an empty 24-unit edge.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });

                var indexLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(indexLabel, 0);
                indexLabel.SetBinding(Label.TextProperty,
                    new Binding(".", BindingMode.OneWay, (IValueConverter)ResolveResource("AutoIndexNumber"), testItemContainer));
                grid.Children.Add(indexLabel);

                var nameLabel = new Label
                {
                    Margin = new Thickness(12, 0),
                    Style = (Style)ResolveResource("SmallTextMenuLabelFontStyle"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding("TestName"));
                grid.Children.Add(nameLabel);

                var resultLabel = new Label
                {
                    Margin = new Thickness(12, 0),
                    Style = (Style)ResolveResource("SmallTextMenuLabelFontStyle"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(resultLabel, 2);
                resultLabel.SetBinding(Label.TextProperty, new Binding("TestResult"));
                // RelativeBindingSource.Self makes the label its own source, so its color follows
                // whatever text the TestResult binding set, such as "pass", "fail" or "not
                // tested", converted with the parameter "PassFailTestItems".
                resultLabel.SetBinding(Label.TextColorProperty,
                    new Binding("Text", BindingMode.OneWay, (IValueConverter)ResolveResource("StringToColorConverter"), "PassFailTestItems", null, RelativeBindingSource.Self));
                grid.Children.Add(resultLabel);

                container.Children.Add(grid);
                return container;
            }

            /// <summary>
            /// Returns the first element with this name found in the name scope of any bindable
            /// parent; null when parentValues is null or no scope knows the name.
            /// </summary>
            private object ResolveReference(string name)
            {
                if (parentValues == null)
                    return null;

                foreach (object parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        object found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// Looks in the resources of each VisualElement in parentValues first, then in the
            /// application resources; null when the key is found nowhere.
            /// </summary>
            private object ResolveResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                            return value;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;

                return null;
            }
        }
    }
}
