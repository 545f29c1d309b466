using Xamarin.Forms;

namespace Lorveza.Com.THS.Effects
{
    /// <summary>
    /// Tints an element with BackgroundColor while the mouse pointer is over it. The platform
    /// effect exported as "Lorveza.Com.THS.MouseHover" does the tinting; where none is exported
    /// (touch devices) the element keeps its colour.
    /// </summary>
    public class MouseHover : RoutingEffect
    {
        public MouseHover() : base("Lorveza.Com.THS.MouseHover")
        {
        }

        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(MouseHover), Color.Default);

        public static Color GetBackgroundColor(BindableObject view)
        {
            return (Color)view.GetValue(BackgroundColorProperty);
        }

        public static void SetBackgroundColor(BindableObject view, Color value)
        {
            view.SetValue(BackgroundColorProperty, value);
        }
    }
}
