/*
 * Shows a bound dialog for setting a date and time, with rounded corners over a transparent
 * window. Its time picker is switched to 24-hour mode, and the dialog can appear above the lock
 * screen.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register(nameof(DialogDateTimeView))]
    internal class DialogDateTimeView : MvvmCross.Droid.Support.V4.MvxDialogFragment<DialogDateTimeViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = this.BindingInflate(Resource.Layout.frgmt_dialog_datetime, null);
            view.Background = Resources.GetDrawable(Resource.Drawable.round_corner, Application.Context.Theme);

            // The window is cleared so that only the round_corner background set on the view is
            // visible.
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            // The bound MvxTimePicker is cast to TimePicker to call SetIs24HourView, which takes a
            // Java Boolean rather than a C# bool.
            var timePicker = (TimePicker)view.FindViewById<MvvmCross.Platforms.Android.Binding.Views.MvxTimePicker>(Resource.Id.setdatetime_view_timepicker);
            timePicker.SetIs24HourView(Java.Lang.Boolean.True);

            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            // ShowWhenLocked and DismissKeyguard let this dialog show over the lock screen.
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            return dialog;
        }
    }
}
