/*
 * Serves clinical symptom records from a shared RestService of ClinicalSymptom. It adds one query
 * built on the full list: the symptoms for an ailment code in one language, filtered and ordered
 * on the client. The other methods forward their calls unchanged and return the service's tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;

namespace Lorveza.Com.THS
{
    public class DbClinicalSymptoms
    {
        private RestService<ClinicalSymptom> _restService;
        public static DbClinicalSymptoms Instance { get; private set; } = new DbClinicalSymptoms(new RestService<ClinicalSymptom>());

        private DbClinicalSymptoms(RestService<ClinicalSymptom> service)
        {
            _restService = service;
        }

        public Task<List<ClinicalSymptom>> GetClinicalSymptomsAsync()
        {
            return _restService.GetAllItemsAsync();
        }

        /// <summary>
        /// Downloads every symptom and filters locally, keeping active entries whose code matches
        /// and whose Language equals lang exactly. The results are ordered by SequenceNumber, so
        /// entries numbered 3, 1, 2 come back as 1, 2, 3, and ties keep their fetched order.
        /// </summary>
        public async Task<List<ClinicalSymptom>> GetSymptomsByAilmentCodeAndLanguageAsync(int ailmentCode, string lang)
        {
            try
            {
                var allAilments = await GetClinicalSymptomsAsync();
                var orderedRows = allAilments.Where(item => item.IsEntryActive && item.AilmentCode == ailmentCode && item.Language == lang).OrderBy(d => d.SequenceNumber);
                return orderedRows.ToList();
            }
            catch (Exception)
            {
            }
            // Any exception during fetching or filtering, including one from a null list, ends
            // here and yields an empty list. Callers therefore cannot tell a failure from a case
            // with no matches.
            return new List<ClinicalSymptom>();
        }

        public Task<ClinicalSymptom> GetClinicalSymptomAsync(int id)
        {
            return _restService.GetItemByIdAsync(id);
        }

        public Task<ClinicalSymptom> GetClinicalSymptomAsync(int cat, int id)
        {
            return _restService.GetItemByIdAsync(cat, id);
        }

        public Task<bool> SaveClinicalSymptomAsync(ClinicalSymptom item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteClinicalSymptomAsync(ClinicalSymptom item)
        {
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
