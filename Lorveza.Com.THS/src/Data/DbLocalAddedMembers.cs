/*
 * Keeps a local SQLite table of added members behind a single shared instance whose constructor
 * creates the table before first use. Saves insert or update depending on whether DbId is still 0,
 * and they return 0 or -1 on failure instead of throwing. Deletes by member id can also remove the
 * rows hosted by that member. GetProfileItems reads every row through GetAllItemsAsync and turns
 * each one, except the active profile's, into a display item with a localized language name and a
 * parsed symptom ranking.
 */
using Lorveza.Com.THS.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lorveza.Com.THS.Data
{
    public class DbLocalAddedMembers : LocalDataQuery<AddedMember, long>
    {
        private DbLocalAddedMembers()
        {
            // Blocks until the table exists, so Instance can be queried as soon as the static
            // initializer finishes.
            Task.Run(() => Conn.CreateTableAsync<AddedMember>()).Wait();
        }

        // Static property to get the singleton instance
        public static DbLocalAddedMembers Instance { get; private set; } = new DbLocalAddedMembers();

        // Implementation for retrieving all items
        public override Task<List<AddedMember>> GetAllItemsAsync()
        {
            return Conn.Table<AddedMember>().ToListAsync();
        }

        /// <summary>
        /// Matches on MemberId and yields the first such row, or null when none exists.
        /// </summary>
        public override Task<AddedMember> GetItemByIdAsync(int id)
        {
            return Conn.Table<AddedMember>().Where(i => i.MemberId == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns the new DbId after an insert and DbId after an update. Returns 0 when SQLite
        /// reports a constraint violation and -1 for any other exception. If InsertAsync reports a
        /// count other than 1, that count is returned as is.
        /// </summary>
        public override async Task<int> SaveItemAsync(AddedMember item)
        {
            try
            {
                if (item.DbId == 0)
                {
                    int resultCode = await Conn.InsertAsync(item);
                    // InsertAsync returns the count of rows added, so 1 means success; it sets the
                    // new row's id on the item.
                    if (resultCode == 1)
                    {
                        resultCode = item.DbId;
                    }
                    return resultCode;
                }
                else
                {
                   await Conn.UpdateAsync(item);
                   return item.DbId;
                }
            }
            catch (Exception ex)
            {
                if (ex is SQLiteException sex && sex.Result == SQLite3.Result.Constraint)
                    return 0; //duplicate element!!!
                else
                    return -1;  //error
            }
        }

        //Delete based on DBId
        public override Task<int> DeleteItemAsync(AddedMember item)
        {
            return Conn.DeleteAsync(item);
        }

        // Delete based on MemberId
        public async Task<int> DeleteItemByMemberIdAsync(int memberId, bool includeHostedMembers = false)
        {
            // All matching rows are loaded before any delete, and a row is counted only when
            // DeleteAsync reports it removed.
            var addedUsers = await Conn.Table<AddedMember>().Where(i => i.MemberId == memberId).ToListAsync();

            int deleteCount = 0;

            foreach (var user in addedUsers)
            {
                if (await DeleteItemAsync(user) > 0)
                    deleteCount++;
            }

            // for deleting hosted members
            if (includeHostedMembers)
            {
                // Runs after the first pass, so a row whose MemberId and HostMemberId both equal
                // memberId is already gone and is not counted twice.
                addedUsers = await Conn.Table<AddedMember>().Where(i => i.HostMemberId == memberId).ToListAsync();

                foreach (var user in addedUsers)
                {
                    if (await DeleteItemAsync(user) > 0)
                        deleteCount++;
                }
            }

            return deleteCount;
        }

        public async Task<ObservableCollection<ProfileItem>> GetProfileItems()
        {
            var items = await GetAllItemsAsync();

            ObservableCollection<ProfileItem> profiles = new ObservableCollection<ProfileItem>();

            foreach (AddedMember member in items)
            {
                // The active profile is left out, so the list holds only the other members.
                if (App.ActiveProfile.MemberId == member.MemberId) continue;

                var langCode = member.PreferredLanguage;
                var lang = GetLanguageName(langCode);

                int symptom_ranking = -1;
                if (!string.IsNullOrEmpty(member.LastSymptomReportCode))
                {
                    // Expects a code like "X-3", whose second dash-separated part is the ranking.
                    var report_codes = member.LastSymptomReportCode.Split('-');
                    // TryParse sets symptom_ranking to 0 when it fails, so it is reset to -1. For
                    // example, "X-3" gives 3, while "X" or "X-a" gives -1.
                    if (report_codes.Length < 2 || !int.TryParse(report_codes[1], out symptom_ranking)) symptom_ranking = -1;
                }

                profiles.Add(new ProfileItem()
                {
                    DbId = member.DbId,
                    FullName = member.FirstName + " " + member.SecondName + " " + member.LastName,
                    MemberId = member.MemberId,
                    PreferredLanguageCode = member.PreferredLanguage,
                    PreferredLanguageName = lang,
                    LastSymptomRanking = symptom_ranking,
                    AddedUserObject = member
                });
            }
            return profiles;
        }

        /// <summary>
        /// Counts every row, including the active profile's, which GetProfileItems leaves out.
        /// </summary>
        public async Task<int> GetProfileCount()
        {
            var items = await GetAllItemsAsync();
            return items.Count; 
        }

        /// <summary>
        /// Maps a language code to its localized display name. Codes not listed, including null,
        /// fall through to LanguageUnknown.
        /// </summary>
        private string GetLanguageName(string langCode)
        {
            switch (langCode)
            {
                case "om":
                    return Strings.AppStrings.LanguageAfanOromo;
                case "am":
                    return Strings.AppStrings.LanguageAmharic;
                case "en":
                    return Strings.AppStrings.LanguageEnglish;
                case "ti":
                    return Strings.AppStrings.LanguageTigrinya;
                case "aa":
                    return Strings.AppStrings.LanguageAfar;
                case "so":
                    return Strings.AppStrings.LanguageSomali;
                default:
                    return Strings.AppStrings.LanguageUnknown;
            }
        }
    }
}
