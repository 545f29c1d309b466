/*
 * Contract for showing notifications and toasts, and for asking whether push notification access
 * was granted.
 */
using Xamarin.Forms;

using System.Threading.Tasks;

namespace Lorveza.Com.THS.Interface
{
    /// <summary>
    /// Interface for showing notifications.
    /// </summary>
    public interface ILocalNotification
    {
        void Show(string title, string message);

        /// <summary>
        /// Here default means the zero-initialized Color struct.
        /// </summary>
        void ShowToast(string message, string title="", bool isLongDuration=false, Color backColor=default, Color textColor=default);

        Task<bool> UserGrantedPushNotificationAccess();
    }
}
