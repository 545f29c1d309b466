/*
 * Backs a message list page. It loads locally stored messages into Messages, wrapping each one in
 * a LocalMessageViewModel, and it handles selection mode. A tap-and-hold toggles checkbox
 * visibility. A plain tap opens the message detail page unless checkboxes are showing. The action
 * command either toggles select-all or deletes the selected messages from the local store and then
 * reloads. UpdateBinding is the one place the list is rebuilt, and each rebuild clears every
 * selection. The static App.IsTapHoldEvent flag tells the tap handler whether a gesture was a
 * hold, and it is reset after each handled gesture.
 */
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.ViewModels
{
    public class MessageListViewModel : BaseViewModel
    {
        // Observable Properties
        private LocalMessage _selectedItem;

        private bool _isMessageNotExist;
        private bool _isCheckBoxVisible;

        // Observable Collections
        public ObservableCollection<LocalMessageViewModel> Messages { get; set; }

        // Commands
        public System.Windows.Input.ICommand TapHoldCommand { get; set; }
        public System.Windows.Input.ICommand TapCommand { get; set; }
        public System.Windows.Input.ICommand MessageActionCommand { get; set; }
        public Command LoadItemsCommand { get; set; }

        /// <summary>
        /// Nothing in this class changes this value, so while checkboxes are showing a plain tap is
        /// ignored instead of opening the message.
        /// </summary>
        private bool NoNavigationInSelectionMode = true;

        public MessageListViewModel()
        {
            Title = AppStrings.Messages;
            Messages = new ObservableCollection<LocalMessageViewModel>();

            MessageActionCommand = new Command<string>(OnMessageActionCommand);
            TapHoldCommand = new Command<LocalMessage>(OnTapAndHoldCommand);

            // The hold flag is static and is also set by other view models; clearing it here stops
            // a leftover value from making the first tap count as a hold.
            App.IsTapHoldEvent = false;

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// Reloads the list and then clears IsBusy, so the busy state set in OnAppearing ends once
        /// the data is bound.
        /// </summary>
        private async Task ExecuteLoadItemsCommand()
        {
            await UpdateBinding();

            IsBusy = false;
        }

        public async Task OnAppearing()
        {
            IsBusy = true;
        }


        public LocalMessage SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // Setting the selected item runs the same handler as the tap-hold command, so a
                // selection either toggles the checkboxes or navigates, depending on the hold
                // flag.
                OnTapAndHoldCommand(value);
            }
        }

        public bool IsMessageNotExist
        {
            get { return _isMessageNotExist; }
            set { SetProperty(ref _isMessageNotExist, value); }
        }

        public bool IsCheckBoxVisible
        {
            get { return _isCheckBoxVisible; }
            set { SetProperty(ref _isCheckBoxVisible, value); }
        }

        public async void OnTapAndHoldCommand(LocalMessage msgObject)
        {
            if (msgObject == null) return;
            if (App.IsTapHoldEvent)
            {
                if (IsCheckBoxVisible)
                {
                    this.IsCheckBoxVisible = false;
                }
                else
                {
                    this.IsCheckBoxVisible = true;
                }
                
                // Waits 500 ms with the hold flag still set, before the reset at the end of the
                // method clears it.
                await Task.Delay(500);
            }
            else
            {
                if (IsCheckBoxVisible && NoNavigationInSelectionMode) { }
                else
                {
                    this.IsCheckBoxVisible = false;
                    // Passes the message GUID as a query parameter so the detail page can identify
                    // which message to show.
                    await Shell.Current.GoToAsync("MessageDetailPage?OnNavigationMessageId=" + msgObject.MessageGuid);                    
                }
            }
            App.IsTapHoldEvent = false;
        }


        public async void OnMessageActionCommand(string action)
        {
            if (Messages == null || Messages.Count == 0) return;

            if(action == "select")
            {
                // Select works as a toggle: if any message is unselected, all become selected;
                // otherwise all are cleared. For example, with 2 of 3 selected, all 3 become
                // selected, and a second press clears all 3.
                LocalMessageViewModel item = Messages.Where(x => x.IsSelected == false).FirstOrDefault();

                bool selectAll = item != null;

                foreach (var msg in Messages)
                {
                    msg.IsSelected = selectAll;
                }
            }
            else
            {
                LocalMessageViewModel item = Messages.Where(x => x.IsSelected == true).FirstOrDefault();
                if (item == null) { await Application.Current.MainPage.DisplayAlert(AppStrings.NoMessagesSelected, "", AppStrings.OK);  return; }

                // Deletes matching rows from the store by GUID only; the collection itself is
                // replaced by the reload below, so no index shifts during this loop.
                for (int i = (Messages.Count - 1); i > -1; i--)
                {
                    if (Messages[i].IsSelected)
                    {
                        await DbLocalMessages.Instance.DeleteItemAsync(Messages[i].MessageGuid);
                    }
                }

                bool isListEmpty = await UpdateBinding();

                if (isListEmpty)
                {
                    this.IsCheckBoxVisible = false;
                }
            }
        }


        private async Task<bool> UpdateBinding()
        {
            List<LocalMessage> messages;
            // In admin mode every stored message is listed; otherwise only broadcast messages and
            // those addressed to the host member id are listed.
            if (AppSettings.IsAdminModeEnabled)
            {
                messages = await DbLocalMessages.Instance.GetAllItemsAsync();
            }
            else
            {
                messages = await DbLocalMessages.Instance.GetBroadCastAndUniCastAsync(AppSettings.HostMemberId);
            }

            Messages.Clear();

            foreach (LocalMessage msg in messages)
            {

                Messages.Add(new LocalMessageViewModel
                {

                    MessageFrom = msg.MessageFrom,
                    MessageFrom2 = msg.MessageFrom2,
                    CreatedAt = msg.CreatedAt,
                    ClinicianId = msg.ClinicianId,
                    MemberIdTo = msg.MemberIdTo,
                    MessageSubject = msg.MessageSubject,
                    MessageBody = msg.MessageBody,
                    MessageTo = msg.MessageTo,
                    MessageReceivedAt = msg.MessageReceivedAt,

                    IsViewed = msg.IsMessageViewed,
                    IsSelected = false,

                    MessageGuid = msg.MessageGuid
                });
            }

            // True when the reloaded list is empty; the delete path uses this result to leave
            // selection mode.
            IsMessageNotExist = Messages.Count == 0 ? true : false;
            return IsMessageNotExist;
        }

    }
}
