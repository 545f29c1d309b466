/*
 * Exposes diagnostics records through one shared RestService of ThsDiagnostics. Each call is
 * forwarded and the service's task is returned without being awaited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;

namespace Lorveza.Com.THS
{
    public class DbThsDiagnostics
    {
        private RestService<ThsDiagnostics> _restService;
        public static DbThsDiagnostics Instance { get; private set; } = new DbThsDiagnostics(new RestService<ThsDiagnostics>());

        private DbThsDiagnostics(RestService<ThsDiagnostics> service)
        {
            _restService = service;
        }

        public Task<List<ThsDiagnostics>> GetThsDiagnosticsAsync()
        {
            return _restService.GetAllItemsAsync();
        }

        /// <summary>
        /// Shares its name with the list method, differing only by the id parameter, and returns a
        /// single record.
        /// </summary>
        public Task<ThsDiagnostics> GetThsDiagnosticsAsync(int id)
        {
            return _restService.GetItemByIdAsync(id);
        }

        public Task<bool> SaveThsDiagnosticsAsync(ThsDiagnostics item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        /// <summary>
        /// Only the item's Id is passed on, so the item must not be null.
        /// </summary>
        public Task<bool> DeleteThsDiagnosticsAsync(ThsDiagnostics item)
        {
            return _restService.DeleteItemAsync(item.Id);
        }

    }
}
