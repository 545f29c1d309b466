/*
 * Code-behind for the message list screen: loads its compiled XAML layout and, each time the page
 * appears, runs the base handling first and then awaits the view model's appearing step.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageListPage : ContentPage
    {
        public MessageListPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Setting IsBusy starts the refresh, which runs LoadItemsCommand.
            await ViewModel.OnAppearing();
        }
    }
}
