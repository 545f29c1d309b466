/*
 * Holds one static Instance that forwards system-log reads, saves and deletes to
 * RestService<SystemLog>.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Extensions;
namespace Lorveza.Com.THS {
	public class DbSystemLogs  {
       private RestService<SystemLog> _restService;
        public static DbSystemLogs Instance { get; private set; } = new DbSystemLogs(new RestService<SystemLog>());

        private DbSystemLogs(RestService<SystemLog> service)
        {
            _restService = service;

        }


        public Task<List<SystemLog>> GetSystemLogsAsync()
        {
            return _restService.GetAllItemsAsync();
        }


        public Task<SystemLog> GetSystemLogAsync(int id)
        {
            // This overload sends the id alone; the two-argument form below adds a category.
            return _restService.GetItemByIdAsync(id);
        }
        public Task<SystemLog> GetSystemLogAsync(int cat,int id)
        {
            // Returns one item for the category and id, while GetDeviceIdsFromSystemLogAsync
            // returns a list.
            return _restService.GetItemByIdAsync(cat,id);
        }
        public Task<List<SystemLog>> GetDeviceIdsFromSystemLogAsync(int id)
        {
            // Sends category 20 with an int id. DbMessages uses the same category with a string
            // device id.
            return _restService.GetItemByCatAndIdAsync(20, id);
        }

        public Task<bool> SaveSystemLogAsync(SystemLog item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteSystemLogAsync(SystemLog item)
        {
            // A null item throws before the service is called.
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
