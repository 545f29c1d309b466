/*
 * Code-behind for the login screen: builds its compiled XAML layout, then on every appearance runs
 * the base handling and awaits the view model's page-appearing step.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await ViewModel.OnPageAppearing();
        }
    }
}
