/*
 * Offers one static Instance over RestService<Vaccination>. Each method forwards to the service,
 * and the list queries differ only in the category number sent with the id.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Extensions;
namespace Lorveza.Com.THS {
	public class DbVaccinations  {
       private RestService<Vaccination> _restService;

        public static DbVaccinations Instance { get; private set; } = new DbVaccinations(new RestService<Vaccination>());

        private DbVaccinations(RestService<Vaccination> service)
        {
            _restService = service;

        }

        public Task<List<Vaccination>> GetVaccinationsAsync()
        {
            return _restService.GetAllItemsAsync();
        }
         public Task<List<Vaccination>> GetVaccinationsByCenterIdAsync(int centerId)
        {
            // Sends category 21 with the center id.
            return _restService.GetItemByCatAndIdAsync(21, centerId);
        }
        public Task<List<Vaccination>> GetReportedAllVaccinationsByMemberIdAsync(int memberId)
        {
            // Category 10 returns all of the member's records, while category 52 below is used for
            // the Covid-19 lookup with the same member id.
            return _restService.GetItemByCatAndIdAsync(10, memberId);
        }
        public Task<List<Vaccination>> GetCovid19VaccinationsByMemberIdAsync(int memberId)
        {
            return _restService.GetItemByCatAndIdAsync(52, memberId);
        }

        public Task<bool> SaveVaccinationAsync(Vaccination item, bool isNewItem = false)
        {
            // isNewItem defaults to false and is passed on unchanged.
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteVaccinationAsync(Vaccination item)
        {
            // A null item throws NullReferenceException before the service is reached.
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
