/*
 * Page code-behind whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageDetailPage
    {
        public MessageDetailPage()
        {
            // Builds the page's controls from that compiled markup.
            InitializeComponent();
        }
    }
}
