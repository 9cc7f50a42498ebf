/*
 * Opens the system memory card settings screen, starting the intent from the current top activity;
 * when there is no activity, it does nothing.
 */
using Android.Content;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Registrator.UI.Services;

namespace Registrator.Droid.Services
{
    public class UsbFormatService : IUsbFormatService
    {
        public void OpenSettings()
        {
            var intent = new Intent("android.settings.MEMORY_CARD_SETTINGS");
            var curActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>();
            if (curActivity?.Activity != null)
            {
                curActivity.Activity.StartActivity(intent);
            }
        }
    }
}
