/*
 * Launcher entry point that shows the splash layout full-screen in landscape while MvvmCross
 * starts the app. NoHistory keeps it out of the back stack, so Back cannot return to it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net.Wifi;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Views;
using Registrator.UI;

namespace Registrator.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme.Splash", MainLauncher = true, ScreenOrientation = ScreenOrientation.Landscape, NoHistory = true)]
    public class SplashActivity : MvxSplashScreenActivity
    {
        public SplashActivity() : base(Resource.Layout.activity_splash)
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
        }
    }
}
