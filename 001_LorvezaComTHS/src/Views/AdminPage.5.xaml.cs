using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminPage : TabbedPage
    {
    }
}
