/*
 * Wraps one RestService<EventLog> behind a single static Instance, so callers read, save and
 * delete event logs through it. Each method passes its arguments straight to the service and
 * returns the service's task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Lorveza.Com.THS.Models;

namespace Lorveza.Com.THS {
	public class DbEventLogs  {
       private RestService<EventLog> _restService;
        /// <summary>
        /// Built once, when the type is first used. The private constructor keeps this the only
        /// instance.
        /// </summary>
        public static DbEventLogs Instance { get; private set; } = new DbEventLogs(new RestService<EventLog>());

        private DbEventLogs(RestService<EventLog> service)
        {
            _restService = service;

        }


        public Task<List<EventLog>> GetEventLogsAsync()
        {
            return _restService.GetAllItemsAsync();
        }


        public Task<EventLog> GetEventLogAsync(int id)
        {
            return _restService.GetItemByIdAsync(id);
        }
        /// <summary>
        /// Adds a category number to the id, while the overload above sends the id alone.
        /// </summary>
        public Task<EventLog> GetEventLogAsync(int cat,int id)
        {
            return _restService.GetItemByIdAsync(cat,id);
        }

        public Task<bool> SaveEventLogAsync(EventLog item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteEventLogAsync(EventLog item)
        {
            // A null item throws NullReferenceException here, before the service is reached.
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
