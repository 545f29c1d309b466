/*
 * Exposes prescription records through one static Instance whose methods each forward to
 * RestService<Prescription>. The list queries differ only in the category number sent with the id.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Extensions;
namespace Lorveza.Com.THS {
	public class DbPrescriptions  {
       private RestService<Prescription> _restService;

        public static DbPrescriptions Instance { get; private set; } = new DbPrescriptions(new RestService<Prescription>());

        private DbPrescriptions(RestService<Prescription> service)
        {
            _restService = service;

        }

        public Task<List<Prescription>> GetPrescriptionsAsync()
        {
            return _restService.GetAllItemsAsync();
        }

        public Task<List<Prescription>> GetPrescriptionsByCenterIdAsync(int centerId)
        {
            // Sends category 21 with the center id, the same pairing DbReportedSymptoms and
            // DbVaccinations use.
            return _restService.GetItemByCatAndIdAsync(21, centerId);
        }

        public Task<List<Prescription>> GetReportedAllPrescriptionsByMemberIdAsync(int memberId)
        {
            // Sends category 10 with the member id.
            return _restService.GetItemByCatAndIdAsync(10, memberId);
        }
        public Task<List<Prescription>> GetDrugIdPrescriptionsByMemberIdAsync(int memberId)
        {
            // Sends category 50 with the member id, the number DbMedicines uses for its drug-id
            // lookup.
            return _restService.GetItemByCatAndIdAsync(50, memberId);
        }

        public Task<bool> SavePrescriptionAsync(Prescription item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeletePrescriptionAsync(Prescription item)
        {
            // Sends only item.Id, so a null item throws before the call.
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
