using Lorveza.Com.THS.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ResolutionGroupName("Lorveza.Com.THS")]
[assembly: ExportEffect(typeof(Lorveza.Com.THS.Droid.TapAndHoldEffect), "TapAndHold")]

namespace Lorveza.Com.THS.Droid
{
    /// <summary>
    /// The long press behind the shared TapAndHold effect: it marks the tap as a long press for the
    /// view models (App.IsTapHoldEvent) and runs the command bound on the element.
    /// </summary>
    public class TapAndHoldEffect : PlatformEffect
    {
        private AView View => Control ?? Container;

        protected override void OnAttached()
        {
            View.LongClickable = true;
            View.LongClick += OnLongClick;
        }

        protected override void OnDetached()
        {
            View.LongClick -= OnLongClick;
        }

        private void OnLongClick(object sender, AView.LongClickEventArgs e)
        {
            App.IsTapHoldEvent = true;
            var command = TapAndHold.GetCommand(Element);
            var parameter = TapAndHold.GetCommandParameter(Element);
            if (command?.CanExecute(parameter) == true)
            {
                command.Execute(parameter);
            }
            e.Handled = true;
        }
    }
}
