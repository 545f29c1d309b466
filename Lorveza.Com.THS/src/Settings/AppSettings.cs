/*
 * Stores the app's settings through Xamarin.Essentials Preferences: each getter reads the platform
 * store by key and each setter writes straight through, with no caching, validation or change
 * notification. The second argument to Get is what comes back when nothing has been stored: 0,
 * false, an empty string, DateTime.MinValue, or "en" for PreferredLanguage. With one key per
 * property, each setting holds a single value for the whole device, shared by every profile on it.
 */
using System;
using Xamarin.Essentials;

namespace Lorveza.Com.THS.Settings
{
    /// <summary>
    /// The app's persisted settings; each property is kept in Preferences under its own name.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Read and written in two separate calls, so incrementing it is not atomic; 0 on a fresh
        /// install.
        /// </summary>
        public static int AppRunTimesCount
        {
            get => Preferences.Get(nameof(AppRunTimesCount), 0);
            set => Preferences.Set(nameof(AppRunTimesCount), value);
        }

        /// <summary>
        /// 0 doubles as nothing stored, so a real id of 0 cannot be told apart from unset; one
        /// value serves every profile on the device.
        /// </summary>
        public static int CurrentHealthCenterId
        {
            get => Preferences.Get(nameof(CurrentHealthCenterId), 0);
            set => Preferences.Set(nameof(CurrentHealthCenterId), value);
        }

        /// <summary>
        /// Empty until written; no date format is enforced on what is stored.
        /// </summary>
        public static string DateString
        {
            get => Preferences.Get(nameof(DateString), string.Empty);
            set => Preferences.Set(nameof(DateString), value);
        }

        /// <summary>
        /// DateTime.MinValue means the value was never stored, so callers test against it rather
        /// than null.
        /// </summary>
        public static DateTime DateTimeAppInstalled
        {
            get => Preferences.Get(nameof(DateTimeAppInstalled), DateTime.MinValue);
            set => Preferences.Set(nameof(DateTimeAppInstalled), value);
        }

        /// <summary>
        /// A single string of any length; empty means nothing has been stored yet, and no format is
        /// checked here.
        /// </summary>
        public static string DownloadedAilmentSymptoms
        {
            get => Preferences.Get(nameof(DownloadedAilmentSymptoms), string.Empty);
            set => Preferences.Set(nameof(DownloadedAilmentSymptoms), value);
        }

        /// <summary>
        /// Independent of IsConsentTermsAgreed and IsPilotTermsAgreed; setting one consent flag
        /// leaves the others untouched.
        /// </summary>
        public static bool HasConsentedToDataPrivacy
        {
            get => Preferences.Get(nameof(HasConsentedToDataPrivacy), false);
            set => Preferences.Set(nameof(HasConsentedToDataPrivacy), value);
        }

        public static bool HasStartedAddingProfile
        {
            get => Preferences.Get(nameof(HasStartedAddingProfile), false);
            set => Preferences.Set(nameof(HasStartedAddingProfile), value);
        }

        /// <summary>
        /// Same name as Member.HostMemberId, but nothing here reads or writes a Member; 0 when
        /// unset.
        /// </summary>
        public static int HostMemberId
        {
            get => Preferences.Get(nameof(HostMemberId), 0);
            set => Preferences.Set(nameof(HostMemberId), value);
        }

        /// <summary>
        /// Free text, empty when unset; no coordinate format is parsed or checked.
        /// </summary>
        public static string InstallGeoLocation
        {
            get => Preferences.Get(nameof(InstallGeoLocation), string.Empty);
            set => Preferences.Set(nameof(InstallGeoLocation), value);
        }

        public static bool IsAdminModeEnabled
        {
            get => Preferences.Get(nameof(IsAdminModeEnabled), false);
            set => Preferences.Set(nameof(IsAdminModeEnabled), value);
        }

        /// <summary>
        /// The stored key is exactly this property's name, so renaming the property would leave
        /// existing values behind and read false.
        /// </summary>
        public static bool IsAppLisensedForUWP
        {
            get => Preferences.Get(nameof(IsAppLisensedForUWP), false);
            set => Preferences.Set(nameof(IsAppLisensedForUWP), value);
        }

        /// <summary>
        /// One of four independent listing switches with IsDemoSymptomsHidden,
        /// IsNormalSymptomsHidden and IsOrphanedSymptomsIgnored; each defaults to false and none
        /// affects the others.
        /// </summary>
        public static bool IsAssessedSymptomsHidden
        {
            get => Preferences.Get(nameof(IsAssessedSymptomsHidden), false);
            set => Preferences.Set(nameof(IsAssessedSymptomsHidden), value);
        }

