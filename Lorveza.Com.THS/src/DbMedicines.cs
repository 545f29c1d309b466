/*
 * Gives one static Instance that passes medicine reads, saves and deletes straight to a
 * RestService<Medicine>.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Extensions;
namespace Lorveza.Com.THS
{
    public class DbMedicines
    {
        private RestService<Medicine> _restService;

        public static DbMedicines Instance { get; private set; } = new DbMedicines(new RestService<Medicine>());


        private DbMedicines(RestService<Medicine> service)
        {
            _restService = service;

        }

        public Task<List<Medicine>> GetMedicinesAsync()
        {
            return _restService.GetAllItemsAsync();
        }
        public Task<List<Medicine>> GetMedicineByDrugIdAsync(int centerId)
        {
            // Sends category 50, the number DbPrescriptions uses for its drug-id lookup, with the
            // given id. The result is a list, not a single item.
            return _restService.GetItemByCatAndIdAsync(50, centerId);
        }

        public Task<bool> SaveMedicineAsync(Medicine item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteMedicineAsync(Medicine item)
        {
            // A null item throws NullReferenceException before the service is called.
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
