using System;
using System.Threading.Tasks;

namespace Lorveza.Com.THS.Storage.Interfaces
{
    /// <summary>
    /// A store that writes without taking a lock; a write can fail and report it through its return
    /// value.
    /// </summary>
    public interface IOptimisticDataStore 
    {
        /// <summary>
        /// Returns whether the store is ready; it should be called before any read or write.
        /// </summary>
        Boolean Init();

        /// <summary>
        /// Read data
        /// </summary>
        /// <param name="blockName"></param>
        /// <returns></returns>
        string GetData(string blockName);

        /// <summary>
        /// Asynchronously Read data
        /// </summary>
        /// <param name="blockName"></param>
        /// <returns></returns>
        Task<string> GetDataAsync(string blockName);

        /// <summary>
        /// Try to write data without locking
        /// </summary>
        /// <param name="blockName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        Boolean TryOptimisticWrite(string blockName, string data);

        /// <summary>
        /// Try to optimistically write data back to the data source
        /// </summary>
        /// <param name="blockName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        Task<Boolean> TryOptimisticWriteAsync(string blockName, string data);
    }
}
