/*
 * Sends push notifications through one static Instance backed by RestService<NotificationMessage>.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Models;

namespace Lorveza.Com.THS
{
    public class RunPushNotification
    {
        private  RestService<NotificationMessage> _restService;

        public static RunPushNotification Instance { get; private set; } = new RunPushNotification(new RestService<NotificationMessage>());

        private RunPushNotification(RestService<NotificationMessage> service)
        {
            _restService = service;

        }

        /// <summary>
        /// queryStrings is optional and passed on as given, null included. The task yields the
        /// NotificationMessage that the service returns.
        /// </summary>
        public Task<NotificationMessage> SendAsync(NotificationMessage item,Dictionary<string,string> queryStrings=null)
        {
          return  _restService.SendPushNotificationAsync(item, queryStrings);

        }

    }
}
