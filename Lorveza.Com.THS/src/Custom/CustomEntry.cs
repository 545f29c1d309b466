using Xamarin.Forms;

namespace Lorveza.Com.THS.Custom
{
    /// <summary>
    /// Entry with a Tag, so one handler can serve several entries, e.g. Tag="FirstName".
    /// </summary>
    public class CustomEntry : Entry
    {
        public static readonly BindableProperty TagProperty =
            BindableProperty.Create(nameof(Tag), typeof(string), typeof(CustomEntry), null);

        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }
    }
}
