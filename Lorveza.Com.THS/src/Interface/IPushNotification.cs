/*
 * Contract to register asynchronously and unregister by template name.
 */
using System.Threading.Tasks;

namespace Lorveza.Com.THS.Interface
{
    public interface IPushNotification
    {
        Task Register();
        void UnRegister(string templateName);
    }
}
