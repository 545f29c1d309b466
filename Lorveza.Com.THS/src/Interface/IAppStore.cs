/*
 * Contract with one asynchronous open call that reports success as a bool.
 */
using System.Threading.Tasks;

namespace Lorveza.Com.THS.Interface
{
    public interface IAppStore
    {
        Task<bool> OpenAsync();
    }
}
