/*
 * Gives the rest of the app one shared gateway for activation code records. Each call is passed
 * straight to a RestService of ActivationCode, and its task is returned without being awaited
 * here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;

namespace Lorveza.Com.THS
{
    public class DbActivationCodes
    {
        private RestService<ActivationCode> _restService;
        public static DbActivationCodes Instance { get; private set; } = new DbActivationCodes(new RestService<ActivationCode>());

        private DbActivationCodes(RestService<ActivationCode> service)
        {
            _restService = service;
        }

        public Task<List<ActivationCode>> GetActivationCodesAsync()
        {
            return _restService.GetAllItemsAsync();
        }

        public Task<ActivationCode> GetActivationCodeAsync(int id)
        {
            return _restService.GetItemByIdAsync(id);
        }

        /// <summary>
        /// This overload passes a category along with the id to the service's two-argument lookup.
        /// </summary>
        public Task<ActivationCode> GetActivationCodeAsync(int cat, int id)
        {
            return _restService.GetItemByIdAsync(cat, id);
        }

        public Task<bool> SaveActivationCodeAsync(ActivationCode item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        /// <summary>
        /// Only the item's Id is sent to the service, so the item must not be null.
        /// </summary>
        public Task<bool> DeleteActivationCodeAsync(ActivationCode item)
        {
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
