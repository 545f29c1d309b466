using System.Windows.Input;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Effects
{
    /// <summary>
    /// Long press on an element. The platform effect exported as "Lorveza.Com.THS.TapAndHold"
    /// detects the press, sets App.IsTapHoldEvent and executes Command with CommandParameter.
    /// </summary>
    public class TapAndHold : RoutingEffect
    {
        public TapAndHold() : base("Lorveza.Com.THS.TapAndHold")
        {
        }

        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TapAndHold), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TapAndHold), null);

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(BindableObject view)
        {
            return view.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(BindableObject view, object value)
        {
            view.SetValue(CommandParameterProperty, value);
        }
    }
}
