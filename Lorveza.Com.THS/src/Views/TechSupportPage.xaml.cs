/*
 * Runs a tech-support request form inside Shell navigation. The constructor shows the licence and
 * clinical-access controls only on UWP or in admin mode. Each appearance hides the tab bar and
 * binds the health-center picker, whose list is fetched once. The radio-button and picker handlers
 * store the chosen request tag and the health center id and name in fields. The button handler
 * reads those fields, checks the input for the chosen request kind, and passes the collected
 * values with NavigatedMemberId to Utils.SendTechSupportRequest.
 */
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [QueryProperty("NavigatedMemberId", "memberId")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TechSupportPage : ContentPage
    {
        /// <summary>
        /// Stays 0 until the picker handler parses an id from a selected item; only the
        /// WindowsLicensing request reads it.
        /// </summary>
        private int selectedHealthCenterId;
        private string selectedHealthCenterName = string.Empty;
        private string selectedTag = string.Empty;
        /// <summary>
        /// Null means the list has not been loaded yet; once set it is reused on every later
        /// appearance.
        /// </summary>
        private ObservableCollection<string> healthCentres;

        /// <summary>
        /// Filled by Shell from the "memberId" query parameter, per the QueryProperty attribute; it
        /// stays 0 if the route carries none.
        /// </summary>
        private int _navigatedMemberId;
        public int NavigatedMemberId { get { return _navigatedMemberId; } set { _navigatedMemberId = value; } }

        public TechSupportPage()
        {
            InitializeComponent();

            // Starts with no selection, the state the WindowsLicensing branch rejects by testing
            // for -1.
            HealthCenter.SelectedIndex = -1;

            // These visibility flags are evaluated once here, so a later change to admin mode only
            // shows up on a newly created page.
            OnUwpOnlyClinicalAccess.IsVisible = (Device.RuntimePlatform == "UWP") || (AppSettings.IsAdminModeEnabled);
            OnUwpOnlyClinicalPlusAccess.IsVisible = (Device.RuntimePlatform == "UWP") || (AppSettings.IsAdminModeEnabled);
            OnUwpOnlyBoxView1.IsVisible = (Device.RuntimePlatform == "UWP") || (AppSettings.IsAdminModeEnabled);
            OnUwpOnlyBoxView2.IsVisible = (Device.RuntimePlatform == "UWP") || (AppSettings.IsAdminModeEnabled);
            OnUwpOnlyBoxView3.IsVisible = (Device.RuntimePlatform == "UWP") || (AppSettings.IsAdminModeEnabled);
            OnUwpOnlyWindowsLicense.IsVisible = (Device.RuntimePlatform == "UWP") || (AppSettings.IsAdminModeEnabled);

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The tab bar is hidden only while this page is shown; OnDisappearing turns it back
            // on.
            Shell.SetTabBarIsVisible(this, false);

            // Only the first appearance queries the database; the second tuple element is
            // discarded.
            if (healthCentres == null)
            {
                (healthCentres, _) = await DbHealthCenters.Instance.GetKeyedHealthCentersAsync("en", true, 0);
            }

            // Reassigned on each appearance, including when the cached list is reused.
            HealthCenter.ItemsSource = healthCentres;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Undoes the hiding done in OnAppearing.
            Shell.SetTabBarIsVisible(this, true);

        }

        private void TechSupportRequestRadioButtonChanged(object sender, CheckedChangedEventArgs e)
        {
            // The as-cast makes events from anything other than a RadioButton a no-op.
            RadioButton radioButton = sender as RadioButton;
            if (radioButton == null) { return; }

            // CheckedChanged also fires for the button being unchecked, so only the newly checked
            // one may overwrite the selection.
            if (!e.Value) { return; }

            // The request kind comes from the CustomTag attached property; a button without a tag
            // leaves the previous selection unchanged.
            var selTag = radioButton.GetValue(CustomTag.TagProperty)?.ToString();
            if (string.IsNullOrEmpty(selTag)) { return; }

            this.selectedTag = selTag;
        }

        private async void TechSupportButton_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(selectedTag))
            {
                await DisplayAlert("Request for Tech Support", "Please choose one of the Support Requests shown.", AppStrings.OK_en);
                return;
            }

            // Values a branch does not set are sent as 0 or empty, e.g. ClinicalAccess sends
            // requestedId 0 and an empty requestLogin.
            int requestCategory = 0;
            string requestStatus = string.Empty;
            string requestRemark = string.Empty;

            int requestedId = 0;
            // Read for every request, but only the HealthCenterChange branch uses it.
            string healthCenterCode = (ForwardingHealthCenterCode.Text)?.Trim();
            string requestLogin = string.Empty;
            string requestSummary = string.Empty;
            string requestDeviceId = string.Empty;

            switch (selectedTag)
            {
                case "WindowsLicensing":

                    requestDeviceId = DependencyService.Get<IAppAndDeviceInfo>(DependencyFetchTarget.GlobalInstance)?.GetDeviceId();

                    // Queries with whatever id the picker handler last stored.
                    bool IsWindowsLicenseExists = await DbWinLicenses.Instance.IsWindowsLicenseExistsAsync(selectedHealthCenterId);
                    if (HealthCenter.SelectedIndex == -1)
                    {
                        await DisplayAlert(AppStrings.AppName, "Please choose a Health Center for which a License is requested.", AppStrings.OK_en);
                        return;
                    }

                    if (IsWindowsLicenseExists)
                    {
                        await DisplayAlert(AppStrings.AppName, "The License appears to exist already. If you have a problem with the license, please contact Tech Support using 'Request For General Support' and indicating a problem with a license.", AppStrings.OK_en);
                        return;
                    }
                    // DisplayAlert with accept and cancel buttons returns true only for OK, so
                    // Cancel abandons the request.
                    if (!await DisplayAlert(AppStrings.AppName, $"A Single PC License for using the Fayyaa Ko Clinicians Dashboard on the Windows Platform will be issued to {selectedHealthCenterName}.\n\nPlease confirm this by tapping on OK, otherwise tap on Cancel.", AppStrings.OK_en, AppStrings.Cancel_en))
                    {
                        return;
                    }
                    // For a licence, requestedId carries the health center id, requestLogin its
                    // picker text and requestSummary the device id, instead of the member-category
                    // pair the other kinds use.
                    requestCategory = 100;
                    requestStatus = "RequestWindowsLicensing";
                    requestRemark = "requested for Windows licensing.";
                    requestedId = selectedHealthCenterId;
                    requestLogin = selectedHealthCenterName;
                    requestSummary = requestDeviceId;
                    break;

                case "ClinicalAccess":
                    requestCategory = (int)MessageType.RequestClinicalAccess;
                    requestStatus = "RequestClinicalAccess";
                    requestRemark = "requested for CLINICAL access permission.";
                    requestSummary = $"{NavigatedMemberId}-{requestCategory}";
                    break;

                case "ClinicalPlusAccess":
                    requestCategory = (int)MessageType.RequestClinicalPlusAccess;
                    requestStatus = "RequestClinicalPlusAccess";
                    requestRemark = "requested for CLINICAL PLUS access permission.";
                    requestSummary = $"{NavigatedMemberId}-{requestCategory}";
                    break;

                case "HealthCenterChange":
                    requestCategory = (int)MessageType.RequestHealthCenterChange;
                    requestStatus = "RequestHealthCenterChange";
                    requestRemark = "requested for changing Health Center.";
                    // The pattern requires exactly six digits: "123456" converts to 123456 and
                    // passes, while "012345" passes here but converts to 12345 and is rejected by
                    // the next check.
                    if (!string.IsNullOrEmpty(healthCenterCode) && Regex.IsMatch(healthCenterCode, @"^\d{6}$"))
                    {
                        requestedId = Convert.ToInt32(healthCenterCode);
                    }
                    else
                    {
                        await DisplayAlert(AppStrings.AppName, "Please enter 6-digit code for your new Health Center.", AppStrings.OK_en);
                        return;
                    }
                    if (requestedId < 100000)
                    {
                        await DisplayAlert(AppStrings.AppName, "The 6-digit code for Health Center is invalid.", AppStrings.OK_en);
                        return;
                    }
                    requestSummary = $"{NavigatedMemberId}-{requestCategory}";
                    break;

                case "PersonalDetailAmendment":
                    // The amendment text travels in the requestLogin field and must be at least 10
                    // characters after trimming.
                    requestLogin = (AmendmentSummary.Text)?.Trim();
                    if (string.IsNullOrEmpty(requestLogin))
                    {
                        await DisplayAlert(AppStrings.AppName, "Amendment info is not typed in.", AppStrings.OK_en);
                        return;
                    }
                    if (requestLogin.Length < 10)
                    {
                        await DisplayAlert(AppStrings.AppName, "Amendment info is too short.", AppStrings.OK_en);
                        return;
                    }
                    requestCategory = (int)MessageType.RequestPersonalDetailAmend;
                    requestStatus = "RequestPersonalDetailAmend";
                    requestRemark = "requested for personal details amendment.";
                    requestSummary = $"{NavigatedMemberId}-{requestCategory}";
                    break;

                case "AccountUpgrade":
                    requestCategory = (int)MessageType.RequestToUpgradeAccount;
                    requestStatus = "RequestToUpgradeAccount";
                    requestRemark = "requested for account account upgrade.";
                    requestSummary = $"{NavigatedMemberId}-{requestCategory}";
                    break;

                case "AccountClosure":
                    requestCategory = (int)MessageType.RequestToCloseAccount;
                    requestStatus = "RequestToCloseAccount";
                    requestRemark = "requested for account to be closed.";
                    requestSummary = $"{NavigatedMemberId}-{requestCategory}";
                    break;

                case "RequestForGeneralSupport":
                    // Unlike an amendment, the general support text is not checked and may be sent
                    // empty or null.
                    requestLogin = (GeneralSupportSummary.Text)?.Trim();
                    requestCategory = (int)MessageType.RequestForGeneralSupport;
                    requestStatus = "RequestForGeneralSupport";
                    requestRemark = "requested for general support.";
                    requestSummary = $"{NavigatedMemberId}-{requestCategory}";
                    break;

                // An unrecognised tag ends the click silently, without an alert or a request.
                default:
                    return;
            }

            // Every branch that gets past its checks reaches this single call; this handler shows
            // nothing afterwards.
            await Utils.SendTechSupportRequest
                (NavigatedMemberId, requestCategory, requestStatus, requestRemark, requestedId, requestLogin, requestSummary);

        }

        private void HealthCenter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The hard cast assumes this handler is attached only to a Picker.
            Picker p = (Picker)sender;
            // An index of -1 means the selection was cleared, which keeps the previously stored id
            // and name.
            if (p.SelectedIndex == -1) { return; }
            if (p.SelectedItem == null) { return; }

            var healthCenter = p.SelectedItem.ToString();

            // '[123456] - Some Health Center' -->
            //  what should be extracted is `123456`
            var occ = Regex.Match(healthCenter, @"\[(\d+)\]");
            // An item without a bracketed number leaves the previous id and name in place.
            if (!occ.Success) { return; }

            // TryParse fails for digit runs too large for an int, such as "[99999999999]", which
            // also keeps the previous values.
            if (!Int32.TryParse(occ.Groups[1].Value, out int val)) { return; }

            selectedHealthCenterId = val;
            // The whole item text, bracketed code included, is stored; it appears in the licence
            // confirmation and is sent as requestLogin.
            selectedHealthCenterName = healthCenter;
        }

    }
}
