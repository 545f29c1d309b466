/*
 * Static helpers for the app's shared tasks: seeding the local stores with demo messages and a
 * fixed set of health centres, checking email, hostname and IP text, comparing two objects
 * property by property, and running interactive flows for support requests, email verification,
 * opening a map and capturing the device location. The flows read and write through the Db*
 * singletons, CustomCommands.Instance, AppSettings and App.ActiveProfile, and several of them
 * require an active profile. Outcomes are reported to the user with DisplayAlert instead of
 * exceptions. Wherever a PleaseWait overlay is shown, it is finished before any alert appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Utilities
{
    /// <summary>
    /// Every member is static. The only state is the three prebuilt regexes, the Regions table and
    /// BannerPushMessage.
    /// </summary>
    public static class Utils
    {
        private static readonly Regex emailRegex = new Regex("^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$",RegexOptions.IgnoreCase);
        private static readonly Regex validIpV4AddressRegex = new Regex("^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Each label must start with a letter and end with a letter or digit, with hyphens allowed
        /// only inside. For example, "a-b.c" matches, but "1a.com" and "a-.com" do not. No length
        /// limits are applied.
        /// </summary>
        private static readonly Regex validHostnameRegex = new Regex("^(([a-z]|[a-z][a-z0-9\\-]*[a-z0-9])\\.)*([a-z]|[a-z][a-z0-9\\-]*[a-z0-9])$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Region names keyed by language code. The "am", "om" and "en" lists each hold ten names
        /// in the same order, so a given index refers to the same region in every language. The
        /// "ti" list is empty.
        /// </summary>
        public static readonly Dictionary<string, List<string>> Regions = new Dictionary<string, List<string>>()
        {
            {
                "am", new List<string>()
                {
                    "አፋር","አማራ","ቤንሻንጉል ጉሙዝ","ጋምቤላ","ሐራሪ","ኦሮሚያ", "ሲዳማ", "ሶማሊ","ደቡብ","ትግራይ"
                }

            },
            {
                "om", new List<string>()
                {
                    "Afaar","Amaaraa", "Benishaangul-Gumuuz", "Gaambeelaa", "Hararii", "Oromiyaa", "Sidaama", "Somalia", "Kibba","Tigraay"
                }
            },
            {
                "en", new List<string>()
                {
                    "Afar", "Amhara","Benishangul-Gumuz","Gambela","Harari","Oromia", "Sidama", "Somali", "SNN&P", "Tigray"
                }
            },
            {
                "ti", new List<string>()
                {

                }
            }
        };

        // Banner text handed over by the platform project at start-up.
        public static string BannerPushMessage { get; set; }

        /// <summary>
        /// Saves four sample LocalMessage rows flagged IsDemoMessage. Each call builds new objects
        /// with fresh GUIDs and current UTC tick timestamps.
        /// </summary>
        public static async Task<bool> InitDemoMessages()
        {
            int okCount = 0;

            // A message addressed to a single member ID, with the body describing the
            // private-message colour.
            LocalMessage msg4Ph = new LocalMessage()
            {
                MessageFrom = "Dr A Sample",
                MessageFrom2 = "Adama Central Hospital",
                CreatedAt = DateTime.UtcNow.Ticks,
                ClinicianId = 12234,
                MemberIdTo = 2000200002,
                MessageSubject = "Your Test Results",
                MessageBody = "This is an example of a Private Message. It is colour-coded to show with a tint of pink as shown in the listing." +
                              "\n\nThe colour code is to differentiate messages that are intended for a Group or for All.",
                MessageTo = "Jane Doe",
                MessageReceivedAt = DateTime.UtcNow.Ticks,
                IsDemoMessage = true,
                MessageGuid = Guid.NewGuid().ToString()
            };

            if (await DbLocalMessages.Instance.SaveItemAsync(msg4Ph) > 0)
            {
                okCount++;
            }

            // Unlike the other three, this message is created already viewed and with MemberIdTo
            // set to 0.
            LocalMessage msg4PublicAnn = new LocalMessage()
            {
                MessageFrom = "COVID-19 Centre Admin",
                MessageFrom2 = "Adama Central Hospital",
                CreatedAt = DateTime.UtcNow.Ticks,
                ClinicianId = 12345,
                IsMessageViewed = true,
                MemberIdTo=0,
                MessageTo = "To the general public",
                MessageLang = "en",
                MessageSubject = "Public Information",
                MessageBody = "This is an example of a Public Message. As you'll note the colour is different from Group Messages (light green) or Private Messages (light pink)."+
                              "\n\nThe colour code is to differentiate messages that are intended for Groups or for Private.)",
                MessageReceivedAt = DateTime.UtcNow.Ticks,
                IsDemoMessage = true,
                MessageGuid = Guid.NewGuid().ToString()
            };

            if (await DbLocalMessages.Instance.SaveItemAsync(msg4PublicAnn) > 0)
            {
                okCount++;
            }

            LocalMessage msg4Outpatient = new LocalMessage()
            {
                MessageFrom = "Hospital Outpatient",
                MessageFrom2 = "Adama Central Hospital",
                CreatedAt = DateTime.UtcNow.Ticks,
                ClinicianId = 12345,
                MemberIdTo = 12345678,
                MessageLang = "en",
                MessageSubject = "Appointment Info",
                MessageBody = "This is an example of a Private Message. It is colour-coded to show with a tint of pink as shown in the listing." +
                              "\n\nThe colour code is to differentiate messages that are intended for a Group or for All.",
                MessageReceivedAt = DateTime.UtcNow.Ticks,
                IsDemoMessage = true,
                MessageGuid = Guid.NewGuid().ToString()
            };

            if (await DbLocalMessages.Instance.SaveItemAsync(msg4Outpatient) > 0)
            {
                okCount++;
            }

            // The body describes this message as a group message.
            LocalMessage msg4Staff = new LocalMessage()
            {
                MessageFrom = "Hospital Director",
                MessageFrom2 = "Mojo General Hospital",
                CreatedAt = DateTime.UtcNow.Ticks,
                ClinicianId = 12345,
                MemberIdTo = 1000,
                MessageLang = "en",
                MessageSubject = "Updated Risk Assessment for Health Staff",
                MessageBody = "This is an example of a Group Message. In this case, the message is intended only for Health Professionals. It is colour coded with light green." +
                              "\n\nAll registered on the App will have a private Member ID and a Group ID so easy to deal with how messages are routed.",
                MessageReceivedAt = DateTime.UtcNow.Ticks,
                IsDemoMessage = true,
                MessageGuid = Guid.NewGuid().ToString()
            };

            if (await DbLocalMessages.Instance.SaveItemAsync(msg4Staff) > 0)
            {
                okCount++;
            }

            // A failed save does not stop the later ones. The result is true only when all four
            // SaveItemAsync calls returned a value above zero.
            return okCount == 4;
        }

        /// <summary>
        /// For six fixed short names, looks up each health centre and inserts it only if it is
        /// missing. It then records the outcome in AppSettings.IsHealthCentersUploaded and writes a
        /// SystemLog entry. App.ActiveProfile must be set before calling, because the log entry
        /// reads its MemberId.
        /// </summary>
        public static async Task<bool> UploadHealthCenters()
        {
            // All centres inserted by one call share this single UTC timestamp. It is stored with
            // a two-digit year through the format string used below.
            DateTime dtNow = DateTime.UtcNow;
            int errorCount = 0;

            // add all relevant hospitals to the database directly without wait for a web API check.
            HealthCenter hc = await DbHealthCenters.Instance.GetHealthCenterByShortNameAsync("Adama");


            // Existing rows are left untouched. Changing the values in this method only affects
            // devices where the row does not exist yet.
            if (hc == null )
            {
                // FullName holds three names separated by "|", with the English name last.
                hc = new HealthCenter()
                {
                    ShortName = "Adama",
                    FullName = "Kolleejii Fayyaa Hospitaala Adaamaa |አዳማ ሆስፒታል ጤና ኮሌጅ|Adama Hospital Medical College",
                    CenterId = 1001,
                    CenterCategory = (int)HealthCenterCategory.Covid19PublicTreatmentCenter,
                    GroupId = 100,
                    LocationLatitude = 8.5479387,
                    LocationLongitude = 39.2752768,
                    EnrolledDateTime = dtNow.ToString("yy-MM-dd HH:mm:ss.fff")
                };

                // A failed save is counted but does not stop the remaining centres from being
                // processed.
                if (!await DbHealthCenters.Instance.SaveHealthCenterAsync(hc, true))
                {
                    errorCount++;
                }
            }

            hc = await DbHealthCenters.Instance.GetHealthCenterByShortNameAsync("Mojo");


            if (hc == null )
            {
                hc = new HealthCenter()
                {
                    ShortName = "Mojo",
                    FullName = "Hospitaala Jalqabaa Mojo|ሞጆ መጀመርያ ደረጃ ሆስፒታል|Mojo Primary Hospital",
                    CenterId = 1002,
                    CenterCategory = (int)HealthCenterCategory.Covid19PublicTreatmentCenter,
                    GroupId = 100,
                    LocationLatitude = 8.5876788,
                    LocationLongitude = 39.1194696,
                    EnrolledDateTime = dtNow.ToString("yy-MM-dd HH:mm:ss.fff")
                };

                if (!await DbHealthCenters.Instance.SaveHealthCenterAsync(hc, true))
                {
                    errorCount++;
                }
            }

            hc = await DbHealthCenters.Instance.GetHealthCenterByShortNameAsync("Z9001");


            if (hc == null)
            {
                hc = new HealthCenter()
                {
                    ShortName = "Z9001",
                    FullName = "Wiirtuu Toohannaa Hojjetoota Lakk. 9001|የሠራተኞች ክትትል ማዕከል ቁጥር 9001|Personnel Monitoring Center No. 9001",
                    CenterId = 9001,
                    CenterCategory = (int)HealthCenterCategory.Covid19PersonnelMonitoringCenter,
                    GroupId = 900,
                    LocationLatitude = 8.5479387,
                    LocationLongitude = 39.2752768,
                    EnrolledDateTime = dtNow.ToString("yy-MM-dd HH:mm:ss.fff")
                };

                if (!await DbHealthCenters.Instance.SaveHealthCenterAsync(hc, true))
                {
                    errorCount++;
                }
            }

            hc = await DbHealthCenters.Instance.GetHealthCenterByShortNameAsync("Z9701");


            if (hc == null)
            {
                hc = new HealthCenter()
                {
                    ShortName = "Z9701",
                    FullName = "Wiirtuu Toohannaa Hawaasaa Lakk. 9701|የማህበረሰብ ክትትል ጣቢያ ቁጥር 9701|Community Monitoring Station No. 9701",
                    CenterId = 9701,
                    CenterCategory = (int)HealthCenterCategory.Covid19CommunityMonitoringStation,
                    GroupId = 970,
                    LocationLatitude = 8.624872,
                    LocationLongitude = 39.075309,
                    EnrolledDateTime = dtNow.ToString("yy-MM-dd HH:mm:ss.fff")
                };

                if (!await DbHealthCenters.Instance.SaveHealthCenterAsync(hc, true))
                {
                    errorCount++;
                }
            }

            // "Test" and "Outside" share GroupId 999 and category None, which sets them apart from
            // the treatment and monitoring centres.
            hc = await DbHealthCenters.Instance.GetHealthCenterByShortNameAsync("Test");


            if (hc == null)
            {
                hc = new HealthCenter()
                {
                    ShortName = "Test",
                    FullName = "Dev Test Health Center|Dev Test Health Center|Dev Test Health Center",
                    CenterId = 9998,
                    CenterCategory = (int)HealthCenterCategory.None,
                    GroupId = 999,
                    LocationLatitude = 8.5479387,
                    LocationLongitude = 39.2752768,
                    EnrolledDateTime = dtNow.ToString("yy-MM-dd HH:mm:ss.fff")
                };

                if (!await DbHealthCenters.Instance.SaveHealthCenterAsync(hc, true))
                {
                    errorCount++;
                }
            }

            hc = await DbHealthCenters.Instance.GetHealthCenterByShortNameAsync("Outside");


            if (hc == null)
            {
                hc = new HealthCenter()
                {
                    ShortName = "Outside",
                    FullName = "Bakka Qorannoo Ala|ከጥናት አካባቢ ዉጪ|Outside of Pilot Study Area",
                    CenterId = 9999,
                    CenterCategory = (int)HealthCenterCategory.None,
                    GroupId = 999,
                    LocationLatitude = 8.5479387,
                    LocationLongitude = 39.2752768,
                    EnrolledDateTime = dtNow.ToString("yy-MM-dd HH:mm:ss.fff")
                };

                if (!await DbHealthCenters.Instance.SaveHealthCenterAsync(hc, true))
                {
                    errorCount++;
                }

                var possibleCenters = await DbHealthCenters.Instance.GetHealthCentersAsync();
            }

            // Centres found already present count as success. A single failed insert makes the
            // flag false.
            AppSettings.IsHealthCentersUploaded = errorCount == 0;

            // The log uses local time, while EnrolledDateTime above uses UTC.
            var dt = DateTime.Now;

            // The entry is written on both success and failure, with IsFailedAction telling the
            // two apart.
            SystemLog syslog = new SystemLog()
            {
                LogCreatorId = App.ActiveProfile.MemberId,
                SubjectId = App.ActiveProfile.MemberId,
                IsFailedAction = errorCount > 0,
                CreatedAt = dt,
                UpdatedAt = dt,
                EntryName = "HealthCentersUpload",
                LogEntry = string.Format("Health centers uploaded")
            };

            await DbSystemLogs.Instance.SaveSystemLogAsync(syslog, true);

            return errorCount == 0;
        }

        public static bool IsEmailValid(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && emailRegex.IsMatch(email.Trim());
        }

        /// <summary>
        /// Null or blank input returns false, and the text is trimmed before matching.
        /// </summary>
        public static bool IsHostnameValid(string hostname)
        {
            return !string.IsNullOrWhiteSpace(hostname) && validHostnameRegex.IsMatch(hostname.Trim());
        }

        /// <summary>
        /// Null or blank input returns false, and the text is trimmed before matching.
        /// </summary>
        public static bool IsIpV4AddressValid(string address)
        {
            return !string.IsNullOrWhiteSpace(address) && validIpV4AddressRegex.IsMatch(address.Trim());
        }

        public static bool IsIpV6AddressValid(string address)
        {
            return !string.IsNullOrWhiteSpace(address) && IPAddress.TryParse(address, out IPAddress addressObj) && addressObj.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// Compares every public instance property of T, read through reflection, except the names
        /// in ignore. It returns false at the first property that differs.
        /// </summary>
        public static bool PublicInstancePropertiesEqual<T>(T self, T to, params string[] ignore) where T : class
        {
            if (self != null && to != null)
            {
                Type type = typeof(T);
                // Ignored names must match property names exactly, including case.
                List<string> ignoreList = new List<string>(ignore);
                foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!ignoreList.Contains(pi.Name))
                    {
                        var selfValue = type.GetProperty(pi.Name).GetValue(self, null);
                        var toValue = type.GetProperty(pi.Name).GetValue(to, null);

                        // The reference check catches two nulls or the same object. Otherwise
                        // Equals decides, so boxed value types with equal values compare equal. A
                        // null on the self side only, against a non-null value, returns false.
                        if (selfValue != toValue && (selfValue == null || !selfValue.Equals(toValue)))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            // Reached when either argument is null: two nulls give true, and exactly one null
            // gives false.
            return self == to;
        }

        /// <summary>
        /// Asks the server whether a request of msgTypeId is already pending for memberId and,
        /// unless blocked, saves a new support Message. It reports the result with an alert and
        /// navigates away on success.
        /// </summary>
        public static async Task SendTechSupportRequest(int memberId, int msgTypeId, string msgSubject, string msgAction, int healthCenterId = 0, string extraInfo="",string cmdParamStr="")
        {
            //check if there is a similar message pending exists
            await PleaseWait.Start("Checking Previous Support Request", "", false);

            // These local support requests are consulted only for type 100, to match or delete
            // earlier pending entries.
            var msgs = await DbMessages.Instance.GetSupportRequestsAsync(memberId);

            var resp = await CustomCommands.Instance.CheckForPendingSupportRequestsOfType(memberId,msgTypeId);

            await PleaseWait.Finish();

            // The overlay was already closed above, so the alert shows on a clear screen.
            if (!resp.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, "An expected error has occurred. Please try in a while.", AppStrings.OK);
                return;
            }

            if (resp.ReturnInteger > 0 )
            {
                // For every type except 100, any pending request on the server blocks the new one.
                if (msgTypeId != 100)
                {
                    await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, "There is a similar Support Request pending to be processed.\n\nThis request will not be submitted.", AppStrings.OK);
                    return;
                }

                // For type 100, pending requests are told apart by MessageCmdParamStr.
                var PendingRids = msgs.Where(x => x.MessageType == 100).ToList();

                bool isPendingExists = false;

                foreach (var pending in PendingRids)
                {
                    // Example: with cmdParamStr "X", a local entry holding "X" blocks the request,
                    // while an entry holding "Y" is deleted and the request goes ahead.
                    if( pending.MessageCmdParamStr == cmdParamStr)
                    {
                        isPendingExists = true;
                    }
                    else
                    {
                        // Deletion happens even when a matching entry is also found, so after the
                        // loop only entries equal to cmdParamStr remain locally.
                        await DbMessages.Instance.DeleteMessageAsync(pending);
                    }
                }

                if (isPendingExists)
                {
                    await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, "There is a similar Support Request pending to be processed.\n\nThis request will not be submitted.", AppStrings.OK);
                    return;
                }
            }

            // StatusInfo from the pending check supplies the display name used in the message
            // body.
            var profileName = resp.StatusInfo;

            await PleaseWait.Start("Submitting Support Request", "", false);

            var dt = DateTime.Now;

            // The recipient is a fixed member ID. MessageTag carries the app version, ExpiresAt is
            // the maximum value, and the IPv4 address of the device is attached.
            var msgRequest = new Message()
            {
                MemberIdFrom = memberId,
                MemberIdTo = 300000000,
                MessageType = msgTypeId,
                MessageTag = App.VersionString,
                CreatedAt = dt,
                UpdatedAt = dt,
                ExpiresAt = DateTimeOffset.MaxValue,
                MessageSubject = msgSubject,
                MessageGuid = Guid.NewGuid().ToString(),
                MessageBody = $"{profileName} (member ID: {memberId}) {msgAction}",
                MessageCmdParamInt = healthCenterId,
                MessageCmdParamStr = cmdParamStr,
                MessageCmdExtraStr = extraInfo,
                MessageIpAddress = Network.Current.GetIPv4Address()
            };

            var isOk = await DbMessages.Instance.SaveMessageAsync(msgRequest, true);

            await PleaseWait.Finish();

            if (isOk)
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, "Your request is successfully submitted.",AppStrings.OK_en);
                // The route begins with "//", so Shell treats it as an absolute route to
                // MoreMenuPage.
                await Shell.Current.GoToAsync($"//MoreMenuPage");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.SomeThingGoneWrong, AppStrings.PleaseTryInAWhile, AppStrings.OK);
            }
        }

        public static async Task UnhandledException(Exception ex, string platform, bool isLogToFile = false)
        {
            var isRuntimePlatform = platform == "RuntimePlatform";

            try
            {
                var strErrorMessage = $"{ex.Message}";
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the platform maps app at the given coordinates through Xamarin.Essentials, with
        /// placeName as the label.
        /// </summary>
        public static async Task ShowOnMap(double latitude, double longitude, string placeName = "")
        {
            var location = new Location(latitude, longitude);
              
            var options = new MapLaunchOptions { Name = placeName };

            await Map.OpenAsync(location, options);
        }

        /// <summary>
        /// Stores a new email for memberId as unverified, marks it for a pending update and asks
        /// the server to send a verification message. It returns true only when that request
        /// succeeds, and every failure path shows an alert.
        /// </summary>
        public static async Task<bool> TryToVerifyEmail(int memberId, string emailAddress)
        {
            // validate e-mail surface
            if (!IsEmailValid(emailAddress))
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, String.Format(AppStrings.EmailAddressIsNotValid, emailAddress), AppStrings.OK);
                return false;
            }

            (var dbMember, var isSuccess) = await DbMembers.Instance.GetMemberByEmailAsync(emailAddress);

            // this email address is used by another member
            if (dbMember != null && dbMember.MemberId != memberId)
            {
                // Only an address held by a different member is rejected. The same member entering
                // its own current address goes on.
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, String.Format(AppStrings.EmailAddressIsUse, emailAddress), AppStrings.OK);
                return false;
            }

            // The ownership check above runs before this one, so a returned member with another ID
            // is rejected even when isSuccess is false.
            if (!isSuccess)
            {              // the email cannot be checked
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, String.Format(AppStrings.EmailAddressCantBeChecked, emailAddress), AppStrings.OK);
                return false;
            }

            // The member is reloaded by ID, because the email lookup may have returned nothing.
            dbMember = await DbMembers.Instance.GetMemberByIdAsync(memberId);

            if (dbMember == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                return false;
            }

            
            // update database
            dbMember.Email = emailAddress;
            // The address is stored as given, untrimmed, and any earlier verification is cleared.
            dbMember.IsEmailVerified = false;

            // Adds the Email bit to PendingUpdateFlags while keeping any other pending bits.
            if ((dbMember.PendingUpdateFlags & PendingUpdate.Email) == 0L)
            {
                dbMember.PendingUpdateFlags |= PendingUpdate.Email;
            }

            dbMember.UpdatedAt = DateTime.Now;
            var isOk = await DbMembers.Instance.SaveMemberAsync(dbMember, false);

            // The flags are copied to the active profile and saved locally before the member save
            // is checked, so this happens even when that save failed.
            if (App.ActiveProfile != null && App.ActiveProfile.MemberId == memberId)
            {
                App.ActiveProfile.PendingUpdateFlags = dbMember.PendingUpdateFlags;
                await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
            }

            if (!isOk)
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, AppStrings.GeneralUnexpectedError, AppStrings.OK);
                return false;
            }

            // The name is built from Title, FirstName and SecondName joined with spaces. An empty
            // Title leaves a leading space.
            var resp = await CustomCommands.Instance.PostEmailVerificationMessage(memberId, emailAddress, dbMember.Title + " " + dbMember.FirstName + " " + dbMember.SecondName);

            // The member record has already been saved by this point, so a failed send still
            // leaves the new email stored as unverified.
            if (resp.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, String.Format(AppStrings.EmailVerificationSent, emailAddress.Trim()), AppStrings.OK);
                return true;
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, String.Format(AppStrings.PasswordResetSendFailed, emailAddress.Trim()), AppStrings.OK);
            }

            return false;
        }

        /// <summary>
        /// Reads the device location and stores it in AppSettings.InstallGeoLocation, and
        /// optionally on the active member's record. The work is queued to the main thread, so the
        /// returned task completes once it is queued, not when the location has been saved.
        /// </summary>
        public static async Task UpdateMyLocation(bool isToUpdateDatabase = false, bool isToShowPrompt = false)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var isSuccess = false;

                if (isToShowPrompt)
                {
                    await PleaseWait.Start(AppStrings.LocationUpdating, AppStrings.LocationUpdatingMore, false);
                }

                // Any failure from the location lookup or the save falls into the empty catch.
                // isSuccess then stays false, unless the location was already stored.
                try
                {
                    var location = await Geolocation.GetLocationAsync();

                    if (location != null)
                    {
                        // Stored as "latitude;longitude;altitude;accuracy". A missing altitude or
                        // accuracy leaves its field empty, for example "8.54;39.27;;12". Numbers
                        // are written with the invariant culture, as EnrolPage reads them.
                        AppSettings.InstallGeoLocation = FormattableString.Invariant($"{location.Latitude};{location.Longitude};{location.Altitude};{location.Accuracy}");
                        // Without isToUpdateDatabase, storing the setting counts as success. With
                        // it, success depends only on the member save below.
                        isSuccess = !isToUpdateDatabase;
                        if (isToUpdateDatabase)
                        {
                            // A null App.ActiveProfile throws here and ends in the catch below. If
                            // no member is found, isSuccess stays false, although the setting was
                            // already written.
                            var dbMember = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);

                            if (dbMember != null)
                            {
                                dbMember.LocationLatitude = location.Latitude;
                                dbMember.LocationLongitude = location.Longitude;

                                isSuccess = await DbMembers.Instance.SaveMemberAsync(dbMember, false);
                            }
                        }
                    }
                }
                catch
                {
                }

                // isSuccess is set by the stored location, or with isToUpdateDatabase by the
                // database save.
                if (isToShowPrompt)
                {
                    await PleaseWait.Finish();

                    if (isSuccess)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, AppStrings.LocationUpdateDone, AppStrings.OK);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppStrings.AppName, AppStrings.LocationUpdateFailed, AppStrings.OK);
                    }
                }

            });
        }
    }
}
