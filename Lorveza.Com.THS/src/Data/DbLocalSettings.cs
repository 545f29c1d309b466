/*
 * Stores key-value setting rows in a local SQLite table behind one shared instance that creates
 * the table on construction. SaveItemAsync treats Key as unique: it deletes every existing row
 * with the item's key before writing, so each save replaces earlier values. Lookups by key return
 * the first match, and DeleteTable drops any named table in the main database.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorveza.Com.THS.Models;

namespace Lorveza.Com.THS.Data
{
    public class DbLocalSettings : LocalDataQuery<LocalDbSetting, long>
    {
        private DbLocalSettings()
        {
            // Blocks until the table exists, so Instance is ready after static initialization.
            Task.Run(() => Conn.CreateTableAsync<LocalDbSetting>()).Wait();
        }

        // Static property to get the singleton instance
        public static DbLocalSettings Instance { get; private set; } = new DbLocalSettings();

        // Implementation for retrieving all items
        public override Task<List<LocalDbSetting>> GetAllItemsAsync()
        {
            return Conn.Table<LocalDbSetting>().ToListAsync();
        }

        //get records by Id
        public override Task<LocalDbSetting> GetItemByIdAsync(int id)
        {
            return Conn.Table<LocalDbSetting>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }

        public override async Task<int> SaveItemAsync(LocalDbSetting item)
        {
            // For example, saving key "k" with Id 0 while row 5 holds "k" deletes row 5 and
            // inserts a new row. Saving with Id 5 deletes row 5 and writes it back under Id 5
            // through InsertOrReplaceAsync. This step sits outside the try, so an exception here
            // reaches the caller.
            if (await IsItemKeyExists(item.Key))
            {
                await DeleteItemsByKeyAsync(item.Key);                
            }

            try
            {
                // If the item had an Id, its row may have just been deleted above, so it is put
                // back under that Id.
                if (item.Id == 0)
                {
                    int resultCode = await Conn.InsertAsync(item);
                    // InsertAsync sets the new row's id on the item.
                    if(resultCode == 1)
                    {
                        resultCode = item.Id;
                    }
                    return resultCode;
                }
                else
                {
                    await Conn.InsertOrReplaceAsync(item);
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

        //delete based on Id or DbId
        public override Task<int> DeleteItemAsync(LocalDbSetting item)
        {
            return Conn.DeleteAsync(item);
        }

        //delete based Key
        public async Task<bool> DeleteItemsByKeyAsync(string key)
        {
            // Returns true when every matching row was deleted, including when there were none (0
            // of 0). For example, 2 of 2 deleted gives true, and 1 of 2 gives false.
            var items = await Conn.Table<LocalDbSetting>().Where(i => i.Key == key).ToListAsync();
            
            if (items == null)
                return false;

            int delCount = 0;
            foreach (var it in items)
            {
                if(await DeleteItemAsync(it) > 0)
                {
                    delCount++;
                }
            }

            return delCount == items.Count;
        }

        // delete the first item with the given key
        public async Task<bool> DeleteItemByKeyAsync(string key)
        {
            var item = await Conn.Table<LocalDbSetting>().Where(i => i.Key == key).FirstOrDefaultAsync();
            if (item == null)
                return false;

            return (await DeleteItemAsync(item) > 0);
        }

        //for cheking if key is present
        public async Task<bool> IsItemKeyExists(string key)
        {
            var item = await Conn.Table<LocalDbSetting>().Where(i => i.Key == key).FirstOrDefaultAsync();

            return item != null;
        }

        public async Task<List<LocalDbSetting>> GetAllTipKeysAsync()
        {
            // Matches on StringValue rather than Key, returning every setting whose value is
            // "TipMessage".
            return await Conn.Table<LocalDbSetting>().Where(i => i.StringValue == "TipMessage").ToListAsync();
        }

        public async Task<LocalDbSetting> GetItemByKeyAsync(string key)
        {
            try
            {
                // Returns the first row for the key, or null when there is none or the query
                // throws.
                var items = await Conn.Table<LocalDbSetting>().Where(i => i.Key == key).ToListAsync();

                if (items?.Count > 0)
                    return items[0];
                else
                    return null;
            }
            catch
            {
            }
            return null;
        }

        //caution!!!
        public async Task<int> DeleteTable(string tableName)
        {
            // The name is wrapped in double quotes with embedded quotes doubled, so it is read as
            // one identifier in the main schema. IF EXISTS makes a missing table a no-op rather
            // than an error.
            return await Conn.ExecuteScalarAsync<int>("DROP TABLE IF EXISTS main" + ".\"" + tableName?.Replace("\"", "\"\"") + "\";");
        }

    }
}
