namespace Lorveza.Com.THS.Enums
{
    /// <summary>
    /// Values are fixed numbers, not positions, and gaps such as 38 to 45 are left free. Purge
    /// tasks run from 46 to 59. Request kinds fill 100 to 999, with RequestTypeMinimumIdBound and
    /// RequestTypeMaximumIdBound bracketing them as range markers rather than real messages. The
    /// minimum shares 100 with RequestWindowsLicensing, so Enum.GetName or ToString on 100 may
    /// return either name, and the two cannot be separate case labels in one switch. For example,
    /// 201 falls in the request range, while 59 is the last purge task.
    /// </summary>
    public enum MessageType : int
    {
        /// <summary>
        /// None is 0, the value of an unset MessageType.
        /// </summary>
        None = 0,

        /// <summary>
        /// Kept apart from the dev-center messages that start at 11.
        /// </summary>
        InternalReportDiagnostics = 1,

        // messages sent by the dev center
        MessageGeneralBroadcast = 11,
        MessageAppDevBroadcast = 12,
        MessageTargettedAd = 13,
        MessageEmailVerification = 14,
        MessagePasswordReset = 15,
        MessagePatientPrivate = 16,

        // notifications that open the app and forward the request to the end-user 
        // the app identifies the @NotificationType and acts accordingly
        NotificationGeneralBroadcast = 20,
        /// <summary>
        /// Each notification kind mirrors a message kind with the same suffix. EmailVerification
        /// and PasswordReset have no notification counterpart.
        /// </summary>
        NotificationAppDevBroadcast = 21,
        NotificationTargettedAd = 22,
        NotificationPatientPrivate = 23,

        // try get app service setting - backup for availability method and other methods
        GetAppServiceSetting = 30,

        // check for new version in the appStore 
        CheckForNewAppVersion = 31,

        // checks if member has valid windows OS site license  
        CheckForWindowsLicense = 32,

        // checks if member id exists in the fb_member table [used by b.i.n,,,emailverify,,,etc,,,,]
        CheckIfMemberIdExists = 33,

        // checks if duplicate exists in field
        CheckIfDuplicateExists = 34,
        CheckIfAddedMemberIsDuplicate = CheckIfDuplicateExists,

        // checks if username exists [used by b.i.n,,, password reset]
        CheckIfUserNameExists = 35,

        // program mgm support and others messages are watiing reply
        CheckForPendingSupportRequests = 36,
        CheckForMessagesToReSend = CheckForPendingSupportRequests,

        // checks for internet access
        CheckForInternetAccess = 37,
        CheckInternetConnectivity = CheckForInternetAccess,

        // task to purge broadcast messages
        PurgeBroadcastMessages = 46,
        // task to purge dev messages
        PurgeAppDevMessages = 47,
        // task to purge app version messages
        PurgeAppVersionMessages = 48,
        // task to purge activation codes
        PurgeAllActivationCodes = 49,
        // task to purge ailments
        PurgeAllAilmentCodes = 50,
        // task to purge assessment notes
        PurgeAllAssessmentNotes = 51,
        // task to purge clinica symptms
        PurgeAllClinicalSymptoms = 52,
        // task to purge event logs
        PurgeAllEventLogs = 53,
        // task to purge health centers
        PurgeAllHealthCenters = 54,
        // task to purge members 
        PurgeAllMembers = 55,
        // task to purge messages
        PurgeAllMessages = 56,
        // task to purge reported symptoms
        PurgeAllReportedSymptoms = 57,
        // task to purge all system logs
        PurgeAllSystemLogs = 58,
        // task to purge all windows Licenses
        PurgeAllWinLicenses = 59,

        // minimum REQUEST id value
        RequestTypeMinimumIdBound = 100,

        // request for windows license
        RequestWindowsLicensing = 100,

        // request to change health center
        RequestHealthCenterChange = 101,

        // request to change contact doctor
        RequestContactDoctorChange = 102,

        // request to change my name, dob, etc 
        RequestPersonalDetailAmend = 103,

        // request for program supprt
        RequestForGeneralSupport = 104,

        // request for group change
        RequestGroupChange = 110,

        // request clinical access
        RequestClinicalAccess = 200,

        // request clinical plus access
        RequestClinicalPlusAccess = 201,

        // request to upgrade my account to a different subscription plan 
        RequestToUpgradeAccount = 996,

        // request to temporarily suspend my account till further notice
        RequestToSuspendAccount = 997,

        // request for complete removal of my member account
        RequestToCloseAccount = 998,

        // maximum request id value [unlimited extension]
        RequestTypeMaximumIdBound = 999
    }
}
