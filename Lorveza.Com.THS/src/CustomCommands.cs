/*
 * Sends named commands to the backend through one shared RestService of ApiCommand and turns the
 * replies into results for callers. Each public method fills an ApiCommand with a MessageType id,
 * a command name and context such as the app version and preferred language. It then awaits
 * RunCustomCommandAsync and either returns the reply or reduces it to a bool, where a null reply
 * counts as false. The purge methods and the Windows license check write a SystemLog through
 * DbSystemLogs after every call. Three of the message methods log only when the reply is null or
 * unsuccessful, and the license check also stores its outcome in AppSettings.IsAppLisensedForUWP.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Xamarin.Forms;

namespace Lorveza.Com.THS
{
    /// <summary>
    /// The constructor is private, so callers reach this class only through the static Instance and
    /// share its single RestService.
    /// </summary>
    public class CustomCommands
    {
        private RestService<ApiCommand> _restService;

        private CustomCommands(RestService<ApiCommand> service)
        {
            _restService = service;
        }

        /// <summary>
        /// The eleven PurgeAll wrappers differ only in the MessageType they pass. The command name
        /// comes from nameof, so renaming a method changes the CommandName that is sent and logged.
        /// </summary>
        public async Task<bool> PurgeAllActivationCodes()
        {
            return await PurgeTableData(MessageType.PurgeAllActivationCodes, nameof(PurgeAllActivationCodes));
        }
        public async Task<bool> PurgeAllAilmentCodes()
        {
            return await PurgeTableData(MessageType.PurgeAllAilmentCodes, nameof(PurgeAllAilmentCodes));
        }
        public async Task<bool> PurgeAllAssessmentNotes()
        {
            return await PurgeTableData(MessageType.PurgeAllAssessmentNotes, nameof(PurgeAllAssessmentNotes));
        }
        public async Task<bool> PurgeAllClinicalSymptoms()
        {
            return await PurgeTableData(MessageType.PurgeAllClinicalSymptoms, nameof(PurgeAllClinicalSymptoms));
        }
        public async Task<bool> PurgeAllEventLogs()
        {
            return await PurgeTableData(MessageType.PurgeAllEventLogs, nameof(PurgeAllEventLogs));
        }
        public async Task<bool> PurgeAllHealthCenters()
        {
            return await PurgeTableData(MessageType.PurgeAllHealthCenters, nameof(PurgeAllHealthCenters));
        }

        public async Task<bool> PurgeAllMembers()
        {
            return await PurgeTableData(MessageType.PurgeAllMembers, nameof(PurgeAllMembers));
        }
        public async Task<bool> PurgeAllMessages()
        {
            return await PurgeTableData(MessageType.PurgeAllMessages, nameof(PurgeAllMessages));
        }
        public async Task<bool> PurgeAllReportedSymptoms()
        {
            return await PurgeTableData(MessageType.PurgeAllReportedSymptoms, nameof(PurgeAllReportedSymptoms));
        }
        public async Task<bool> PurgeAllSystemLogs()
        {
            return await PurgeTableData(MessageType.PurgeAllSystemLogs, nameof(PurgeAllSystemLogs));
        }
        public async Task<bool> PurgeAllWinLicenses()
        {
            return await PurgeTableData(MessageType.PurgeAllWinLicenses, nameof(PurgeAllWinLicenses));
        }
        /// <summary>
        /// Returns true only when the backend replies and the reply's IsSuccess is set, and a null
        /// reply returns false. The log entry is written whatever the outcome, before the result is
        /// returned.
        /// </summary>
        public async Task<bool> PurgeTableData(MessageType messageType, string commandName)
        {
            // CommandParam carries the app version string and the language comes from the active
            // profile, so App.ActiveProfile must be set before this is called.
            var appCommand = new ApiCommand()
            {
                CommandId = (int)messageType,
                CommandName = commandName,
                CommandParam = App.VersionString,
                CommandLang = App.ActiveProfile.PreferredLanguage
            };
            var cmdObject = await _restService.RunCustomCommandAsync(appCommand);
            var nowTime = DateTime.Now;
            // IsFailedAction reflects only a missing reply, so a reply whose IsSuccess is false is
            // still logged as not failed.
            var newLog = new SystemLog()
            {
                LogCreatorId = App.ActiveProfile.MemberId,
                IsFailedAction = (cmdObject == null),
                CreatedAt = nowTime,
                UpdatedAt = nowTime,
                EntryName = commandName,
                LogEntry = "Command submitted to purge backend database table entries."
            };
            // The save result is discarded, so a failed log write does not change the value this
            // method returns.
            _ = await DbSystemLogs.Instance.SaveSystemLogAsync(newLog, true);
            if (cmdObject == null)
            {
                return false;
            }
            return cmdObject.IsSuccess;
        }

        /// <summary>
        /// These three wrappers go through PurgeSubMessages rather than PurgeTableData.
        /// </summary>
        public async Task<bool> PurgeAppDevMessages()
        {
            return await PurgeSubMessages(MessageType.PurgeAppDevMessages, nameof(PurgeAppDevMessages));
        }

        public async Task<bool> PurgeBroadcastMessages()
        {
            return await PurgeSubMessages(MessageType.PurgeBroadcastMessages, nameof(PurgeBroadcastMessages));
        }

        public async Task<bool> PurgeAppVersionMessages()
        {
            return await PurgeSubMessages(MessageType.PurgeAppVersionMessages, nameof(PurgeAppVersionMessages));
        }

        /// <summary>
        /// Follows the same steps as PurgeTableData, except that the language comes from
        /// AppSettings rather than the active profile. The member id in the log still comes from
        /// App.ActiveProfile.
        /// </summary>
        public async Task<bool> PurgeSubMessages(MessageType messageType, string commandName)
        {
            var appCommand = new ApiCommand()
            {
                CommandId = (int)messageType,
                CommandName = commandName,
                CommandParam = App.VersionString,
                CommandLang = AppSettings.PreferredLanguage
            };
            var cmdObject = await _restService.RunCustomCommandAsync(appCommand);
            var nowTime = DateTime.Now;
            var newLog = new SystemLog()
            {
                LogCreatorId = App.ActiveProfile.MemberId,
                IsFailedAction = (cmdObject == null),
                CreatedAt = nowTime,
                UpdatedAt = nowTime,
                EntryName = commandName,
                LogEntry = "Command submitted to purge backend database table entries."
            };
            _ = await DbSystemLogs.Instance.SaveSystemLogAsync(newLog, true);
            if (cmdObject == null)
            {
                return false;
            }
            return cmdObject.IsSuccess;
        }

        /// <summary>
        /// A null reply and an unsuccessful reply both give false, so a caller cannot tell a lookup
        /// that did not complete from an id that does not exist.
        /// </summary>
        public async Task<bool> MemberIdExistsAsync(int memberId)
        {
            var appCommand = new ApiCommand()
            {
                SourceId = memberId,
                CommandId = (int)MessageType.CheckIfMemberIdExists,
                CommandName = "CheckIfMemberIdExists",
                CommandParam = App.VersionString,
                CommandLang = AppSettings.PreferredLanguage
            };
            var cmdObject = await _restService.RunCustomCommandAsync(appCommand);
            if (cmdObject == null)
            {
                return false;
            }
            return cmdObject.IsSuccess;
        }
        /// <summary>
        /// Returns the raw reply, including null, and logs nothing. The multiplier is passed
        /// through unchanged in IntegerValue.
        /// </summary>
        public async Task<ApiCommand> CheckForInternetAccess(int multiplier)
        {
            var appCommand = new ApiCommand()
            {
                SourceId = AppSettings.HostMemberId,
                IntegerValue = multiplier,
                CommandId = (int)MessageType.CheckInternetConnectivity,
                CommandName = "CheckForInternetAccess",
                AppVersionNumber = App.VersionNumber,
                CommandLang = AppSettings.PreferredLanguage
            };
            return await _restService.RunCustomCommandAsync(appCommand);
        }
        /// <summary>
        /// Sends the caller's messageType as IntegerValue under the CheckForMessagesToReSend
        /// command id, and returns the reply as it is.
        /// </summary>
        public async Task<ApiCommand> CheckForPendingSupportRequestsOfType(int memberId, int messageType)
        {
            var appCommand = new ApiCommand()
            {
                SourceId = memberId,
                IntegerValue = messageType,
                CommandId = (int)MessageType.CheckForMessagesToReSend,
                CommandName = "CheckForPendingSupportRequests",
                AppVersionNumber = App.VersionNumber,
                CommandLang = AppSettings.PreferredLanguage
            };
            var response = await _restService.RunCustomCommandAsync(appCommand);
            // A log entry is written only when the reply is null or unsuccessful, so successful
            // checks leave no entry.
            if (response == null || !response.IsSuccess)
            {
                // Inside this branch IsSuccess is never true, so sendResult is always "failed."
                // and IsFailedAction below is always true.
                var sendResult = (response?.IsSuccess ?? false) ? "succeeded." : "failed.";
                var nowTime = DateTime.Now;
                var newLog = new SystemLog()
                {
                    EntryName = "CheckForPendingSupportRequests",
                    LogCreatorId = memberId,
                    LogEntry = $"CheckForPendingSupportRequests: Message sending has {sendResult}",
                    CreatedAt = nowTime,
                    UpdatedAt = nowTime,
                    IsFailedAction = !(response?.IsSuccess ?? false)
                };
                _ = await DbSystemLogs.Instance.SaveSystemLogAsync(newLog, true);
            }
            return response;
        }
        /// <summary>
        /// The email address travels in StringValue and the sender name in CommandParam. The reply,
        /// including null, is returned after the same failure-only logging as the support request
        /// check.
        /// </summary>
        public async Task<ApiCommand> PostEmailVerificationMessage(int memberId, string emailAddress, string senderName)
        {
            var appCommand = new ApiCommand()
            {
                SourceId = memberId,
                StringValue = emailAddress,
                CommandId = (int)MessageType.MessageEmailVerification,
                CommandName = "MessageEmailVerification",
                AppVersionNumber = App.VersionNumber,
                CommandParam = senderName,
                CommandLang = AppSettings.PreferredLanguage
            };
            var response = await _restService.RunCustomCommandAsync(appCommand);
            if (response == null || !response.IsSuccess)
            {
                var sendResult = (response?.IsSuccess ?? false) ? "succeeded." : "failed.";
                var nowTime = DateTime.Now;
                var newLog = new SystemLog()
                {
                    EntryName = "MessageEmailVerification",
                    LogCreatorId = memberId,
                    LogEntry = $"MessageEmailVerification: Message sending has {sendResult}",
                    CreatedAt = nowTime,
                    UpdatedAt = nowTime,
                    IsFailedAction = !(response?.IsSuccess ?? false)
                };
                _ = await DbSystemLogs.Instance.SaveSystemLogAsync(newLog, true);
            }
            return response;
        }
        /// <summary>
        /// A memberId of -1 stands for the active profile's member, and the resolved id is used
        /// both as SourceId and as the log creator. The language always comes from the active
        /// profile, even when another memberId is given.
        /// </summary>
        public async Task<ApiCommand> PostPasswordResetMessage(string emailAddress, string senderName, int memberId = -1)
        {
            if (memberId == -1)
            {
                memberId = App.ActiveProfile.MemberId;
            }
            var appCommand = new ApiCommand()
            {
                SourceId = memberId,
                CommandParam = senderName,
                CommandId = (int)MessageType.MessagePasswordReset,
                CommandName = "MessagePasswordReset",
                AppVersionNumber = App.VersionNumber,
                StringValue = emailAddress,
                CommandLang = App.ActiveProfile.PreferredLanguage
            };
            var response = await _restService.RunCustomCommandAsync(appCommand);
            if (response == null || !response.IsSuccess)
            {
                var sendResult = (response?.IsSuccess ?? false) ? "succeeded." : "failed.";
                var nowTime = DateTime.Now;
                var newLog = new SystemLog()
                {
                    EntryName = "MessagePasswordReset",
                    LogCreatorId = memberId,
                    LogEntry = $"MessagePasswordReset: Message sending has {sendResult}",
                    CreatedAt = nowTime,
                    UpdatedAt = nowTime,
                    IsFailedAction = !(response?.IsSuccess ?? false)
                };
                _ = await DbSystemLogs.Instance.SaveSystemLogAsync(newLog, true);
            }
            return response;
        }
        /// <summary>
        /// Packs six identity fields into CommandParam, separated by semicolons, in this order:
        /// date of birth, first name, second name, gender, city or town, district. The coordinates
        /// go into StringValue as latitude;longitude, so values 1.5 and 2.25 become "1.5;2.25".
        /// Interpolation uses the current culture, so a culture with a comma decimal separator
        /// would write "1,5". The reply is returned without logging.
        /// </summary>
        public async Task<ApiCommand> CheckIfDuplicateExists(AddedMember member)
        {
            var appCommand = new ApiCommand()
            {
                CommandId = (int)MessageType.CheckIfAddedMemberIsDuplicate,
                CommandParam = $"{member.DateOfBirth};{member.FirstName};{member.SecondName};{member.Gender};{member.CityOrTown};{member.District}",
                StringValue = $"{member.LocationLatitude};{member.LocationLongitude}",
                IntegerValue = member.HealthCenterId,
                CommandName = "CheckIfDuplicateExists",
                CommandLang = AppSettings.PreferredLanguage,
                AppVersionNumber = App.VersionNumber, 
                SourceId = member.HostMemberId
            };
            return await _restService.RunCustomCommandAsync(appCommand);
        }

        /// <summary>
        /// isIgnoreLogView is sent to the backend as the text "yes" or "no" in StringValue.
        /// </summary>
        public async Task<ApiCommand> CheckForNewAppVersion(bool isIgnoreLogView = false)
        {
            var appCommand = new ApiCommand()
            {
                SourceId = AppSettings.HostMemberId,
                AppVersionNumber = App.VersionNumber,
                CommandId = (int)MessageType.CheckForNewAppVersion,
                CommandName = "CheckForNewAppVersion",
                CommandParam = App.VersionString,
                StringValue = isIgnoreLogView ? "yes" : "no",
                CommandLang = AppSettings.PreferredLanguage
            };
            var cmdObject = await _restService.RunCustomCommandAsync(appCommand);
            if (cmdObject == null)
            {
                return null;
            }
            // On success the backend's ReturnString is shown in an alert with an OK button. The
            // method does not return the reply until the user dismisses that alert.
            if (cmdObject.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert("", cmdObject.ReturnString, AppStrings.OK);
            }
            return cmdObject;
        }
        /// <summary>
        /// Clears the flag first so that a missing reply leaves it false. Otherwise the flag
        /// mirrors the reply's IsSuccess, and the stored flag is what the method returns.
        /// </summary>
        public async Task<bool> IsWindowsLicenseExists()
        {
            AppSettings.IsAppLisensedForUWP = false;
            var cmdObject = await CheckForWinLicense();
            if (cmdObject != null)
            {
                AppSettings.IsAppLisensedForUWP = cmdObject.IsSuccess;
            }
            return AppSettings.IsAppLisensedForUWP;
        }

        public async Task<ApiCommand> CheckForWinLicense()
        {
            // If no IAppAndDeviceInfo is registered, the null-conditional call yields null and the
            // command goes out without a device id.
            var commandParam = DependencyService.Get<IAppAndDeviceInfo>()?.GetDeviceId();
            // Unlike the other commands, this one sets no language, app version or source id.
            var appCommand = new ApiCommand()
            {
                CommandId = (int)MessageType.CheckForWindowsLicense,
                CommandName = "CheckForWindowsLicense",
                CommandParam = commandParam
            };
            var cmdObject = await _restService.RunCustomCommandAsync(appCommand);

            var nowTime = DateTime.Now;
            // Logged on every call, with the device id as the log text. AccessString joins the OS
            // and version, the display size followed by a double quote, the resolution, the device
            // model and the app version string.
            var newLog = new SystemLog()
            {
                EntryName = "CheckForWindowsLicense",
                LogCreatorId = App.ActiveProfile.MemberId,
                SubjectId = App.ActiveProfile.MemberId,
                LogEntry = commandParam,
                CreatedAt = nowTime,
                UpdatedAt = nowTime,
                IsFailedAction = (cmdObject == null || !cmdObject.IsSuccess),
                SubjectGroup = App.ActiveProfile.OrganizationId,
                AccessString = $"{App.DeviceOsAndVer}; {App.DisplaySize}\" {App.DisplayRes}; {App.DeviceModel}; {App.VersionString}"
            };
            _ = await DbSystemLogs.Instance.SaveSystemLogAsync(newLog, true);
            return cmdObject;
        }
        /// <summary>
        /// Created once, when the type is first used. The private constructor makes this the only
        /// instance.
        /// </summary>
        public static CustomCommands Instance { get; private set; } = new CustomCommands(new RestService<ApiCommand>());

    }
}
