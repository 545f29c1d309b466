/*
 * Offers one static Instance whose methods map message queries onto RestService<Message> calls.
 * Most list queries call GetItemByCatAndIdAsync with a fixed or caller-given category and an id,
 * and some pass 0 as the id. Deletes accept either a Message or its id.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Extensions;
namespace Lorveza.Com.THS
{
    public class DbMessages
    {
        private RestService<Message> _restService;

        public static DbMessages Instance { get; private set; } = new DbMessages(new RestService<Message>());


        private DbMessages(RestService<Message> service)
        {
            _restService = service;

        }

        public Task<List<Message>> GetMessagesAsync()
        {
            return _restService.GetAllItemsAsync();
        }
        public Task<List<Message>> GetMessagesAsync(int cat,int id)
        {
            // Both the category and the id come from the caller; the named methods below fix one
            // or both of them.
            return _restService.GetItemByCatAndIdAsync(cat,id);
        }
        public Task<Message> GetMessageAsync(int id)
        {
            return _restService.GetItemByIdAsync(id);
        }
        public Task<List<Message>> GetBroadUniCastMessagesAsync(int memberId)
        {
            // Sends category 11 with the member id.
            return _restService.GetItemByCatAndIdAsync(11, memberId);
        }


    
        public Task<List<Message>> GetSupportRequestsAsync(int memberId)
        {
            // Sends category 999 with the member id. GetAllSupportRequestsAsync uses the same
            // category with 0.
            return _restService.GetItemByCatAndIdAsync(999, memberId);
        }

    
        public Task<List<Message>> GetSupportRequestsByTypeAndMemberIdAsync(int messageType, int memberId)
        {
            // The message type is sent as the category, so the caller chooses what
            // GetSupportRequestsAsync fixes at 999.
            return _restService.GetItemByCatAndIdAsync(messageType, memberId);
        }

        public Task<List<Message>> GetSupportRequestsByDeviceIdAsync( string deviceId)
        {
            // Sends category 20 with a string id. DbSystemLogs calls the same category with an
            // int.
            return _restService.GetItemByCatAndIdAsync(20, deviceId);
        }

    
        public Task<List<Message>> GetSupportRequestsByTypeAsync(int messageType)
        {
            // Passes 0 as the id, as GetAllSupportRequestsAsync does with 999.
            return _restService.GetItemByCatAndIdAsync(messageType, 0);
        }

        public Task<List<Message>> GetAllSupportRequestsAsync()
        {
            return _restService.GetItemByCatAndIdAsync(999, 0);
        }

        public Task<bool> SaveMessageAsync(Message item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteMessageAsync(Message item)
        {
            return _restService.DeleteItemAsync(item.Id);
        }

        /// <summary>
        /// Takes the id directly, for callers that hold no Message object.
        /// </summary>
        public Task<bool> DeleteMessageAsync(int id)
        {
            return _restService.DeleteItemAsync(id);
        }
    }
}
