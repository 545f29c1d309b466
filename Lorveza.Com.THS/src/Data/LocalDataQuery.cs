using SQLite;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Lorveza.Com.THS.Data
{
    /// <summary>
    /// Base of the local SQLite stores. All of them open the one database file; sqlite-net pools
    /// connections by path, so they share one native connection and "SELECT last_insert_rowid()"
    /// runs on the connection that did the insert.
    /// </summary>
    public abstract class LocalDataQuery<T, TKey>
    {
        private const string DatabaseFileName = "ths.db3";

        private static SQLiteAsyncConnection _conn;

        // Each store creates its own table in its constructor.
        protected static SQLiteAsyncConnection Conn =>
            _conn ?? (_conn = new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, DatabaseFileName)));

        public abstract Task<List<T>> GetAllItemsAsync();

        public abstract Task<T> GetItemByIdAsync(int id);

        public abstract Task<int> SaveItemAsync(T item);

        public abstract Task<int> DeleteItemAsync(T item);
    }
}
