/*
 * Contract for reading device and app identity details such as device id, package name and build
 * number.
 */
namespace Lorveza.Com.THS.Interface
{
    public interface IAppAndDeviceInfo
    {
        string GetDeviceId();
        string GetAppHashKey();
        string GetPackageName();
        int GetBuildVersion();
        string GetGooglePlayServicesVerison();
        void GetPrivateKey(string alias, char[] password);
    }
}