        /// <summary>
        /// Separate key from IsDateJulianCalendar; neither setter updates the other, so setting one
        /// leaves the other as it was.
        /// </summary>
        public static bool IsCalendarTypeSelected
        {
            get => Preferences.Get(nameof(IsCalendarTypeSelected), false);
            set => Preferences.Set(nameof(IsCalendarTypeSelected), value);
        }

        public static bool IsCheckUpdateEnabled
        {
            get => Preferences.Get(nameof(IsCheckUpdateEnabled), false);
            set => Preferences.Set(nameof(IsCheckUpdateEnabled), value);
        }

        /// <summary>
        /// Stored locally, separate from the MemberGroups bits in Member.PermissionFlags; nothing
        /// here keeps them aligned.
        /// </summary>
        public static bool IsClinicalAdmin
        {
            get => Preferences.Get(nameof(IsClinicalAdmin), false);
            set => Preferences.Set(nameof(IsClinicalAdmin), value);
        }

        public static bool IsClinicalAdminReminderHidden
        {
            get => Preferences.Get(nameof(IsClinicalAdminReminderHidden), false);
            set => Preferences.Set(nameof(IsClinicalAdminReminderHidden), value);
        }

        public static bool IsConsentTermsAgreed
        {
            get => Preferences.Get(nameof(IsConsentTermsAgreed), false);
            set => Preferences.Set(nameof(IsConsentTermsAgreed), value);
        }

        public static bool IsContactDetailsCompleted
        {
            get => Preferences.Get(nameof(IsContactDetailsCompleted), false);
            set => Preferences.Set(nameof(IsContactDetailsCompleted), value);
        }

        public static bool IsDateJulianCalendar
        {
            get => Preferences.Get(nameof(IsDateJulianCalendar), false);
            set => Preferences.Set(nameof(IsDateJulianCalendar), value);
        }

        /// <summary>
        /// Defaults to false; nothing here links it to the IsDemo flags on the report models.
        /// </summary>
        public static bool IsDemoModeEnabled
        {
            get => Preferences.Get(nameof(IsDemoModeEnabled), false);
            set => Preferences.Set(nameof(IsDemoModeEnabled), value);
        }

        public static bool IsDemoSymptomsHidden
        {
            get => Preferences.Get(nameof(IsDemoSymptomsHidden), false);
            set => Preferences.Set(nameof(IsDemoSymptomsHidden), value);
        }

        public static bool IsDevelopmentDevice
        {
            get => Preferences.Get(nameof(IsDevelopmentDevice), false);
            set => Preferences.Set(nameof(IsDevelopmentDevice), value);
        }

        public static bool IsGenderSelected
        {
            get => Preferences.Get(nameof(IsGenderSelected), false);
            set => Preferences.Set(nameof(IsGenderSelected), value);
        }

        public static bool IsHealthCentersUploaded
        {
            get => Preferences.Get(nameof(IsHealthCentersUploaded), false);
            set => Preferences.Set(nameof(IsHealthCentersUploaded), value);
        }

        public static bool IsLanguageSelected
        {
            get => Preferences.Get(nameof(IsLanguageSelected), false);
            set => Preferences.Set(nameof(IsLanguageSelected), value);
        }

        public static bool IsLogDisplayDescending
        {
            get => Preferences.Get(nameof(IsLogDisplayDescending), false);
            set => Preferences.Set(nameof(IsLogDisplayDescending), value);
        }

        public static bool IsNameCompleted
        {
            get => Preferences.Get(nameof(IsNameCompleted), false);
            set => Preferences.Set(nameof(IsNameCompleted), value);
        }

        public static bool IsNormalSymptomsHidden
        {
            get => Preferences.Get(nameof(IsNormalSymptomsHidden), false);
            set => Preferences.Set(nameof(IsNormalSymptomsHidden), value);
        }

        public static bool IsOrganizationEntity
        {
            get => Preferences.Get(nameof(IsOrganizationEntity), false);
            set => Preferences.Set(nameof(IsOrganizationEntity), value);
        }

        public static bool IsOrphanedSymptomsIgnored
        {
            get => Preferences.Get(nameof(IsOrphanedSymptomsIgnored), false);
            set => Preferences.Set(nameof(IsOrphanedSymptomsIgnored), value);
        }

        public static bool IsPilotTermsAgreed
        {
            get => Preferences.Get(nameof(IsPilotTermsAgreed), false);
            set => Preferences.Set(nameof(IsPilotTermsAgreed), value);
        }

