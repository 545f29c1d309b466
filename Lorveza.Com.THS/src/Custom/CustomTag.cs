using Xamarin.Forms;

namespace Lorveza.Com.THS.Custom
{
    /// <summary>
    /// Attached property Tag: any value a handler reads back from the element that raised an
    /// event, e.g. cc:CustomTag.Tag="ConsentPanel" or a bound sequence number.
    /// </summary>
    public static class CustomTag
    {
        public static readonly BindableProperty TagProperty =
            BindableProperty.CreateAttached("Tag", typeof(object), typeof(CustomTag), null);

        public static object GetTag(BindableObject view)
        {
            return view.GetValue(TagProperty);
        }

        public static void SetTag(BindableObject view, object value)
        {
            view.SetValue(TagProperty, value);
        }
    }
}
