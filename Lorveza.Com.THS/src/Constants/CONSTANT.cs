using System;

namespace Lorveza.Com.THS.Constants
{
    /// <summary>
    /// Addresses and keys of the app. The REST base address comes from the THS_API_BASE setting
    /// and the blob storage connection string from THS_BLOB_CONNECTION.
    /// </summary>
    public static class CONSTANT
    {
        private static readonly string ApiBaseUrl = Environment.GetEnvironmentVariable("THS_API_BASE") ?? "http://127.0.0.1:5080/api";

        // {0} = resource name
        public static readonly string RestUrl = ApiBaseUrl + "/{0}";
        // {0} = resource name, {1} = id
        public static readonly string RestUrlWithId = ApiBaseUrl + "/{0}/{1}";
        // {0} = resource name, {1} = category, {2} = id
        public static readonly string RestUrlWithCategoryAndId = ApiBaseUrl + "/{0}/{1}/{2}";
        public static readonly string PingUrl = ApiBaseUrl + "/ping";

        public static readonly string BlobStorageConnString = Environment.GetEnvironmentVariable("THS_BLOB_CONNECTION") ?? "UseDevelopmentStorage=true";

        // The activation codes that grant clinician access on SettingsPage come from the
        // deployment's settings, THS_CLINICIAN_PLUS_CODE and THS_CLINICIAN_CODE; without them no
        // code grants it, and a clinical administrator grants access by user ID.
        public static readonly string ClinicianPlusActivationCode = Environment.GetEnvironmentVariable("THS_CLINICIAN_PLUS_CODE");
        public static readonly string ClinicianActivationCode = Environment.GetEnvironmentVariable("THS_CLINICIAN_CODE");

        public const string APP_MORE_INFO_URL = "https://www.example.org";
        public const string MessagingCenterKey = "PushNotificationMessage";

        public static string GooglePlayServicesVersion { get; set; }
    }
}
