/*
 * Main landscape screen bound to MainViewModel, with a bottom app bar, a slide-up settings sheet
 * and a battery indicator. The view model drives the sheet through two events: ShouldCloseMenu
 * hides it, and ChangeFrameMenuColor passes a sheet state that shows or hides a background frame.
 * Xamarin.Essentials battery changes update the indicator and switch the view model between
 * TurnOffPower and TurnOnPower. OnCreate subscribes to all three events and OnDestroy removes
 * them.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.Droid.Customs;
using Registrator.UI.ViewModels;
using System;
using Xamarin.Essentials;
using Android.Support.Design.BottomAppBar;
using Registrator.UI;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;

namespace Registrator.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Landscape)]
    public class MainActivity : MvxAppCompatActivity<MainViewModel>
    {
        AppCompatImageView _closeMenuButton;
        BottomAppBar _bottomAppBar;
        BottomSheetBehavior _bottomSheetBehavior;
        FrameLayout _backgroundFrame;
        BatteryView _battery;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn);

            SetContentView(Resource.Layout.mainactivity_layout);

            _bottomAppBar = FindViewById<BottomAppBar>(Resource.Id.bottomAppBar);
            SetSupportActionBar(_bottomAppBar);

            // The bar only becomes the SupportActionBar after the call above, so SupportActionBar
            // is used only from this point on.
            SupportActionBar.SetBackgroundDrawable(ApplicationContext.GetDrawable(Resource.Color.white));

            var frame = FindViewById<LinearLayout>(Resource.Id.detailSettings);
            _bottomSheetBehavior = BottomSheetBehavior.From(frame);
            // The settings sheet starts hidden, not collapsed, so nothing of it is visible at
            // launch.
            _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;

            _closeMenuButton = FindViewById<AppCompatImageView>(Resource.Id.closeMenuButton);

            _backgroundFrame = FindViewById<FrameLayout>(Resource.Id.frameContainer);

            // BottomSheetBehavior state 5 is StateHidden and 3 is StateExpanded, so each click
            // flips the sheet between fully hidden and fully open.
            _closeMenuButton.Click += (e, f) => _bottomSheetBehavior.State = _bottomSheetBehavior.State == 5 ? 3 : 5;

            ViewModel.ShouldCloseMenu += ViewModel_ShouldCloseMenu;
            ViewModel.ChangeFrameMenuColor += ViewModel_OnChangeFrameMenuColor;

            // The callback gets the view model so it can report sheet state changes back to it.
            _bottomSheetBehavior.SetBottomSheetCallback(new BottomSheetToolbarToggleCallback(ViewModel));

            _battery = FindViewById<BatteryView>(Resource.Id.battery);

            // Runs the handler once with the current readings so the indicator and the power mode
            // are correct before the first change event arrives.
            BatteryOnBatteryInfoChanged(this, new BatteryInfoChangedEventArgs(Battery.ChargeLevel, Battery.State, Battery.PowerSource));

            Battery.BatteryInfoChanged += BatteryOnBatteryInfoChanged;

            Setup.ActivityList.Add(this);
        }

        private void BatteryOnBatteryInfoChanged(object sender, BatteryInfoChangedEventArgs e)
        {
            // Full counts as charging for the indicator, so a full battery on mains shows the same
            // way as one that is charging.
            _battery.BatteryInfoChanged(e.State == BatteryState.Full || e.State == BatteryState.Charging, e.ChargeLevel);

            // On battery the view model starts the shutdown countdown; mains power back stops it.
            if (e.PowerSource == BatteryPowerSource.Battery)
                ViewModel.TurnOffPower();
            else
                ViewModel.TurnOnPower();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The Home (navigation) button uses the same hidden/expanded toggle as the close
            // button. True is returned for every item, so no menu selection falls through to the
            // base handling.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                _bottomSheetBehavior.State = _bottomSheetBehavior.State == 5 ? 3 : 5;
            }

            return true;
        }

        private void ViewModel_ShouldCloseMenu(object sender, EventArgs e)
        {
            _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;
        }

        /// <summary>
        /// The int is a BottomSheetBehavior state value; the background frame is shown for every
        /// state except hidden.
        /// </summary>
        private void ViewModel_OnChangeFrameMenuColor(object sender, int e)
        {
            _backgroundFrame.Visibility = e == BottomSheetBehavior.StateHidden ? ViewStates.Gone : ViewStates.Visible;

            // A collapsed sheet is pushed straight on to hidden, so the sheet only rests fully
            // open or fully hidden.
            if(e == BottomSheetBehavior.StateCollapsed)
            {
                _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;
            }
        }

        /// <summary>
        /// Returning without calling base turns the hardware Back button into a no-op on this
        /// screen.
        /// </summary>
        public override void OnBackPressed()
        {
            return;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ViewModel.ShouldCloseMenu -= ViewModel_ShouldCloseMenu;
            ViewModel.ChangeFrameMenuColor -= ViewModel_OnChangeFrameMenuColor;

            // Battery.BatteryInfoChanged is static, so without this the handler would keep the
            // destroyed activity reachable and keep calling into its view model.
            Battery.BatteryInfoChanged -= BatteryOnBatteryInfoChanged;
        }
    }
}
