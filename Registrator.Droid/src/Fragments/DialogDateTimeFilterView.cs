/*
 * Lets the user pick a start and a finish for a filter held on the view model, as a date, a time
 * or both. Taps on the two text views run cached relay commands that open an Android date or time
 * picker. The picker callbacks write the chosen values back to the view model's StartDate and
 * FinishDate. In date-and-time mode the date callback then opens a time picker, so a full choice
 * takes two dialogs. Click handlers are attached once the view exists and detached when it is
 * destroyed.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register(nameof(DialogDateTimeFilterView))]
    internal class DialogDateTimeFilterView : MvvmCross.Droid.Support.V4.MvxDialogFragment<DialogDateTimeFilterViewModel>
    {
        /// <summary>
        /// These tap targets are found in OnCreateView and then used in OnViewCreated and
        /// OnDestroyView, so they are set before either of those runs.
        /// </summary>
        private TextView _startDate;
        private TextView _finishDate;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = this.BindingInflate(Resource.Layout.frgmt_dialog_datetime_filter, null);
            view.Background = Resources.GetDrawable(Resource.Drawable.round_corner, Application.Context.Theme);

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            _startDate = view.FindViewById<TextView>(Resource.Id.text_start_datetime);
            _finishDate = view.FindViewById<TextView>(Resource.Id.text_end_datetime);

            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            // ShowWhenLocked and DismissKeyguard let the dialog appear over the lock screen.
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            return dialog;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // These handlers are removed again in OnDestroyView, so each one is attached once per
            // created view.
            _startDate.Click += StartDateTimeOnClick;
            _finishDate.Click += FinishDateTimeOnClick;
        }

        private IMvxCommand _startDateTimeCommand;
        /// <summary>
        /// The command is built on first access and cached in the backing field; later gets return
        /// the same instance, created with a one-second TimeSpan.
        /// </summary>
        public IMvxCommand StartDateTimeCommand
        {
            get
            {
                return _startDateTimeCommand ?? (_startDateTimeCommand =
                           new MvxRelayCommand(() =>
                           {
                               // In time-only mode the picker opens at 00:00 in 24-hour format
                               // rather than at the current start value.
                               if (ViewModel.DateTimeType == DateTimeFilterType.Time)
                               {
                                   TimePickerDialog timePickerDialog =
                                       new TimePickerDialog(Context, StartTimeSelect, 0, 0, true);

                                   timePickerDialog.Show();
                               }
                               else
                               {
                                   // Android months are zero-based and DateTime months are
                                   // one-based, so March (3) is passed as 2, and StartDateSelect
                                   // adds the 1 back.
                                   DatePickerDialog datePickerDialog =
                                       new DatePickerDialog(Context, StartDateSelect, ViewModel.StartDate.Year,
                                                            ViewModel.StartDate.Month - 1, ViewModel.StartDate.Day);

                                   // DatePicker.MaxDate takes milliseconds since 1970-01-01. The
                                   // finish date is converted to UTC first, so the start cannot be
                                   // picked later than the finish day.
                                   DateTime maxDate = TimeZoneInfo.ConvertTimeToUtc(ViewModel.FinishDate);
                                   
                                   datePickerDialog.DatePicker.MaxDate = (long)(maxDate - new DateTime(1970, 1, 1)).TotalMilliseconds;

                                   datePickerDialog.Show();
                               }
                           },
                                            TimeSpan.FromSeconds(1)));
            }
        }

        private void StartDateTimeOnClick(object sender, EventArgs e)
        {
            StartDateTimeCommand.Execute();
        }

        private IMvxCommand _finishDateTimeCommand;
        public IMvxCommand FinishDateTimeCommand
        {
            get
            {
                return _finishDateTimeCommand ?? (_finishDateTimeCommand =
                           new MvxRelayCommand(() =>
                           {
                               // The finish picker mirrors the start picker, but it is seeded from
                               // FinishDate and calls the finish callbacks.
                               if (ViewModel.DateTimeType == DateTimeFilterType.Time)
                               {
                                   TimePickerDialog timePickerDialog =
                                       new TimePickerDialog(Context, FinishTimeSelect, 0, 0, true);

                                   timePickerDialog.Show();
                               }
                               else
                               {
                                   DatePickerDialog datePickerDialog =
                                       new DatePickerDialog(Context, FinishDateSelect, ViewModel.FinishDate.Year,
                                                            ViewModel.FinishDate.Month - 1, ViewModel.FinishDate.Day);

                                   // The finish day is bounded below by the start date and above
                                   // by today, both converted to UTC milliseconds like the start
                                   // picker's limit.
                                   DateTime minDate = TimeZoneInfo.ConvertTimeToUtc(ViewModel.StartDate);
                                   DateTime maxDate = TimeZoneInfo.ConvertTimeToUtc(DateTime.Today);

                                   datePickerDialog.DatePicker.MinDate = (long)(minDate - new DateTime(1970, 1, 1)).TotalMilliseconds;
                                   datePickerDialog.DatePicker.MaxDate = (long)(maxDate - new DateTime(1970, 1, 1)).TotalMilliseconds;

                                   datePickerDialog.Show();
                               }
                           },
                                            TimeSpan.FromSeconds(1)));
            }
        }

        private void FinishDateTimeOnClick(object sender, EventArgs e)
        {
            FinishDateTimeCommand.Execute();
        }

        private void StartDateSelect(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // Picking a date resets the start to midnight; in DateTime mode a time picker follows
            // to set hour and minute.
            ViewModel.StartDate = new DateTime(e.Year, e.Month + 1, e.DayOfMonth, 0, 0, 0);

            if (ViewModel.DateTimeType == DateTimeFilterType.DateTime)
            {
                TimePickerDialog timePickerDialog = new TimePickerDialog(Context, StartTimeSelect, 0, 0, true);

                timePickerDialog.Show();
            }
        }

        /// <summary>
        /// The finish becomes the last second of the chosen day. Picking 5 March gives 5 March
        /// 00:00, plus one day, minus one second: 5 March 23:59:59. In date-and-time mode a time
        /// picker then narrows it.
        /// </summary>
        private void FinishDateSelect(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            ViewModel.FinishDate = new DateTime(e.Year, e.Month + 1, e.DayOfMonth).AddDays(1).AddSeconds(-1);

            if (ViewModel.DateTimeType == DateTimeFilterType.DateTime)
            {
                TimePickerDialog timePickerDialog = new TimePickerDialog(Context, FinishTimeSelect, 0, 0, true);

                timePickerDialog.Show();
            }
        }

        private void StartTimeSelect(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // Only the hour and minute change; the date part already stored in StartDate is kept,
            // and seconds are set to 0.
            ViewModel.StartDate = new DateTime(ViewModel.StartDate.Year, ViewModel.StartDate.Month, ViewModel.StartDate.Day, e.HourOfDay, e.Minute, 0);
        }

        private void FinishTimeSelect(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // Seconds are set to 59, so the finish covers the whole chosen minute; picking 14:30
            // gives 14:30:59.
            ViewModel.FinishDate = new DateTime(ViewModel.FinishDate.Year, ViewModel.FinishDate.Month, ViewModel.FinishDate.Day, e.HourOfDay, e.Minute, 59);
        }

        public override void OnDestroyView()
        {
            // Removing the handlers here pairs with their attachment in OnViewCreated, so a
            // recreated view does not fire the commands twice.
            _startDate.Click -= StartDateTimeOnClick;
            _finishDate.Click -= FinishDateTimeOnClick;

            base.OnDestroyView();
        }
    }
}
