/*
 * Landscape, full-screen login screen bound to LoginViewModel; it can appear over the lock screen
 * and wakes the display when shown.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Landscape)]
    class LoginActivity : MvxAppCompatActivity<LoginViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            // ShowWhenLocked plus TurnScreenOn let the activity come up and light the display
            // without the user unlocking the device first.
            Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn);

            SetContentView(Resource.Layout.activity_login);

            // Registered only after the layout is set.
            Setup.ActivityList.Add(this);
        }
    }
}
