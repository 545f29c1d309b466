/*
 * Wraps RestService<ReportedSymptom> behind one static Instance. Reads, saves and deletes pass
 * straight through, and each list query picks a category number and an id.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Extensions;
namespace Lorveza.Com.THS {
	public class DbReportedSymptoms  {
       private RestService<ReportedSymptom> _restService;

        public static DbReportedSymptoms Instance { get; private set; } = new DbReportedSymptoms(new RestService<ReportedSymptom>());

        private DbReportedSymptoms(RestService<ReportedSymptom> service)
        {
            _restService = service;

        }

        public Task<List<ReportedSymptom>> GetReportedSymptomsAsync()
        {
            return _restService.GetAllItemsAsync();
        }

        public Task<List<ReportedSymptom>> GetReportedSymptomsByCenterIdAsync(int centerId)
        {
            // Sends category 21 with the center id.
            return _restService.GetItemByCatAndIdAsync(21, centerId);
        }

        public Task<List<ReportedSymptom>> GetReportedAllSymptomsByMemberIdAsync(int memberId)
        {
            // Category 10 returns every report for the member.
            // GetReportedUnAssessedSymptomsByMemberIdAsync sends category 51 with the same member
            // id.
            return _restService.GetItemByCatAndIdAsync(10, memberId);
        }
        public Task<List<ReportedSymptom>> GetReportedUnAssessedSymptomsByMemberIdAsync(int memberId)
        {
            return _restService.GetItemByCatAndIdAsync(51, memberId);
        }

        public Task<bool> SaveReportedSymptomAsync(ReportedSymptom item, bool isNewItem = false)
        {
            // isNewItem defaults to false and reaches the service unchanged.
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteReportedSymptomAsync(ReportedSymptom item)
        {
            // A null item throws NullReferenceException before the service is reached.
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
