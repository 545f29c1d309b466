using Lorveza.Com.THS.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(Lorveza.Com.THS.Droid.ExitApplication))]
namespace Lorveza.Com.THS.Droid
{
    public class ExitApplication : IExitApplication
    {
        /// <summary>
        /// Finishes the app's activities and ends its process, so the next start begins afresh.
        /// </summary>
        public void ExitApp()
        {
            MainActivity.Instance.FinishAffinity();
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
