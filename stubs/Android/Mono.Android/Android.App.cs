// Stand-in for Mono.Android's Android.App (Android is the host and is not on this machine): Application with
// the context and files folder the host sets, Activity with its content view and lifecycle (the host starts
// it through the Perform* calls), dialogs that keep what is set on them, AlarmManager recording the time it
// is asked to set, and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static Context context;
        private static SynchronizationContext synchronizationContext;

        public Application() : base(null)
        {
        }

        /// <summary>The application's context. The host may set its own; by default a plain application.</summary>
        public static Context Context
        {
            get => LazyInitializer.EnsureInitialized(ref context, () => new Application());
            set => context = value;
        }

        /// <summary>The folder that stands for the app's files folder on the device; the host sets it.</summary>
        public static string FilesPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-files");

        /// <summary>The main thread's context. The host may set its own; by default the thread pool's.</summary>
        public static SynchronizationContext SynchronizationContext
        {
            get => LazyInitializer.EnsureInitialized(ref synchronizationContext, () => new SynchronizationContext());
            set => synchronizationContext = value;
        }

        public override Context ApplicationContext => this;
    }

    public class Activity : ContextWrapper
    {
        private View contentView;

        public Activity() : base(Application.Context)
        {
        }

        public Window Window { get; } = new Window();

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        /// <summary>The inflated content view (what SetContentView was given or inflated).</summary>
        public View ContentView => contentView;

        public void SetContentView(int layoutResId)
        {
            contentView = LayoutInflater.From(this).Inflate(layoutResId, null, false);
        }

        public void SetContentView(View view)
        {
            contentView = view;
        }

        public T FindViewById<T>(int id) where T : View => contentView?.FindViewById<T>(id);

        public View FindViewById(int id) => contentView?.FindViewById(id);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void Finish()
        {
            // Only IsFinishing is set here; on Android, Finish also closes the activity, which
            // then runs OnPause, OnStop and OnDestroy.
            IsFinishing = true;
        }

        public void FinishAffinity()
        {
            // This stub finishes only this activity, unlike Android, which also finishes the
            // activities below this one in its task that have the same affinity.
            Finish();
        }

        // The steps the system takes to run an activity's lifecycle; the host calls them.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformStop() => OnStop();

        public void PerformDestroy() => OnDestroy();
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Window Window { get; } = new Window();

        public bool CanceledOnTouchOutside { get; private set; }

        public bool IsShowing { get; private set; }

        public View ContentView { get; private set; }

        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

        public void SetContentView(View view) => ContentView = view;

        /// <summary>
        /// Show and Dismiss only flip IsShowing here; on Android they put the dialog's window on
        /// screen and take it off.
        /// </summary>
        public virtual void Show() => IsShowing = true;

        public virtual void Dismiss() => IsShowing = false;
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            // The callback is kept, but DateSet is never raised in this stub; on Android it runs
            // when the user sets a date.
            DateSet += callBack;
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
        }

        public event EventHandler<DateSetEventArgs> DateSet;

        public DatePicker DatePicker { get; }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DatePicker view, int year, int month, int dayOfMonth)
            {
                View = view;
                Year = year;
                Month = month;
                DayOfMonth = dayOfMonth;
            }

            public DatePicker View { get; }

            public int Year { get; }

            public int Month { get; }

            public int DayOfMonth { get; }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            // As with DateSet, TimeSet is never raised here; on Android the callback runs when the
            // user sets a time.
            TimeSet += callBack;
            HourOfDay = hourOfDay;
            Minute = minute;
            Is24HourView = is24HourView;
        }

        public event EventHandler<TimeSetEventArgs> TimeSet;

        public int HourOfDay { get; }

        public int Minute { get; }

        public bool Is24HourView { get; }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(TimePicker view, int hourOfDay, int minute)
            {
                View = view;
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public TimePicker View { get; }

            public int HourOfDay { get; }

            public int Minute { get; }
        }
    }

    /// <summary>Setting the device clock: the times asked for are recorded in <see cref="SetTimes"/> (ms since 1970).</summary>
    public class AlarmManager : Java.Lang.Object
    {
        private static readonly List<long> setTimes = new List<long>();

        internal AlarmManager()
        {
        }

        public static IReadOnlyList<long> SetTimes
        {
            get
            {
                lock (setTimes)
                {
                    return setTimes.ToArray();
                }
            }
        }

        public void SetTime(long millis)
        {
            lock (setTimes)
            {
                // The time is only recorded here; on Android, setTime changes the device's wall
                // clock.
                setTimes.Add(millis);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }
}
