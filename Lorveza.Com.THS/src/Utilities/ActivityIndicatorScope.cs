using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Utilities
{
    /// <summary>
    /// Shows and runs the indicator for the life of a using block. With show false it does
    /// nothing; delayTime (ms) is the least time the indicator stays visible, so a quick job
    /// does not just flicker it.
    /// </summary>
    public class ActivityIndicatorScope : IDisposable
    {
        private readonly ActivityIndicator indicator;
        private readonly bool show;
        private readonly Task indicatorDelay;

        public ActivityIndicatorScope(ActivityIndicator indicator, bool show, int delayTime = default)
        {
            this.indicator = indicator;
            this.show = show;

            if (show)
            {
                indicatorDelay = Task.Delay(delayTime);
                SetIndicatorActivity(true);
            }
        }

        private void SetIndicatorActivity(bool isActive)
        {
            indicator.IsVisible = isActive;
            indicator.IsRunning = isActive;
        }

        public void Dispose()
        {
            if (show)
            {
                // Hidden on the main thread once the delay has passed.
                indicatorDelay.ContinueWith(t => Device.BeginInvokeOnMainThread(() => SetIndicatorActivity(false)));
            }
        }
    }
}
