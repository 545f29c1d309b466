/*
 * Shows one locally stored message chosen by navigation: the Shell query parameter sets
 * OnNavigationMessageId, whose setter starts LoadItemId. Loading copies the message's fields into
 * bindable properties and marks an unviewed message as viewed in the local store.
 */
using Lorveza.Com.THS.Data;
using System;
using Xamarin.Forms;

namespace Lorveza.Com.THS.ViewModels
{
    [QueryProperty(nameof(OnNavigationMessageId), "OnNavigationMessageId")]
    public class MessageDetailViewModel : BaseViewModel
    {
        public MessageDetailViewModel()
        {
        }

        private string _messageFrom;
        private int _memberIdTo;
        private string _messageSubject;
        private string _messageBody;

        public string MessageGuid { get; set; }

        public string MessageFrom
        {
            get => _messageFrom;
            set => SetProperty(ref _messageFrom, value);
        }

        public int MemberIdTo
        {
            get => _memberIdTo;
            set => SetProperty(ref _memberIdTo, value);
        }

        public string MessageSubject
        {
            get => _messageSubject;
            set => SetProperty(ref _messageSubject, value);
        }

        public string MessageBody
        {
            get => _messageBody;
            set => SetProperty(ref _messageBody, value);
        }

        private string _onNavigationMessageId;
        /// <summary>
        /// The setter stores the id and starts the load without awaiting it, so it returns before
        /// the properties are filled.
        /// </summary>
        public string OnNavigationMessageId
        {
            get => _onNavigationMessageId;
            set
            {
                _onNavigationMessageId = value;
                LoadItemId(value);
            }
        }
        /// <summary>
        /// Only an unviewed message is saved, so reopening a viewed one writes nothing. Any
        /// exception is caught and ends the load silently.
        /// </summary>
        public async void LoadItemId(string messageGuid)
        {
            try
            {
                var message = await DbLocalMessages.Instance.GetItemByGuidAsync(messageGuid);

                MessageGuid = message.MessageGuid;
                MessageFrom = message.MessageFrom;
                MemberIdTo = message.MemberIdTo;
                MessageSubject = message.MessageSubject;
                MessageBody = message.MessageBody;
                if (message != null && !message.IsMessageViewed)
                {
                    message.IsMessageViewed = true;
                    await DbLocalMessages.Instance.SaveItemAsync(message);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
