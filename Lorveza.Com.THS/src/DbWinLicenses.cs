/*
 * Keeps one static Instance over RestService<WinLicense> and adds IsWindowsLicenseExistsAsync.
 * That method looks up a license by this device's id, stores the outcome in AppSettings and
 * returns it.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Settings;
namespace Lorveza.Com.THS {
	public class DbWinLicenses  {
       private RestService<WinLicense> _restService;
        public static DbWinLicenses Instance { get; private set; } = new DbWinLicenses(new RestService<WinLicense>());
        private DbWinLicenses(RestService<WinLicense> service)
        {
            _restService = service;

        }


        public Task<List<WinLicense>> GetWinLicensesAsync()
        {
            return _restService.GetAllItemsAsync();
        }


        public Task<WinLicense> GetWinLicenseAsync(int id)
        {
            return _restService.GetItemByIdAsync(id);
        }

        public Task<WinLicense> GetWinLicenseByDeviceIdAsync(int healthCenterId,string deviceId)
        {
            // The lookup goes by deviceId, sent with category 20.
            return _restService.GetDataItemByIdAsync(deviceId,20);
        }

        public async Task<bool> IsWindowsLicenseExistsAsync(int selectedHealthCenterId)
        {
         
            // If no IAppAndDeviceInfo is registered, the ?. yields null and null is sent as the
            // device id.
            var licenseInfo = await GetWinLicenseByDeviceIdAsync(selectedHealthCenterId, DependencyService.Get<IAppAndDeviceInfo>()?.GetDeviceId());
            
            // The setting is overwritten on every call: true when a record came back and false on
            // null. The return value reads it back.
            AppSettings.IsAppLisensedForUWP =  licenseInfo==null?false:true;

            return AppSettings.IsAppLisensedForUWP;
        }
        public Task<bool> SaveWinLicenseAsync(WinLicense item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteWinLicenseAsync(WinLicense item)
        {
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