        /// <summary>
        /// Stored apart from the step flags such as IsNameCompleted and IsVitalStatCompleted; it is
        /// not derived from them, so each must be written on its own.
        /// </summary>
        public static bool IsProfileSetupCompleted
        {
            get => Preferences.Get(nameof(IsProfileSetupCompleted), false);
            set => Preferences.Set(nameof(IsProfileSetupCompleted), value);
        }

        public static bool IsSymptomsDataUploaded
        {
            get => Preferences.Get(nameof(IsSymptomsDataUploaded), false);
            set => Preferences.Set(nameof(IsSymptomsDataUploaded), value);
        }

        public static bool IsVaxHistoryCompleted
        {
            get => Preferences.Get(nameof(IsVaxHistoryCompleted), false);
            set => Preferences.Set(nameof(IsVaxHistoryCompleted), value);
        }

        public static bool IsVitalStatCompleted
        {
            get => Preferences.Get(nameof(IsVitalStatCompleted), false);
            set => Preferences.Set(nameof(IsVitalStatCompleted), value);
        }

        /// <summary>
        /// No range check, so a stored index can exceed the number of pages if that number shrinks;
        /// 0 when unset.
        /// </summary>
        public static int LastAdminPageSelectedIndex
        {
            get => Preferences.Get(nameof(LastAdminPageSelectedIndex), 0);
            set => Preferences.Set(nameof(LastAdminPageSelectedIndex), value);
        }

        /// <summary>
        /// Same rules as LastAdminPageSelectedIndex, under its own key.
        /// </summary>
        public static int LastMedicPageSelectedIndex
        {
            get => Preferences.Get(nameof(LastMedicPageSelectedIndex), 0);
            set => Preferences.Set(nameof(LastMedicPageSelectedIndex), value);
        }

        public static string OwnerTelNumber
        {
            get => Preferences.Get(nameof(OwnerTelNumber), string.Empty);
            set => Preferences.Set(nameof(OwnerTelNumber), value);
        }

        /// <summary>
        /// DateTime.MinValue until a value is stored.
        /// </summary>
        public static DateTime PnsRegFailedLastErrorTime
        {
            get => Preferences.Get(nameof(PnsRegFailedLastErrorTime), DateTime.MinValue);
            set => Preferences.Set(nameof(PnsRegFailedLastErrorTime), value);
        }

        public static string PreferredLanguage
        {
            // The only setting with a non-empty default: "en" is returned until another code is
            // stored.
            get => Preferences.Get(nameof(PreferredLanguage), "en");
            set => Preferences.Set(nameof(PreferredLanguage), value);
        }

        /// <summary>
        /// Not bounded here; 0 until set.
        /// </summary>
        public static int RegionIndex
        {
            get => Preferences.Get(nameof(RegionIndex), 0);
            set => Preferences.Set(nameof(RegionIndex), value);
        }

        /// <summary>
        /// Int like the AilmentCode fields of the models; 0 when nothing is stored.
        /// </summary>
        public static int SelectedAilmentCode
        {
            get => Preferences.Get(nameof(SelectedAilmentCode), 0);
            set => Preferences.Set(nameof(SelectedAilmentCode), value);
        }

        /// <summary>
        /// DateTime.MinValue until set; each read returns whatever was last stored, not the current
        /// time.
        /// </summary>
        public static DateTime StartUpDateTime
        {
            get => Preferences.Get(nameof(StartUpDateTime), DateTime.MinValue);
            set => Preferences.Set(nameof(StartUpDateTime), value);
        }

        /// <summary>
        /// One device-wide value, unlike Member.SymptomRanking and ProfileItem.LastSymptomRanking,
        /// which belong to a profile.
        /// </summary>
        public static int SymptomRanking
        {
            get => Preferences.Get(nameof(SymptomRanking), 0);
            set => Preferences.Set(nameof(SymptomRanking), value);
        }

        /// <summary>
        /// Empty when unset; the name is stored as given and not resolved here.
        /// </summary>
        public static string TimeZoneName
        {
            get => Preferences.Get(nameof(TimeZoneName), string.Empty);
            set => Preferences.Set(nameof(TimeZoneName), value);
        }

        /// <summary>
        /// Kept separately from CurrentHealthCenterId; 0 when unset.
        /// </summary>
        public static int WindowsLicensedHealthCenterId
        {
            get => Preferences.Get(nameof(WindowsLicensedHealthCenterId), 0);
            set => Preferences.Set(nameof(WindowsLicensedHealthCenterId), value);
        }
    }
}
