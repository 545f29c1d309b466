/*
 * Forwards listing, single lookup, save and delete for ailment codes to one shared RestService of
 * AilmentCode through the static Instance. Each method returns the service's task without awaiting
 * it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;

namespace Lorveza.Com.THS
{
    public class DbAilmentCodes
    {
        private RestService<AilmentCode> _restService;
        public static DbAilmentCodes Instance { get; private set; } = new DbAilmentCodes(new RestService<AilmentCode>());

        private DbAilmentCodes(RestService<AilmentCode> service)
        {
            _restService = service;
        }

        public Task<List<AilmentCode>> GetAilmentCodesAsync()
        {
            return _restService.GetAllItemsAsync();
        }

        public Task<AilmentCode> GetAilmentCodeAsync(int id)
        {
            return _restService.GetItemByIdAsync(id);
        }
        
        /// <summary>
        /// isNewItem is passed through unchanged and defaults to false.
        /// </summary>
        public Task<bool> SaveAilmentCodeAsync(AilmentCode item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteAilmentCodeAsync(AilmentCode item)
        {
            // Only the Id is used, so a null item throws before anything reaches the service.
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
