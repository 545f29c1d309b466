/*
 * Drives the profile switcher and the message list end to end on a headless app host. Each test
 * seeds rows through the local database singletons and opens a page by Shell navigation. It then
 * acts on the page the way the list's item template and gesture recognizers would, and asserts on
 * view-model state, stored rows and app-wide settings. Rows are rebuilt from the CollectionView's
 * ItemTemplate and bound to a chosen item, so taps and long presses execute the commands that row
 * would carry. The message test turns admin mode off at its end because AppSettings is static.
 */
using System;
using System.Linq;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Effects;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using Lorveza.Com.THS.ViewModels;
using Lorveza.Com.THS.Views;
using Xamarin.Forms;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class ProfileAndMessageTests
    {
        /// <summary>
        /// Adds one hosted profile, switches to it and switches back; the owner is absent from the
        /// list while active and listed once another profile is active.
        /// </summary>
        [Fact]
        public void OwnerSwitchesToAHostedProfileAndBack()
        {
            var owner = TestSetup.Owner;
            // The report code is the ailment code, then ranking 2, then a third part; the second
            // part sets the row colour asserted below.
            var hosted = AddHostedProfile(owner, "Lensa", "am", $"{ClinicalSymptoms.AilmentCode["covid-19"]}-2-0101");

            var page = OpenProfileSwitch();
            // The active profile is left out of the switcher's list, so the owner must not appear
            // while it is the one in use.
            Assert.DoesNotContain(HeadlessHost.Invoke(() => ((ProfileSwitchViewModel)page.BindingContext).ProfileItems), p => p.MemberId == owner.MemberId);
            var item = Item(page, hosted);
            // The expected full name is the first, second and last names in order, separated by
            // single spaces.
            Assert.Equal("Lensa Abebe Tola", item.FullName);
            // The ranking colour comes from the last report code's second part.
            var (row, grid) = Row(page, item);
            // Ranking 2 from the report code above is expected to give a DarkOrange row
            // background.
            Assert.Equal(Color.DarkOrange, HeadlessHost.Invoke(() => grid.BackgroundColor));

            // Tap executes the row's command directly; WaitFor then polls until the active profile
            // id matches and a HomePage is current.
            Tap(row);
            Assert.True(HeadlessHost.WaitFor(() => App.ActiveProfile.MemberId == hosted.MemberId && HeadlessHost.CurrentPage is HomePage));
            // The navigation restarted with the profile's language.
            Assert.Equal("am", App.UserInterfaceLanguage);
            Assert.Equal("am", HeadlessHost.Invoke(() => AppStrings.Culture.Name));
            // The home toolbar's profile button shows the active profile's first name.
            Assert.Equal("Lensa", TestSetup.WaitForPage<HomePage>().Field<ToolbarItem>("ProfileToolBarItem").Text);

            // Back to the owner, who is now listed among the others.
            page = OpenProfileSwitch();
            // Row(...).row is the tappable StackLayout; the owner's item exists now because
            // another profile is active.
            Tap(Row(page, Item(page, owner)).row);
            // The owner is recognised by AppSettings.HostMemberId, and the culture is expected
            // back on English.
            Assert.True(HeadlessHost.WaitFor(() => App.ActiveProfile.MemberId == AppSettings.HostMemberId && HeadlessHost.CurrentPage is HomePage));
            Assert.Equal("en", HeadlessHost.Invoke(() => AppStrings.Culture.Name));
        }

        /// <summary>
        /// Enters selection mode by long press, checks the empty-selection alert and the select-all
        /// toggle, then removes one profile after a declined and then a second delete; removal
        /// notifies the owner by message and writes a log entry.
        /// </summary>
        [Fact]
        public void OwnerRemovesASelectedHostedProfile()
        {
            var owner = TestSetup.Owner;
            var removed = AddHostedProfile(owner, "Gemechu", "om", null);
            // A last report code with no ranking part leaves the ranking unknown.
            var kept = AddHostedProfile(owner, "Hawi", "en", "0101");

            var page = OpenProfileSwitch();
            var vm = (ProfileSwitchViewModel)HeadlessHost.Invoke(() => page.BindingContext);
            Assert.Equal(-1, Item(page, kept).LastSymptomRanking);
            var (_, grid) = Row(page, Item(page, removed));
            // The long press turns on selection mode, which shows the row check boxes.
            LongPress(grid);
            Assert.True(HeadlessHost.Invoke(() => vm.IsCheckBoxVisible));

            // Alerts in WaitForAlert are looked for relative to this mark.
            var mark = TestSetup.Mark();
            // Delete with nothing selected removes nothing and raises the no-selection alert.
            Action(page, "delete");
            TestSetup.WaitForAlert(AppStrings.NoAddedPersonSelected, mark);

            // Select works as a toggle: the first tap selects every profile, the second clears
            // them all.
            Action(page, "select");
            Assert.True(HeadlessHost.Invoke(() => vm.ProfileItems.All(p => p.IsProfileSelected)));
            Action(page, "select");
            Assert.True(HeadlessHost.Invoke(() => vm.ProfileItems.All(p => !p.IsProfileSelected)));

            // The row's check box selects the one profile; the question is answered "cancel" first.
            var (_, removedGrid) = Row(page, Item(page, removed));
            HeadlessHost.Invoke(() => removedGrid.Children.OfType<CheckBox>().Single().IsChecked = true);
            // The queued false answers the confirmation, so the profile must still be stored
            // afterwards.
            HeadlessHost.Answers.Enqueue(false);
            mark = TestSetup.Mark();
            Action(page, "delete");
            TestSetup.WaitForAlert(AppStrings.AreYouSureToRemoveAccount, mark);
            Assert.NotNull(TestSetup.Local(removed.MemberId));

            // The current MainPage is kept so the test can tell when removal replaces the
            // navigation.
            var shell = HeadlessHost.Invoke(() => Application.Current.MainPage);
            Action(page, "delete");
            // The removed profile's local row must disappear while the other hosted profile stays.
            Assert.True(HeadlessHost.WaitFor(() => TestSetup.Local(removed.MemberId) == null), "the profile was not removed");
            Assert.NotNull(TestSetup.Local(kept.MemberId));
            // The owner's profile is restored with a new navigation.
            Assert.True(HeadlessHost.WaitFor(() => Application.Current.MainPage != shell && HeadlessHost.CurrentPage is HomePage));
            Assert.Equal(AppSettings.HostMemberId, HeadlessHost.Invoke(() => App.ActiveProfile.MemberId));

            // The owner's notice names the removed profile by the MD5HashKey of its member id
            // together with its first name.
            var code = AppExtensions.MD5HashKey(removed.MemberId);
            var messages = HeadlessHost.Run(() => DbLocalMessages.Instance.GetItemByMemberIdAsync(AppSettings.HostMemberId));
            Assert.Contains(messages, m => m.MessageBody.Contains(code) && m.MessageBody.Contains("Gemechu"));
            var logs = HeadlessHost.Run(() => DbSystemLogs.Instance.GetSystemLogsAsync());
            // The removal log entry has the removed member as its creator.
            Assert.Contains(logs, l => l.LogCreatorId == removed.MemberId && l.EntryName == "AddedMemberAccountRemoval");
        }

        /// <summary>
        /// Seeds four messages: one to the owner, two with MemberIdTo 0 and types 11 and 31, and
        /// one to another member; outside admin mode only the last is left out.
        /// </summary>
        [Fact]
        public void MessagesAreListedOpenedAndDeleted()
        {
            // The value is discarded; the property is read only for what reading it sets up.
            _ = TestSetup.Owner;
            var own = AddMessage(AppSettings.HostMemberId, 0, "Your results");
            var broadcast = AddMessage(0, 11, "To everyone");
            var version = AddMessage(0, 31, "New version");
            // An id other than the owner's, so this message belongs to someone else.
            var other = AddMessage(AppSettings.HostMemberId + 7, 0, "Someone else's");

            AppSettings.IsAdminModeEnabled = false;
            var page = OpenMessages();
            var vm = (MessageListViewModel)HeadlessHost.Invoke(() => page.BindingContext);
            var listed = HeadlessHost.Invoke(() => vm.Messages.Select(m => m.MessageGuid).ToList());
            Assert.Contains(own.MessageGuid, listed);
            Assert.Contains(broadcast.MessageGuid, listed);
            Assert.Contains(version.MessageGuid, listed);
            Assert.DoesNotContain(other.MessageGuid, listed);

            // A tap opens the message, which is shown and marked viewed.
            var item = HeadlessHost.Invoke(() => vm.Messages.Single(m => m.MessageGuid == own.MessageGuid));
            Tap(Row(page, item).row);
            var detail = TestSetup.WaitForPage<MessageDetailPage>();
            // Texts reads the labels of the detail page's grid; WaitFor allows the body to show
            // later than the page itself.
            Assert.True(HeadlessHost.WaitFor(() => Texts(detail).Contains("Your results body")));
            Assert.Contains("From the centre", Texts(detail));
            Assert.Contains("Your results", Texts(detail));
            // The viewed flag is checked on the stored row, read again from DbLocalMessages.
            Assert.True(HeadlessHost.WaitFor(() => HeadlessHost.Run(() => DbLocalMessages.Instance.GetItemByGuidAsync(own.MessageGuid)).IsMessageViewed));

            // Back in admin mode every message is listed; long-press, select all and delete empty the list.
            AppSettings.IsAdminModeEnabled = true;
            // Popping returns to the same list page instance, which lists again with admin mode on
            // and so picks up the other member's message.
            HeadlessHost.Run(() => Shell.Current.Navigation.PopAsync());
            Assert.Same(page, TestSetup.WaitForPage<MessageListPage>());
            Assert.True(HeadlessHost.WaitFor(() => vm.Messages.Any(m => m.MessageGuid == other.MessageGuid)));
            // A long press on the first listed row turns on selection mode.
            LongPress(Row(page, HeadlessHost.Invoke(() => vm.Messages[0])).grid);
            Assert.True(HeadlessHost.Invoke(() => vm.IsCheckBoxVisible));
            // The message list's bottom buttons are found by their CommandParameter, unlike the
            // profile page's StackLayouts that Action taps.
            page.Find<Button>(b => (string)b.CommandParameter == "select").Click();
            Assert.True(HeadlessHost.Invoke(() => vm.Messages.All(m => m.IsSelected)));
            page.Find<Button>(b => (string)b.CommandParameter == "select").Click();
            Assert.True(HeadlessHost.Invoke(() => vm.Messages.All(m => !m.IsSelected)));
            var mark = TestSetup.Mark();
            page.Find<Button>(b => (string)b.CommandParameter == "delete").Click();
            TestSetup.WaitForAlert(AppStrings.NoMessagesSelected, mark);

            // The row's check box selects one message, and only that one is deleted.
            var ownRow = Row(page, HeadlessHost.Invoke(() => vm.Messages.Single(m => m.MessageGuid == own.MessageGuid))).grid;
            HeadlessHost.Invoke(() => ownRow.Children.OfType<CheckBox>().Single().IsChecked = true);
            page.Find<Button>(b => (string)b.CommandParameter == "delete").Click();
            Assert.True(HeadlessHost.WaitFor(() => HeadlessHost.Run(() => DbLocalMessages.Instance.GetItemByGuidAsync(own.MessageGuid)) == null));
            // Count > 0 shows the list was reloaded with the remaining messages rather than
            // emptied.
            Assert.True(HeadlessHost.WaitFor(() => vm.Messages.Count > 0 && vm.Messages.All(m => m.MessageGuid != own.MessageGuid)));
            Assert.NotNull(HeadlessHost.Run(() => DbLocalMessages.Instance.GetItemByGuidAsync(other.MessageGuid)));

            page.Find<Button>(b => (string)b.CommandParameter == "select").Click();
            page.Find<Button>(b => (string)b.CommandParameter == "delete").Click();
            // Select all followed by delete leaves no stored messages and shows the empty-list
            // label.
            Assert.True(HeadlessHost.WaitFor(() => vm.Messages.Count == 0));
            Assert.Empty(HeadlessHost.Run(() => DbLocalMessages.Instance.GetAllItemsAsync()));
            Assert.True(page.Find<Label>(l => l.Text == "No messages.").IsVisible);
            // Reset because AppSettings is static and the setting would otherwise reach other
            // tests.
            AppSettings.IsAdminModeEnabled = false;
        }

        /// <summary>
        /// Builds a hosted profile under the owner, with an id offset by a random 1000 to 99999 and
        /// fixed second and last names, saves it locally and asserts the save returned a positive
        /// result.
        /// </summary>
        static AddedMember AddHostedProfile(AddedMember owner, string firstName, string language, string lastReportCode)
        {
            var member = new AddedMember
            {
                MemberId = owner.MemberId + new Random().Next(1000, 100000),
                HostMemberId = owner.MemberId,
                FirstName = firstName, SecondName = "Abebe", LastName = "Tola",
                PreferredLanguage = language,
                LastSymptomReportCode = lastReportCode
            };
            Assert.True(HeadlessHost.Run(() => DbLocalAddedMembers.Instance.SaveItemAsync(member)) > 0);
            return member;
        }

        /// <summary>
        /// Stores a message to the given recipient with the type given; its body is the subject
        /// plus " body", which the detail test looks for, and both times are now in UTC ticks.
        /// </summary>
        static LocalMessage AddMessage(int memberIdTo, int messageType, string subject)
        {
            var message = new LocalMessage
            {
                MessageGuid = Guid.NewGuid().ToString(), MemberIdTo = memberIdTo, MessageType = messageType,
                MessageFrom = "From the centre", MessageSubject = subject, MessageBody = subject + " body",
                CreatedAt = DateTime.UtcNow.Ticks, MessageReceivedAt = DateTime.UtcNow.Ticks
            };
            Assert.True(HeadlessHost.Run(() => DbLocalMessages.Instance.SaveItemAsync(message)) > 0);
            return message;
        }

        /// <summary>The header's profile button on the home page.</summary>
        static ProfileSwitchPage OpenProfileSwitch()
        {
            // HomePage is opened first so its toolbar item exists; activating it through
            // IMenuItemController does what a toolbar tap does.
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//HomePage"));
            var home = TestSetup.WaitForPage<HomePage>();
            HeadlessHost.Invoke(() => ((IMenuItemController)home.Field<ToolbarItem>("ProfileToolBarItem")).Activate());
            return TestSetup.WaitForPage<ProfileSwitchPage>();
        }

        /// <summary>
        /// Goes through HomePage to the message list, then waits until the view model is no longer
        /// busy so Messages holds the loaded list.
        /// </summary>
        static MessageListPage OpenMessages()
        {
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//HomePage"));
            HeadlessHost.Run(() => Shell.Current.GoToAsync("//MessageListPage"));
            var page = TestSetup.WaitForPage<MessageListPage>();
            var vm = (MessageListViewModel)HeadlessHost.Invoke(() => page.BindingContext);
            Assert.True(HeadlessHost.WaitFor(() => !vm.IsBusy));
            return page;
        }

        /// <summary>
        /// Single fails the test when the member is missing from the list or listed more than once.
        /// </summary>
        static ProfileItem Item(ProfileSwitchPage page, AddedMember member) =>
            HeadlessHost.Invoke(() => ((ProfileSwitchViewModel)page.BindingContext).ProfileItems.Single(p => p.MemberId == member.MemberId));

        /// <summary>A row of the page's list as its item template makes it: the tappable row and its long-press grid.</summary>
        static (StackLayout row, Grid grid) Row(Page page, object item) => HeadlessHost.Invoke(() =>
        {
            // A fresh view made from the template, not the one the CollectionView shows; binding
            // it to the item makes its bindings resolve against that item.
            var row = (StackLayout)page.Find<CollectionView>(c => true).ItemTemplate.CreateContent();
            row.BindingContext = item;
            // The template's first child is taken as the grid that carries the long-press effect.
            return (row, (Grid)row.Children[0]);
        });

        static void Tap(View view) => HeadlessHost.Invoke(() =>
        {
            // Single requires exactly one tap recognizer; its command runs with its own parameter
            // instead of raising a tap event.
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
            tap.Command.Execute(tap.CommandParameter);
        });

        /// <summary>What the platform's TapAndHold effect does on a long press.</summary>
        static void LongPress(View view) => HeadlessHost.Invoke(() =>
        {
            // The flag is set before the command runs, in the order the summary describes for the
            // effect.
            App.IsTapHoldEvent = true;
            TapAndHold.GetCommand(view).Execute(TapAndHold.GetCommandParameter(view));
        });

        /// <summary>A tap on the bottom bar's delete or select-all of the profile switcher.</summary>
        static void Action(Page page, string action) =>
            Tap(page.Find<StackLayout>(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => (string)t.CommandParameter == action)));

        /// <summary>
        /// Returns the labels directly under the Grid inside the page's Frame, or an empty array
        /// when the frame holds something else; the casts expect a ContentPage whose content is a
        /// Frame.
        /// </summary>
        static string[] Texts(Page page) => HeadlessHost.Invoke(() =>
            ((Frame)((ContentPage)page).Content).Content is Grid g ? g.Children.OfType<Label>().Select(l => l.Text).ToArray() : new string[0]);
    }
}
