/*
 * Keeps received messages in a local SQLite table behind one shared instance, which creates the
 * table before first use. SaveByGuidAsync copies server messages into LocalMessage rows: it first
 * uses GetItemByGuidAsync to skip any GUID already stored, then inserts through SaveItemAsync.
 * Other methods read by member, GUID or demo flag, mark a message as viewed, or delete by row or
 * by GUID. Only GetAllItemsAsync filters out rows flagged as deleted; the other queries return
 * them too.
 */
using Lorveza.Com.THS.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lorveza.Com.THS.Data
{
    public class DbLocalMessages : LocalDataQuery<LocalMessage, long>
    {
        private DbLocalMessages()
        {
            // Waits for table creation, so Instance is usable once it is constructed.
            Conn.CreateTableAsync<LocalMessage>().Wait();
        }

       // Static property to get the singleton instance
        public static DbLocalMessages Instance { get; private set; } = new DbLocalMessages();

        // Implementation for retrieving all items
        public override Task<List<LocalMessage>> GetAllItemsAsync()
        {
            return Conn.Table<LocalMessage>().Where(i => !i.IsMessageDeleted).ToListAsync();
        }

        public override Task<LocalMessage> GetItemByIdAsync(int id)
        {
            return Conn.Table<LocalMessage>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns the first row with this GUID, or null; rows flagged as deleted still match.
        /// </summary>
        public Task<LocalMessage> GetItemByGuidAsync(string guid)
        {
            return Conn.Table<LocalMessage>().Where(i => i.MessageGuid == guid).FirstOrDefaultAsync();
        }

        //Get member & broadcast messages
        public async Task<List<LocalMessage>> GetBroadCastAndUniCastAsync(int memberId)
        {
            List<LocalMessage> items = null;

            // Unlike GetAllItemsAsync, this query does not exclude rows flagged as deleted.
            items = await Conn.Table<LocalMessage>().Where(i => i.MemberIdTo == memberId 
                   || i.MessageType == EventType.BroadCastMessage || i.MessageType == 31).ToListAsync();

            if(items != null)
                return items;

            return new List<LocalMessage>();
        }

        // Get Messages identified as Broadcast from server &  check first if it is already saved
        public async Task<bool> SaveByGuidAsync(Message m)
        {
            // A GUID that is already stored counts as success, and the stored row is left
            // unchanged.
            var item = await GetItemByGuidAsync(m.MessageGuid);

            if (item != null)
                return true;        

            // Expiry is stored as UTC ticks, while the receive time uses local DateTime.Now ticks.
            // The viewed and demo flags start false, and the deleted flag comes from the server
            // message.
            var newItem = new LocalMessage()
            {
                MessageType = m.MessageType,
                MessageGuid = m.MessageGuid,
                MemberIdFrom = m.MemberIdFrom,
                MemberIdTo = m.MemberIdTo,
                MessageLang = m.MessageLang,
                MessageFlags = m.MessageFlags,
                MessageFrom = m.MessageFrom,
                MessageTo = m.MessageTo,
                MessageSubject = m.MessageSubject,
                MessageFrom2 = m.MessageFrom2,
                MessageBody = m.MessageBody,
                MessageLink = m.MessageLink,
                ClinicianId = m.ClinicianId,
                HealthCenterId = m.HealthCenterId,
                GroupIdsString = m.GroupIdsString,
                MessageTag = m.MessageTag,
                ExpiresAt = m.ExpiresAt.Value.UtcDateTime.Ticks,
                MessageReceivedAt = DateTime.Now.Ticks,
                IsMessageViewed = false,
                IsMessageDeleted = m.IsDeleted,
                IsDemoMessage = false
            };

            // SaveItemAsync returns the new Id, 0 on a constraint violation or -1 on other errors,
            // so only a positive value means the row was written.
            int insertedStatus = await SaveItemAsync(newItem);

            if(insertedStatus > 0)
                return true;

            return false;
        }

        // for saving one single local items - either update/insert
        public override async Task<int> SaveItemAsync(LocalMessage item)
        {
            try
            {
                if (item.Id == 0)
                {
                    int resultCode = await Conn.InsertAsync(item);
                    if (resultCode == 1)
                    {
                        // InsertAsync returns a row count and sets the new row's id on the item.
                        resultCode = item.Id;
                    }
                    return resultCode;
                }
                else
                {
                    await Conn.UpdateAsync(item);
                    return item.Id;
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

        //delete based on DbId
        public override Task<int> DeleteItemAsync(LocalMessage item)
        {
            return Conn.DeleteAsync(item);
        }

        // delete based on Guid
        public async Task<int> DeleteItemAsync(string guid)
        {
            // Removes only the first row with this GUID. Returns 0 when none is found, otherwise
            // the count DeleteAsync reports.
            var item = await GetItemByGuidAsync(guid);
            if (item == null)
                return 0;
            return await Conn.DeleteAsync(item);
        }

        //Get all messages for a member
        public Task<List<LocalMessage>> GetItemByMemberIdAsync(int memberId)
        {
            return Conn.Table<LocalMessage>().Where(i => i.MemberIdTo == memberId).ToListAsync();
        }

        //Get Demo Messages
        public Task<List<LocalMessage>> GetDemoMessagesAsync()
        {
            return Conn.Table<LocalMessage>().Where(i => i.IsDemoMessage).ToListAsync();
        }

        //set message viewed
        public async Task<bool> SetMessageAsViewedAsync(int id)
        {
            // Reads the row directly by Id, then sets the flag and writes it back through the
            // update path of SaveItemAsync.
            var item = await Conn.Table<LocalMessage>().Where(i => i.Id == id).FirstOrDefaultAsync();

            if (item == null)
                return false;

            item.IsMessageViewed = true;

            try
            {
                await SaveItemAsync(item);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
