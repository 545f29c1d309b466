/*
 * Wraps a shared RestService of AssessmentNote for assessment note records: the full list, lookup
 * by id or guid, the notes for one member, archived notes, save and delete. Each method returns
 * the service's task directly, without awaiting it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Models;

namespace Lorveza.Com.THS
{
    public class DbAssessmentNotes
    {
        private RestService<AssessmentNote> _restService;
        public static DbAssessmentNotes Instance { get; private set; } = new DbAssessmentNotes(new RestService<AssessmentNote>());

        private DbAssessmentNotes(RestService<AssessmentNote> service)
        {
            _restService = service;
        }

        public Task<List<AssessmentNote>> GetAssessmentNotesAsync()
        {
            return _restService.GetAllItemsAsync();
        }

        public Task<AssessmentNote> GetAssessmentNoteAsync(int id)
        {
            return _restService.GetItemByIdAsync(id);
        }

        public Task<List<AssessmentNote>> GetAssessmentNotesByMemberIdAsync(int memberId)
        {
            // Chooses the category lookup by casting GetItemType.AssessmentNoteByMemberPatientId
            // to its int value and pairing it with the member id, and the lookup returns a list.
            return _restService.GetItemByCatAndIdAsync((int)GetItemType.AssessmentNoteByMemberPatientId, memberId);
        }

        public Task<List<AssessmentNote>> GetArchivedAssessmentNotesAsync()
        {
            // Uses the service's string-keyed list query with the fixed key "archived".
            return _restService.GetItemsAsync("archived", "");
        }

        public Task<AssessmentNote> GetAssessmentNoteByGuidAsync(string guid)
        {
            // Looks the note up by the fixed key "guid" and the given guid string rather than by
            // numeric id.
            return _restService.GetItemByIdAsync("guid", guid);
        }
        public Task<bool> SaveAssessmentNoteAsync(AssessmentNote item, bool isNewItem = false)
        {
            return _restService.SaveItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteAssessmentNoteAsync(AssessmentNote item)
        {
            return _restService.DeleteItemAsync(item.Id);
        }
    }
}
